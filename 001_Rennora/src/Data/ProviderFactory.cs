/*
 * Chooses provider helpers by the connection's runtime type, and only SqlConnection gets a
 * statement builder.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Rennora.Data
{
	/// <summary>
	/// Provider-specific helpers chosen by the type of the connection.
	/// </summary>
	public static class ProviderFactory
	{
		public static IDbStatementBuilder CreateStatementBuilder(IDbConnection connection)
		{
			if (connection is SqlConnection)
			{
				return new SqlStatementBuilder();
			}
			// Every other connection type ends here; a null connection throws
			// NullReferenceException from GetType instead.
			throw new NotSupportedException(string.Format("No statement builder for {0}.", connection.GetType()));
		}

		public static IDbCommand CreateCommand(IDbConnection connection)
		{
			return connection.CreateCommand();
		}
	}
}
