/*
 * Turns a named command into one call on the MailTemplate repository and wraps the result in a new
 * JObject; QueryFilter adds a Total beside its Models. ExecuteAsync picks a handler by exact name.
 * Each handler reads its arguments with Newtonsoft, fills defaults where a key is absent, and
 * awaits the repository. Delete answers with an empty object, and Config answers from static
 * configuration without the repository.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Conditions;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace CRUD.Models.MailTemplate;

/// <summary>
/// Runs the MailTemplate commands listed in MailTemplateConfig.Handlers against the repository and
/// answers under Model or Models. An absent ReturnProperties is passed on as null.
/// </summary>
public class MailTemplateCRUDCommandExecutor : ICRUDCommandExecutor
{
        private readonly ICRUDDapperSimpleRepository<JObject, MailTemplateEntity, long> repository;

        public MailTemplateCRUDCommandExecutor(ICRUDDapperSimpleRepository<JObject, MailTemplateEntity, long> repository)
        {
                this.repository = repository;
        }

        /// <summary>
        /// The switch is expression-bodied and not async, so an unknown name throws
        /// HandlerNotConfigured before any task exists. Ten names are accepted.
        /// </summary>
        public Task<JObject> ExecuteAsync(string commandName, JObject command) => commandName switch
        {
                "Add" => AddAsync(command),
                "Get" => GetAsync(command),
                "GetAll" => GetAllAsync(command),
                "GetList" => GetListAsync(command),
                "QueryFilter" => QueryFilterAsync(command),
                "QueryFilterFirst" => QueryFilterFirstAsync(command),
                "QueryFilterSingle" => QueryFilterSingleAsync(command),
                "Update" => UpdateAsync(command),
                "Delete" => DeleteAsync(command),
                "Config" => ConfigAsync(command),
                _ => throw new SALCommandException("HandlerNotConfigured", $"Действие '{commandName}' не входит в Handlers модели 'MailTemplate'")
        };

        /// <summary>
        /// The ! marks here and at each call site only quiet nullable warnings; they check nothing
        /// at run time.
        /// </summary>
        private static string[]? ReturnProperties(JObject command) => command["ReturnProperties"]?.Select(x => x.Value<string>()!)?.ToArray();

        /// <summary>
        /// Only the template fields are copied from the command; an Id sent by the caller is dropped.
        /// </summary>
        public async Task<JObject> AddAsync(JObject command) => JObject.FromObject(new
        {
                Model = await repository.AddAsync(JObject.FromObject(new
                {
                        Name = command.Value<string?>("Name"),
                        Description = command.Value<string?>("Description"),
                        Subject = command.Value<string?>("Subject"),
                        Html = command.Value<string?>("Html"),
                        Text = command.Value<string?>("Text"),
                        Variables = command.Value<string?>("Variables"),
                        CreatedAt = command.Value<DateTime?>("CreatedAt"),
                        UpdatedAt = command.Value<DateTime?>("UpdatedAt"),
                }), ReturnProperties(command)!)
        });

        /// <summary>
        /// An absent Id reads as 0.
        /// </summary>
        public async Task<JObject> GetAsync(JObject command) => JObject.FromObject(new
        {
                Model = await repository.GetAsync(command.Value<long>("Id"), ReturnProperties(command)!)
        });

        /// <summary>
        /// A Limit caps the rows; without one every row is returned.
        /// </summary>
        public async Task<JObject> GetAllAsync(JObject command) => JObject.FromObject(new
        {
                Models = command.Value<int?>("Limit") is int limit
                        ? await repository.GetAllAsync(limit, ReturnProperties(command)!)
                        : await repository.GetAllAsync(ReturnProperties(command)!)
        });

        /// <summary>
        /// Ids must be present, because without it Select gets a null source and throws
        /// ArgumentNullException. Each element is read as a long, so [3, 8] asks for keys 3 and 8.
        /// </summary>
        public async Task<JObject> GetListAsync(JObject command) => JObject.FromObject(new
        {
                Models = await repository.GetListAsync(command["Ids"]!.Select(x => x.Value<long>()).ToArray(), ReturnProperties(command)!)
        });

        /// <summary>
        /// Paging defaults to Limit 100 and Offset 0; Total is the count of all matches.
        /// </summary>
        public async Task<JObject> QueryFilterAsync(JObject command)
        {
                // An absent Filter becomes an empty ConditionGroup, and an absent OrderBy stays
                // null despite the !. For example, {"Limit": 20, "Offset": 40} reads the third
                // page of 20.
                var (models, total) = await repository.QueryFilterAsync(
                        command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                        command["OrderBy"]?.ToObject<OrderBy>()!,
                        command.Value<int?>("Limit") ?? 100,
                        command.Value<int?>("Offset") ?? 0,
                        ReturnProperties(command)!);
                return JObject.FromObject(new { Models = models, Total = total });
        }

        /// <summary>
        /// Default is false unless the command sets it. What it changes when nothing matches is up
        /// to the repository.
        /// </summary>
        public async Task<JObject> QueryFilterFirstAsync(JObject command) => JObject.FromObject(new
        {
                Model = await repository.QueryFilterFirstAsync(
                        command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                        command["OrderBy"]?.ToObject<OrderBy>()!,
                        command.Value<bool?>("Default") ?? false,
                        ReturnProperties(command)!)
        });

        /// <summary>
        /// Works like QueryFilterFirst, but no OrderBy is read.
        /// </summary>
        public async Task<JObject> QueryFilterSingleAsync(JObject command) => JObject.FromObject(new
        {
                Model = await repository.QueryFilterSingleAsync(
                        command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                        command.Value<bool?>("Default") ?? false,
                        ReturnProperties(command)!)
        });

        /// <summary>
        /// The Id inside Model picks the row and the same object carries the new values.
        /// </summary>
        public async Task<JObject> UpdateAsync(JObject command)
        {
                // The ! guards nothing: an absent Model gives null and the next Value call throws
                // NullReferenceException, and a Model that is not an object fails the cast.
                var model = (JObject)command["Model"]!;
                return JObject.FromObject(new
                {
                        Model = await repository.UpdateAsync(model.Value<long>("Id"), model, ReturnProperties(command)!)
                });
        }

        public async Task<JObject> DeleteAsync(JObject command)
        {
                // An absent Id reads as 0. Success answers with {}.
                await repository.DeleteAsync(command.Value<long>("Id"));
                return new JObject();
        }

        /// <summary>
        /// Ignores the command and serialises the static MailTemplateConfig.Value.
        /// </summary>
        public Task<JObject> ConfigAsync(JObject command) => Task.FromResult(JObject.FromObject(MailTemplateConfig.Value));
}
