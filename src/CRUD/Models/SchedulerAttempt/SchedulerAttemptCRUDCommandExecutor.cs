/*
 * Turns JSON commands for scheduler attempts into calls on a Dapper-backed repository keyed by
 * long ids, and wraps each result in a JObject. ExecuteAsync routes six read and config action
 * names to their methods and rejects any other name. Each method reads its arguments from the
 * command and passes the optional ReturnProperties array on as a string array, or null when it is
 * absent. Results come back under Model or Models, and deletes return an empty object.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Conditions;
using SAL.Abstractions;
using Newtonsoft.Json.Linq;

namespace CRUD.Models.SchedulerAttempt
{

    public class SchedulerAttemptCRUDCommandExecutor : ICRUDCommandExecutor
    {
        /// <summary>
        /// This is the only state the executor holds, and every method shares it, so the order of
        /// calls on the executor does not matter.
        /// </summary>
        private readonly ICRUDDapperSimpleRepository<JObject, SchedulerAttemptEntity, long> repository;

        public SchedulerAttemptCRUDCommandExecutor(ICRUDDapperSimpleRepository<JObject, SchedulerAttemptEntity, long> repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Only Get, GetAll, QueryFilter, QueryFilterFirst, QueryFilterSingle and Config are
        /// dispatched. The add, update, delete and SQL methods have no case here, so a name such as
        /// "Delete" throws SALCommandException with code HandlerNotConfigured.
        /// </summary>
        public Task<JObject> ExecuteAsync(string commandName, JObject command) => commandName switch
        {
            "Get" => GetAsync(command),
            "GetAll" => GetAllAsync(command),
            "QueryFilter" => QueryFilterAsync(command),
            "QueryFilterFirst" => QueryFilterFirstAsync(command),
            "QueryFilterSingle" => QueryFilterSingleAsync(command),
            "Config" => ConfigAsync(command),
            _ => throw new SALCommandException("HandlerNotConfigured",
                $"Действие '{commandName}' не входит в Handlers модели 'SchedulerAttempt'")
        };

        public async Task<JObject> AddAsync(JObject command)
        {
            // The record is rebuilt from seven named fields, so an Id or any extra key in the
            // command never reaches the repository. Process_Id and Finished_At stay nullable,
            // while Run_Id, Number and Started_At are read as non-nullable values.
            var model = await repository.AddAsync(JObject.FromObject(new
            {
                Run_Id = command.Value<long>("Run_Id"),
                Number = command.Value<int>("Number"),
                Process_Id = command.Value<long?>("Process_Id"),
                Started_At = command.Value<DateTime>("Started_At"),
                Finished_At = command.Value<DateTime?>("Finished_At"),
                Status = command.Value<string>("Status"),
                Error = command.Value<JObject>("Error"),
            }), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Model = model });
        }

        public async Task<JObject> AddListAsync(JObject command)
        {
            // Applies the same seven-field projection to each element of Models in input order and
            // sends them in one repository call. A single ReturnProperties list applies to every
            // record.
            var models = await repository.AddListAsync(command["Models"].Select(x => JObject.FromObject(new
            {
                Run_Id = x.Value<long>("Run_Id"),
                Number = x.Value<int>("Number"),
                Process_Id = x.Value<long?>("Process_Id"),
                Started_At = x.Value<DateTime>("Started_At"),
                Finished_At = x.Value<DateTime?>("Finished_At"),
                Status = x.Value<string>("Status"),
                Error = x.Value<JObject>("Error"),
            })).ToArray(), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Models = models });
        }
        public async Task<JObject> GetAsync(JObject command)
        {
            var model = await repository.GetAsync(command.Value<long>("Id"), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Model = model });
        }

        public async Task<JObject> GetAllAsync(JObject command)
        {
            // The pattern match picks the overload. With {"Limit": 50} the limited call runs with
            // 50; when Limit is missing or null, Value<int?> gives null and the unlimited overload
            // runs.
            var models = command.Value<int?>("Limit") is int limit
                ? await repository.GetAllAsync(limit, command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
                : await repository.GetAllAsync(command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Models = models });
        }

        public async Task<JObject> GetListAsync(JObject command)
        {
            var models = await repository.GetListAsync(command["Ids"].Select(x => x.Value<long>()).ToArray()
                , command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Models = models });
        }
        public async Task<JObject> UpdateAsync(JObject command)
        {
            // Model must be a JSON object that carries its own Id, and the whole object, Id
            // included, is passed as the update payload.
            var model = command["Model"] as JObject;
            var updatedModel = await repository.UpdateAsync(model.Value<long>("Id"), model
                , command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Model = updatedModel });
        }

        public async Task<JObject> UpdateListAsync(JObject command)
        {
            // Every element of Models must be a JSON object, or Cast throws.
            var models = command["Models"].Cast<JObject>().ToArray();
            // ids[i] is the Id of models[i], so the two arrays line up by position.
            var ids = models.Select(x => x.Value<long>("Id")).ToArray();
            var updatedModels = await repository.UpdateListAsync(ids, models
                , command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Models = updatedModels });
        }
        public async Task<JObject> DeleteAsync(JObject command)
        {
            // Returns an empty object rather than echoing the removed record.
            await repository.DeleteAsync(command.Value<long>("Id"));
            return new JObject();
        }
        public async Task<JObject> DeleteListAsync(JObject command)
        {
            await repository.DeleteListAsync(command["Ids"].Select(x => x.Value<long>()).ToArray());
            return new JObject();
        }
        public async Task<JObject> DeleteAllAsync(JObject command)
        {
            await repository.DeleteAllAsync();
            return new JObject();
        }

        public async Task<JObject> QueryFilterAsync(JObject command)
        {
            // A missing Filter becomes an empty ConditionGroup and a missing OrderBy stays null.
            // Paging defaults to Limit 100 and Offset 0, so {"Offset": 200} asks for 100 records
            // at offset 200.
            var pagedEntities = await repository.QueryFilterAsync(command["Filter"]?.ToObject<ConditionGroup>()
                ?? new ConditionGroup(), command["OrderBy"]?.ToObject<OrderBy>()
                , command.Value<int?>("Limit") ?? 100
                , command.Value<int?>("Offset") ?? 0
                , command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()
            );

            // The repository returns a pair: the page of records and the total count, which is
            // exposed as TotalLength.
            return JObject.FromObject(new { Models = pagedEntities.Item1, TotalLength = pagedEntities.Item2 });
        }

        public async Task<JObject> QueryFilterFirstAsync(JObject command)
        {
            // Default falls back to false when it is absent. Unlike QueryFilterSingle, this call
            // also takes OrderBy.
            var model = await repository.QueryFilterFirstAsync(command["Filter"]?.ToObject<ConditionGroup>()
                ?? new ConditionGroup()
                , command["OrderBy"]?.ToObject<OrderBy>()
                , command.Value<bool?>("Default") ?? false
                , command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Model = model });
        }
        public async Task<JObject> QueryFilterSingleAsync(JObject command)
        {
            var model = await repository.QueryFilterSingleAsync(command["Filter"]?.ToObject<ConditionGroup>()
                ?? new ConditionGroup()
                , command.Value<bool?>("Default") ?? false
                , command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Model = model });
        }

        public async Task<JObject> QuerySqlAsync(JObject command)
        {
            var models = await repository.QuerySqlAsync(command.Value<string>("Query")
                , command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            return JObject.FromObject(new { Models = models });
        }

        public async Task<JObject> ConfigAsync(JObject command)
        {
            // Ignores the command and serializes the shared SchedulerAttemptConfig.Value. There is
            // no await, so the method completes synchronously.
            return JObject.FromObject(SchedulerAttemptConfig.Value);
        }

    }
}
