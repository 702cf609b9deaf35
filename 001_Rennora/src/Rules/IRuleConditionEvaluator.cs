namespace Rennora.Rules {
	#region IRuleConditionEvaluator
	/// <summary>
	/// Decides whether conditions hold for an object.
	/// </summary>
	public interface IRuleConditionEvaluator {
		bool Evaluate(RuleCondition condition, object o);
		bool Evaluate(RuleConditionCollection conditions, object o);
	}
	#endregion
}
