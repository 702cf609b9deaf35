using Rennora.Utility.Collections;

namespace Rennora.Rules {
	#region IRuleValidator
	/// <summary>
	/// Checks an object against a rule and supplies the values the rule allows.
	/// </summary>
	public interface IRuleValidator {
		RuleResultCollection Validate(RuleBase rule, object o);
		CodeLookupCollection GetLookupValues(RuleBase rule, object o);
		object GetLookup(RuleBase rule, object o);
	}
	#endregion
}
