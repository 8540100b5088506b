// Stand-in for the CRUD framework's contracts (CRUD.Core): model settings, the executor and
// repository interfaces, filter conditions, command schemas and command validation.
using CRUD.Core.Implementations.Conditions;
using CRUD.Core.Settings;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Core.Settings
{
    public class ModelConfig
    {
        public string Name { get; set; }
        public string Table { get; set; }
        public string ServiceType { get; set; }
        public string KeyName { get; set; }
        public string KeyType { get; set; }
        public string Type { get; set; }
        public string Database { get; set; }
        public bool ExternalTable { get; set; }
        /// <summary>
        /// Every model here gets its key from the database on insert.
        /// </summary>
        public bool Identity { get; set; } = true;
        public PropertyConfig[] Properties { get; set; }
        public string[] Handlers { get; set; }
    }
}

namespace CRUD.Core.Definitions
{
    public interface IEntity<TKey>
    {
        TKey Id { get; set; }
    }

    public interface ICRUDCommandExecutor
    {
        Task<JObject> ExecuteAsync(string commandName, JObject command);
    }

    public interface ICRUDServiceManager
    {
        /// <summary>
        /// The executor of a loaded model, or null when the model is not loaded.
        /// </summary>
        ICRUDCommandExecutor GetService(string modelName);
    }

    public interface ICRUDDapperSimpleRepository<TModel, TEntity, TKey>
    {
        Task<TModel> AddAsync(JObject model, string[] returnProperties);
        Task<TModel[]> AddListAsync(JObject[] models, string[] returnProperties);
        Task<TModel> GetAsync(TKey id, string[] returnProperties);
        Task<TModel[]> GetAllAsync(string[] returnProperties);
        Task<TModel[]> GetAllAsync(int limit, string[] returnProperties);
        Task<TModel[]> GetListAsync(TKey[] ids, string[] returnProperties);
        Task<TModel> UpdateAsync(TKey id, JObject model, string[] returnProperties);
        Task<TModel[]> UpdateListAsync(TKey[] ids, JObject[] models, string[] returnProperties);
        Task DeleteAsync(TKey id);
        Task DeleteListAsync(TKey[] ids);
        Task DeleteAllAsync();
        Task<(TModel[], long)> QueryFilterAsync(ConditionGroup queryFilter, OrderBy orderBy, int limit, int offset, string[] returnProperties);
        Task<TModel> QueryFilterFirstAsync(ConditionGroup queryFilter, OrderBy orderBy, bool @default, string[] returnProperties);
        Task<TModel> QueryFilterSingleAsync(ConditionGroup queryFilter, bool @default, string[] returnProperties);
        Task<TModel[]> QuerySqlAsync(string query, string[] returnProperties);
    }
}

namespace CRUD.Core.Implementations.Conditions
{
    public enum ConditionOperator { And, Or }

    public enum CompareOperator { Equal, Like }

    /// <summary>
    /// Each entry of Conditions is a leaf {"Type","Field","Operator","Value"} or a nested group
    /// {"Operator","Conditions"}. An empty group matches everything.
    /// </summary>
    public class ConditionGroup
    {
        public ConditionOperator Operator { get; set; }
        public List<JObject> Conditions { get; set; } = [];
    }

    public class Condition
    {
        public string Type { get; set; }
        public string Field { get; set; }
        public CompareOperator Operator { get; set; }
        public JToken Value { get; set; }
    }

    public class OrderBy
    {
        public string Field { get; set; }
        public bool Desc { get; set; }
    }
}

namespace CRUD.Core.Syntax.Common
{
    public static class CommandSchemas
    {
        /// <summary>
        /// The input fields of one action of a model, built from its config.
        /// </summary>
        public static PropertyConfig[] Of(ModelConfig config, string action)
        {
            var returnProperties = new PropertyConfig { Name = "ReturnProperties", Type = "string[]" };
            PropertyConfig Field(string name, string type, bool required = false) => new() { Name = name, Type = type, IsRequired = required };
            return action switch
            {
                "Add" => [.. config.Properties, returnProperties],
                "AddList" or "UpdateList" => [Field("Models", "JArray", true), returnProperties],
                "Get" => [Field(config.KeyName, config.KeyType, true), returnProperties],
                "Delete" => [Field(config.KeyName, config.KeyType, true)],
                "GetList" => [Field("Ids", "JArray", true), returnProperties],
                "DeleteList" => [Field("Ids", "JArray", true)],
                "Update" => [Field("Model", "JObject", true), returnProperties],
                "GetAll" => [Field("Limit", "int?"), returnProperties],
                "QueryFilter" => [Field("Filter", "JObject"), Field("OrderBy", "JObject"), Field("Limit", "int?"), Field("Offset", "int?"), returnProperties],
                "QueryFilterFirst" => [Field("Filter", "JObject"), Field("OrderBy", "JObject"), Field("Default", "bool?"), returnProperties],
                "QueryFilterSingle" => [Field("Filter", "JObject"), Field("Default", "bool?"), returnProperties],
                _ => []
            };
        }
    }
}

namespace CRUD.Core.Implementations.Validation
{
    public abstract class BaseModelValidation
    {
        protected readonly ModelConfig _config;

        protected BaseModelValidation(ModelConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Refuses an action the model does not offer, then checks the command against the
        /// action's schema.
        /// </summary>
        public void ValidateCommand(string action, JObject command)
        {
            if (!_config.Handlers.Contains(action))
                throw new SALCommandException("HandlerNotConfigured", $"Действие '{action}' не входит в Handlers модели '{_config.Name}'");

            var errors = JsonCheck.Check(CRUD.Core.Syntax.Common.CommandSchemas.Of(_config, action), command);
            if (errors.Count > 0)
                throw new SALCommandException("ValidationError", string.Join("; ", errors));
        }
    }
}
