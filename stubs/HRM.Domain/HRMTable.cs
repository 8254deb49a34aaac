// Stands in for the table objects of the HRM system's data library (HRMContext.ChucVus, .BoPhans, ...):
// reads rows of one table and maps them to T by column name, case-insensitively.
// "@0", "@1", ... in the SQL text are the args; Guid args are sent as their text, as the keys are stored.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Reflection;

namespace HRM.Domain
{
    public class HRMTable<T> where T : new()
    {
        public HRMTable(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }

        public IEnumerable<T> All(string where = null, string orderBy = null, params object[] args)
        {
            string sql = "SELECT * FROM " + TableName;
            if (!string.IsNullOrWhiteSpace(where))
            {
                sql += " WHERE " + where;
            }
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                sql += " ORDER BY " + orderBy;
            }
            return Query(sql, args);
        }

        public T Single(string where, params object[] args)
        {
            foreach (T item in All(where, null, args))
            {
                return item;
            }
            return default(T);
        }

        public IEnumerable<T> Query(string sql, params object[] args)
        {
            List<T> result = new List<T>();
            using (DbConnection connection = HRMContext.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (args != null)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@" + i;
                        parameter.Value = ToDbValue(args[i]);
                        command.Parameters.Add(parameter);
                    }
                }
                using (DbDataReader reader = command.ExecuteReader())
                {
                    PropertyInfo[] properties = new PropertyInfo[reader.FieldCount];
                    for (int j = 0; j < reader.FieldCount; j++)
                    {
                        properties[j] = typeof(T).GetProperty(reader.GetName(j), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    }
                    while (reader.Read())
                    {
                        T item = new T();
                        for (int j = 0; j < properties.Length; j++)
                        {
                            if (properties[j] != null && properties[j].CanWrite)
                            {
                                properties[j].SetValue(item, ConvertValue(reader.GetValue(j), properties[j].PropertyType));
                            }
                        }
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        private static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Guid)
            {
                return ((Guid)value).ToString();
            }
            return value;
        }

        private static object ConvertValue(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return target == type && type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(Guid))
            {
                byte[] bytes = value as byte[];
                if (bytes != null && bytes.Length == 16)
                {
                    return new Guid(bytes);
                }
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return type == target ? (object)Guid.Empty : null;
                }
                return Guid.Parse(text);
            }
            if (target == typeof(DateTime) && value is string)
            {
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            }
            if (target == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
