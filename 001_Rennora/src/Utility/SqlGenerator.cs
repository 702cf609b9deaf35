/*
 * Obsolete base for turning a Query into SQL: subclasses supply join and where parts and override
 * QuerySql, which returns null here.
 */
using System;

namespace Rennora.Utility
{
    [Obsolete("See Rennora.Data.Criteria")]
    public abstract class SqlGenerator
    {
        protected string baseSql;
        public Query QueryToParse;

        protected abstract string GetJoin();
        protected abstract string GetWhere();

        public virtual string QuerySql
        {
            get
            {
                return null;
            }
        }
    }
}
