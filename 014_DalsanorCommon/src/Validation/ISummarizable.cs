using Dalsanor.Common.Collections.Generic;

namespace Dalsanor.Common.Validation
{
	/// <summary>
	/// Interface for objects that provide a description string (for logging or informational purposes) about themselves.
	/// </summary>
	public interface ISummarizable
	{
		/// <summary>
		/// Creates a nicely formatted summary of a particular data object.
		/// </summary>
		/// <param name="outSummaryList">Indented list of strings for summary object state.</param>
		/// <param name="e">Provides details on the particular severity of the isVaild result.</param>
		void Summary(TreeList<string> outSummaryList, ReportArgs e);
	}

	/// <summary>
	/// Counterpart of ISummarizable: implementers add failures to outErrorList, with ReportArgs
	/// giving the report's severity details.
	/// </summary>
	public interface IValidatable
	{
		/// <summary>
		/// Errors are appended to the caller's tree list rather than returned.
		/// </summary>
		void Validate(TreeList<string> outErrorList, ReportArgs e);
	}
}
