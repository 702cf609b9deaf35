namespace Rennora.Utility.Collections
{
	/// <summary>
	/// Importance of a Message; Information is the default.
	/// </summary>
	public enum Severity
	{
		Information,
		Error
	}
}
