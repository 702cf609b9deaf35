namespace Rennora.Data
{
	/// <summary>
	/// System.Data.SqlClient names parameters with "@", so statements pass through unchanged.
	/// </summary>
	public class SqlStatementBuilder : IDbStatementBuilder
	{
		public string ParamPrefix
		{
			get { return "@"; }
		}

		public string ParseStatement(string statement)
		{
			return statement;
		}
	}
}
