using System;

namespace Dalsanor.Common.Performance
{
	/// <summary>
	/// An object which represents a set of instrumented measure points.
	/// </summary>
	/// <remarks>
	/// You may represent nested measurable sections of code by using more
	/// than one object.  For example,
	/// <code>
	///   using (SystemTrace.Measure("myFunction"))
	///   using (SystemTrace.Measure("myBlock"))
	///   using (SystemTrace.Measure("myOtherFunction"))
	///   {
	///     myFunction
	///     {
	///       myBlock
	///       {
	///         myOtherFunction
	///         {
	///           // ...
	///         }
	///       }
	///     }
	///   }
	/// </code>
	/// </remarks>
	public interface IMeasurement : IDisposable
	{
		/// <summary>
		/// Marks a section of the measured block defined by when this result was
		/// created and when it is destroyed.
		/// </summary>
		/// <param name="blockName">The name of the measured block.</param>
		/// <returns>An object which should be disposed when done measuring the given block.</returns>
		/// <remarks>
		/// Do not use the same <paramref name="blockName"/> more than once in the
		/// same function invocation.
		/// </remarks>
		IDisposable MarkBlockAs(string blockName);

		/// <summary>
		/// Registers a section of the current measurement result that should be
		/// ignored when the measurement is finished.
		/// </summary>
		/// <param name="description">Optional description of the block that you are excluding.</param>
		/// <returns>An object that you must dispose after the block is excluded.</returns>
		/// <remarks>
		/// <para>
		/// For example this method can be used to strip out the time spent showing a
		/// dialog when computing how long an operation took to complete.
		/// </para>
		/// <para>
		/// Do not use this method to strip out time spent in a method or function
		/// that you did not explicitly mark as being measured by calling
		/// <see cref="Trace.Measure"/>.
		/// </para>
		/// </remarks>
		IDisposable IgnoreBlock(string description = null);

		/// <summary>
		/// The total elapsed wall time.
		/// </summary>
		TimeSpan WallTime { get; }

		/// <summary>
		/// The total measured time, excluding meaningless idle time and
		/// ignored blocks (see <see cref="IgnoreBlock" />).
		/// </summary>
		TimeSpan MeasuredTime { get; }
	}
}
