/*
 * Handles SchedulerRuns.GetAll locally. It validates the command as GetAll and passes it to the
 * SchedulerRun service under that fixed name, whatever commandName the caller supplied.
 */
namespace CRUD.Models.SchedulerRun;

using global::CRUD.Core.Implementations.Validation;
using global::CRUD.Core.Definitions;
using global::CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;

[Command("SchedulerRuns.GetAll",
	exposure: Exposure.Local)]
public class SchedulerRunGetAllCommandHandler : BaseModelValidation,
	IRawCommandHandler, ICommandSchemaProvider {
	private readonly ICRUDServiceManager _manager;
	public SchedulerRunGetAllCommandHandler(ICRUDServiceManager manager)
		: base(SchedulerRunConfig.Value) {
		_manager = manager;
	}
	public async Task<JObject> Handle(string commandName,
		JObject command,
		SALContext context) {
		ValidateCommand("GetAll", command);
		// A null from GetService means the SchedulerRun model is absent at runtime, and it becomes
		// a SALCommandException with code ModelNotLoaded.
		return await (_manager.GetService("SchedulerRun") ??
				throw new SALCommandException("ModelNotLoaded",
					"CRUD-модель 'SchedulerRun' не загружена в рантайме"))
			.ExecuteAsync("GetAll", command);
	}
	public PropertyConfig[]? GetCommandSchema(
		string commandName) =>
		CommandSchemas.Of(_config, "GetAll");
	/// <summary>
	/// No result schema is described; null is returned for any commandName.
	/// </summary>
	public PropertyConfig[]? GetResultSchema(
		string commandName) =>
		null;
}
