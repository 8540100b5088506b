/*
 * Registers or updates the front handler for a WFM method and, when a catalog is named, records
 * the method as a permission in that AUTH catalog and brings the Allow lists of same-layer AUTH
 * roles in line with the requested roles. Stages are chained through GetNextStage. The process
 * artifact lookup fixes the layer first. The handler is then found and either added or updated,
 * and the catalog is read and written. Finally, role names are queued and each role file is read,
 * edited and written one at a time. All stages share state through Context, and any failed check
 * or write routes to Failed with the Error set at that point.
 */
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS
{
    [Process("System.WFM.API.Upsert")]
    public class SystemWFMAPIUpsert : BaseTypedProcess<SystemWFMAPIUpsertInitObject, SystemWFMAPIUpsertContext, SystemWFMAPIUpsertProcessResult>, IProcessScript
    {
        public SystemWFMAPIUpsert(JToken initObject, JObject session) : base(initObject, session) { }

        /// <summary>
        /// This value is fixed for this class and is separate from Context.ProcessLayer, which is
        /// the layer of the method being registered and is what the catalog and role checks compare
        /// against.
        /// </summary>
        public override string Layer => "system";

        public StartDefinition Start()
        {
            // The entry stage always goes to ProcessArtifactGet, so the layer is known and the
            // Context arrays exist before any other stage runs.
            return new StartDefinition("Start")
            {
                GetNextStage = () => ProcessArtifactGet
            };
        }

        public EndDefinition Failed()
        {
            // Only Error is returned, so roles already changed and drafts already written before
            // the failure are not reported.
            return new EndDefinition("Failed")
            {
                GetData = stage => FailedResult(Error)
            };
        }

        public EndDefinition Success()
        {
            // roles echoes the request, while newRoles and removeRoles list only roles whose file
            // was actually changed, and drafts lists the artifact paths written; without a catalog
            // all three stay empty.
            return new EndDefinition("Success")
            {
                GetData = stage => SuccessResult(new
                {
                    frontHandler = Context.FrontHandler,
                    catalog = InitObject.Catalog,
                    methodName = InitObject.MethodName,
                    roles = InitObject.Roles,
                    newRoles = Context.NewRoles,
                    removeRoles = Context.RemoveRoles,
                    drafts = Context.Drafts
                })
            };
        }

        #region Описание процесса

        // 1. Получаем слой процесса — из его собственного артефакта PROCESS/ (черновик в приоритете).
        // 2. Получаем FrontHandler — если нет, добавляем, иначе обновляем.
        // 3. Если каталог задан — получаем его (AUTH/CATALOG/<n>); если слой каталога <> слою процесса —
        //    ошибка. Добавляем право с Kind = method; если запись уже была — обновляем Kind и Description.
        // 4. Для каждой роли:
        //    Получаем файл роли. Файла нет или его слой не равен слою процесса — пропускаем.
        //    Если права нет и роль выбрана — добавляем, если не выбрана и право есть — убираем.
        // 5. Возвращаем Success.

        #endregion
         

        #region Получем Артефакт, определяем слой процесса по нему, делаем множество из Layer

        public CRUDDefinition ProcessArtifactGet()
        {
            // Process artifacts are matched by type_name, which is the method name with its dots
            // removed, so "Sales.Order.Create" is looked up as "SalesOrderCreate"; only Origin and
            // Layer are needed from the result.
            return new CRUDDefinition("Получаем слой процесса", "Artifact", "QueryFilter")
            {
                GetData = (stage) => new
                {
                    Filter = QB.Filter("And",
                        QB.Condition("string", "Project", "Equal", "WFM"),
                        QB.Condition("string", "Category", "Equal", "PROCESS"),
                        QB.Condition("string", "type_name", "Equal", InitObject.MethodName.Replace(".", ""))
                    ),
                    Select = new string[] { "Origin", "Layer" }
                },
                GetNextStage = () =>
                {
                    var models = (JArray)Result["Models"];
                    // A model whose Origin is "draft" wins over the others; if there is no draft,
                    // the first returned model is used.
                    var artifact = (models.FirstOrDefault(r => (string)r["Origin"] == "draft")
                                    ?? models.First());

                    // The front handler is saved with ProcessLayer, and a catalog or role in any
                    // other layer is refused or skipped.
                    Context.ProcessLayer = (string)artifact["Layer"];
                    // These arrays are created here, before any branch, because FrontHandlerAdd,
                    // CatalogUpsert, RoleGet, RoleUpsert and Success all use them, and a later Add
                    // on a null array would throw.
                    Context.NewRoles = new JArray();
                    Context.RemoveRoles = new JArray();
                    Context.Drafts = new JArray();
                    return FrontHandlerGet;
                }
            };
        }

        #endregion


        #region Получем FrontHandler, если нет - добавляем

        public CRUDDefinition FrontHandlerGet()
        {
            // The handler is matched on Method equal to the full dotted method name, not on the
            // dot-free form used for the artifact.
            return new CRUDDefinition("Получаем FrontHandler", "FrontProcessHandler", "QueryFilter")
            {
                GetData = stage => new
                {
                    Filter = QB.Filter("And", QB.Condition("string", "Method", "Equal", InitObject.MethodName))
                },
                GetNextStage = () =>
                {
                    // Models.First is null for an empty array, so the cast yields null when no
                    // handler exists and FrontHandlerAdd is chosen; otherwise the first match is
                    // updated.
                    Context.FrontHandler = (JObject)Result["Models"].First;

                    if (Context.FrontHandler == null)
                    {
                        // Если FrontHandler не найден, то добавляем его
                        return FrontHandlerAdd;
                    }
                    else
                    {
                        // Если FrontHandler найден, то обновляем его
                        return FrontHandlerUpdate;
                    }

                }
            };
        }

        public CRUDDefinition FrontHandlerAdd()
        {
            // Both method and typeName are set to the method name, and the process layer is used
            // rather than this class's "system" layer.
            return new CRUDDefinition("Добавляем FrontHandler", "FrontProcessHandler", "Add")
            {
                GetData = stage => new
                {
                    commandDTO = InitObject.CommandDTO,
                    resultDTO = InitObject.ResultDTO,
                    handlerType = InitObject.HandlerType,
                    typeName = InitObject.MethodName,
                    method = InitObject.MethodName,
                    saveCompleted = InitObject.SaveCompleted,
                    saveManual = InitObject.SaveManual,
                    Layer = Context.ProcessLayer
                },
                GetNextStage = () =>
                {
                    // The saved model returned by Add replaces the context handler, and this is
                    // what Success reports.
                    Context.FrontHandler = (JObject)Result["Model"];

                    // Without a catalog the process ends here, so no permission is written and no
                    // role file is examined, whatever Roles holds.
                    if (String.IsNullOrEmpty(InitObject.Catalog))
                    {
                        return Success;
                    }
                    else
                    {
                        return CatalogGet;
                    }
                }
            };
        }

        #endregion


        #region Получем каталог, в него добавляем, в каталоге обновляем права для ролей

        public CommandDefinition CatalogGet()
        {
            return new CommandDefinition("Получаем каталог прав", "Dynamic.Artifact.Get")
            {
                GetData = stage => new
                {
                    Key = new
                    {
                        Project = "AUTH",
                        Category = "CATALOG",
                        Name = InitObject.Catalog
                    }
                },
                GetNextStage = () =>
                {
                    // A missing catalog is an error, unlike a missing role file, which RoleGet
                    // simply skips.
                    if (!(bool)Result["Found"])
                    {
                        Error = SALError.Create("CatalogNotFound",
                            $"Каталог прав '{InitObject.Catalog}' не найден среди артефактов AUTH/CATALOG");
                        return Failed;
                    }

                    // A catalog in another layer is refused outright; for example, process layer
                    // "client" with catalog layer "system" ends in CatalogForeignLayer.
                    if ((string)Result["Layer"] != Context.ProcessLayer)
                    {
                        Error = SALError.Create("CatalogForeignLayer",
                            $"Каталог '{InitObject.Catalog}' принадлежит слою '{Result["Layer"]}', " +
                            $"процесс — слою '{Context.ProcessLayer}'");
                        return Failed;
                    }

                    // The raw file content is kept so CatalogUpsert can edit it and save it back
                    // whole.
                    Context.CatalogFile = (JObject)Result["SourceData"];
                    return CatalogUpsert;
                }
            };
        }

        public CommandDefinition CatalogUpsert()
        {
            return new CommandDefinition("Записываем право в каталог", "Dynamic.Upsert")
            {
                GetData = stage =>
                {
                    // The edit works on a deep copy, and the edited copy replaces
                    // Context.CatalogFile only after all changes are made.
                    var file = (JObject)Context.CatalogFile.DeepClone();
                    // If the file has no Permissions array, a new empty one is used, and it is
                    // attached to the copy further down.
                    var permissions = file["Permissions"] as JArray ?? new JArray();
                    // Entries are matched by StrId equal to the full method name; if duplicates
                    // exist, only the first one is updated.
                    var existing = permissions.FirstOrDefault(p => (string)p["StrId"] == InitObject.MethodName);

                    if (existing == null)
                    {
                        permissions.Add(JObject.FromObject(new
                        {
                            StrId = InitObject.MethodName,
                            Kind = "method",
                            Description = InitObject.Description ?? ""
                        }));
                    }
                    else
                    {
                        // existing is a node inside the copied array, so these assignments edit
                        // file directly; a null Description is stored as an empty string, which
                        // clears any earlier text.
                        existing["Kind"] = "method";
                        existing["Description"] = InitObject.Description ?? "";
                    }

                    // This assignment attaches the array when it was created above; when the array
                    // came from the file, the property already held it.
                    file["Permissions"] = permissions;
                    Context.CatalogFile = file;

                    // Сохраняем каталог — обычный Dynamic.Upsert.
                    return new
                    {
                        Key = new
                        {
                            Project = "AUTH",
                            Category = "CATALOG",
                            Name = InitObject.Catalog
                        },
                        Data = file
                    };
                },
                GetNextStage = () =>
                {
                    // The catalog write is unconditional, so it happens even when the entry
                    // already had Kind "method" and the same description.
                    if (!(bool)Result["Success"])
                    {
                        // All returned error strings are joined with "; " into a single message.
                        Error = SALError.Create("CatalogUpsertFailed",
                            String.Join("; ", Result["Errors"]
                                .Select(e => (string)e)));
                        return Failed;
                    }

                    // Drafts records the key path of each artifact written, in the order the
                    // writes happen.
                    Context.Drafts.Add($"AUTH/CATALOG/{InitObject.Catalog}");
                    // Role processing starts only after the catalog write has succeeded.
                    return RolesGetAll;
                }
            };
        }

        #endregion


        #region Конструкция получения записей

        /// <summary>
        /// Перед обработкой каждой роли от Role.GetAll приходится получать артефакты других
        /// ролей, поэтому осуществляем по очереди, поскольку нет в одном ответе.
        /// </summary>
        public CommandDefinition RolesGetAll()
        {
            // The request is empty, and the response's Roles list supplies every role name to
            // check.
            return new CommandDefinition("Получаем роли", "Auth.Role.GetAll")
            {
                GetData = stage => new { },
                GetNextStage = () =>
                {
                    // Only the names are kept; each role's layer and Allow list are read from its
                    // own artifact in RoleGet.
                    Context.RoleQueue = new JArray(((JArray)Result["Roles"])
                        .Select(role => (string)role["Name"]));

                    return RoleNext;
                }
            };
        }

        /// <summary>
        /// This is the loop head: RoleGet and RoleUpsert both return here, and each pass takes one
        /// name off the queue.
        /// </summary>
        public TransformDefinition RoleNext()
        {
            return new TransformDefinition("Следующая роль")
            {
                GetNextStage = () =>
                {
                    // First is null when the queue is empty, which ends the loop with Success.
                    Context.CurrentRole = (string)Context.RoleQueue.First;

                    if (Context.CurrentRole == null)
                    {
                        return Success;
                    }

                    // The name is removed before RoleGet, so a role is handled once whether it is
                    // skipped or written.
                    Context.RoleQueue.First.Remove();

                    return RoleGet;
                }
            };
        }

        #endregion


        #region Получем файл роли, если вход роли есть, то он

        public CommandDefinition RoleGet()
        {
            return new CommandDefinition("Получаем файл роли", "Dynamic.Artifact.Get")
            {
                GetData = stage => new
                {
                    Key = new
                    {
                        Project = "AUTH",
                        Category = "ROLE",
                        Name = Context.CurrentRole
                    }
                },
                GetNextStage = () =>
                {
                    // A role name with no artifact file is skipped silently.
                    if (!(bool)Result["Found"])
                    {
                        // Файла роли может не быть — пропускаем.
                        return RoleNext;
                    }

                    // Роли другого слоя не затрагиваем.
                    if ((string)Result["Layer"] != Context.ProcessLayer)
                    {
                        return RoleNext;
                    }

                    // The deep copy keeps the edit out of the command result; the edited copy is
                    // handed to RoleUpsert through Context.RoleFile.
                    var file = (JObject)Result["SourceData"].DeepClone();
                    var allow = file["Allow"] as JArray ?? new JArray();

                    bool hasExact = allow.Any(item => (string)item == InitObject.MethodName);
                    // A wildcard entry ends in ".*"; its last character is dropped, and the method
                    // name must start with what remains. For example, "Sales.*" becomes "Sales.",
                    // which matches "Sales.Order.Create" but not "SalesReport.Get".
                    bool hasWildcard = allow.Any(item =>
                        ((string)item).EndsWith(".*") &&
                        InitObject.MethodName.StartsWith(
                            ((string)item).Substring(0, ((string)item).Length - 1)));

                    bool present = hasExact || hasWildcard;
                    // A null Roles list counts as empty, so every same-layer role with an exact
                    // entry loses that entry.
                    bool needed = (InitObject.Roles ?? Array.Empty<string>())
                        .Contains(Context.CurrentRole);

                    // Nothing is written when the role's current state already matches the
                    // request, or when an unwanted role holds the method only through a wildcard,
                    // which is not removed; such roles are left out of NewRoles, RemoveRoles and
                    // Drafts.
                    if (needed ? present : !hasExact)
                    {
                        return RoleNext;
                    }

                    if (needed)
                    {
                        // This is reached only when neither an exact entry nor a wildcard covers
                        // the method, so the added name is never a duplicate.
                        allow.Add(InitObject.MethodName);
                        Context.NewRoles.Add(Context.CurrentRole);
                    }
                    else
                    {
                        // Only exact entries are removed; a wildcard entry stays.
                        foreach (var item in allow.Where(item => (string)item == InitObject.MethodName).ToList())
                        {
                            // The matches are copied with ToList first so the array is not changed
                            // while it is being enumerated; all equal entries are removed.
                            item.Remove();
                        }

                        Context.RemoveRoles.Add(Context.CurrentRole);
                    }

                    // This assignment is needed when allow was created new for a file that had no
                    // Allow array.
                    file["Allow"] = allow;
                    Context.RoleFile = file;
                    // Only roles with a real change reach RoleUpsert.
                    return RoleUpsert;
                }
            };
        }

        public CommandDefinition RoleUpsert()
        {
            return new CommandDefinition("Записываем роль", "Dynamic.Upsert")
            {
                GetData = stage => new
                {
                    Key = new
                    {
                        Project = "AUTH",
                        Category = "ROLE",
                        Name = Context.CurrentRole
                    },
                    Data = Context.RoleFile
                },
                GetNextStage = () =>
                {
                    // One failed role write sends the process to Failed, so the remaining queued
                    // roles are not processed and no earlier write is undone here.
                    if (!(bool)Result["Success"])
                    {
                        Error = SALError.Create("RoleUpsertFailed",
                            $"{Context.CurrentRole}: " + String.Join("; ",
                                Result["Errors"].Select(e => (string)e)));
                        return Failed;
                    }

                    // The role's path is added to Drafts only after its write has succeeded, and
                    // the loop then moves to the next role.
                    Context.Drafts.Add($"AUTH/ROLE/{Context.CurrentRole}");
                    return RoleNext;
                }
            };
        }

        #endregion


        #region Обновляем FrontHandler

        public CRUDDefinition FrontHandlerUpdate()
        {
            // The model is keyed by the Id of the handler found in FrontHandlerGet and sends the
            // process layer again, so the stored handler carries the layer determined in
            // ProcessArtifactGet.
            return new CRUDDefinition("Обновляем FrontHandler", "FrontProcessHandler", "Update")
            {
                GetData = stage => new
                {
                    Model = new
                    {
                        Id = Context.FrontHandler["Id"],
                        commandDTO = InitObject.CommandDTO,
                        resultDTO = InitObject.ResultDTO,
                        handlerType = InitObject.HandlerType,
                        methodName = InitObject.MethodName,// Можно обновить methodName, если вдруг он отличается
                        typeName = InitObject.MethodName,
                        SaveCompleted = InitObject.SaveCompleted,
                        SaveManual = InitObject.SaveManual,
                        Layer = Context.ProcessLayer
                    }
                },
                GetNextStage = () =>
                {
                    // As after Add, the model returned by the update replaces the context handler
                    // that Success reports.
                    Context.FrontHandler = (JObject)Result["Model"];

                    // This branch is the same as the one after Add, so both paths reach the
                    // catalog and role stages in the same way.
                    if (String.IsNullOrEmpty(InitObject.Catalog))
                    {
                        return Success;
                    }
                    else
                    {
                        return CatalogGet;
                    }
                }
            };
        }

        #endregion
    }
}
