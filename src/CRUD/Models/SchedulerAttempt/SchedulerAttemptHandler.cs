/*
 * Registers six internal commands, from SchedulerAttempts.Get to SchedulerAttempts.Config, each in
 * its own handler class. Every handler takes the same path: it validates the incoming JSON against
 * the SchedulerAttempt config for a fixed action name, asks the service manager for the service
 * keyed "SchedulerAttempt", fails with ModelNotLoaded when none is returned, and forwards the
 * command under that same action name. These action names are the six cases that
 * SchedulerAttemptCRUDCommandExecutor.ExecuteAsync accepts. Command schemas are derived from the
 * config, and no result schema is given.
 */
using System;
using System.Threading.Tasks;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using CRUD.Core.Syntax.Common;
using SAL.Abstractions;
using SAL.Schema;
using Newtonsoft.Json.Linq;
namespace CRUD.Models.SchedulerAttempt
{
    [Command("SchedulerAttempts.Get", Exposure.Internal)]
    public class SchedulerAttemptGetCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        /// <summary>
        /// The service is looked up through this manager on each call rather than kept, so the
        /// outcome reflects the manager's state at call time.
        /// </summary>
        private readonly ICRUDServiceManager _manager;

        /// <summary>
        /// The shared SchedulerAttemptConfig.Value goes to the base class, which then supplies
        /// _config for validation and schemas.
        /// </summary>
        public SchedulerAttemptGetCommandHandler(ICRUDServiceManager manager)
            : base(SchedulerAttemptConfig.Value)
        {
            _manager = manager;
        }

        /// <summary>
        /// commandName is ignored, and the action is fixed to "Get" for both validation and the
        /// forwarded call.
        /// </summary>
        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // Validation runs before the service lookup and uses the config's "Get" rules.
            ValidateCommand("Get", command);
            // The ?? throw turns a missing service into a SALCommandException with code
            // ModelNotLoaded instead of a null dereference.
            return await (_manager.GetService("SchedulerAttempt")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerAttempt' не загружена в рантайме"))
                .ExecuteAsync("Get", command);
        }

        /// <summary>
        /// The input schema comes from the config entry for the fixed action, not from commandName.
        /// </summary>
        public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Get");
        /// <summary>
        /// No result schema is declared, and the same holds for every handler here.
        /// </summary>
        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }

    [Command("SchedulerAttempts.GetAll", Exposure.Internal)]
    public class SchedulerAttemptGetAllCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerAttemptGetAllCommandHandler(ICRUDServiceManager manager)
            : base(SchedulerAttemptConfig.Value)
        {
            _manager = manager;
        }

        /// <summary>
        /// Follows the same flow as the Get handler. A Limit field in the command later picks the
        /// limited repository overload in the executor.
        /// </summary>
        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("GetAll", command);
            return await (_manager.GetService("SchedulerAttempt")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerAttempt' не загружена в рантайме"))
                .ExecuteAsync("GetAll", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "GetAll");
        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }

    [Command("SchedulerAttempts.QueryFilter", Exposure.Internal)]
    public class SchedulerAttemptQueryFilterCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerAttemptQueryFilterCommandHandler(ICRUDServiceManager manager)
            : base(SchedulerAttemptConfig.Value)
        {
            _manager = manager;
        }

        /// <summary>
        /// Results carry Models and TotalLength, and the executor defaults Limit and Offset to 100
        /// and 0.
        /// </summary>
        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("QueryFilter", command);
            return await (_manager.GetService("SchedulerAttempt")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerAttempt' не загружена в рантайме"))
                .ExecuteAsync("QueryFilter", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilter");
        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }

    [Command("SchedulerAttempts.QueryFilterFirst", Exposure.Internal)]
    public class SchedulerAttemptQueryFilterFirstCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerAttemptQueryFilterFirstCommandHandler(ICRUDServiceManager manager)
            : base(SchedulerAttemptConfig.Value)
        {
            _manager = manager;
        }

        /// <summary>
        /// The executor reads Filter, OrderBy, Default and ReturnProperties from the forwarded
        /// command.
        /// </summary>
        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("QueryFilterFirst", command);
            return await (_manager.GetService("SchedulerAttempt")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerAttempt' не загружена в рантайме"))
                .ExecuteAsync("QueryFilterFirst", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilterFirst");
        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }

    [Command("SchedulerAttempts.QueryFilterSingle", Exposure.Internal)]
    public class SchedulerAttemptQueryFilterSingleCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerAttemptQueryFilterSingleCommandHandler(ICRUDServiceManager manager)
            : base(SchedulerAttemptConfig.Value)
        {
            _manager = manager;
        }

        /// <summary>
        /// This one is forwarded without OrderBy; the executor reads only Filter, Default and
        /// ReturnProperties.
        /// </summary>
        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("QueryFilterSingle", command);
            return await (_manager.GetService("SchedulerAttempt")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerAttempt' не загружена в рантайме"))
                .ExecuteAsync("QueryFilterSingle", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilterSingle");
        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }

    [Command("SchedulerAttempts.Config", Exposure.Internal)]
    public class SchedulerAttemptConfigCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public SchedulerAttemptConfigCommandHandler(ICRUDServiceManager manager)
            : base(SchedulerAttemptConfig.Value)
        {
            _manager = manager;
        }

        /// <summary>
        /// Config still goes through validation and the service lookup, even though the executor's
        /// ConfigAsync ignores the command body.
        /// </summary>
        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            ValidateCommand("Config", command);
            return await (_manager.GetService("SchedulerAttempt")
                ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'SchedulerAttempt' не загружена в рантайме"))
                .ExecuteAsync("Config", command);
        }

        /// <summary>
        /// The schema is taken from the config's "Config" entry, like the other handlers take
        /// theirs.
        /// </summary>
        public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Config");
        public PropertyConfig[] GetResultSchema(string commandName) => null;
    }
}
