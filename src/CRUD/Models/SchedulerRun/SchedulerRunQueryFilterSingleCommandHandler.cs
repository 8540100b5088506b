/*
 * Validates and forwards SchedulerRuns.QueryFilterSingle commands to the SchedulerRun service in
 * the same order as the sibling handlers: validate, look up, execute. Schema queries answer with
 * the QueryFilterSingle input properties and no result schema.
 */
namespace CRUD.Models.SchedulerRun;

using global::CRUD.Core.Implementations.Validation;
using global::CRUD.Core.Definitions;
using global::CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

[Command("SchedulerRuns.QueryFilterSingle",
	exposure: Exposure.Local)]
public class SchedulerRunQueryFilterSingleCommandHandler : BaseModelValidation,
	IRawCommandHandler, ICommandSchemaProvider {
	private readonly ICRUDServiceManager _manager;
	public SchedulerRunQueryFilterSingleCommandHandler(ICRUDServiceManager manager)
		: base(SchedulerRunConfig.Value) {
		_manager = manager;
	}
	public async Task<JObject> Handle(string commandName,
		JObject command,
		SALContext context) {
		// Validation against the QueryFilterSingle action runs before the service is looked up;
		// the commandName parameter plays no part.
		ValidateCommand("QueryFilterSingle", command);
		return await (_manager.GetService("SchedulerRun") ??
				throw new SALCommandException("ModelNotLoaded",
					"CRUD-модель 'SchedulerRun' не загружена в рантайме"))
			.ExecuteAsync("QueryFilterSingle", command);
	}
	public PropertyConfig[]? GetCommandSchema(
		string commandName) =>
		CommandSchemas.Of(_config, "QueryFilterSingle");
	/// <summary>
	/// Returns null for every commandName.
	/// </summary>
	public PropertyConfig[]? GetResultSchema(
		string commandName) =>
		null;
}
