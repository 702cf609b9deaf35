namespace Rennora.Data {
	/// <summary>
	/// How the text value of a Criteria is to be read.
	/// </summary>
	public enum ParseAs {
		String
	}
}
