namespace Rennora.Data
{
	/// <summary>
	/// Rewrites SQL written with "@" parameter markers into a provider's own syntax.
	/// </summary>
	public interface IDbStatementBuilder
	{
		string ParamPrefix { get; }

		string ParseStatement(string statement);
	}
}
