/*
 * Turns a named CRUD command, given as JSON, into one call on the ObneniaItem repository and wraps
 * the result in a JSON object. ExecuteAsync validates the command against ObneniaItemConfig, then
 * picks a handler by command name. Each handler reads its own keys from the command, converts them
 * to typed arguments, and returns the repository result under Model or Models (plus TotalCount for
 * QueryFilter), or an empty object for deletes. An optional ReturnProperties array is passed on as
 * a string array, or as null when the key is absent.
 */
using System.Linq;
using CRUD.Core.Implementations.Validation;
using CRUD.Core.Implementations.Conditions;
using CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;
using CRUD.Core.Definitions;
using System.Threading.Tasks;

namespace CRUD.Models.ObneniaItem
{
    public class ObneniaItemCRUDCommandExecutor : BaseModelValidation, ICRUDCommandExecutor
    {
        /// <summary>
        /// The repository is keyed by long Id and is used by every handler except ConfigAsync.
        /// </summary>
        private readonly ICRUDDapperSimpleRepository<JObject, ObneniaItemEntity, long> repository;

        public ObneniaItemCRUDCommandExecutor(ICRUDDapperSimpleRepository<JObject, ObneniaItemEntity, long> repository)
            : base(ObneniaItemConfig.Value)
        {
            this.repository = repository;
        }

        public Task<JObject> ExecuteAsync(string commandName, JObject command) { 
            // Validation runs before dispatch for every name, so an unknown name reaches the
            // HandlerNotConfigured error only after ValidateCommand has returned normally.
            ValidateCommand(commandName, command);
            // Names are matched exactly and case-sensitively, so "add" does not select AddAsync.
            return commandName switch
            {
                "Add" => AddAsync(command),
                "AddList" => AddListAsync(command),
                "Delete" => DeleteAsync(command),
                "DeleteAll" => DeleteAllAsync(command),
                "DeleteList" => DeleteListAsync(command),
                "Get" => GetAsync(command),
                "GetAll" => GetAllAsync(command),
                "GetList" => GetListAsync(command),
                "QueryFilter" => QueryFilterAsync(command),
                "QueryFilterFirst" => QueryFilterFirstAsync(command),
                "QueryFilterSingle" => QueryFilterSingleAsync(command),
                "Update" => UpdateAsync(command),
                "UpdateList" => UpdateListAsync(command),
                "Config" => ConfigAsync(command),
                _ => throw new SALCommandException("HandlerNotConfigured", $"Действие '{commandName}' не входит в Handlers модели 'ObneniaItem'")
            };
        }

