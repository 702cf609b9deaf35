/*
 * Holds a property name and an expected value as plain data. RuleConditionCollection, a List of
 * them, is what IRuleConditionEvaluator takes to check several conditions in one call.
 */
using System.Collections.Generic;

namespace Rennora.Rules {
	#region RuleCondition
	/// <summary>
	/// Holds when the object's PropertyName equals Value.
	/// </summary>
	public class RuleCondition {
		string propertyName;
		public string PropertyName {
			get { return this.propertyName; }
			set { this.propertyName = value; }
		}
		object value;
		public object Value {
			get { return this.value; }
			set { this.value = value; }
		}
	}
	#endregion
	#region RuleConditionCollection
	public class RuleConditionCollection : List<RuleCondition> {
	}
	#endregion
}
