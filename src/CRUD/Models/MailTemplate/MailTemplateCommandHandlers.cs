/*
 * Exposes four MailTemplate operations (QueryFilterSingle, Update, Delete and Config) as named
 * commands, each following the same path. The handler first validates the incoming JSON against
 * MailTemplateConfig for its operation. It then looks up the MailTemplate service from the
 * injected manager and forwards the unchanged command under the same operation name, returning the
 * service's result. Because validation runs first, a malformed command is rejected even when the
 * model is not loaded. Each handler describes its input through CommandSchemas.Of and declares no
 * result schema.
 */
using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Validation;
using CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

namespace CRUD.Models.MailTemplate;

/// <summary>
/// The attribute name uses the MailTemplates prefix, but the service lookup below uses the singular
/// MailTemplate; each must match its own registration.
/// </summary>
[Command("MailTemplates.QueryFilterSingle")]
public class MailTemplateQueryFilterSingleCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
{
	private readonly ICRUDServiceManager _manager;
	public MailTemplateQueryFilterSingleCommandHandler(ICRUDServiceManager manager) : base(MailTemplateConfig.Value) => _manager = manager;

	public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
	{
		// The operation name passed here must be the same one used for the schema and for
		// ExecuteAsync, or validation would check a different shape from the one executed.
		ValidateCommand("QueryFilterSingle", command);
		// A missing service raises SALCommandException with code ModelNotLoaded instead of
		// returning null to the caller.
		var service = _manager.GetService("MailTemplate") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailTemplate' не загружена в рантайме");
		return await service.ExecuteAsync("QueryFilterSingle", command);
	}

	/// <summary>
	/// The input schema comes from the same config and operation name that ValidateCommand uses, so
	/// the advertised shape matches what is checked.
	/// </summary>
	public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "QueryFilterSingle");
	/// <summary>
	/// Returning null declares no result schema for this command.
	/// </summary>
	public PropertyConfig[] GetResultSchema(string commandName) => null;
}

[Command("MailTemplates.Update")]
public class MailTemplateUpdateCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
{
	private readonly ICRUDServiceManager _manager;
	public MailTemplateUpdateCommandHandler(ICRUDServiceManager manager) : base(MailTemplateConfig.Value) => _manager = manager;

	public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
	{
		// Update is validated against the Update rules of the config before the service is
		// contacted.
		ValidateCommand("Update", command);
		var service = _manager.GetService("MailTemplate") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailTemplate' не загружена в рантайме");
		return await service.ExecuteAsync("Update", command);
	}

	public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Update");
	public PropertyConfig[] GetResultSchema(string commandName) => null;
}

[Command("MailTemplates.Delete")]
public class MailTemplateDeleteCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
{
	private readonly ICRUDServiceManager _manager;
	public MailTemplateDeleteCommandHandler(ICRUDServiceManager manager) : base(MailTemplateConfig.Value) => _manager = manager;

	public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
	{
		// Delete is exposed as a command here even though the handler only forwards it; whether
		// the service accepts it is up to the service.
		ValidateCommand("Delete", command);
		var service = _manager.GetService("MailTemplate") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailTemplate' не загружена в рантайме");
		return await service.ExecuteAsync("Delete", command);
	}

	public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Delete");
	public PropertyConfig[] GetResultSchema(string commandName) => null;
}

[Command("MailTemplates.Config")]
public class MailTemplateConfigCommandHandler : BaseModelValidation, IRawCommandHandler, ICommandSchemaProvider
{
	private readonly ICRUDServiceManager _manager;
	public MailTemplateConfigCommandHandler(ICRUDServiceManager manager) : base(MailTemplateConfig.Value) => _manager = manager;

	public async Task<JObject> Handle(string commandName, JObject command, SALContext context)
	{
		// Config goes through the same validation and forwarding as data operations, so it also
		// fails with ModelNotLoaded when the service is missing.
		ValidateCommand("Config", command);
		var service = _manager.GetService("MailTemplate") ?? throw new SALCommandException("ModelNotLoaded", "CRUD-модель 'MailTemplate' не загружена в рантайме");
		return await service.ExecuteAsync("Config", command);
	}

	public PropertyConfig[] GetCommandSchema(string commandName) => CommandSchemas.Of(_config, "Config");
	public PropertyConfig[] GetResultSchema(string commandName) => null;
}
