using System.Collections.Generic;

namespace Rennora.Rules {
	#region RuleResultType
	public enum RuleResultType {
		Error,
		Warning
	}
	#endregion
	#region RuleResult
	/// <summary>
	/// One failed rule, as reported by a validator.
	/// </summary>
	public class RuleResult {
		RuleResultType ruleResultType;
		public RuleResultType RuleResultType {
			get { return this.ruleResultType; }
			set { this.ruleResultType = value; }
		}
		string message;
		public string Message {
			get { return this.message; }
			set { this.message = value; }
		}
	}
	#endregion
	#region RuleResultCollection
	/// <summary>
	/// Empty when the rule passed.
	/// </summary>
	public class RuleResultCollection : List<RuleResult> {
	}
	#endregion
}
