/*
 * Checks database lookup rules against the seeded database of the SeededStandIn collection
 * fixture. A rule's SQL names parameters in braces; the validator binds each to the property whose
 * DBParameter attribute carries that name, runs the count, and yields one result with the rule's
 * message and type when no row matches. Names no property carries go to the AttributeNotFound
 * handler, and conditions match on the same mapped names.
 */
using System.Data;
using System.Data.SqlClient;
using Rennora.Data.Mapping;
using Rennora.Rules;
using Rennora.Rules.Data;
using Tests.DbUpgradeTools;
using Xunit;

namespace Tests.Rennora
{
    /// <summary>
    /// Sharing the collection gives its test classes one fixture instance and runs them one at a
    /// time.
    /// </summary>
    [Collection("SeededStandIn")]
    public class RulesTests
    {
        class Component
        {
            /// <summary>
            /// Mapped as Version though the property is Number: the rule's {Version} binds here,
            /// while a condition naming Number finds nothing.
            /// </summary>
            [DBParameter("Version", DbType.String, 50, ParameterDirection.Input)] public string Number { get; set; }
            [DBParameter("Type", DbType.String, 50, ParameterDirection.Input)] public string Type { get; set; }
        }

        class Identity
        {
            [DBParameter("Identifier", DbType.String, 128, ParameterDirection.Input)] public string Name { get; set; }
        }

        readonly SeededStandIn f;
        public RulesTests(SeededStandIn f) { this.f = f; }

        [Fact]
        public void L10_LookupRule_FailsWhenTheMappedValuesCountNoRow()
        {
            var rule = new DBLookupRule("SELECT COUNT(*) FROM TM_COMPONENT_VERSION WHERE CVE_VERSION_NUMBER = {Version} AND CVE_TYPE = {Type}")
                { Message = "Unknown version", RuleResultType = RuleResultType.Warning };
            using (var connection = new SqlConnection(f.ConnectionString("Raldaro")))
            {
                IRuleValidator validator = new DBLookupRuleValidator { Connection = connection };
                Assert.Empty(validator.Validate(rule, new Component { Number = "5.0.0.0", Type = "Database" }));
                var result = Assert.Single(validator.Validate(rule, new Component { Number = "4.0.0.0", Type = "Database" }));
                Assert.Equal(RuleResultType.Warning, result.RuleResultType);
                Assert.Equal("Unknown version", result.Message);
                // The validator hands the connection back closed, as it was given.
                Assert.Equal(ConnectionState.Closed, connection.State);
            }
        }

        [Fact]
        public void L10_UnmappedParameter_ComesFromTheHandlerOrThrows()
        {
            // Component maps Type but nothing to Identifier, so without a handler Validate throws.
            var rule = new DBLookupRule("SELECT COUNT(*) FROM TM_COMPONENT_VERSION WHERE CVE_IDENTIFIER = {Identifier} AND CVE_TYPE = {Type}");
            var component = new Component { Number = "5.0.0.0", Type = "Database" };
            using (var connection = new SqlConnection(f.ConnectionString("Raldaro")))
            {
                var validator = new DBLookupRuleValidator { Connection = connection };
                Assert.Throws<DBLookupRuleException>(() => ((IRuleValidator)validator).Validate(rule, component));
                // The handler gets the missing name and swaps in an Identity whose Name maps to
                // Identifier; with that object the lookup runs and finds a row.
                validator.AttributeNotFound += (object sender, string name, ref object o) => { o = new Identity { Name = "Raldaro" }; return true; };
                Assert.Empty(((IRuleValidator)validator).Validate(rule, component));
            }
        }

        [Fact]
        public void L10_Conditions_HoldWhenEveryMappedValueIsEqual()
        {
            var evaluator = new DBLookupRuleConditionEvaluator();
            var component = new Component { Number = "5.0.0.0", Type = "Database" };
            RuleCondition version = new RuleCondition { PropertyName = "Version", Value = "5.0.0.0" };
            Assert.True(evaluator.Evaluate(new RuleConditionCollection { version, new RuleCondition { PropertyName = "Type", Value = "Database" } }, component));
            Assert.False(evaluator.Evaluate(new RuleConditionCollection { version, new RuleCondition { PropertyName = "Type", Value = "Table" } }, component));
            Assert.False(evaluator.Evaluate(new RuleCondition { PropertyName = "Number", Value = "5.0.0.0" }, component));
            // An empty collection holds, as there is no condition to fail.
            Assert.True(evaluator.Evaluate(new RuleConditionCollection(), component));
        }
    }
}
