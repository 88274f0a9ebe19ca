/*
 * Holds a license state, a customer id and a copy of string parameters. Expiry, host limit,
 * evaluation status and feature flags are derived by looking up named parameters, with permissive
 * defaults when a key is absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Dalsanor.Common;


namespace Configuration.Licensing
{
	public class LicenseInfo
	{
		/// <summary>
		/// A Valid license must have a customer id; the parameters are copied, so later changes to
		/// the caller's dictionary do not reach this instance.
		/// </summary>
		public LicenseInfo(LicenseState state, string customerId = "", Dictionary<string, string> parameters = null)
		{
			if (state == LicenseState.Valid)
				Arg.IsNotNullOrEmpty(customerId, "customerId");

			State = state;
			CustomerId = customerId ?? string.Empty;
			Parameters = parameters != null
				? new Dictionary<string, string>(parameters)
				: new Dictionary<string, string>();
		}


		public LicenseState State { get; private set; }
		public string CustomerId { get; private set; }
		public Dictionary<string, string> Parameters { get; private set; }


		public bool IsLicensedFeature(string feature)
		{
			Arg.IsNotNullOrEmpty(feature, "feature");

			string value;
			// Only the exact text "True" enables a feature; "true" or a missing key counts as off.
			return Parameters.TryGetValue(feature, out value) && (value == bool.TrueString);
		}


		//
		// Properties
		//

		public DateTime ExpirationDate
		{
			get
			{
				string exp_date;
				if (Parameters.TryGetValue("ExpDate", out exp_date))
					return DateTime.ParseExact(exp_date, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

				return DateTime.MaxValue;
			}
		}

		public bool IsValid { get { return State == LicenseState.Valid; } }

		public bool IsExpired { get { return ExpirationDate < DateTime.Today; } }

		public int Hosts
		{
			get
			{
				string hosts_str;
				if (Parameters.TryGetValue("Hosts", out hosts_str))
					return int.Parse(hosts_str);

				return int.MaxValue;
			}
		}

		public bool IsEvaluation { get { return IsLicensedFeature("Limit"); } }
	}
}
