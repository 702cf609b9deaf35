using System.Data;

namespace Rennora.Data
{
	/// <summary>
	/// Runs commands on a connection that may be closed: a closed connection is opened for the
	/// call and left closed again, an open one is left open.
	/// </summary>
	public static class DataTools
	{
		public static int ExecuteNonQuery(IDbCommand command)
		{
			bool previouslyOpened = command.Connection.State == ConnectionState.Open;
			if (!previouslyOpened)
			{
				command.Connection.Open();
			}
			try
			{
				return command.ExecuteNonQuery();
			}
			finally
			{
				if (!previouslyOpened)
				{
					command.Connection.Close();
				}
			}
		}

		/// <summary>
		/// A connection opened here is closed when the reader is closed.
		/// </summary>
		public static IDataReader ExecuteReader(IDbCommand command)
		{
			if (command.Connection.State == ConnectionState.Open)
			{
				return command.ExecuteReader();
			}
			command.Connection.Open();
			try
			{
				return command.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				command.Connection.Close();
				throw;
			}
		}

		/// <summary>
		/// Adds an input parameter and returns it so the caller can set its value.
		/// </summary>
		public static IDbDataParameter AddDbParameter(IDbCommand command, string name, DbType type)
		{
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = type;
			command.Parameters.Add(parameter);
			return parameter;
		}
	}
}
