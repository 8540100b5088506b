/*
 * Exposes environment-value operations as separately registered commands, one class per operation,
 * each tagged with a CommandAttribute such as EnvironmentValues.Get and Exposure.Both. Each
 * handler follows the same path. It validates the incoming JSON for its operation against the
 * model configuration given to the base class. It then looks up the service registered as
 * "EnvironmentValue" through the injected manager and forwards the command to ExecuteAsync under a
 * fixed operation name. That name also selects the command schema reported to callers, and every
 * result schema is null.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Core.Syntax;
using CRUD.Core.Syntax.Common;
using SAL.Schema;
using System;
using System.Threading.Tasks;
using CRUD.Core.Implementations.Validation;

namespace CRUD.Models.EnvironmentValue {
    /// <summary>
    /// The attribute binds this class to EnvironmentValues.Add. The commandName argument of Handle
    /// is never consulted, so the operation is always Add whatever name the call was routed with.
    /// </summary>
    [SAL.Abstractions.CommandAttribute("EnvironmentValues.Add", SAL.Abstractions.Exposure.Both)]
    public class EnvironmentValueAddCommandHandler : BaseModelValidation, SAL.Abstractions.IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly CRUD.Core.Definitions.ICRUDServiceManager _manager;

        /// <summary>
        /// The base class receives the model configuration, which both ValidateCommand and the
        /// schema lookup use. The manager is kept only to find the executing service on each call.
        /// </summary>
        public EnvironmentValueAddCommandHandler(CRUD.Core.Definitions.ICRUDServiceManager manager) : base (CRUD.Models.EnvironmentValue.EnvironmentValueConfig.Value)
        {
            _manager = manager;
        }
    
        public async System.Threading.Tasks.Task<Newtonsoft.Json.Linq.JObject> Handle(string commandName, Newtonsoft.Json.Linq.JObject command, SAL.Abstractions.SALContext context)
        {
            // Validation comes first, so if ValidateCommand throws, no service is looked up and
            // nothing reaches the repository.
            this.ValidateCommand("Add", command);
            // The service is resolved on every call rather than cached, and a null lookup becomes
            // SALCommandException with code ModelNotLoaded. The string "Add" must be a name the
            // service's ExecuteAsync accepts, and the executor in this model rejects any other
            // name with HandlerNotConfigured.
            return await (_manager.GetService("EnvironmentValue") ?? throw new SAL.Abstractions.SALCommandException("ModelNotLoaded", "CRUD-модель 'EnvironmentValue' не загружена в рантайме")).ExecuteAsync("Add", command);
        }
        
        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            // The schema is looked up by operation name in the model configuration, so editing
            // that configuration changes what this command advertises.
            return CommandSchemas.Of(_config, "Add");
        }
        public PropertyConfig[] GetResultSchema(string commandName)
        {
            // No result schema is described for this command.
            return null;
        }
    }
    
    /// <summary>
    /// Same pattern as the Add handler, with "AddList" used for validation, dispatch and schema.
    /// </summary>
    [SAL.Abstractions.CommandAttribute("EnvironmentValues.AddList", SAL.Abstractions.Exposure.Both)]
    public class EnvironmentValueAddListCommandHandler : BaseModelValidation, SAL.Abstractions.IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly CRUD.Core.Definitions.ICRUDServiceManager _manager;

        public EnvironmentValueAddListCommandHandler(CRUD.Core.Definitions.ICRUDServiceManager manager) : base (CRUD.Models.EnvironmentValue.EnvironmentValueConfig.Value)
        {
            _manager = manager;
        }
    
        public async System.Threading.Tasks.Task<Newtonsoft.Json.Linq.JObject> Handle(string commandName, Newtonsoft.Json.Linq.JObject command, SAL.Abstractions.SALContext context)
        {
            this.ValidateCommand("AddList", command);
            // After validation the command, including its Models array, is forwarded unchanged.
            return await (_manager.GetService("EnvironmentValue") ?? throw new SAL.Abstractions.SALCommandException("ModelNotLoaded", "CRUD-модель 'EnvironmentValue' не загружена в рантайме")).ExecuteAsync("AddList", command);
        }
        
        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            return CommandSchemas.Of(_config, "AddList");
        }
        public PropertyConfig[] GetResultSchema(string commandName)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Same pattern, with "Delete" as the fixed operation name.
    /// </summary>
    [SAL.Abstractions.CommandAttribute("EnvironmentValues.Delete", SAL.Abstractions.Exposure.Both)]
    public class EnvironmentValueDeleteCommandHandler : BaseModelValidation, SAL.Abstractions.IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly CRUD.Core.Definitions.ICRUDServiceManager _manager;

        public EnvironmentValueDeleteCommandHandler(CRUD.Core.Definitions.ICRUDServiceManager manager) : base (CRUD.Models.EnvironmentValue.EnvironmentValueConfig.Value)
        {
            _manager = manager;
        }
    
        public async System.Threading.Tasks.Task<Newtonsoft.Json.Linq.JObject> Handle(string commandName, Newtonsoft.Json.Linq.JObject command, SAL.Abstractions.SALContext context)
        {
            this.ValidateCommand("Delete", command);
            // The executor reads only Id from the command passed on here.
            return await (_manager.GetService("EnvironmentValue") ?? throw new SAL.Abstractions.SALCommandException("ModelNotLoaded", "CRUD-модель 'EnvironmentValue' не загружена в рантайме")).ExecuteAsync("Delete", command);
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
    
    /// <summary>
    /// Same pattern, with "DeleteAll" as the fixed operation name.
    /// </summary>
    [SAL.Abstractions.CommandAttribute("EnvironmentValues.DeleteAll", SAL.Abstractions.Exposure.Both)]
    public class EnvironmentValueDeleteAllCommandHandler : BaseModelValidation, SAL.Abstractions.IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly CRUD.Core.Definitions.ICRUDServiceManager _manager;

        public EnvironmentValueDeleteAllCommandHandler(CRUD.Core.Definitions.ICRUDServiceManager manager) : base (CRUD.Models.EnvironmentValue.EnvironmentValueConfig.Value)
        {
            _manager = manager;
        }
    
        public async System.Threading.Tasks.Task<Newtonsoft.Json.Linq.JObject> Handle(string commandName, Newtonsoft.Json.Linq.JObject command, SAL.Abstractions.SALContext context)
        {
            // Validation still runs for DeleteAll, although the executor reads nothing from the
            // command.
            this.ValidateCommand("DeleteAll", command);
            return await (_manager.GetService("EnvironmentValue") ?? throw new SAL.Abstractions.SALCommandException("ModelNotLoaded", "CRUD-модель 'EnvironmentValue' не загружена в рантайме")).ExecuteAsync("DeleteAll", command);
        }
        
        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            return CommandSchemas.Of(_config, "DeleteAll");
        }
        public PropertyConfig[] GetResultSchema(string commandName)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Same pattern, with "DeleteList" as the fixed operation name; the executor reads only the Ids
    /// array.
    /// </summary>
    [SAL.Abstractions.CommandAttribute("EnvironmentValues.DeleteList", SAL.Abstractions.Exposure.Both)]
    public class EnvironmentValueDeleteListCommandHandler : BaseModelValidation, SAL.Abstractions.IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly CRUD.Core.Definitions.ICRUDServiceManager _manager;

        public EnvironmentValueDeleteListCommandHandler(CRUD.Core.Definitions.ICRUDServiceManager manager) : base (CRUD.Models.EnvironmentValue.EnvironmentValueConfig.Value)
        {
            _manager = manager;
        }
    
        public async System.Threading.Tasks.Task<Newtonsoft.Json.Linq.JObject> Handle(string commandName, Newtonsoft.Json.Linq.JObject command, SAL.Abstractions.SALContext context)
        {
            this.ValidateCommand("DeleteList", command);
            return await (_manager.GetService("EnvironmentValue") ?? throw new SAL.Abstractions.SALCommandException("ModelNotLoaded", "CRUD-модель 'EnvironmentValue' не загружена в рантайме")).ExecuteAsync("DeleteList", command);
        }
        
        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            return CommandSchemas.Of(_config, "DeleteList");
        }
        public PropertyConfig[] GetResultSchema(string commandName)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Same pattern, with "Get" as the fixed operation name.
    /// </summary>
    [SAL.Abstractions.CommandAttribute("EnvironmentValues.Get", SAL.Abstractions.Exposure.Both)]
    public class EnvironmentValueGetCommandHandler : BaseModelValidation, SAL.Abstractions.IRawCommandHandler, SAL.Schema.ICommandSchemaProvider
    {
        private readonly CRUD.Core.Definitions.ICRUDServiceManager _manager;

        public EnvironmentValueGetCommandHandler(CRUD.Core.Definitions.ICRUDServiceManager manager) : base (CRUD.Models.EnvironmentValue.EnvironmentValueConfig.Value)
        {
            _manager = manager;
        }
    
        public async System.Threading.Tasks.Task<Newtonsoft.Json.Linq.JObject> Handle(string commandName, Newtonsoft.Json.Linq.JObject command, SAL.Abstractions.SALContext context)
        {
            this.ValidateCommand("Get", command);
            // The executor reads Id and the optional ReturnProperties from the command forwarded
            // here.
            return await (_manager.GetService("EnvironmentValue") ?? throw new SAL.Abstractions.SALCommandException("ModelNotLoaded", "CRUD-модель 'EnvironmentValue' не загружена в рантайме")).ExecuteAsync("Get", command);
        }
        
        public PropertyConfig[] GetCommandSchema(string commandName)
        {
            // The schema is taken from the same configuration that ValidateCommand checked the
            // command against.
            return CommandSchemas.Of(_config, "Get");
        }
        public PropertyConfig[] GetResultSchema(string commandName)
        {
            // Null here, as in every handler in this file.
            return null;
        }
    }
    
}
