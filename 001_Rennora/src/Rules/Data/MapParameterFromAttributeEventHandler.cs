namespace Rennora.Rules.Data {
	/// <summary>
	/// Asked for a parameter that the validated object does not map; a handler may replace o with
	/// an object that does and returns true.
	/// </summary>
	public delegate bool MapParameterFromAttributeEventHandler(object sender, string name, ref object o);
}
