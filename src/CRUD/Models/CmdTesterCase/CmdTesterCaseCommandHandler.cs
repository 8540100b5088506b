/*
 * Exposes four CmdTesterCase operations as API commands, one handler class per operation. Each
 * handler first validates the incoming JObject against CmdTesterCaseConfig for its operation. It
 * then asks the service manager for the "CmdTesterCase" service and forwards the command under the
 * same operation name, returning the service's result unchanged. If the manager has no such
 * service, a SALCommandException with code ModelNotLoaded is thrown. Each handler's command schema
 * comes from the same config and operation name, and none of them reports a result schema.
 */
using System.Threading.Tasks;
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.CmdTesterCase
{
    /// <summary>
    /// The attribute binds this class to CmdTesterCases.QueryFilterSingle; the operation string
    /// used in the methods below must match it.
    /// </summary>
    [Command("CmdTesterCases.QueryFilterSingle", Exposure.API)]
    public class CmdTesterCaseQueryFilterSingleCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        /// <summary>
        /// The config passed to the base constructor drives validation. _config, which
        /// GetCommandSchema reads, is not declared here and comes from the base class.
        /// </summary>
        public CmdTesterCaseQueryFilterSingleCommandHandler(ICRUDServiceManager manager) : base(CmdTesterCaseConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // Validation runs before the service lookup, so a malformed command fails even when
            // the model is not loaded.
            ValidateCommand("QueryFilterSingle", command);

            // The lookup runs on every call, so the outcome depends on what the manager holds at
            // call time.
            return await (_manager.GetService("CmdTesterCase") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'CmdTesterCase' не загружена в рантайме"))
                .ExecuteAsync("QueryFilterSingle", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            return CommandSchemas.Of(_config, "QueryFilterSingle");
        }

        public PropertyConfig[] GetResultSchema(string commandName)
        {
            // Returns null rather than an empty array, so callers get no result schema for this
            // command.
            return null;
        }
    }

    [Command("CmdTesterCases.Update", Exposure.API)]
    public class CmdTesterCaseUpdateCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public CmdTesterCaseUpdateCommandHandler(ICRUDServiceManager manager) : base(CmdTesterCaseConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // Same order as above: validate for Update, then forward to the service.
            ValidateCommand("Update", command);

            return await (_manager.GetService("CmdTesterCase") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'CmdTesterCase' не загружена в рантайме"))
                .ExecuteAsync("Update", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            return CommandSchemas.Of(_config, "Update");
        }

        public PropertyConfig[] GetResultSchema(string commandName)
        {
            return null;
        }
    }

    [Command("CmdTesterCases.Delete", Exposure.API)]
    public class CmdTesterCaseDeleteCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public CmdTesterCaseDeleteCommandHandler(ICRUDServiceManager manager) : base(CmdTesterCaseConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // Delete follows the same path of validating and then forwarding; only the operation
            // name differs.
            ValidateCommand("Delete", command);

            return await (_manager.GetService("CmdTesterCase") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'CmdTesterCase' не загружена в рантайме"))
                .ExecuteAsync("Delete", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            return CommandSchemas.Of(_config, "Delete");
        }

        public PropertyConfig[] GetResultSchema(string commandName)
        {
            return null;
        }
    }

    [Command("CmdTesterCases.Config", Exposure.API)]
    public class CmdTesterCaseConfigCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
    {
        private readonly ICRUDServiceManager _manager;

        public CmdTesterCaseConfigCommandHandler(ICRUDServiceManager manager) : base(CmdTesterCaseConfig.Value)
        {
            _manager = manager;
        }

        public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            // Config also passes through ValidateCommand before it is forwarded.
            ValidateCommand("Config", command);

            return await (_manager.GetService("CmdTesterCase") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'CmdTesterCase' не загружена в рантайме"))
                .ExecuteAsync("Config", command);
        }

        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            return CommandSchemas.Of(_config, "Config");
        }

        public PropertyConfig[] GetResultSchema(string commandName)
        {
            return null;
        }
    }
}
