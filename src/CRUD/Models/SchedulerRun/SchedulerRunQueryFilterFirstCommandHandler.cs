/*
 * Accepts SchedulerRuns.QueryFilterFirst locally and validates it as QueryFilterFirst, using the
 * base class built from SchedulerRunConfig.Value. It then delegates to the service the manager
 * holds under SchedulerRun.
 */
namespace CRUD.Models.SchedulerRun;

using global::CRUD.Core.Implementations.Validation;
using global::CRUD.Core.Definitions;
using global::CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

[Command("SchedulerRuns.QueryFilterFirst",
	exposure: Exposure.Local)]
public class SchedulerRunQueryFilterFirstCommandHandler : BaseModelValidation,
	IRawCommandHandler, ICommandSchemaProvider {
	private readonly ICRUDServiceManager _manager;
	/// <summary>
	/// The shared SchedulerRunConfig.Value given to the base drives both ValidateCommand and the
	/// command schema below.
	/// </summary>
	public SchedulerRunQueryFilterFirstCommandHandler(ICRUDServiceManager manager)
		: base(SchedulerRunConfig.Value) {
		_manager = manager;
	}
	public async Task<JObject> Handle(string commandName,
		JObject command,
		SALContext context) {
		ValidateCommand("QueryFilterFirst", command);
		// A missing service raises ModelNotLoaded instead of a null dereference.
		return await (_manager.GetService("SchedulerRun") ??
				throw new SALCommandException("ModelNotLoaded",
					"CRUD-модель 'SchedulerRun' не загружена в рантайме"))
			.ExecuteAsync("QueryFilterFirst", command);
	}
	public PropertyConfig[]? GetCommandSchema(
		string commandName) =>
		CommandSchemas.Of(_config, "QueryFilterFirst");
	public PropertyConfig[]? GetResultSchema(
		string commandName) =>
		null;
}
