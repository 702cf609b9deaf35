namespace Rennora.Rules {
	#region RuleBase
	/// <summary>
	/// Base of every rule: a failing rule yields a result of RuleResultType with Message.
	/// </summary>
	public abstract class RuleBase {
		string message;
		public string Message {
			get { return this.message; }
			set { this.message = value; }
		}
		RuleResultType ruleResultType;
		public RuleResultType RuleResultType {
			get { return this.ruleResultType; }
			set { this.ruleResultType = value; }
		}
	}
	#endregion
}
