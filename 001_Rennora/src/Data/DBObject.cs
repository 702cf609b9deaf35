using System.Data;

namespace Rennora.Data
{
	/// <summary>
	/// Base for data access classes: one command on the given connection, reused by every call.
	/// </summary>
	public abstract class DBObject
	{
		private readonly IDbCommand command;

		protected DBObject(IDbConnection connection)
		{
			command = connection.CreateCommand();
		}

		protected IDbCommand Command
		{
			get { return command; }
		}

		/// <summary>
		/// Opens the connection when it is not open, so it stays open across several calls.
		/// </summary>
		protected void ConnectionOpen()
		{
			if (command.Connection.State != ConnectionState.Open)
			{
				command.Connection.Open();
			}
		}

		protected void ConnectionClose()
		{
			if (command.Connection.State != ConnectionState.Closed)
			{
				command.Connection.Close();
			}
		}
	}
}
