using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper
{
    /// <summary>
    /// Insert, update and delete of one entity by its key, with the table taken from [Table], the
    /// key from [Key] (else Id) and the columns from the simple-typed public properties and fields
    /// that the attributes of DapperAnnotations.cs leave in. Values always go as parameters.
    /// </summary>
    public static class Repo
    {
        public enum Dialect { Firebird }

        private static Dialect _dialect = Dialect.Firebird;

        public static void SetDialect(Dialect dialect)
        {
            _dialect = dialect;
        }

        /// <summary>
        /// Inserts every writable column but the key and returns the key the database gave the new
        /// row.
        /// </summary>
        public static int? Insert<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null)
        {
            var key = GetKey(typeof(T));
            var columnas = GetColumnas(typeof(T)).Where(m => m != key && !Has<IgnoreInsertAttribute>(m)).ToList();
            string sql = $"INSERT INTO {GetTabla(typeof(T))} ({string.Join(", ", columnas.Select(GetNombre))}) VALUES ({string.Join(", ", columnas.Select(m => "@" + m.Name))})";
            sql += _dialect == Dialect.Firebird ? $" RETURNING {GetNombre(key)}" : "";
            return connection.ExecuteScalar<int?>(sql, GetParametros(entity, columnas), transaction);
        }

        /// <summary>
        /// Updates every writable column of the row with the entity's key; returns the rows
        /// affected.
        /// </summary>
        public static int Update<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null)
        {
            var key = GetKey(typeof(T));
            var columnas = GetColumnas(typeof(T)).Where(m => m != key && !Has<IgnoreUpdateAttribute>(m)).ToList();
            string sql = $"UPDATE {GetTabla(typeof(T))} SET {string.Join(", ", columnas.Select(m => GetNombre(m) + " = @" + m.Name))} WHERE {GetNombre(key)} = @{key.Name}";
            columnas.Add(key);
            return connection.Execute(sql, GetParametros(entity, columnas), transaction);
        }

        /// <summary>
        /// Deletes the row with the entity's key; returns the rows affected.
        /// </summary>
        public static int Delete<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null)
        {
            var key = GetKey(typeof(T));
            string sql = $"DELETE FROM {GetTabla(typeof(T))} WHERE {GetNombre(key)} = @{key.Name}";
            return connection.Execute(sql, GetParametros(entity, new List<MemberInfo> { key }), transaction);
        }

        private static string GetTabla(Type type)
        {
            var tabla = type.GetCustomAttribute<TableAttribute>();
            if (tabla == null) return type.Name;
            return string.IsNullOrEmpty(tabla.Schema) ? tabla.Name : tabla.Schema + "." + tabla.Name;
        }

        private static MemberInfo GetKey(Type type)
        {
            var miembros = GetMiembros(type).ToList();
            return miembros.FirstOrDefault(Has<KeyAttribute>)
                ?? miembros.FirstOrDefault(m => string.Equals(m.Name, "Id", StringComparison.OrdinalIgnoreCase))
                ?? throw new Exception($"La entidad {type.Name} no tiene llave");
        }

        private static IEnumerable<MemberInfo> GetMiembros(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && EsSimple(p.PropertyType)).Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => EsSimple(f.FieldType)))
                .Where(m => !Has<NotMappedAttribute>(m));
        }

        /// <summary>
        /// The columns written by insert and update: [Editable(false)] and [ReadOnly(true)] stay
        /// out.
        /// </summary>
        private static IEnumerable<MemberInfo> GetColumnas(Type type)
        {
            return GetMiembros(type).Where(m => m.GetCustomAttribute<EditableAttribute>()?.AllowEdit != false && m.GetCustomAttribute<ReadOnlyAttribute>()?.IsReadOnly != true);
        }

        private static string GetNombre(MemberInfo miembro)
        {
            return miembro.GetCustomAttribute<ColumnAttribute>()?.Name ?? miembro.Name;
        }

        private static bool Has<A>(MemberInfo miembro) where A : Attribute
        {
            return miembro.GetCustomAttribute<A>() != null;
        }

        private static bool EsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static DynamicParameters GetParametros(object entity, IEnumerable<MemberInfo> miembros)
        {
            var parametros = new DynamicParameters();
            foreach (var miembro in miembros)
            {
                object valor = miembro is PropertyInfo p ? p.GetValue(entity) : ((FieldInfo)miembro).GetValue(entity);
                // Enums are stored as their number.
                if (valor is Enum) valor = Convert.ChangeType(valor, Enum.GetUnderlyingType(valor.GetType()));
                parametros.Add(miembro.Name, valor);
            }
            return parametros;
        }
    }
}
