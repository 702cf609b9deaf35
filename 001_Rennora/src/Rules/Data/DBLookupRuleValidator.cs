/*
 * Validates a DBLookupRule by running its SQL as a scalar count on the assigned connection, and
 * reports the rule's message when the count is zero or less. Parameter values come from attributes
 * of the validated object. The AttributeNotFound event is a fallback that can supply another
 * object. Connection must be set before validating, and Transaction, when set, is attached to the
 * command.
 */
using System;
using System.Data;
using Rennora.Data;
using Rennora.Data.Mapping;
using Rennora.Utility.Collections;

namespace Rennora.Rules.Data {
	#region DBLookupRuleValidator
	public sealed class DBLookupRuleValidator : IRuleValidator {
		#region Properties
		IDbConnection connection;
		public IDbConnection Connection {
			get { return this.connection; }
			set { this.connection = value; }
		}
		IDbTransaction transaction;
		public IDbTransaction Transaction {
			get { return this.transaction; }
			set { this.transaction = value; }
		}
		#endregion
		#region Events
		public event MapParameterFromAttributeEventHandler AttributeNotFound;

		/// <summary>
		/// Returns false when no handler is attached. A handler may replace o through the ref
		/// parameter, and its return value decides whether mapping is retried.
		/// </summary>
		private bool OnAttributeNotFound(string name, ref object o) {
			bool result = false;
			if (this.AttributeNotFound != null) {
				result = this.AttributeNotFound(this, name, ref o);
			}
			return result;
		}
		#endregion
		#region IRuleValidator Members

		CodeLookupCollection IRuleValidator.GetLookupValues(RuleBase rule, object o) {
			throw new Exception("The method or operation is not implemented.");
		}

		object IRuleValidator.GetLookup(RuleBase rule, object o) {
			throw new Exception("The method or operation is not implemented.");
		}

		RuleResultCollection IRuleValidator.Validate(RuleBase rule, object o) {
			RuleResultCollection results;
			if (rule is DBLookupRule) {
				results = this._Validate((DBLookupRule)rule, o);
			} else {
				throw new DBLookupRuleException(
					string.Format("Unexpected rule type {0} supplied to {1}.", rule.GetType(),	this.GetType())
					);
			}
			return results;
		}

		#endregion
		#region Protected Methods
		private RuleResultCollection _Validate(DBLookupRule rule, object o) {
			RuleResultCollection results = new RuleResultCollection();
			// The SQL is first rendered with the @ prefix and then rewritten by the provider's
			// builder; parameters then take the builder's own prefix.
			IDbStatementBuilder builder = ProviderFactory.CreateStatementBuilder(this.connection);
			IDbCommand command = this.CreateCommand(rule, "@");
			command.Transaction = this.Transaction;
			command.CommandText = builder.ParseStatement(command.CommandText);
			this.MapParametersFromAttributes(command, rule, o,	builder.ParamPrefix);
			// Only a connection this call opened is closed afterwards, so a connection the caller
			// opened stays open.
			bool previouslyOpened = this.connection.State == ConnectionState.Open;
			if (! previouslyOpened) {
				this.connection.Open();
			}
			try {
				// A null scalar converts to 0 and fails the rule. A count of 1 or more passes and
				// leaves the result collection empty.
				int cnt = System.Convert.ToInt32(command.ExecuteScalar());
				if (cnt <= 0) {
					RuleResult rr = new RuleResult();
					rr.RuleResultType = rule.RuleResultType;
					rr.Message = rule.Message;
					results.Add(rr);
				}
			} finally {
				command.Dispose();
				if (!previouslyOpened) {
					this.connection.Close();
				}
			}			
			return results;
		}

		private IDbCommand CreateCommand(DBLookupRule rule, string paramPrefix) {
			IDbCommand command = ProviderFactory.CreateCommand(this.connection);
			command.CommandType = CommandType.Text;
			command.CommandText = rule.ParseSql(paramPrefix);
			return command;
		}

		private void MapParametersFromAttributes (IDbCommand command, DBLookupRule rule, object o, string paramPrefix)	{
			// Clears earlier parameters, then adds one per name in rule order. If neither the
			// object nor the event handler supplies a value, DBLookupRuleException is thrown.
			command.Parameters.Clear();
			foreach (string paramName in rule.ParameterNames) {
				IDbDataParameter parameter = command.CreateParameter();
				if (! DBParameterAttributeMapper.MapAttributeToParameter(o, paramName, parameter, paramPrefix)) {
					object context = o;
					if (this.OnAttributeNotFound(paramName, ref context)) {
						DBParameterAttributeMapper.MapAttributeToParameter(context, paramName, parameter, paramPrefix);
					} else {
						throw new DBLookupRuleException(string.Format("Unable to locate required attribute '{0}'", paramName));
					}
				}
				command.Parameters.Add(parameter);
			}
		}
		#endregion
	}
	#endregion
}
