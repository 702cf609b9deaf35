/*
 * Keeps the name of the active database connection in the signed-in user's profile. Reads fall
 * back to a fixed default name when no user exists or nothing usable is stored.
 */
using System;
using Rennora.Security;

namespace Rennora.Data
{
	/// <summary>
	/// Database connection string manager
	/// </summary>
	public class ConnectionManager
	{
		private const string CurrentConnectionNameRef = "CurrentConnectionName";

		public static string CurrentConnectionName
		{
			get
			{
				return GetCurrentConnectionName();
			}
			set
			{
				SetCurrentConnectionName(value);
			}
		}

		private static void SetCurrentConnectionName(String value)
		{
			// With no current user the value is discarded, so later reads keep returning the
			// default.
			if (CurrentUser.Exists) {
				CurrentUser.Principal.Profile[CurrentConnectionNameRef] = value;
			}
		}

		private static String GetCurrentConnectionName()
		{
			String connectionName = String.Empty;
			if (CurrentUser.Exists) {
				// A non-string profile value becomes null through the as cast and, like an empty
				// one, yields the default.
				connectionName = CurrentUser.Principal.Profile[CurrentConnectionNameRef] as String;
			}
			if (!String.IsNullOrEmpty(connectionName)) {
				return connectionName;
			}
			return @"solnovexDB";
		}

	}
}
