using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Rennora.Rules.Data {
	#region DBLookupRule
	/// <summary>
	/// A rule that passes when its SQL counts at least one row. Parameters are written as {Name},
	/// where Name is a DBParameterAttribute name on the validated object, for example
	/// "SELECT COUNT(*) FROM Customer WHERE Code = {CustomerCode}".
	/// </summary>
	public class DBLookupRule : RuleBase {
		static readonly Regex ParameterPattern = new Regex(@"\{(\w+)\}");

		public DBLookupRule() {}
		public DBLookupRule(string sql) {
			this.sql = sql;
		}

		string sql;
		public string Sql {
			get { return this.sql; }
			set { this.sql = value; }
		}

		/// <summary>
		/// Each name once, in order of first appearance.
		/// </summary>
		public string[] ParameterNames {
			get {
				List<string> names = new List<string>();
				foreach (Match m in ParameterPattern.Matches(this.sql)) {
					if (!names.Contains(m.Groups[1].Value)) {
						names.Add(m.Groups[1].Value);
					}
				}
				return names.ToArray();
			}
		}

		/// <summary>
		/// Returns the SQL with each {Name} replaced by paramPrefix + Name.
		/// </summary>
		public string ParseSql(string paramPrefix) {
			return ParameterPattern.Replace(this.sql, delegate(Match m) { return paramPrefix + m.Groups[1].Value; });
		}
	}
	#endregion
}
