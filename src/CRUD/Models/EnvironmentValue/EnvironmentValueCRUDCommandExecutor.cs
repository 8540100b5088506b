/*
 * Maps named CRUD commands for environment values, arriving as JSON objects, onto calls to a
 * Dapper-backed repository and wraps each repository result back into a JSON object. ExecuteAsync
 * is the entry point: it matches the command name to a per-operation method. That method reads its
 * fields from the command, fills in defaults for absent ones and forwards them to the repository
 * held in the only field. Reads and writes return their data under a Model or Models key, deletes
 * return an empty object, and Config returns the model's static configuration.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Conditions;
using SAL.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CRUD.Models.EnvironmentValue {
    /// <summary>
    /// The injected repository, keyed by long ids and exchanging JObject payloads, is the only
    /// state; no method stores per-call data on the instance.
    /// </summary>
    public class EnvironmentValueCRUDCommandExecutor : ICRUDCommandExecutor {
        private readonly ICRUDDapperSimpleRepository<Newtonsoft.Json.Linq.JObject, EnvironmentValueEntity, long> repository;
        public EnvironmentValueCRUDCommandExecutor(ICRUDDapperSimpleRepository<Newtonsoft.Json.Linq.JObject, EnvironmentValueEntity, long> repository)
        {
            this.repository = repository;
        }
        /// <summary>
        /// Matching is an exact, case-sensitive string comparison, and the chosen method's task is
        /// returned without being awaited here. A name outside the list, for example "add", throws
        /// SALCommandException with code HandlerNotConfigured synchronously, before any task is
        /// created.
        /// </summary>
        public Task<Newtonsoft.Json.Linq.JObject> ExecuteAsync(string commandName, Newtonsoft.Json.Linq.JObject command)
        {
            switch (commandName) {
                case "Add":
                    return AddAsync(command);
                case "AddList":
                    return AddListAsync(command);
                case "Delete":
                    return DeleteAsync(command);
                case "DeleteAll":
                    return DeleteAllAsync(command);
                case "DeleteList":
                    return DeleteListAsync(command);
                case "Get":
                    return GetAsync(command);
                case "GetAll":
                    return GetAllAsync(command);
                case "GetList":
                    return GetListAsync(command);
                case "QueryFilter":
                    return QueryFilterAsync(command);
                case "QueryFilterFirst":
                    return QueryFilterFirstAsync(command);
                case "QueryFilterSingle":
                    return QueryFilterSingleAsync(command);
                case "Update":
                    return UpdateAsync(command);
                case "UpdateList":
                    return UpdateListAsync(command);
                case "Config":
                    return ConfigAsync(command);
                default:
                    throw new SALCommandException("HandlerNotConfigured", "Действие '" + commandName + "' не входит в Handlers модели 'EnvironmentValue'");
            }
        }
        
        public async Task<Newtonsoft.Json.Linq.JObject> AddAsync(Newtonsoft.Json.Linq.JObject command)
        {
            // ReturnProperties is optional. When it is absent, returnProperties stays null and that
            // null is passed on to the repository unchanged.
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Only the five named fields are copied into a fresh JObject, so any other property
            // the caller sends, including an Id, never reaches the repository. A missing field
            // becomes a JSON null: a command with only Name and Value yields Group, CreatedAt and
            // UpdatedAt as null.
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Model = await repository.AddAsync(Newtonsoft.Json.Linq.JObject.FromObject(new {
                Group = command.Value<string>("Group"),
                Name = command.Value<string>("Name"),
                Value = command.Value<string>("Value"),
                CreatedAt = command.Value<Nullable<System.DateTime>>("CreatedAt"),
                UpdatedAt = command.Value<Nullable<System.DateTime>>("UpdatedAt")
            }), returnProperties)});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> AddListAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Each element of Models goes through the same five-field copy as AddAsync, and the
            // whole array is sent in one repository call. Models must be present, because a
            // missing key makes command["Models"] null and Select then throws.
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Models = await repository.AddListAsync(command["Models"].Select(x => Newtonsoft.Json.Linq.JObject.FromObject(new {
                Group = x.Value<string>("Group"),
                Name = x.Value<string>("Name"),
                Value = x.Value<string>("Value"),
                CreatedAt = x.Value<Nullable<System.DateTime>>("CreatedAt"),
                UpdatedAt = x.Value<Nullable<System.DateTime>>("UpdatedAt")
            })).ToArray(), returnProperties)});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> GetAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Id is required and must convert to long; the entity that comes back is placed under
            // Model.
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Model = await repository.GetAsync(command.Value<long>("Id"), returnProperties)});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> GetAllAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // A Limit that is present and non-null selects the limited overload, which reads Limit
            // a second time as int. With {"Limit": 10} the first branch runs; with no Limit every
            // row is requested.
            var lookupResult = command.Value<Nullable<int>>("Limit") != null
              ? await repository.GetAllAsync(command.Value<int>("Limit"), returnProperties)
              : await repository.GetAllAsync(returnProperties);
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Models = lookupResult});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> GetListAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Ids is a JSON array converted element by element to long, so [3, 7] becomes {3, 7},
            // and the values are passed as one batch.
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Models = await repository.GetListAsync(command["Ids"].Select(x => x.Value<long>()).ToArray(), returnProperties)});
        }
        
        public async Task<Newtonsoft.Json.Linq.JObject> UpdateAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // The key comes from Model.Id, and the whole Model object, Id included, is passed as
            // the update payload. Unlike AddAsync, no fields are filtered out.
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Model = await repository.UpdateAsync(command["Model"].Value<long>("Id"), (Newtonsoft.Json.Linq.JObject)command["Model"], returnProperties)});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> UpdateListAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Every element of Models must be a JSON object, because Cast throws on any other
            // token kind. ids is built in the same order as models, so ids[i] is the key for
            // models[i].
            var models = command["Models"].Cast<Newtonsoft.Json.Linq.JObject>().ToArray();
            var ids = models.Select(x => x.Value<long>("Id")).ToArray();
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Models = await repository.UpdateListAsync(ids, models, returnProperties)});
        }
        
        public async Task<Newtonsoft.Json.Linq.JObject> DeleteAsync(Newtonsoft.Json.Linq.JObject command)
        {
            await repository.DeleteAsync(command.Value<long>("Id"));
            // A completed delete yields an empty object with no count or echo of the removed row.
            return new Newtonsoft.Json.Linq.JObject();
        }
        public async Task<Newtonsoft.Json.Linq.JObject> DeleteListAsync(Newtonsoft.Json.Linq.JObject command)
        {
            await repository.DeleteListAsync(command["Ids"].Select(x => x.Value<long>()).ToArray());
            return new Newtonsoft.Json.Linq.JObject();
        }
        public async Task<Newtonsoft.Json.Linq.JObject> DeleteAllAsync(Newtonsoft.Json.Linq.JObject command)
        {
            // No field of the command is read; the repository call takes no arguments.
            await repository.DeleteAllAsync();
            return new Newtonsoft.Json.Linq.JObject();
        }
        
        public async Task<Newtonsoft.Json.Linq.JObject> QueryFilterAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Defaults for absent fields are an empty ConditionGroup as the filter, no ordering,
            // Limit 100 and Offset 0. For example {"Limit": 20, "Offset": 40} skips 40 rows and
            // takes 20, the third page of 20. The repository returns a pair: the first item goes
            // out as Models and the second as TotalCount.
            var queryResult = await repository.QueryFilterAsync(command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(), command["OrderBy"]?.ToObject<OrderBy>(), command.Value<Nullable<System.Int32>>("Limit") ?? 100, command.Value<Nullable<System.Int32>>("Offset") ?? 0, returnProperties);
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Models = queryResult.Item1, TotalCount = queryResult.Item2});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> QueryFilterFirstAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Default falls back to false when it is missing or null, and the filter falls back to
            // an empty ConditionGroup. Both are passed with the optional OrderBy.
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Model = await repository.QueryFilterFirstAsync(command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(), command["OrderBy"]?.ToObject<OrderBy>(), command.Value<Nullable<System.Boolean>>("Default") ?? false, returnProperties)});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> QueryFilterSingleAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            // Takes the same inputs as QueryFilterFirstAsync but accepts no ordering.
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Model = await repository.QueryFilterSingleAsync(command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(), command.Value<Nullable<System.Boolean>>("Default") ?? false, returnProperties)});
        }
        
        public async Task<Newtonsoft.Json.Linq.JObject> QuerySqlAsync(Newtonsoft.Json.Linq.JObject command)
        {
            string[] returnProperties = command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();
            return Newtonsoft.Json.Linq.JObject.FromObject(new { Models = await repository.QuerySqlAsync(command.Value<string>("Query"), returnProperties)});
        }
        public async Task<Newtonsoft.Json.Linq.JObject> ConfigAsync(Newtonsoft.Json.Linq.JObject command)
        {
            // The command is not read; the result is EnvironmentValueConfig.Value serialized to
            // JSON, identical for every call while that value stays the same.
            return Newtonsoft.Json.Linq.JObject.FromObject(EnvironmentValueConfig.Value);
        }
    }
    
}
