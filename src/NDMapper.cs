using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace QUADARIO.Security
{
    /// <summary>
    /// The work shared by NDContext, NDTable, the entities and NDUnitOfWork: commands with
    /// "@0".."@n" parameters, rows to objects by column name, and the INSERT/UPDATE/DELETE of
    /// an entity (table = class name, key = Id, only the properties that are columns).
    /// </summary>
    internal static class NDMapper
    {
        private static readonly ConcurrentDictionary<string, HashSet<string>> columns = new ConcurrentDictionary<string, HashSet<string>>();
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> properties = new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        public static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql, object[] args)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@" + i;
                    var value = args[i];
                    parameter.Value = value == null ? DBNull.Value : value.GetType().IsEnum ? Convert.ToInt32(value) : value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        /// <summary>
        /// The value of a column, null for DBNull. A stored value that the provider cannot read
        /// as the declared column type is returned as text.
        /// </summary>
        public static object Value(DbDataReader reader, int i)
        {
            try
            {
                var value = reader.GetValue(i);
                return value is DBNull ? null : value;
            }
            catch (FormatException)
            {
                return reader.IsDBNull(i) ? null : reader.GetString(i);
            }
        }

        /// <summary>
        /// Settable public properties by name, case-insensitively.
        /// </summary>
        public static Dictionary<string, PropertyInfo> Properties(Type type)
        {
            return properties.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads every row into a new T; columns with no property of that name are ignored, and
        /// when a name repeats (joins) the first column wins.
        /// </summary>
        public static List<T> Read<T>(DbCommand command) where T : new()
        {
            var list = new List<T>();
            var props = Properties(typeof(T));
            using (var reader = command.ExecuteReader())
            {
                var targets = new PropertyInfo[reader.FieldCount];
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    PropertyInfo p;
                    var name = reader.GetName(i);
                    if (seen.Add(name) && props.TryGetValue(name, out p))
                        targets[i] = p;
                }
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < targets.Length; i++)
                    {
                        if (targets[i] != null)
                            Set(targets[i], item, Value(reader, i));
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        public static List<T> Read<T>(string sql, object[] args) where T : new()
        {
            using (var connection = NDContext.OpenConnection())
            using (var command = Command(connection, null, sql, args))
            {
                return Read<T>(command);
            }
        }

        private static void Set(PropertyInfo property, object target, object value)
        {
            var type = property.PropertyType;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                if (!type.IsValueType || underlying != type)
                    property.SetValue(target, null);
                return;
            }
            try
            {
                property.SetValue(target, ConvertTo(value, underlying));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                // A value of a shape the property cannot take is left out, as an unknown column is.
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type.IsInstanceOfType(value))
                return value;
            var text = value as string;
            if (type == typeof(string))
                return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : Guid.Parse(value.ToString());
            if (type == typeof(bool))
            {
                if (text == null)
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
                long number;
                return long.TryParse(text, out number) ? number != 0 : bool.Parse(text);
            }
            if (type == typeof(DateTime))
                return text != null ? DateTime.Parse(text, CultureInfo.InvariantCulture) : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            if (type.IsEnum)
                return text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The column names of a table, read once from an empty SELECT and cached.
        /// </summary>
        public static HashSet<string> Columns(string table, DbConnection connection, DbTransaction transaction)
        {
            HashSet<string> names;
            if (columns.TryGetValue(table, out names))
                return names;
            names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = Command(connection, transaction, "SELECT * FROM [" + table + "] WHERE 1=0", null))
            using (var reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    names.Add(reader.GetName(i));
            }
            return columns.GetOrAdd(table, names);
        }

        /// <summary>
        /// The entity's properties that are columns of its table, Id excluded, with their values.
        /// </summary>
        private static List<KeyValuePair<string, object>> Values(object entity, HashSet<string> tableColumns)
        {
            return Properties(entity.GetType()).Values
                .Where(p => tableColumns.Contains(p.Name) && !string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase))
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(entity)))
                .ToList();
        }

        private static PropertyInfo Property(object entity, string name)
        {
            PropertyInfo p;
            return Properties(entity.GetType()).TryGetValue(name, out p) ? p : null;
        }

        private static object Key(object entity)
        {
            var id = Property(entity, "Id");
            if (id == null)
                throw new InvalidOperationException(entity.GetType().Name + " has no Id");
            var value = id.GetValue(entity);
            if (value == null)
                throw new InvalidOperationException(entity.GetType().Name + ".Id is null");
            return value;
        }

        /// <summary>
        /// Sets a stamp column (CreatedOn, UpdatedOn) to now: on the entity when it has the
        /// property, else straight into the statement when the table has the column.
        /// </summary>
        private static void Stamp(object entity, List<KeyValuePair<string, object>> values, HashSet<string> tableColumns, string name, bool onlyWhenNull)
        {
            if (!tableColumns.Contains(name))
                return;
            var now = DateTime.Now;
            var property = Property(entity, name);
            int index = values.FindIndex(v => string.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase));
            if (index >= 0 && onlyWhenNull && values[index].Value != null)
                return;
            if (property != null && (property.PropertyType == typeof(DateTime?) || property.PropertyType == typeof(DateTime)))
                property.SetValue(entity, now);
            if (index >= 0)
                values[index] = new KeyValuePair<string, object>(values[index].Key, now);
            else
                values.Add(new KeyValuePair<string, object>(name, now));
        }

        /// <summary>
        /// INSERT of the entity's column properties (never Id); sets and returns the new Id.
        /// </summary>
        public static int Insert(object entity, DbConnection connection, DbTransaction transaction)
        {
            if (connection == null)
            {
                using (var own = NDContext.OpenConnection())
                    return Insert(entity, own, null);
            }
            var table = entity.GetType().Name;
            var tableColumns = Columns(table, connection, transaction);
            var values = Values(entity, tableColumns);
            Stamp(entity, values, tableColumns, "CreatedOn", true);
            string sql = values.Count == 0
                ? "INSERT INTO [" + table + "] DEFAULT VALUES"
                : "INSERT INTO [" + table + "] (" + string.Join(", ", values.Select(v => "[" + v.Key + "]")) + ") VALUES ("
                    + string.Join(", ", values.Select((v, i) => "@" + i)) + ")";
            using (var command = Command(connection, transaction, sql + "; SELECT SCOPE_IDENTITY()", values.Select(v => v.Value).ToArray()))
            {
                int id = Convert.ToInt32(command.ExecuteScalar());
                var key = Property(entity, "Id");
                if (key != null)
                    key.SetValue(entity, id);
                return id;
            }
        }

        /// <summary>
        /// UPDATE of every column property by Id (a null CreatedOn is left out); stamps UpdatedOn
        /// when the table has it.
        /// </summary>
        public static int Update(object entity, DbConnection connection, DbTransaction transaction)
        {
            if (connection == null)
            {
                using (var own = NDContext.OpenConnection())
                    return Update(entity, own, null);
            }
            var table = entity.GetType().Name;
            var tableColumns = Columns(table, connection, transaction);
            var values = Values(entity, tableColumns);
            // An entity mapped from an Api model has no CreatedOn: the stored one stays.
            values.RemoveAll(v => v.Value == null && string.Equals(v.Key, "CreatedOn", StringComparison.OrdinalIgnoreCase));
            Stamp(entity, values, tableColumns, "UpdatedOn", false);
            if (values.Count == 0)
                return 0;
            var args = values.Select(v => v.Value).ToList();
            args.Add(Key(entity));
            string sql = "UPDATE [" + table + "] SET " + string.Join(", ", values.Select((v, i) => "[" + v.Key + "] = @" + i))
                + " WHERE [Id] = @" + values.Count;
            using (var command = Command(connection, transaction, sql, args.ToArray()))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// DELETE of the entity's row by Id.
        /// </summary>
        public static int Delete(object entity, DbConnection connection, DbTransaction transaction)
        {
            if (connection == null)
            {
                using (var own = NDContext.OpenConnection())
                    return Delete(entity, own, null);
            }
            using (var command = Command(connection, transaction, "DELETE FROM [" + entity.GetType().Name + "] WHERE [Id] = @0", new[] { Key(entity) }))
            {
                return command.ExecuteNonQuery();
            }
        }
    }
}
