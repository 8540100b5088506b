/*
 * Exposes each ObneniaItem operation as its own registered command through thin handler classes
 * that do no work of their own. When Handle is called, a handler asks the injected
 * ICRUDServiceManager for the service registered as "ObneniaItem". It passes the raw command
 * JObject to that service's ExecuteAsync with a fixed operation key and returns the result
 * unchanged. If the lookup gives null, a SALCommandException with code "ModelNotLoaded" is thrown
 * and nothing runs. Schema queries never touch the manager. They are answered from the model
 * config held by the base class.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using SAL.Abstractions;
using SAL.Schema;
using CRUD.Core;
using CRUD.Core.Implementations.Validation;
using CRUD.Core.Syntax;
using CRUD.Core.Syntax.Common;
using CRUD.Core.Definitions;
namespace CRUD.Models.ObneniaItem
{
	/// <summary>
	/// Each handler here follows the same pattern: the attribute name "ObneniaItems.X" is what
	/// callers send, and the string passed to ExecuteAsync and CommandSchemas.Of is the bare "X".
	/// The two must stay in step, or a command would run one operation while advertising another's
	/// schema.
	/// </summary>
	[Command("ObneniaItems.AddList")]
	public class ObneniaItemAddListCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		/// <summary>
		/// Only the manager is stored, never the service it returns, so the lookup runs again on
		/// every Handle call and a model loaded after construction is still found.
		/// </summary>
		private readonly ICRUDServiceManager _manager;

		/// <summary>
		/// ObneniaItemConfig.Value is handed to the base class, which exposes it as _config; the
		/// schema methods read that config, so every handler for this model must pass the same
		/// value.
		/// </summary>
		public ObneniaItemAddListCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			// The constructor does no lookup, so building a handler succeeds even while the model
			// is not loaded; the failure only shows up when a command is handled.
			_manager = manager;
		}

		/// <summary>
		/// commandName and context are never read: the operation key is fixed in the body, and only
		/// the command object reaches the service.
		/// </summary>
		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			// The parentheses make the throw part of the receiver expression, so ExecuteAsync is
			// only reached on a non-null service. For example, if GetService("ObneniaItem")
			// returns null, the caller's awaited task faults with ModelNotLoaded and a message
			// saying the CRUD model 'ObneniaItem' is not loaded at runtime.
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("AddList", command);
		}

		/// <summary>
		/// The commandName argument is ignored, so this always returns the "AddList" schema from
		/// the base-class config, whatever name the caller asks about.
		/// </summary>
		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "AddList");
		/// <summary>
		/// Returns null rather than an empty array, so anything reading result schemas from these
		/// handlers must cope with a missing value.
		/// </summary>
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// Same forwarding shape as AddList; only the key "Delete" differs, and it occurs twice in this
	/// class, once in Handle and once in GetCommandSchema.
	/// </summary>
	[Command("ObneniaItems.Delete")]
	public class ObneniaItemDeleteCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		/// <summary>
		/// Every handler passes ObneniaItemConfig.Value to the base, so all schemas in this file
		/// are read from one shared config.
		/// </summary>
		public ObneniaItemDeleteCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("Delete", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Delete");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// No argument check happens before ExecuteAsync("DeleteAll", ...); the command object is
	/// passed through exactly as received, even when it is empty.
	/// </summary>
	[Command("ObneniaItems.DeleteAll")]
	public class ObneniaItemDeleteAllCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemDeleteAllCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("DeleteAll", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "DeleteAll");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// DeleteList differs from Delete only in the key string sent to ExecuteAsync and to
	/// CommandSchemas.Of.
	/// </summary>
	[Command("ObneniaItems.DeleteList")]
	public class ObneniaItemDeleteListCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemDeleteListCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("DeleteList", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "DeleteList");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// Get returns whatever JObject the service produces; nothing here reshapes it or checks it
	/// against a result schema.
	/// </summary>
	[Command("ObneniaItems.Get")]
	public class ObneniaItemGetCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemGetCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("Get", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Get");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// GetAll forwards its command unchanged, so any paging or filter fields reach the service only
	/// if the caller puts them in the command object.
	/// </summary>
	[Command("ObneniaItems.GetAll")]
	public class ObneniaItemGetAllCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemGetAllCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("GetAll", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "GetAll");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// The GetList key must match an operation name the service accepts, since this class only
	/// selects the operation by string.
	/// </summary>
	[Command("ObneniaItems.GetList")]
	public class ObneniaItemGetListCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemGetListCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("GetList", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "GetList");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// QueryFilter forwards the filter untouched; the schema advertised for it comes from the
	/// "QueryFilter" entry of the shared config.
	/// </summary>
	[Command("ObneniaItems.QueryFilter")]
	public class ObneniaItemQueryFilterCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemQueryFilterCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("QueryFilter", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilter");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// QueryFilterFirst and QueryFilterSingle are separate keys, so swapping one string would run
	/// the other operation while the attribute still advertises this one.
	/// </summary>
	[Command("ObneniaItems.QueryFilterFirst")]
	public class ObneniaItemQueryFilterFirstCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemQueryFilterFirstCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("QueryFilterFirst", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilterFirst");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// Like the other query handlers, this one passes the context argument nowhere, so nothing from
	/// it reaches the service.
	/// </summary>
	[Command("ObneniaItems.QueryFilterSingle")]
	public class ObneniaItemQueryFilterSingleCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemQueryFilterSingleCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("QueryFilterSingle", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilterSingle");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// Update sends its command the same way as UpdateList; the two differ only in the operation
	/// key.
	/// </summary>
	[Command("ObneniaItems.Update")]
	public class ObneniaItemUpdateCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemUpdateCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("Update", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Update");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// UpdateList forwards the whole list in one ExecuteAsync call; nothing here splits it into
	/// single updates.
	/// </summary>
	[Command("ObneniaItems.UpdateList")]
	public class ObneniaItemUpdateListCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemUpdateListCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("UpdateList", command);
		}

		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "UpdateList");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}

	/// <summary>
	/// Config also runs through ExecuteAsync, so it fails with ModelNotLoaded too when the service
	/// is absent.
	/// </summary>
	[Command("ObneniaItems.Config")]
	public class ObneniaItemConfigCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
	{
		private readonly ICRUDServiceManager _manager;

		public ObneniaItemConfigCommandHandler(ICRUDServiceManager manager) : base(ObneniaItemConfig.Value)
		{
			_manager = manager;
		}

		public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
		{
			return await (_manager.GetService("ObneniaItem")
				?? throw new SALCommandException("ModelNotLoaded",
						"CRUD-модель 'ObneniaItem' не загружена в рантайме"))
					.ExecuteAsync("Config", command);
		}

		/// <summary>
		/// Unlike Handle, the schema for Config can still be read while the model is not loaded,
		/// because it comes from the static config and not from the manager.
		/// </summary>
		public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Config");
		public PropertyConfig[] GetResultSchema(string commandName) => null;
	}
}