        /// <summary>
        /// Only Name, Comment, Priority and CreatedAt are copied into the new object, so an Id or
        /// any other extra key in the command never reaches the repository; a missing Priority
        /// becomes 0, and a missing string or date becomes null.
        /// </summary>
        public async Task<JObject> AddAsync(JObject command) => JObject.FromObject(new
        {
            Model = await repository.AddAsync(JObject.FromObject(new
            {
                Name = command.Value<string>("Name"),
                Comment = command.Value<string>("Comment"),
                Priority = command.Value<int>("Priority"),
                CreatedAt = command.Value<System.DateTime?>("CreatedAt")
            }), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
        });

        /// <summary>
        /// Copies the same four fields as AddAsync from each element of Models, and sends all of
        /// them to the repository as one array in their original order.
        /// </summary>
        public async Task<JObject> AddListAsync(JObject command) => JObject.FromObject(new
        {
            Models = await repository.AddListAsync(command["Models"].Select(x => JObject.FromObject(new
            {
                Name = x.Value<string>("Name"),
                Comment = x.Value<string>("Comment"),
                Priority = x.Value<int>("Priority"),
                CreatedAt = x.Value<System.DateTime?>("CreatedAt")
            })).ToArray(), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
        });

        public async Task<JObject> GetAsync(JObject command) => JObject.FromObject(new
        {
            Model = await repository.GetAsync(command.Value<long>("Id"), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()),
            
        });

        /// <summary>
        /// A numeric Limit selects the limited overload, so {"Limit": 10} calls GetAllAsync(10,
        /// ...), while a missing or null Limit calls the overload without a limit.
        /// </summary>
        public async Task<JObject> GetAllAsync(JObject command) => JObject.FromObject(new
        {
            Models = command.Value<int?>("Limit") is int limit
                    ? await repository.GetAllAsync(limit, command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
                    : await repository.GetAllAsync(command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
        });

        public async Task<JObject> GetListAsync(JObject command) => JObject.FromObject(new
        {
            Models = await repository.GetListAsync(command["Ids"].Select(x => x.Value<long>()).ToArray(), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
        });

        /// <summary>
        /// The Id is read from inside Model, and the whole Model object, Id included, is passed on
        /// as the changes; Model must be a JSON object or the cast throws.
        /// </summary>
        public async Task<JObject> UpdateAsync(JObject command) => JObject.FromObject(new
        {
            Model = await repository.UpdateAsync(command["Model"].Value<long>("Id"), (JObject)command["Model"], command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
        });

        public async Task<JObject> UpdateListAsync(JObject command)
        {
            // The array is built once so the Id array and the model array below come from the same
            // sequence and stay index-aligned; an element that is not a JSON object makes Cast
            // throw.
            var models = command["Models"].Cast<JObject>().ToArray();

            return JObject.FromObject(new
            {
                Models = await repository.UpdateListAsync(
                    models.Select(x => x.Value<long>("Id")).ToArray(),    
                    models, 
                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
            });
        }

        public async Task<JObject> DeleteAsync(JObject command)
        {
            // Delete handlers return an empty object, and nothing from the repository is passed
            // back.
            await repository.DeleteAsync(command.Value<long>("Id"));
            return new JObject();
        }

        public async Task<JObject> DeleteListAsync(JObject command)
        {
            await repository.DeleteListAsync(command["Ids"].Select(x=> x.Value<long>()).ToArray());
            return new JObject();
        }

        public async Task<JObject> DeleteAllAsync(JObject command) {
            await repository.DeleteAllAsync();
            return new JObject();
        }

        public async Task<JObject> QueryFilterAsync(JObject command) {
            // A missing Filter becomes an empty ConditionGroup, a missing Limit becomes 100 and a
            // missing Offset becomes 0; for example, {"Offset": 200} asks for up to 100 rows
            // starting at offset 200.
            var response = await repository.QueryFilterAsync(
                                    command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                                    command["OrderBy"]?.ToObject<OrderBy>(),
                                    command.Value<int?>("Limit") ?? 100,
                                    command.Value<int?>("Offset") ?? 0,
                                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());

            // TotalCount is the count the repository reports next to the page, so it can be larger
            // than Models.
            return JObject.FromObject(new { Models = response.Item1, TotalCount =  response.Item2 });
        }

        /// <summary>
        /// Default is false unless the command sets it, and OrderBy stays null when it is absent.
        /// </summary>
        public async Task<JObject> QueryFilterFirstAsync(JObject command) => JObject.FromObject(new
        {
            Model = await repository.QueryFilterFirstAsync(
                                    command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                                    command["OrderBy"]?.ToObject<OrderBy>(),
                                    command.Value<bool?>("Default") ?? false,
                                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
        });

        public async Task<JObject> QueryFilterSingleAsync(JObject command) => JObject.FromObject(new
        {
            Model = await repository.QueryFilterSingleAsync(
                                    command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                                    command.Value<bool?>("Default") ?? false,
                                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
        });

        /// <summary>
        /// Query is passed on unchanged, and the rows come back under Models with no TotalCount.
        /// </summary>
        public async Task<JObject> QuerySqlAsync(JObject command) {
            var response = await repository.QuerySqlAsync(
                                    command.Value<string>("Query"),
                                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());
            
            return JObject.FromObject(new { Models = response});

        }

        /// <summary>
        /// Ignores the command and serializes the whole ObneniaItemConfig value.
        /// </summary>
        public async Task<JObject> ConfigAsync(JObject command) => JObject.FromObject(ObneniaItemConfig.Value);
    }
}
