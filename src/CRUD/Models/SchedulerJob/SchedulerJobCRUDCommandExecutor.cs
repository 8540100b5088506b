/*
 * Turns JSON commands for the SchedulerJob model into calls on a Dapper-backed repository and
 * wraps each result in a JObject. ExecuteAsync is the dispatcher: it maps an action name to one of
 * the public methods. Each method reads its arguments from the command and can narrow the returned
 * columns through a ReturnProperties array. Results come back under Model, Models, or Models plus
 * Count, and the delete methods return an empty object. The injected repository is the only state,
 * and every call shares it.
 */
using Newtonsoft.Json.Linq;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Core.Implementations.Conditions;
using SAL.Abstractions;

namespace CRUD.Models.SchedulerJob
{
    public class SchedulerJobCRUDCommandExecutor : ICRUDCommandExecutor
    {
    /// <summary>
    /// Repository typed over JObject, SchedulerJobEntity and long ids; every method below forwards
    /// to it.
    /// </summary>
    private readonly ICRUDDapperSimpleRepository<JObject, SchedulerJobEntity, long> repository;

        public SchedulerJobCRUDCommandExecutor(
            ICRUDDapperSimpleRepository<JObject, SchedulerJobEntity, long> repository)
        {
            this.repository = repository;
        }

        public Task<JObject> ExecuteAsync(string commandName, JObject command)
        {
            // Only six action names are routed here. Any other name, including Add, Update, Delete
            // and QuerySql, reaches the discard arm and throws SALCommandException with code
            // HandlerNotConfigured, so those methods run only when called directly.
            return commandName switch
            {
                        "Get" => GetAsync(command),
                        "GetAll" => GetAllAsync(command),
                        "QueryFilter" => QueryFilterAsync(command),
                        "QueryFilterFirst" => QueryFilterFirstAsync(command),
                        "QueryFilterSingle" => QueryFilterSingleAsync(command),
                        "Config" => ConfigAsync(command)
,
                _ => throw new SALCommandException("HandlerNotConfigured", $"Действие '{commandName}' не входит в Handlers модели 'SchedulerJob'")
            };
        }

        public async Task<JObject> AddAsync(JObject command)
        {
        // ReturnProperties is optional: with the key absent the null-conditional yields null,
        // which is passed on unchanged; otherwise each element is cast to string, so
        // ["Name","Cron"] becomes a two-item array.
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // Builds a fresh JObject from a fixed field list rather than passing the command through,
        // so Id and any unlisted key are dropped before the insert. An absent value-type field
        // takes its default through Value<T>: a missing Retry_Attempts becomes 0 and a missing
        // Enabled becomes false.
        return JObject.FromObject(new { Model = await repository.AddAsync(JObject.FromObject(new
        {
            Name = command.Value<string>("Name"),
            Kind = command.Value<string>("Kind"),
            Process = command.Value<string>("Process"),
            Initial_Data = command.Value<JObject>("Initial_Data"),
            Cron = command.Value<string?>("Cron"),
            Time_Zone = command.Value<string>("Time_Zone"),
            Run_At = command.Value<DateTime?>("Run_At"),
            Retry_Attempts = command.Value<int>("Retry_Attempts"),
            Retry_Delay = command.Value<TimeSpan>("Retry_Delay"),
            Retry_Backoff = command.Value<decimal>("Retry_Backoff"),
            Misfire = command.Value<string>("Misfire"),
            Enabled = command.Value<bool>("Enabled"),
            Created_By = command.Value<string>("Created_By"),
            Created_At = command.Value<DateTime>("Created_At"),
            Next_Run_At = command.Value<DateTime?>("Next_Run_At"),
            Last_Status = command.Value<string?>("Last_Status"),
            Last_Run_At = command.Value<DateTime?>("Last_Run_At")
        }), returnProperties) });
        }

        public async Task<JObject> AddListAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // Models must be a JSON array; each element is reshaped with the same field list and
        // defaults as AddAsync, and the batch goes to the repository in one call.
        return JObject.FromObject(new { Models = await repository.AddListAsync(((JArray)command["Models"]!).Select(x => JObject.FromObject(new
        {
            Name = x.Value<string>("Name"),
            Kind = x.Value<string>("Kind"),
            Process = x.Value<string>("Process"),
            Initial_Data = x.Value<JObject>("Initial_Data"),
            Cron = x.Value<string?>("Cron"),
            Time_Zone = x.Value<string>("Time_Zone"),
            Run_At = x.Value<DateTime?>("Run_At"),
            Retry_Attempts = x.Value<int>("Retry_Attempts"),
            Retry_Delay = x.Value<TimeSpan>("Retry_Delay"),
            Retry_Backoff = x.Value<decimal>("Retry_Backoff"),
            Misfire = x.Value<string>("Misfire"),
            Enabled = x.Value<bool>("Enabled"),
            Created_By = x.Value<string>("Created_By"),
            Created_At = x.Value<DateTime>("Created_At"),
            Next_Run_At = x.Value<DateTime?>("Next_Run_At"),
            Last_Status = x.Value<string?>("Last_Status"),
            Last_Run_At = x.Value<DateTime?>("Last_Run_At")
        })).ToArray(), returnProperties) });
        }

