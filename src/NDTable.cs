using System;
using System.Collections.Generic;
using System.Linq;

namespace QUADARIO.Security
{
    /// <summary>
    /// One table of the security database; the table is named as the entity class, its key is Id.
    /// "where" is the text after WHERE, "orderBy" the text after ORDER BY; "@0".."@n" are args.
    /// Every result is read to the end, so the connection is closed when a method returns.
    /// </summary>
    public class NDTable<T> where T : class, new()
    {
        public string TableName
        {
            get { return typeof(T).Name; }
        }

        protected static string Where(string where)
        {
            return string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where;
        }

        public IEnumerable<T> All(string where = null, string orderBy = null, int limit = 0, params object[] args)
        {
            string sql = "SELECT " + (limit > 0 ? "TOP " + limit + " " : "") + "* FROM [" + TableName + "]" + Where(where)
                + (string.IsNullOrWhiteSpace(orderBy) ? "" : " ORDER BY " + orderBy);
            return Query(sql, args);
        }

        /// <summary>
        /// The row with this Id, or null.
        /// </summary>
        public T Single(object id)
        {
            if (id == null)
                return null;
            return Query("SELECT * FROM [" + TableName + "] WHERE [Id] = @0", id).FirstOrDefault();
        }

        /// <summary>
        /// The first row that matches, or null.
        /// </summary>
        public T Single(string where, params object[] args)
        {
            return All(where, null, 1, args).FirstOrDefault();
        }

        public int Count(string where = null, params object[] args)
        {
            return NDContext.Scalar("SELECT COUNT(*) FROM [" + TableName + "]" + Where(where), args);
        }

        /// <summary>
        /// One page (1-based) of the rows that match, in orderBy order (Id when none is given),
        /// and the number of all the rows that match.
        /// </summary>
        public IEnumerable<T> Paged(out int totalRows, string where, string orderBy, int page, int pageSize, params object[] args)
        {
            totalRows = Count(where, args);
            string sql = "SELECT * FROM [" + TableName + "]" + Where(where)
                + " ORDER BY " + (string.IsNullOrWhiteSpace(orderBy) ? "[Id]" : orderBy);
            if (pageSize > 0)
                sql += " OFFSET " + (Math.Max(page, 1) - 1) * pageSize + " ROWS FETCH NEXT " + pageSize + " ROWS ONLY";
            return Query(sql, args);
        }

        /// <summary>
        /// A full SELECT read into T by column name.
        /// </summary>
        public IEnumerable<T> Query(string sql, params object[] args)
        {
            return NDMapper.Read<T>(sql, args);
        }

        public int Insert(T entity)
        {
            return NDMapper.Insert(entity, null, null);
        }
    }
}
