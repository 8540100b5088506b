// Stand-in for the CRUD framework's Dapper repository (CRUD.Core.Implementations): SQL on PostgreSQL
// through Dapper, with column names and value conversions taken from the entity's EF mapping.
using System.Data;
using System.Text;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Conditions;
using CRUD.Core.Settings;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Newtonsoft.Json.Linq;
using Npgsql;
using SAL.Abstractions;

namespace CRUD.Core.Implementations
{
    public static class ConnectionStrings
    {
        public static string WithErrorDetail(this string connection)
        {
            return new NpgsqlConnectionStringBuilder(connection) { IncludeErrorDetail = true }.ConnectionString;
        }
    }

    public abstract class BaseCRUDDapperSimpleRepository<TEntity, TKey> : ICRUDDapperSimpleRepository<JObject, TEntity, TKey>
        where TEntity : class, IEntity<TKey>, new()
    {
        /// <summary>
        /// One mapped property: its CLR property, column, EF value converter and store type.
        /// </summary>
        private sealed record Column(System.Reflection.PropertyInfo Property, string Name, Func<object, object> ToStore, Func<object, object> FromStore, string StoreType)
        {
            public string Quoted => Quote(Name);
        }

        protected readonly ModelConfig Config;
        private (Column[] All, Column Key)? _mapping;

        protected BaseCRUDDapperSimpleRepository(ModelConfig config)
        {
            Config = config;
        }

        public abstract NpgsqlConnection CreateConnection();
        public abstract DbContext CreateContext();
        protected abstract TEntity CreateEntity(JObject model);
        protected abstract TEntity UpdateEntity(JObject model, TEntity entity);
        protected abstract TEntity[] UpdateEntities(JObject[] models, TEntity[] entities);
        protected abstract JObject ToModel(TEntity entity, string[] returnProperties);

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private string Table => string.Join(".", Config.Table.Split('.').Select(Quote));

        /// <summary>
        /// The entity's mapped columns and its key column, read once from the EF model.
        /// </summary>
        private (Column[] All, Column Key) Mapping => _mapping ??= Map();

        private Column[] Columns => Mapping.All;

        private Column Key => Mapping.Key;

        private (Column[], Column) Map()
        {
            using var context = CreateContext();
            var entityType = context.Model.FindEntityType(typeof(TEntity));
            var columns = entityType.GetProperties().Select(p =>
            {
                var mapping = p.GetRelationalTypeMapping();
                var converter = mapping.Converter;
                return new Column(p.PropertyInfo, p.GetColumnName(),
                    converter == null ? v => v : converter.ConvertToProvider,
                    converter == null ? v => v : converter.ConvertFromProvider,
                    mapping.StoreType);
            }).ToArray();
            return (columns, columns.Single(c => c.Property.Name == entityType.FindPrimaryKey().Properties[0].Name));
        }

        private Column ColumnOf(string field)
        {
            return Columns.FirstOrDefault(c => c.Property.Name == field)
                ?? Columns.FirstOrDefault(c => string.Equals(c.Property.Name, field, StringComparison.OrdinalIgnoreCase))
                ?? throw new SALCommandException("UnknownField", $"У модели '{Config.Name}' нет поля '{field}'");
        }

        private TEntity Read(IDictionary<string, object> row)
        {
            var entity = new TEntity();
            foreach (var column in Columns)
            {
                var value = row[column.Name];
                column.Property.SetValue(entity, value == null ? null : column.FromStore(value));
            }
            return entity;
        }

        /// <summary>
        /// Converts a JSON value to the column's CLR type and then to the stored form.
        /// </summary>
        private static object Store(Column column, JToken value)
        {
            if (value == null || value.Type == JTokenType.Null) return null;
            var clr = value.ToObject(column.Property.PropertyType);
            return clr == null ? null : column.ToStore(clr);
        }

        /// <summary>
        /// Adds a value as a parameter cast to the column's store type, and returns its SQL text.
        /// </summary>
        private static string Parameter(DynamicParameters parameters, Column column, object value)
        {
            var name = "p" + parameters.ParameterNames.Count();
            parameters.Add(name, value);
            return $"CAST(@{name} AS {column.StoreType})";
        }

        private async Task<TEntity[]> SelectAsync(string where, DynamicParameters parameters, string tail = "")
        {
            await using var connection = CreateConnection();
            var rows = await connection.QueryAsync($"SELECT * FROM {Table}{(where == null ? "" : " WHERE " + where)}{tail}", parameters);
            return rows.Select(r => Read((IDictionary<string, object>)r)).ToArray();
        }

        private async Task<TEntity> InsertAsync(IDbConnection connection, IDbTransaction transaction, TEntity entity)
        {
            var parameters = new DynamicParameters();
            var columns = Columns.Where(c => c != Key).ToArray();
            var values = columns.Select(c =>
            {
                var value = c.Property.GetValue(entity);
                return Parameter(parameters, c, value == null ? null : c.ToStore(value));
            }).ToArray();
            var row = await connection.QuerySingleAsync(
                $"INSERT INTO {Table} ({string.Join(", ", columns.Select(c => c.Quoted))}) VALUES ({string.Join(", ", values)}) RETURNING *",
                parameters, transaction);
            return Read((IDictionary<string, object>)row);
        }

        private async Task StoreAsync(IDbConnection connection, IDbTransaction transaction, TEntity entity)
        {
            var parameters = new DynamicParameters();
            var sets = Columns.Where(c => c != Key).Select(c =>
            {
                var value = c.Property.GetValue(entity);
                return c.Quoted + " = " + Parameter(parameters, c, value == null ? null : c.ToStore(value));
            }).ToArray();
            parameters.Add("key", Key.ToStore(entity.Id));
            await connection.ExecuteAsync($"UPDATE {Table} SET {string.Join(", ", sets)} WHERE {Key.Quoted} = @key", parameters, transaction);
        }

        /// <summary>
        /// Builds the WHERE text of a condition group; an empty group is TRUE.
        /// </summary>
        private string Where(ConditionGroup group, DynamicParameters parameters)
        {
            if (group?.Conditions == null || group.Conditions.Count == 0) return "TRUE";
            return "(" + string.Join(group.Operator == ConditionOperator.Or ? " OR " : " AND ", group.Conditions.Select(c =>
            {
                if (c.ContainsKey("Conditions")) return Where(c.ToObject<ConditionGroup>(), parameters);
                var leaf = c.ToObject<Condition>();
                var column = ColumnOf(leaf.Field);
                if (leaf.Operator == CompareOperator.Like)
                {
                    var text = ((string)leaf.Value ?? "").Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
                    var name = "p" + parameters.ParameterNames.Count();
                    parameters.Add(name, "%" + text + "%");
                    return $"CAST({column.Quoted} AS text) ILIKE @{name}";
                }
                var value = Store(column, leaf.Value);
                return value == null ? column.Quoted + " IS NULL" : column.Quoted + " = " + Parameter(parameters, column, value);
            })) + ")";
        }

        private string Order(OrderBy orderBy)
        {
            var column = string.IsNullOrEmpty(orderBy?.Field) ? Key : ColumnOf(orderBy.Field);
            return $" ORDER BY {column.Quoted}{(orderBy?.Desc == true ? " DESC" : "")}";
        }

        public async Task<JObject> AddAsync(JObject model, string[] returnProperties)
        {
            await using var connection = CreateConnection();
            return ToModel(await InsertAsync(connection, null, CreateEntity(model)), returnProperties);
        }

        public async Task<JObject[]> AddListAsync(JObject[] models, string[] returnProperties)
        {
            await using var connection = CreateConnection();
            await connection.OpenAsync();
            await using var transaction = await connection.BeginTransactionAsync();
            var added = new List<JObject>();
            foreach (var model in models)
                added.Add(ToModel(await InsertAsync(connection, transaction, CreateEntity(model)), returnProperties));
            await transaction.CommitAsync();
            return added.ToArray();
        }

        public async Task<JObject> GetAsync(TKey id, string[] returnProperties)
        {
            var parameters = new DynamicParameters();
            parameters.Add("key", id);
            var entity = (await SelectAsync($"{Key.Quoted} = @key", parameters)).FirstOrDefault();
            return entity == null ? null : ToModel(entity, returnProperties);
        }

        public async Task<JObject[]> GetAllAsync(string[] returnProperties)
        {
            return (await SelectAsync(null, null, Order(null))).Select(e => ToModel(e, returnProperties)).ToArray();
        }

        public async Task<JObject[]> GetAllAsync(int limit, string[] returnProperties)
        {
            var parameters = new DynamicParameters();
            parameters.Add("limit", limit);
            return (await SelectAsync(null, parameters, Order(null) + " LIMIT @limit")).Select(e => ToModel(e, returnProperties)).ToArray();
        }

        private async Task<TEntity[]> LoadAsync(TKey[] ids)
        {
            var parameters = new DynamicParameters();
            parameters.Add("keys", ids);
            return await SelectAsync($"{Key.Quoted} = ANY(@keys)", parameters, Order(null));
        }

        public async Task<JObject[]> GetListAsync(TKey[] ids, string[] returnProperties)
        {
            return (await LoadAsync(ids)).Select(e => ToModel(e, returnProperties)).ToArray();
        }

        public async Task<JObject> UpdateAsync(TKey id, JObject model, string[] returnProperties)
        {
            var entity = (await LoadAsync([id])).FirstOrDefault();
            if (entity == null) return null;
            entity = UpdateEntity(model, entity);
            await using var connection = CreateConnection();
            await StoreAsync(connection, null, entity);
            return ToModel(entity, returnProperties);
        }

        public async Task<JObject[]> UpdateListAsync(TKey[] ids, JObject[] models, string[] returnProperties)
        {
            var entities = UpdateEntities(models, await LoadAsync(ids));
            await using var connection = CreateConnection();
            await connection.OpenAsync();
            await using var transaction = await connection.BeginTransactionAsync();
            foreach (var entity in entities)
                await StoreAsync(connection, transaction, entity);
            await transaction.CommitAsync();
            return entities.Select(e => ToModel(e, returnProperties)).ToArray();
        }

        public async Task DeleteAsync(TKey id)
        {
            await DeleteListAsync([id]);
        }

        public async Task DeleteListAsync(TKey[] ids)
        {
            await using var connection = CreateConnection();
            await connection.ExecuteAsync($"DELETE FROM {Table} WHERE {Key.Quoted} = ANY(@keys)", new { keys = ids });
        }

        public async Task DeleteAllAsync()
        {
            await using var connection = CreateConnection();
            await connection.ExecuteAsync($"DELETE FROM {Table}");
        }

        public async Task<(JObject[], long)> QueryFilterAsync(ConditionGroup queryFilter, OrderBy orderBy, int limit, int offset, string[] returnProperties)
        {
            var parameters = new DynamicParameters();
            var where = Where(queryFilter, parameters);
            await using var connection = CreateConnection();
            var total = await connection.ExecuteScalarAsync<long>($"SELECT COUNT(*) FROM {Table} WHERE {where}", parameters);
            parameters.Add("limit", limit);
            parameters.Add("offset", offset);
            var page = await SelectAsync(where, parameters, Order(orderBy) + " LIMIT @limit OFFSET @offset");
            return (page.Select(e => ToModel(e, returnProperties)).ToArray(), total);
        }

        public async Task<JObject> QueryFilterFirstAsync(ConditionGroup queryFilter, OrderBy orderBy, bool @default, string[] returnProperties)
        {
            var parameters = new DynamicParameters();
            var where = Where(queryFilter, parameters);
            var entity = (await SelectAsync(where, parameters, Order(orderBy) + " LIMIT 1")).FirstOrDefault();
            return entity == null && !@default ? null : ToModel(entity ?? new TEntity(), returnProperties);
        }

        public async Task<JObject> QueryFilterSingleAsync(ConditionGroup queryFilter, bool @default, string[] returnProperties)
        {
            var parameters = new DynamicParameters();
            var where = Where(queryFilter, parameters);
            var entities = await SelectAsync(where, parameters, Order(null) + " LIMIT 2");
            if (entities.Length > 1)
                throw new SALCommandException("NotSingle", $"Фильтру модели '{Config.Name}' отвечает больше одной записи");
            return entities.Length == 0 && !@default ? null : ToModel(entities.FirstOrDefault() ?? new TEntity(), returnProperties);
        }

        public async Task<JObject[]> QuerySqlAsync(string query, string[] returnProperties)
        {
            await using var connection = CreateConnection();
            var rows = await connection.QueryAsync(query);
            return rows.Select(r => ToModel(Read((IDictionary<string, object>)r), returnProperties)).ToArray();
        }
    }
}
