/*
 * Serves the local SchedulerRuns.Config command. It validates the incoming JSON against the
 * SchedulerRun config, then forwards it as Config to whatever service the manager returns for
 * SchedulerRun. It also reports the command's input schema but gives no result schema.
 */
namespace CRUD.Models.SchedulerRun;

using global::CRUD.Core.Implementations.Validation;
using global::CRUD.Core.Definitions;
using global::CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

[Command("SchedulerRuns.Config",
	exposure: Exposure.Local)]
public class SchedulerRunConfigCommandHandler : BaseModelValidation,
	IRawCommandHandler, ICommandSchemaProvider {
	private readonly ICRUDServiceManager _manager;
	public SchedulerRunConfigCommandHandler(ICRUDServiceManager manager)
		: base(SchedulerRunConfig.Value) {
		_manager = manager;
	}
	public async Task<JObject> Handle(string commandName,
		JObject command,
		SALContext context) {
		// Validation for the Config action runs before the service lookup, which uses a fixed
		// model name; the incoming commandName plays no part.
		ValidateCommand("Config", command);
		return await (_manager.GetService("SchedulerRun") ??
				throw new SALCommandException("ModelNotLoaded",
					"CRUD-модель 'SchedulerRun' не загружена в рантайме"))
			.ExecuteAsync("Config", command);
	}
	public PropertyConfig[]? GetCommandSchema(
		string commandName) =>
		CommandSchemas.Of(_config, "Config");
	public PropertyConfig[]? GetResultSchema(
		string commandName) =>
		null;
}