        public async Task<JObject> GetAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // An absent Id reads as 0 through Value<long>, so the lookup still runs, with id 0.
        return JObject.FromObject(new { Model = await repository.GetAsync(
            command.Value<long>("Id"),
            returnProperties) });
        }

        public async Task<JObject> GetAllAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // Limit picks the overload: {"Limit": 10} calls the limited GetAllAsync with 10, while a
        // missing key or a JSON null calls the unlimited one.
        int? limit = (int?)command["Limit"];
        var models = limit.HasValue 
            ? await repository.GetAllAsync(limit.Value, returnProperties)
            : await repository.GetAllAsync(returnProperties);
        return JObject.FromObject(new { Models = models });
        }

        public async Task<JObject> GetListAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        return JObject.FromObject(new { Models = await repository.GetListAsync(
            ((JArray)command["Ids"]!).Select(x => (long)x!).ToArray(),
            returnProperties) });
        }

        public async Task<JObject> UpdateAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // The id is read from inside Model, and the whole Model, Id included, is passed as the new
        // values, unlike AddAsync, which keeps only listed fields.
        var model = (JObject)command["Model"]!;
        return JObject.FromObject(new { Model = await repository.UpdateAsync(
            model.Value<long>("Id"),
            model,
            returnProperties) }); 
        }

        public async Task<JObject> UpdateListAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        var models = ((JArray)command["Models"]!)
            .Cast<JObject>()
            .ToArray();
        // ids is built from models in the same order, so ids[i] belongs to models[i]; an element
        // without Id yields 0, and a non-object element makes the Cast above throw.
        long[] ids = models
            .Select(x => x.Value<long>("Id"))
            .ToArray();
        return JObject.FromObject(new { Models = await repository.UpdateListAsync(
            ids,
            models,
            returnProperties) });
        }

        public async Task<JObject> DeleteAsync(JObject command)
        {
        await repository.DeleteAsync(command.Value<long>("Id"));
        // Deletes return an empty object, so the caller gets no count or echo of what was removed.
        return new JObject();
        }

        public async Task<JObject> DeleteListAsync(JObject command)
        {
        await repository.DeleteListAsync(((JArray)command["Ids"]!).Select(x => (long)x!).ToArray());
        return new JObject();
        }

        public async Task<JObject> DeleteAllAsync(JObject command)
        {
        // The command argument is not read; every row goes through one repository call.
        await repository.DeleteAllAsync();
        return new JObject();
        }

        public async Task<JObject> QueryFilterAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // Missing arguments fall back to an empty ConditionGroup, no ordering, Limit 100 and
        // Offset 0, so {"Offset": 40} asks for at most 100 rows at offset 40. A Filter key holding
        // JSON null also deserialises to null and is replaced by an empty group.
        var (models, count) = await repository.QueryFilterAsync(
            queryFilter:
            command.ContainsKey("Filter") 
                ? command["Filter"]!.ToObject<ConditionGroup>() ?? new ConditionGroup()
                : new ConditionGroup(),
            orderBy:
            command.ContainsKey("OrderBy")
                ? command["OrderBy"]!.ToObject<OrderBy>()
                : null,
            limit: (int?)command["Limit"] ?? 100,
            offset: (int?)command["Offset"] ?? 0,
            returnProperties);
        return JObject.FromObject(new { Models = models, Count = count });
        }

        public async Task<JObject> QueryFilterFirstAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // Default, false when absent, is forwarded as the repository's @default flag; Filter and
        // OrderBy fall back as in QueryFilterAsync.
        return JObject.FromObject(new { Model = await repository.QueryFilterFirstAsync(
            queryFilter:
            command.ContainsKey("Filter") 
                ? command["Filter"]!.ToObject<ConditionGroup>() ?? new ConditionGroup()
                : new ConditionGroup(),
            orderBy:
            command.ContainsKey("OrderBy")
                ? command["OrderBy"]!.ToObject<OrderBy>()
                : null,
            @default: (bool?)command["Default"] ?? false,
            returnProperties) });
        }

        public async Task<JObject> QueryFilterSingleAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // Like the First variant but with no OrderBy argument, since this repository method takes
        // only the filter, the Default flag and the columns.
        return JObject.FromObject(new { Model = await repository.QueryFilterSingleAsync(
            queryFilter:
            command.ContainsKey("Filter") 
                ? command["Filter"]!.ToObject<ConditionGroup>() ?? new ConditionGroup()
                : new ConditionGroup(),
            @default: (bool?)command["Default"] ?? false,
            returnProperties) });
        }

        public async Task<JObject> QuerySqlAsync(JObject command)
        {
        string[]? returnProperties = command["ReturnProperties"]
            ?.Select(x => (string)x!)
            .ToArray();
        // Query is forwarded as raw text; a missing key gives a null string.
        return JObject.FromObject(new { Models = await repository.QuerySqlAsync(
            (string)command["Query"]!,
            returnProperties) });
        }

        public async Task<JObject> ConfigAsync(JObject command)
        {
        // Serialises the static SchedulerJobConfig.Value, the same configuration the command
        // handlers give their validation base; the command is not read.
        return JObject.FromObject(SchedulerJobConfig.Value);
        }
    }
}
