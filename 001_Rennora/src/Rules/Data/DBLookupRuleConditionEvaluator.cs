/*
 * Checks rule conditions against an object's properties found through DBParameterAttributeMapper,
 * and combines several conditions with AND.
 */
using System;
using System.Reflection;
using Rennora.Data.Mapping;

namespace Rennora.Rules.Data {
	#region DBLookupRuleConditionEvaluator
	public class DBLookupRuleConditionEvaluator : IRuleConditionEvaluator
	{
		public DBLookupRuleConditionEvaluator() {}
		public bool Evaluate(RuleCondition condition, object o) {
			bool result = false;
			DBParameterAttribute attr;
			PropertyInfo pi;
			if (DBParameterAttributeMapper.GetAttribute(o, condition.PropertyName, out attr, out pi)) {
				// Equals on the condition's value also compares the boxed type, so an int 5 does
				// not match a long 5. A property that is not found yields false.
				result = condition.Value.Equals(pi.GetValue(o, null));
			}
			return result;
		}
		public bool Evaluate(RuleConditionCollection conditions, object o) {
			bool ret = true;
			bool first = true;
			// An empty collection returns true. Once a condition fails, && skips the rest, so
			// [true, false, true] gives false after two checks.
			foreach (RuleCondition cond in conditions) {
				if (first) {
					ret = this.Evaluate(cond, o);
					first = false;
				} else {
					ret = ret && this.Evaluate(cond, o);
				}
			}
			return ret;
		}
	}
	#endregion
}
