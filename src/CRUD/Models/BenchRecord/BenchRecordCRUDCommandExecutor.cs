/*
 * Turns a named command with a JSON body into one call on the BenchRecord repository, and wraps
 * the result in a new JObject. ExecuteAsync picks the handler by its exact, case-sensitive name.
 * Each handler reads its arguments with Newtonsoft's Value and ToObject, fills defaults for keys
 * that are absent, and awaits the repository. Every handler that reads ReturnProperties parses it
 * the same way and passes it on untouched, so the repository decides which fields appear. Delete
 * and DeleteAll answer with an empty object, and Config answers from static configuration without
 * the repository.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Conditions;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CRUD.Models.BenchRecord
{
    /// <summary>
    /// Runs the BenchRecord commands listed in BenchRecordConfig.Handlers against the repository and
    /// answers under Model or Models.
    /// </summary>
    public class BenchRecordCRUDCommandExecutor : ICRUDCommandExecutor
    {
        /// <summary>
        /// The only state the executor holds. Every handler except ConfigAsync goes through it, and
        /// nothing here opens a connection itself.
        /// </summary>
        private readonly ICRUDDapperSimpleRepository<JObject, BenchRecordEntity, long> repository;

        public BenchRecordCRUDCommandExecutor(ICRUDDapperSimpleRepository<JObject, BenchRecordEntity, long> repository)
        {
            this.repository = repository;
        }

        public Task<JObject> ExecuteAsync(string commandName, JObject command)
        {
            // ExecuteAsync is not async, so an unknown or null commandName throws
            // SALCommandException with code HandlerNotConfigured right away, not as a faulted
            // task. Names must match exactly, so "add" is rejected.
            return commandName switch
            {
                "Add" => AddAsync(command),
                "Get" => GetAsync(command),
                "GetAll" => GetAllAsync(command),
                "QueryFilter" => QueryFilterAsync(command),
                "QueryFilterFirst" => QueryFilterFirstAsync(command),
                "QueryFilterSingle" => QueryFilterSingleAsync(command),
                "Update" => UpdateAsync(command),
                "Delete" => DeleteAsync(command),
                "DeleteAll" => DeleteAllAsync(command),
                "Config" => ConfigAsync(command),
                _ => throw new SALCommandException("HandlerNotConfigured", $"Действие '{commandName}' не входит в Handlers модели 'BenchRecord'")
            };
        }

        /// <summary>
        /// An absent ReturnProperties gives null, while [] gives an empty array; the two reach the
        /// repository as different values.
        /// </summary>
        private static string[] ReturnProperties(JObject command) => command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray();

        /// <summary>
        /// Only the record's fields are copied; an Id sent by the caller is dropped.
        /// </summary>
        public async Task<JObject> AddAsync(JObject command)
        {
            // Seq and Touched read as 0 when they are absent. CreatedAt and UpdatedAt are copied
            // from the command as given and are not stamped here.
            return JObject.FromObject(new { Model = await repository.AddAsync(JObject.FromObject(new
            {
                Tag = command.Value<string>("Tag"),
                Seq = command.Value<long>("Seq"),
                Payload = command.Value<string>("Payload"),
                Touched = command.Value<int>("Touched"),
                CreatedAt = command.Value<DateTime?>("CreatedAt"),
                UpdatedAt = command.Value<DateTime?>("UpdatedAt")
            }), ReturnProperties(command)) });
        }

        public async Task<JObject> GetAsync(JObject command)
        {
            // An absent Id reads as 0 through Value<long>, so the lookup is for key 0.
            return JObject.FromObject(new { Model = await repository.GetAsync(command.Value<long>("Id"), ReturnProperties(command)) });
        }

        public async Task<JObject> GetAllAsync(JObject command)
        {
            // Limit decides which overload runs: {"Limit": 5} calls GetAllAsync(5, ...), and no
            // Limit calls the overload without a cap.
            var limit = command.Value<int?>("Limit");
            return JObject.FromObject(new { Models = limit.HasValue
                ? await repository.GetAllAsync(limit.Value, ReturnProperties(command))
                : await repository.GetAllAsync(ReturnProperties(command)) });
        }

        /// <summary>
        /// Paging defaults to Limit 100 and Offset 0; Total is the count of all matches.
        /// </summary>
        public async Task<JObject> QueryFilterAsync(JObject command)
        {
            // An absent Filter becomes an empty ConditionGroup, and an absent OrderBy stays null.
            // For example, {"Offset": 200} queries 100 rows starting at offset 200.
            var (models, total) = await repository.QueryFilterAsync(
                command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                command["OrderBy"]?.ToObject<OrderBy>(),
                command.Value<int?>("Limit") ?? 100,
                command.Value<int?>("Offset") ?? 0,
                ReturnProperties(command));
            return JObject.FromObject(new { Models = models, Total = total });
        }

        public async Task<JObject> QueryFilterFirstAsync(JObject command)
        {
            // Default is false unless the command sets it. What it changes when nothing matches is
            // up to the repository.
            return JObject.FromObject(new { Model = await repository.QueryFilterFirstAsync(
                command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                command["OrderBy"]?.ToObject<OrderBy>(),
                command.Value<bool?>("Default") ?? false,
                ReturnProperties(command)) });
        }

        public async Task<JObject> QueryFilterSingleAsync(JObject command)
        {
            // Unlike QueryFilterFirst, no OrderBy is read here.
            return JObject.FromObject(new { Model = await repository.QueryFilterSingleAsync(
                command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                command.Value<bool?>("Default") ?? false,
                ReturnProperties(command)) });
        }

        /// <summary>
        /// The Id inside Model picks the record; only the keys Model carries are changed.
        /// </summary>
        public async Task<JObject> UpdateAsync(JObject command)
        {
            // Model must be present and be a JSON object. When it is absent, model is null and the
            // Value call below throws; an array or a scalar fails the cast.
            var model = (JObject)command["Model"];
            // The whole Model object, Id included, goes to the repository as the set of changes.
            return JObject.FromObject(new { Model = await repository.UpdateAsync(model.Value<long>("Id"), model, ReturnProperties(command)) });
        }

        public async Task<JObject> DeleteAsync(JObject command)
        {
            // An absent Id reads as 0. The empty answer is returned only after the repository call
            // completes.
            await repository.DeleteAsync(command.Value<long>("Id"));
            return new JObject();
        }

        public async Task<JObject> DeleteAllAsync(JObject command)
        {
            // Reads nothing from the command.
            await repository.DeleteAllAsync();
            return new JObject();
        }

        public Task<JObject> ConfigAsync(JObject command)
        {
            // Value is a static readonly instance, so every call serialises the same object.
            // Task.FromResult is used because there is no I/O.
            return Task.FromResult(JObject.FromObject(BenchRecordConfig.Value));
        }
    }
}
