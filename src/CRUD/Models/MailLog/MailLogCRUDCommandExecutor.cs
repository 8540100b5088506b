/*
 * Exposes mail log records through JSON commands. Each handler class is tagged with a 'MailLogs.'
 * command name. It validates the incoming JObject against the MailLog config, fetches the
 * 'MailLog' executor from the service manager, and forwards the same command name to it. The
 * executor's ExecuteAsync switches on that name and reads the command's fields into typed
 * arguments for the repository. It then wraps the repository result in a JObject under Model,
 * Models or Total. The service lookup happens on every call, so a missing model is only reported
 * when a command arrives.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Conditions;
using CRUD.Core.Implementations.Validation;
using CRUD.Core.Syntax.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace CRUD.Models.MailLog
{
    /// <summary>
    /// Turns a command name and its JSON body into one repository call for mail log entities keyed
    /// by long ids, and wraps the result in a JObject.
    /// </summary>
    public class MailLogCRUDCommandExecutor : ICRUDCommandExecutor
    {
        /// <summary>
        /// The single data access point for every method below; records go in and come out as
        /// JObject, with MailLogEntity as the entity type and long as the key.
        /// </summary>
        private readonly ICRUDDapperSimpleRepository<
            JObject, MailLogEntity, long> repository;

        public MailLogCRUDCommandExecutor(
            ICRUDDapperSimpleRepository<
                JObject, MailLogEntity, long> repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Dispatch is by exact, case-sensitive name, so 'add' or 'Delete' falls to the default arm
        /// and throws HandlerNotConfigured instead of returning an empty result.
        /// </summary>
        public Task<JObject> ExecuteAsync(string commandName, JObject command)
            => commandName switch
            {
                "Add" => AddAsync(command),
                "Get" => GetAsync(command),
                "GetAll" => GetAllAsync(command),
                "GetList" => GetListAsync(command),
                "QueryFilter" => QueryFilterAsync(command),
                "QueryFilterFirst" => QueryFilterFirstAsync(command),
                "QueryFilterSingle" => QueryFilterSingleAsync(command),
                "Update" => UpdateAsync(command),
                "Config" => ConfigAsync(command),
                _ => throw new SALCommandException(
                    "HandlerNotConfigured",
                    $"Действие '{commandName}' не входит в Handlers модели 'MailLog'")
            };

        /// <summary>
        /// Builds a fresh JObject from the eight named fields only, so any other property in the
        /// command, such as an Id, never reaches the repository, and absent fields become null.
        /// ReturnProperties, when present, becomes a string array (["Id","Status"] gives
        /// {"Id","Status"}); when absent, null is passed.
        /// </summary>
        public async Task<JObject> AddAsync(JObject command)
            => JObject.FromObject(new {
                Model = await repository.AddAsync(JObject.FromObject(new {
                To = command.Value<string>("To"),
                Subject = command.Value<string>("Subject"),
                Status = command.Value<string>("Status"),
                RunId = command.Value<long?>("RunId"),
                MailId = command.Value<string>("MailId"),
                Error = command.Value<string>("Error"),
                CreatedAt = command.Value<DateTime?>("CreatedAt"),
                SentAt = command.Value<DateTime?>("SentAt")
            }), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// Applies the same field mapping as AddAsync to each element of the Models array, keeps
        /// their order, and sends all records to the repository in one call.
        /// </summary>
        public async Task<JObject> AddListAsync(JObject command)
            => JObject.FromObject(new {
                Models = await repository.AddListAsync(command["Models"].Select(x => JObject.FromObject(new {
                To = x.Value<string>("To"),
                Subject = x.Value<string>("Subject"),
                Status = x.Value<string>("Status"),
                RunId = x.Value<long?>("RunId"),
                MailId = x.Value<string>("MailId"),
                Error = x.Value<string>("Error"),
                CreatedAt = x.Value<DateTime?>("CreatedAt"),
                SentAt = x.Value<DateTime?>("SentAt")
            })).ToArray(), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// Reads Id as a long and returns the repository's record for it under Model.
        /// </summary>
        public async Task<JObject> GetAsync(JObject command)
            => JObject.FromObject(new {
                Model = await repository.GetAsync(command.Value<long>("Id"), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// A numeric Limit such as 50 matches the pattern and calls GetAllAsync(50, …); a missing
        /// or null Limit fails the pattern, so the overload without a limit is used.
        /// </summary>
        public async Task<JObject> GetAllAsync(JObject command)
            => JObject.FromObject(new {
                Models = command.Value<int?>("Limit") is int limit
                ? await repository.GetAllAsync(limit, command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
                : await repository.GetAllAsync(command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// Ids must be a JSON array; each element is converted to long before the lookup, and the
        /// records come back under Models.
        /// </summary>
        public async Task<JObject> GetListAsync(JObject command)
            => JObject.FromObject(new {
                Models = await repository.GetListAsync(command["Ids"].Select(x => x.Value<long>()).ToArray(), command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        public async Task<JObject> UpdateAsync(JObject command)
        {
            // The cast requires Model to be a JSON object; any other token type throws
            // InvalidCastException here.
            var model = (JObject)command["Model"];
            // The id is taken from inside the model, and the whole model, Id included, is passed
            // as the update body.
            return JObject.FromObject(new {
                Model = await repository.UpdateAsync(model.Value<long>("Id"), model, command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray())
            });
        }

        public async Task<JObject> UpdateListAsync(JObject command)
        {
            // Materialized once, so the id array and the model array built below share one order,
            // pairing ids[i] with models[i].
            var models = command["Models"].Cast<JObject>().ToArray();
            return JObject.FromObject(new {
                Models = await repository.UpdateListAsync(models.Select(x => x.Value<long>("Id")).ToArray(), models, command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });
        }
        public async Task<JObject> DeleteAsync(JObject command)
        {
            await repository.DeleteAsync(command.Value<long>("Id"));
            // An empty object is the success result, since deletion returns nothing to report.
            return new JObject();
        }

        public async Task<JObject> DeleteListAsync(JObject command)
        {
            await repository.DeleteListAsync(command["Ids"].Select(x => x.Value<long>()).ToArray());
            return new JObject();
        }

        public async Task<JObject> DeleteAllAsync(JObject command)
        {
            // The command body is not read at all; no filter or id limits this call.
            await repository.DeleteAllAsync();
            return new JObject();
        }

        public async Task<JObject> QueryFilterAsync(JObject command)
        {
            // Missing inputs get defaults: an empty ConditionGroup for Filter, null for OrderBy,
            // Limit 100 and Offset 0. For example, Limit 20 with Offset 40 asks for the page of 20
            // that follows the first 40 matches.
            var (items, total) = await repository.QueryFilterAsync(
                command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                command["OrderBy"]?.ToObject<OrderBy>(),
                command.Value<int?>("Limit") ?? 100,
                command.Value<int?>("Offset") ?? 0,
                command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray());
            // Total is returned beside the page items under its own key, separate from Models.
            return JObject.FromObject(new { Models = items, Total = total });
        }

        /// <summary>
        /// Default is false when absent or null, and is passed to the repository unchanged along
        /// with the filter and the ordering.
        /// </summary>
        public async Task<JObject> QueryFilterFirstAsync(JObject command)
            => JObject.FromObject(new {
                Model = await repository.QueryFilterFirstAsync(
                    command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                    command["OrderBy"]?.ToObject<OrderBy>(),
                    command.Value<bool?>("Default") ?? false,
                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// Takes no OrderBy, unlike QueryFilterFirstAsync; Filter and Default fall back exactly as
        /// they do there.
        /// </summary>
        public async Task<JObject> QueryFilterSingleAsync(JObject command)
            => JObject.FromObject(new {
                Model = await repository.QueryFilterSingleAsync(
                    command["Filter"]?.ToObject<ConditionGroup>() ?? new ConditionGroup(),
                    command.Value<bool?>("Default") ?? false,
                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// The Query string is handed to the repository unchanged, together with ReturnProperties.
        /// </summary>
        public async Task<JObject> QuerySqlAsync(JObject command)
            => JObject.FromObject(new {
                Models = await repository.QuerySqlAsync(
                    command.Value<string>("Query"),
                    command["ReturnProperties"]?.Select(x => x.Value<string>())?.ToArray()) });

        /// <summary>
        /// Ignores the command body and serializes the shared MailLogConfig value.
        /// </summary>
        public async Task<JObject> ConfigAsync(JObject command)
            => JObject.FromObject(MailLogConfig.Value);
    }

    #region Command handlers
    #region Add
    /// <summary>
    /// Binds 'MailLogs.Add' to the executor's 'Add' branch; every handler below repeats this flow
    /// with its own name.
    /// </summary>
    [Command("MailLogs.Add")]
    public class MailLogAddCommandHandler : BaseModelValidation, IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        /// <summary>
        /// The manager is stored instead of the executor, so the MailLog service is resolved anew
        /// on each Handle call.
        /// </summary>
        private readonly ICRUDServiceManager _manager;

        /// <summary>
        /// Hands the MailLog config to the base class, which supplies ValidateCommand and the
        /// _config used for schemas.
        /// </summary>
        public MailLogAddCommandHandler(ICRUDServiceManager manager) : base(MailLogConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // Runs before the service lookup, so the command is checked against the config ahead
            // of any repository work.
            ValidateCommand("Add", command);
            // A null service throws ModelNotLoaded rather than failing later with a
            // NullReferenceException on ExecuteAsync.
            return await (_manager.GetService("MailLog")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailLog' не загружена в рантайме"))
                .ExecuteAsync("Add", command);
        }
        /// <summary>
        /// Builds the accepted command properties from the same config entry that validation uses
        /// for 'Add'.
        /// </summary>
        public SAL.Schema.PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Add");
        /// <summary>
        /// No result schema is supplied for this command.
        /// </summary>
        public SAL.Schema.PropertyConfig[] GetResultSchema(string commandName) => null;

    }
    #endregion
    #region Get
    /// <summary>
    /// Same flow as the Add handler, routed to the 'Get' branch, which reads Id as a long.
    /// </summary>
    [Command("MailLogs.Get")]
    public class MailLogGetCommandHandler : BaseModelValidation, IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public MailLogGetCommandHandler(ICRUDServiceManager manager) : base(MailLogConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // The name given to ValidateCommand, ExecuteAsync and the schema lookup must be the
            // same string, or validation and execution would disagree.
            ValidateCommand("Get", command);
            return await (_manager.GetService("MailLog")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailLog' не загружена в рантайме"))
                .ExecuteAsync("Get", command);
        }
        public SAL.Schema.PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Get");
        public SAL.Schema.PropertyConfig[] GetResultSchema(string commandName) => null;

    }
    #endregion
    #region GetAll
    /// <summary>
    /// Same flow, routed to 'GetAll', where an optional Limit picks between two repository
    /// overloads.
    /// </summary>
    [Command("MailLogs.GetAll")]
    public class MailLogGetAllCommandHandler : BaseModelValidation, IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public MailLogGetAllCommandHandler(ICRUDServiceManager manager) : base(MailLogConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("GetAll", command);
            return await (_manager.GetService("MailLog")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailLog' не загружена в рантайме"))
                .ExecuteAsync("GetAll", command);
        }
        public SAL.Schema.PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "GetAll");
        public SAL.Schema.PropertyConfig[] GetResultSchema(string commandName) => null;

    }
    #endregion
    #region GetList
    /// <summary>
    /// Same flow, routed to 'GetList', which needs an Ids array.
    /// </summary>
    [Command("MailLogs.GetList")]
    public class MailLogGetListCommandHandler : BaseModelValidation, IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public MailLogGetListCommandHandler(ICRUDServiceManager manager) : base(MailLogConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("GetList", command);
            return await (_manager.GetService("MailLog")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailLog' не загружена в рантайме"))
                .ExecuteAsync("GetList", command);
        }
        public SAL.Schema.PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "GetList");
        public SAL.Schema.PropertyConfig[] GetResultSchema(string commandName) => null;

    }
    #endregion
    #region QueryFilter
    /// <summary>
    /// Same flow, routed to 'QueryFilter', which fills in the Filter, Limit and Offset defaults and
    /// returns Total.
    /// </summary>
    [Command("MailLogs.QueryFilter")]
    public class MailLogQueryFilterCommandHandler : BaseModelValidation, IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public MailLogQueryFilterCommandHandler(ICRUDServiceManager manager) : base(MailLogConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("QueryFilter", command);
            return await (_manager.GetService("MailLog")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailLog' не загружена в рантайме"))
                .ExecuteAsync("QueryFilter", command);
        }
        public SAL.Schema.PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilter");
        public SAL.Schema.PropertyConfig[] GetResultSchema(string commandName) => null;

    }
    #endregion
    #region QueryFilterFirst
    /// <summary>
    /// Same flow, routed to 'QueryFilterFirst', which honours OrderBy and Default.
    /// </summary>
    [Command("MailLogs.QueryFilterFirst")]
    public class MailLogQueryFilterFirstCommandHandler : BaseModelValidation, IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public MailLogQueryFilterFirstCommandHandler(ICRUDServiceManager manager) : base(MailLogConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("QueryFilterFirst", command);
            return await (_manager.GetService("MailLog")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailLog' не загружена в рантайме"))
                .ExecuteAsync("QueryFilterFirst", command);
        }
        /// <summary>
        /// The schema comes from the 'QueryFilterFirst' config entry, matching the name validated
        /// and executed above.
        /// </summary>
        public SAL.Schema.PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilterFirst");
        public SAL.Schema.PropertyConfig[] GetResultSchema(string commandName) => null;

    }
    #endregion
    #endregion
}
