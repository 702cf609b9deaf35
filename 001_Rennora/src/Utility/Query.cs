/*
 * Obsolete query model: Query holds a system name, a criteria collection and a typed list of
 * further criteria collections, and produces SQL through a SqlGenerator.
 */
using System;
using Rennora.Data;
using Rennora.Utility.Collections;

namespace Rennora.Utility
{
    [Obsolete("Use Rennora.Data.CriteriaCollection")]
    public class OrCriteriaCollection : BaseCollection
    {
        public CriteriaCollection this[int index]
        {
            get
            {
                return (CriteriaCollection) InternalArray[index];
            }
        }

        public void Add(CriteriaCollection criteriaCollection)
        {
            base.Add(criteriaCollection);
        }
    }

    [Obsolete("Use Rennora.Data.CriteriaCollection")]
    public class Query
    {
        public Query()
        {
        }


        public string GenerateSQL(SqlGenerator sqlGenerator)
        {
            // The generator reads the query from QueryToParse, so this assignment must precede
            // reading QuerySql, and it stays set afterwards.
            sqlGenerator.QueryToParse = this;
            return sqlGenerator.QuerySql;
        }

        public string System;
        public CriteriaCollection Criteria = new CriteriaCollection();
        public OrCriteriaCollection OrCriteria = new OrCriteriaCollection();
    }
}
