/*
 * Gathers every process model and decorates it for a tree view. The stages run as a fixed chain,
 * each stage's GetNextStage naming the next: load models, front handlers, back handlers and
 * permissions, then flag each model, build a catalog tree from the dot-separated names, assign a
 * color to each action and load each artifact type's layer. Data passes between stages only
 * through Context, and each GetNextStage reads Result from the call its own stage just made, so a
 * stage must stay after the stages whose Context fields it reads. Success returns the gathered
 * Context fields as one object.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using WFM.Sources.MODEL;
using WFM.Common.Models;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS
{
    [Process("System.WFM.Process.GetTree")]
    public class SystemWFMProcessGetTree : BaseTypedProcess<SystemWFMProcessGetTreeInitObject,
     SystemWFMProcessGetTreeContext,
     SystemWFMProcessGetTreeProcessResult>,
      IProcessScript
    {
        /// <summary>
        /// Passes the init object and session straight to the base class and adds no state of its
        /// own.
        /// </summary>
        public SystemWFMProcessGetTree(JToken initObject, JObject session) : base(initObject, session) { }

        public override string Layer => "system";

        /// <summary>
        /// Entry stage. It performs no work and only points at ProcessModelGetAll, so fetching the
        /// models always comes first.
        /// </summary>
        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");

            stage.GetNextStage = () => ProcessModelGetAll;

            return stage;
        }

        public EndDefinition Failed()
        {
            EndDefinition stage = new EndDefinition("Failed");

            // Wraps whatever Error holds into the failed result and adds nothing else.
            stage.GetData = stage => FailedResult(Error);

            return stage;
        }

        public EndDefinition Success()
        {
            EndDefinition stage = new EndDefinition("Success");

            // The Processes entry carries the same ProcessView objects that later stages changed
            // in place, so by this point they hold the Front, Back, Permission and Action values.
            stage.GetData = stage => SuccessResult(new
            {
                Catalogs = Context.Catalogs,
                Processes = Context.ProcessModels,
                Colors = Context.ActionColors,
                Layers = Context.LayersByType
            });

            return stage;
        }

        // 1. Получаем все process
        public CommandDefinition ProcessModelGetAll()
        {
            CommandDefinition stage = new CommandDefinition(
                "Получаем все ProcessModel",
                "WFM.Back.ProcessAssembly.GetModels"
            );

            // The command is sent with an empty payload, so it has no filter and returns every
            // model.
            stage.GetData = stage => new { };

            stage.GetNextStage = () =>
            {
                // Every later transform iterates ProcessModels, so this array must be filled
                // before PrepareData, CreateProcessTree or GenerateColors runs.
                Context.ProcessModels = Result["Models"].ToObject<ProcessView[]>();

                return FPHGetAll;
            };

            return stage;
        }

        // 2. Получаем все методы на фронтенде
        public CRUDDefinition FPHGetAll()
        {
            CRUDDefinition stage = new CRUDDefinition(
                "Получение всех Front методов",
                "FrontProcessHandler",
                "GetAll"
            );

            stage.GetData = stage => new { };

            stage.GetNextStage = () =>
            {
                // The explicit cast requires Models to be a JSON array; any other token type
                // throws here.
                Context.FPHList = (JArray)Result["Models"];

                return BPHGetAll;
            };

            return stage;
        }

        // 3. Получаем все методы на бэкенде
        public CRUDDefinition BPHGetAll()
        {
            CRUDDefinition stage = new CRUDDefinition(
                "Получение всех Back методов",
                "BackProcessHandler",
                "GetAll"
            );

            stage.GetData = stage => new { };

            stage.GetNextStage = () =>
            {
                // Same contract as the front-handler stage: Models must be an array, and only each
                // item's ProcessName is used later.
                Context.BPHList = (JArray)Result["Models"];

                return PermissionGetAll;
            };

            return stage;
        }
        
        // 4. Получаем все прав
        public CommandDefinition PermissionGetAll()
        {
            CommandDefinition stage = new CommandDefinition(
                "Получение всех Permissions",
                "Auth.Permission.GetTree"
            );

            stage.GetData = stage => new { };

            stage.GetNextStage = () =>
            {
                // The permission call returns its list under Permissions rather than Models;
                // PrepareData later matches each item's StrId against process names.
                Context.PermissionList = (JArray)Result["Permissions"];

                return PrepareData;
            };

            return stage;
        }

        // 5. Подготавливаем данные
        public TransformDefinition PrepareData()
        {
            TransformDefinition stage = new TransformDefinition("Подготовка данных");

            stage.GetNextStage = () =>
            {
                // Hash sets give constant-time lookups in the loop below and collapse duplicate
                // names; an item without ProcessName adds null, which never equals a real process
                // name.
                var fphSet = Context.FPHList.Select(x => x.Value<string>("ProcessName")).ToHashSet();
                var bphSet = Context.BPHList.Select(x => x.Value<string>("ProcessName")).ToHashSet();
                var prmSet = Context.PermissionList.Select(x => x.Value<string>("StrId")).ToHashSet();

                foreach (var process in Context.ProcessModels)
                {
                    // Matching is exact and case-sensitive on the full name. For example, a model
                    // named Orders.Invoice.GetById gets Front true only if some front handler has
                    // that exact ProcessName.
                    process.Front = fphSet.Contains(process.Name);
                    process.Back = bphSet.Contains(process.Name);
                    process.Permission = prmSet.Contains(process.Name);
                }

                return CreateProcessTree;
            };

            return stage;
        }

        // 6. Создаем дерево каталогов
        public TransformDefinition CreateProcessTree()
        {
            TransformDefinition stage = new TransformDefinition("Создаем дерево каталогов");

            stage.GetNextStage = () =>
            {
                // The tree holds references to the same ProcessView objects, so the Action set
                // here also appears in the Processes list of the result.
                var models = Context.ProcessModels;
                var rootCatalogs = new List<Catalog>();

                // Processes whose name has no dot go into this catalog. It is added to the roots
                // only if it received something, and then it is added last.
                var others = new Catalog
                {
                    Name = "Others",
                };

                // Sorting is by the last segment, so inside each catalog the processes are ordered
                // by action. For example, B.Add comes before A.Get. Catalogs are created in the
                // order their first process appears in this sequence, so catalogs are not sorted
                // alphabetically.
                foreach (var process in models.OrderBy(x => x.Name.Contains('.') ? x.Name.Split(".").TakeLast(1).First() : x.Name))
                {
                    var parts = process.Name.Split('.');
                    // Each process starts its descent from the root list.
                    var currentLevel = rootCatalogs;

                    if (parts.Length == 1)
                    {
                        process.Action = parts[0];

                        others.Contents.Add(process);
                    }
                    else
                    {
                        // The action is the last segment; every segment before it names a catalog
                        // level.
                        process.Action = parts[parts.Length - 1];

                        // Walks every segment except the last, creating missing catalogs on the
                        // way. The process is added only at the next-to-last segment. For example,
                        // Orders.Invoice.GetById creates or reuses root Orders, then its child
                        // Invoice, and Invoice receives the process.
                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            var partName = parts[i];
                            // The lookup is a linear, case-sensitive name scan, so orders and
                            // Orders become separate sibling catalogs.
                            var catalog = currentLevel.FirstOrDefault(c => c.Name == partName);

                            if (catalog == null)
                            {
                                catalog = new Catalog { Name = partName };
                                currentLevel.Add(catalog);
                            }

                            if (i == parts.Length - 2)
                            {
                                catalog.Contents.Add(process);
                            }

                            // Descends into the child list, so the next segment is looked up one
                            // level deeper.
                            currentLevel = catalog.Catalogs;
                        }
                    }
                }

                if (others.Contents.Count > 0)
                {
                    rootCatalogs.Add(others);
                }

                // The array is built once every process has been placed.
                Context.Catalogs = rootCatalogs.ToArray();

                return GenerateColors;
            };

            return stage;
        }

        // 7. Добавляем цвета
        public TransformDefinition GenerateColors()
        {
            TransformDefinition stage = new TransformDefinition("Создаем цвета для Action");

            stage.GetNextStage = () =>
            {
                // Keys are the distinct last segments, the same value CreateProcessTree stored in
                // Action, so a client can look up a color by Action. Distinct is required because
                // ToDictionary throws on a duplicate key, and many processes can share an action
                // such as GetAll.
                var dictionary = Context.ProcessModels.Select(x => x.Name.Split(".").Last()).Distinct().ToDictionary(
                    x => x,
                    action =>
                    {
                        // The checks run in order and the first matching prefix wins, so a new
                        // prefix must be placed before any shorter one it extends.
                        if (action.StartsWith("Get"))
                        {
                            return "#2196f3";
                        }

                        if (action.StartsWith("Add"))
                        {
                            return "#4caf50";
                        }

                        // Update and Upsert share only their first letter, so their order does not
                        // matter. An UpdateOrInsert action still matches the Update branch.
                        if (action.StartsWith("Update"))
                        {
                            return "#ff9800";
                        }

                        if (action.StartsWith("Upsert"))
                        {
                            return "#ffc107";
                        }

                        if (action.StartsWith("Delete"))
                        {
                            return "#f44336";
                        }

                        // Remove deliberately gets the same color as Delete. Create and Register,
                        // and Search and Find, also share colors.
                        if (action.StartsWith("Remove"))
                        {
                            return "#f44336";
                        }

                        if (action.StartsWith("Create"))
                        {
                            return "#009688";
                        }

                        if (action.StartsWith("Register"))
                        {
                            return "#009688";
                        }

                        if (action.StartsWith("Action"))
                        {
                            return "#312f33";
                        }

                        if (action.StartsWith("Execute"))
                        {
                            return "#795548";
                        }

                        if (action.StartsWith("Send"))
                        {
                            return "#ff5722";
                        }

                        // Pre is a short prefix, so any action beginning with those three letters,
                        // for example Prepare or Preview, takes this color.
                        if (action.StartsWith("Pre"))
                        {
                            return "#2E7D32";
                        }

                        if (action.StartsWith("Cancel"))
                        {
                            return "#C62828";
                        }

                        if (action.StartsWith("Approve"))
                        {
                            return "#558B2F";
                        }

                        if (action.StartsWith("Verify"))
                        {
                            return "#9E9D24";
                        }

                        if (action.StartsWith("Check"))
                        {
                            return "#00838F";
                        }

                        if (action.StartsWith("Search"))
                        {
                            return "#6200EA";
                        }

                        if (action.StartsWith("Find"))
                        {
                            return "#6200EA";
                        }

                        if (action.StartsWith("Lookup"))
                        {
                            return "#7E57C2";
                        }

                        if (action.StartsWith("Filter"))
                        {
                            return "#9575CD";
                        }

                        if (action.StartsWith("Query"))
                        {
                            return "#B39DDB";
                        }

                        if (action.StartsWith("Explore"))
                        {
                            return "#5E35B1";
                        }

                        // Start only matches actions that begin with it. Restart is handled by its
                        // own branch, and Status does not match Start because the fifth letter
                        // differs.
                        if (action.StartsWith("Start"))
                        {
                            return "#43A047";
                        }

                        if (action.StartsWith("Restart"))
                        {
                            return "#7CB342";
                        }

                        if (action.StartsWith("Stop"))
                        {
                            return "#E53935";
                        }

                        if (action.StartsWith("Status"))
                        {
                            return "#546E7A";
                        }

                        if (action.StartsWith("Clone"))
                        {
                            return "#26A69A";
                        }

                        if (action.StartsWith("Restore"))
                        {
                            return "#00897B";
                        }

                        if (action.StartsWith("Build"))
                        {
                            return "#F57C00";
                        }

                        if (action.StartsWith("ChangeState"))
                        {
                            return "#EF6C00";
                        }

                        if (action.StartsWith("Load"))
                        {
                            return "#5C6BC0";
                        }

                        if (action.StartsWith("Commit"))
                        {
                            return "#3949AB";
                        }

                        if (action.StartsWith("Seed"))
                        {
                            return "#8D6E63";
                        }

                        if (action.StartsWith("Validate"))
                        {
                            return "#00ACC1";
                        }

                        if (action.StartsWith("Impact"))
                        {
                            return "#AB47BC";
                        }

                        if (action.StartsWith("Cert"))
                        {
                            return "#FBC02D";
                        }

                        // Any action matching none of the prefixes gets this fallback. The
                        // StartsWith checks are case-sensitive, so an action such as getAll lands
                        // here.
                        return "#37474F";
                    }
                );

                // This color map is built from all models; it does not depend on the catalog tree.
                Context.ActionColors = dictionary;

                return ArtifactLayersGet;
            };

            return stage;
        }

        // 8. artifact_layers_get
        public CRUDDefinition ArtifactLayersGet()
        {
            CRUDDefinition stage = new CRUDDefinition(
                "Слои процессов",
                "Artifact",
                "QueryFilter"
            );

            // Only artifacts with Project WFM and Category PROCESS are requested, and only the
            // type_name and Layer columns.
            stage.GetData = stage => new { filter = QB.Filter("And", QB.Condition("string", "Project", "Equal", "WFM"), QB.Condition("string", "Category", "Equal", "PROCESS")), columns = new[] { "type_name", "Layer" } };

            stage.GetNextStage = () =>
            {
                // A fresh dictionary is created on every run. If several rows share a type_name,
                // the last one read wins.
                Context.LayersByType = new Dictionary<string, string>();

                foreach (var artifact in Result["Models"])
                {
                    // Layer comes from the deserialized entity, but the key is read from the raw
                    // type_name field. A row without type_name would give a null key, and the
                    // dictionary would throw.
                    var artifactEntity = artifact.ToObject<CRUD.Models.Artifact.ArtifactEntity>();

                    Context.LayersByType[(string)artifact["type_name"]] = artifactEntity.Layer;
                }

                // The chain ends in Success, which returns the Context fields filled by the
                // previous stages.
                return Success;
            };

            return stage;
        }
    }
}
