// SQL Server stand-in: the contract between the TDS front end (TdsServer) and the SQL engine
// (Engine, over SQLite). Part of a plain test stand-in for SQL Server; see the README.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>The SQL Server types that results and parameters carry.</summary>
    public enum SqlType { Int, BigInt, SmallInt, TinyInt, Bit, Float, Decimal, NVarChar, VarBinary, DateTime, DateTime2, UniqueIdentifier }

    public sealed class Column
    {
        public string Name;
        public SqlType Type;
        public Column(string name, SqlType type) { Name = name; Type = type; }
    }

    /// <summary>What a batch or procedure sends back, in order.</summary>
    public abstract class Output { }

    /// <summary>A result set. Values are int, long, short, byte, bool, double, decimal, string,
    /// byte[], DateTime, Guid or DBNull.Value, as the column's type says.</summary>
    public sealed class ResultSet : Output
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>The end of one statement; RowCount is set for statements that count rows.</summary>
    public sealed class StatementDone : Output
    {
        public int? RowCount;
        public StatementDone(int? rowCount) { RowCount = rowCount; }
    }

    /// <summary>A message: Class 0-10 is an INFO (PRINT), above 10 an ERROR.</summary>
    public sealed class Message : Output
    {
        public int Number;
        public byte State = 1;
        public byte Class;
        public string Text;
        public int Line = 1;
        public string Procedure = "";
        public bool IsError { get { return Class > 10; } }
    }

    /// <summary>The return status of a procedure call.</summary>
    public sealed class ReturnStatus : Output
    {
        public int Value;
        public ReturnStatus(int value) { Value = value; }
    }

    public sealed class Parameter
    {
        /// <summary>With its leading @.</summary>
        public string Name;
        public SqlType Type;
        public object Value;
    }

    /// <summary>Thrown by Login: Number is 18456 (bad login) or 4060 (no such database).</summary>
    public sealed class LoginFailedException : Exception
    {
        public int Number;
        public LoginFailedException(int number, string message) : base(message) { Number = number; }
    }

    public interface ISession
    {
        /// <summary>The current database's name.</summary>
        string Database { get; }
    }

    public interface IEngine
    {
        /// <summary>Checks the login; a null or empty database means master.</summary>
        ISession Login(string user, string password, string database);

        /// <summary>A SQL batch; parameters come from sp_executesql (empty for a plain batch).</summary>
        IEnumerable<Output> ExecuteBatch(ISession session, string sql, IList<Parameter> parameters);

        /// <summary>A procedure called by name (CommandType.StoredProcedure).</summary>
        IEnumerable<Output> ExecuteProcedure(ISession session, string name, IList<Parameter> parameters);
    }
}
