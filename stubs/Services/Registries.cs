// Stand-in for the platform's registries (FrontProcessHandler, BackProcessHandler, CRUDModel,
// Artifact), served as CRUD models over JSON rows kept in memory for the program's lifetime.
using CRUD.Core.Definitions;
using CRUD.Core.Implementations;
using CRUD.Core.Implementations.Conditions;
using CRUD.Core.Settings;
using Newtonsoft.Json.Linq;
using ProcessHandler.Core.Settings;
using SAL.Abstractions;
using WFM.Common.Definitions.Process;
using WFM.Engine;

namespace Platform
{
    /// <summary>
    /// A model over JSON rows: Add assigns the Id; GetAll, QueryFilter, Update and Delete work on the
    /// rows; answers come under Model or Models like the project's executors.
    /// </summary>
    public class MemoryModel : ICRUDCommandExecutor
    {
        private readonly List<JObject> _rows = [];
        private long _lastId;

        /// <summary>
        /// A copy of the rows, for the services that read this registry.
        /// </summary>
        public JObject[] Rows
        {
            get { lock (_rows) return _rows.Select(r => (JObject)r.DeepClone()).ToArray(); }
        }

        public JObject Add(JObject row)
        {
            lock (_rows)
            {
                row = (JObject)row.DeepClone();
                row["Id"] = ++_lastId;
                _rows.Add(row);
                return (JObject)row.DeepClone();
            }
        }

        /// <summary>
        /// Removes the rows that the predicate picks and returns how many went.
        /// </summary>
        public int Remove(Func<JObject, bool> predicate)
        {
            lock (_rows) return _rows.RemoveAll(r => predicate(r));
        }

        /// <summary>
        /// Replaces the fields that the model carries in the row with the model's Id.
        /// </summary>
        public JObject Update(JObject model)
        {
            lock (_rows)
            {
                var row = _rows.FirstOrDefault(r => JToken.DeepEquals(r["Id"], model["Id"]));
                if (row == null) return null;
                row.Merge(model, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
                return (JObject)row.DeepClone();
            }
        }

        public Task<JObject> ExecuteAsync(string commandName, JObject command)
        {
            JObject answer = commandName switch
            {
                "Add" => new JObject { ["Model"] = Add(command) },
                "GetAll" => new JObject { ["Models"] = new JArray(Rows) },
                "QueryFilter" => Query(command["Filter"]?.ToObject<ConditionGroup>()),
                "Update" => new JObject { ["Model"] = Update((JObject)command["Model"]) },
                "Delete" => Delete(command["Id"]),
                _ => throw new SALCommandException("HandlerNotConfigured", $"Действие '{commandName}' не поддерживается реестром")
            };
            return Task.FromResult(answer);
        }

        private JObject Query(ConditionGroup filter)
        {
            var models = Rows.Where(r => Matches(filter, r)).ToArray();
            return new JObject { ["Models"] = new JArray(models), ["Total"] = models.Length };
        }

        private JObject Delete(JToken id)
        {
            Remove(r => JToken.DeepEquals(r["Id"], id));
            return new JObject();
        }

        /// <summary>
        /// The conditions of a filter on a row's fields: Equal compares values, Like is a
        /// case-insensitive "contains"; an empty group matches every row.
        /// </summary>
        public static bool Matches(ConditionGroup group, JObject row)
        {
            if (group?.Conditions == null || group.Conditions.Count == 0) return true;
            Func<JObject, bool> match = c =>
            {
                if (c.ContainsKey("Conditions")) return Matches(c.ToObject<ConditionGroup>(), row);
                var leaf = c.ToObject<Condition>();
                var value = row[leaf.Field];
                return leaf.Operator == CompareOperator.Like
                    ? value != null && value.ToString().Contains((string)leaf.Value ?? "", StringComparison.OrdinalIgnoreCase)
                    : JToken.DeepEquals(value ?? JValue.CreateNull(), leaf.Value ?? JValue.CreateNull());
            };
            return group.Operator == ConditionOperator.Or ? group.Conditions.Any(match) : group.Conditions.All(match);
        }
    }

    /// <summary>
    /// Fills the registries at start from what the program holds: its front commands, its models and
    /// its processes.
    /// </summary>
    public static class Registries
    {
        public static void Load(CRUDServiceManager manager, IEnumerable<FrontProcessConfig> fronts, IEnumerable<ModelConfig> models)
        {
            var front = new MemoryModel();
            var crudModel = new MemoryModel();
            var artifact = new MemoryModel();
            foreach (var config in fronts)
            {
                front.Add(JObject.FromObject(new { config.Method, config.HandlerType, config.ProcessName, config.SaveManual, config.SaveCompleted, CommandDTO = config.CommandDto ?? [] }));
                artifact.Add(Artifact("FPH", "FRONT", config.Method.Replace(".", ""), LayerOf(ProcessEngine.Processes[config.ProcessName]), JObject.FromObject(config)));
            }
            foreach (var config in models)
                crudModel.Add(JObject.FromObject(config));
            foreach (var process in ProcessEngine.Processes)
                artifact.Add(Artifact("WFM", "PROCESS", process.Value.Name, LayerOf(process.Value), new JObject { ["Name"] = process.Key }));

            manager.Register("FrontProcessHandler", front);
            manager.Register("BackProcessHandler", new MemoryModel());
            manager.Register("CRUDModel", crudModel);
            manager.Register("Artifact", artifact);
        }

        public static JObject Artifact(string project, string category, string typeName, string layer, JObject sourceData, string origin = "git")
        {
            return new JObject { ["Project"] = project, ["Category"] = category, ["type_name"] = typeName, ["Origin"] = origin, ["Layer"] = layer, ["SourceData"] = sourceData };
        }

        private static string LayerOf(Type process)
        {
            return (string)process.GetProperty("Layer").GetValue(Activator.CreateInstance(process, new JObject(), new JObject()));
        }
    }
}
