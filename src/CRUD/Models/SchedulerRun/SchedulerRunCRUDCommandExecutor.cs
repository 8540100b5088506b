/*
 * Turns JSON commands for scheduler-run records into calls on an injected repository and wraps
 * each result in a JObject. ExecuteAsync is the string-keyed entry point: it routes six command
 * names to their methods and throws for any other name. Reading methods take an optional
 * ReturnProperties array from the command and pass it on unchanged. Single records come back under
 * Model and lists under Models, with ModelsCount added by QueryFilter; deletes return an empty
 * JObject.
 */
namespace CRUD.Models.SchedulerRun;

using CRUD.Core.Definitions;
using CRUD.Core.Implementations.Conditions;
using global::CRUD.Core.Syntax.Common;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

public class SchedulerRunCRUDCommandExecutor : ICRUDCommandExecutor {
	/// <summary>
	/// All data access goes through this repository, which works with JObject payloads,
	/// SchedulerRunEntity records and long keys; the class keeps no other state.
	/// </summary>
	private readonly ICRUDDapperSimpleRepository
		<JObject, SchedulerRunEntity, long> repository;
	public SchedulerRunCRUDCommandExecutor(ICRUDDapperSimpleRepository
		<JObject, SchedulerRunEntity, long> repository) {
		this.repository = repository;
	}
	public Task<JObject> ExecuteAsync(string commandName,
		JObject command) {
		// Name matching is exact and case-sensitive, so "get" falls to the default arm and throws
		// SALCommandException with code HandlerNotConfigured.
		return commandName switch {
			"Get" => GetAsync(command),
			"GetAll" => GetAllAsync(command),
			"QueryFilter" => QueryFilterAsync(command),
			"QueryFilterFirst" => QueryFilterFirstAsync(command),
			"QueryFilterSingle" => QueryFilterSingleAsync(command),
			"Config" => ConfigAsync(command),
			_ => throw new SALCommandException("HandlerNotConfigured",
				$"Действие '{commandName}' не входит в Handlers модели 'SchedulerRun'"),
		};
	}
	public async Task<JObject> AddAsync(JObject command) {
		// With no ReturnProperties in the command, the null-conditional chain short-circuits and
		// returnProperties is null, not an empty array.
		var returnProperties = command["ReturnProperties"]
			?.Select(x => x.Value<string>())
			.ToArray();
		// The record is rebuilt from nine named fields, so any other property on the command, Id
		// included, never reaches the repository.
		return JObject.FromObject(new {
			Model = await repository.AddAsync(
				JObject.FromObject(new {
					Job_Id = command.Value<long>("Job_Id"),
					Scheduled_At = command.Value<DateTime>("Scheduled_At"),
					Started_At = command.Value<DateTime?>("Started_At"),
					Finished_At = command.Value<DateTime?>("Finished_At"),
					Status = command.Value<string>("Status"),
					Attempts = command.Value<int>("Attempts"),
					Last_Error = command.Value<JObject?>("Last_Error"),
					Result = command.Value<JObject?>("Result"),
					Reason = command.Value<string?>("Reason"),
				}),
				returnProperties)
		});
	}
	public async Task<JObject> AddListAsync(JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x => x.Value<string>())
			.ToArray();
		// Each element of Models is rebuilt with the same nine fields as in AddAsync, and the
		// whole batch goes to the repository in one call.
		return JObject.FromObject(new {
			Models = await repository.AddListAsync(
				command["Models"].Select(x =>
					JObject.FromObject(new {
						Job_Id = x.Value<long>("Job_Id"),
						Scheduled_At = x.Value<DateTime>("Scheduled_At"),
						Started_At = x.Value<DateTime?>("Started_At"),
						Finished_At = x.Value<DateTime?>("Finished_At"),
						Status = x.Value<string>("Status"),
						Attempts = x.Value<int>("Attempts"),
						Last_Error = x.Value<JObject?>("Last_Error"),
						Result = x.Value<JObject?>("Result"),
						Reason = x.Value<string?>("Reason"),
					})).ToArray(),
				returnProperties)
		});
	}
	public async Task<JObject> GetAsync(JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x => x.Value<string>())
			.ToArray();
		return JObject.FromObject(new {
			Model = await repository.GetAsync(command.Value<long>("Id"),
				returnProperties)
		});
	}
	/// <summary>
	/// A Limit in the command selects the limited overload; without it the other overload is called
	/// and no cap is applied here.
	/// </summary>
	public async Task<JObject> GetAllAsync(JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x => x.Value<string>())
			.ToArray();
		var limit = command.Value<int?>("Limit");
		return JObject.FromObject(new {
			Models = limit != null
				? await repository.GetAllAsync(limit.Value,
					returnProperties)
				: await repository.GetAllAsync(returnProperties)
		});
	}
	public async Task<JObject> GetListAsync(JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x => x.Value<string>())
			.ToArray();
		return JObject.FromObject(new {
			Models = await repository.GetListAsync(
				command["Ids"].Select(x =>
					x.Value<long>()).ToArray(),
				returnProperties)
		});
	}
	public async Task<JObject> UpdateAsync(JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x => x.Value<string>())
			.ToArray();
		// The Id is read from inside Model, not from the top level of the command, and the whole
		// model, Id included, is sent as the update payload.
		var model = (JObject)command["Model"];
		return JObject.FromObject(new {
			Model = await repository.UpdateAsync(
				model.Value<long>("Id"),
				model,
				returnProperties)
		});
	}
	public async Task<JObject> UpdateListAsync(JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x => x.Value<string>())
			.ToArray();
		var models = command["Models"].Cast<JObject>()
			.ToArray();
		// ids is built in the same order as models, so position i in both arrays refers to the
		// same record.
		var ids = models.Select(x =>
			x.Value<long>("Id")).ToArray();
		return JObject.FromObject(new {
			Models = await repository.UpdateListAsync(ids,
				models,
				returnProperties)
		});
	}
	/// <summary>
	/// Deletes return an empty JObject, so callers get nothing back beyond the task completing.
	/// </summary>
	public async Task<JObject> DeleteAsync(JObject command) {
		await repository.DeleteAsync(command.Value<long>("Id"));
		return new JObject();
	}
	public async Task<JObject> DeleteListAsync(JObject command) {
		await repository.DeleteListAsync(
			command["Ids"].Select(x =>
				x.Value<long>()).ToArray());
		return new JObject();
	}
	public async Task<JObject> DeleteAllAsync(JObject command) {
		await repository.DeleteAllAsync();
		return new JObject();
	}
	public async Task<JObject> QueryFilterAsync(JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x =>
				x.Value<string>()).ToArray();
		// Missing inputs get defaults: an empty ConditionGroup for Filter, no OrderBy, limit 100
		// and offset 0. A command holding only Offset 200 is sent with limit 100 and offset 200.
		// The returned tuple is split into Models and ModelsCount.
		var (models, count) =
			await repository.QueryFilterAsync(
				command["Filter"]
					?.ToObject<ConditionGroup>() ??
				new ConditionGroup(),
				orderBy: command["OrderBy"]?.ToObject<OrderBy>(),
				limit: command.Value<int?>("Limit") ?? 100,
				offset: command.Value<int?>("Offset") ?? 0,
				returnProperties: returnProperties);
		return JObject.FromObject(new {
			Models = models,
			ModelsCount = count,
		});
	}
	public async Task<JObject> QueryFilterFirstAsync(
		JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x =>
				x.Value<string>()).ToArray();
		// Default falls back to false when absent and is passed as @default; Filter and OrderBy
		// are handled as in QueryFilterAsync.
		return JObject.FromObject(new {
			Model =
				await repository.QueryFilterFirstAsync(
					command["Filter"]
						?.ToObject<ConditionGroup>() ??
					new ConditionGroup(),
					orderBy: command["OrderBy"]
						?.ToObject<OrderBy>(),
					@default: command.Value<bool?>("Default") ??
					          false,
					returnProperties: returnProperties)
		});
	}
	public async Task<JObject> QueryFilterSingleAsync(
		JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x =>
				x.Value<string>()).ToArray();
		// Unlike QueryFilterFirstAsync, no OrderBy is read or passed here.
		return JObject.FromObject(new {
			Model =
				await repository.QueryFilterSingleAsync(
					command["Filter"]
						?.ToObject<ConditionGroup>() ??
					new ConditionGroup(),
					@default: command.Value<bool?>("Default") ??
					          false,
					returnProperties: returnProperties)
		});
	}
	public async Task<JObject> QuerySqlAsync(
		JObject command) {
		var returnProperties = command["ReturnProperties"]
			?.Select(x =>
				x.Value<string>()).ToArray();
		// The Query string goes to the repository as it appears in the command, with only the
		// projection beside it.
		return JObject.FromObject(new {
			Models =
				await repository.QuerySqlAsync(
					command.Value<string>("Query"),
					returnProperties: returnProperties)
		});
	}
	/// <summary>
	/// The command is not read; the shared SchedulerRunConfig.Value is turned into a JObject and
	/// returned as an already completed task.
	/// </summary>
	public Task<JObject> ConfigAsync(
		JObject command) =>
		Task.FromResult(JObject.FromObject(SchedulerRunConfig.Value));
}
