/*
 * Removes an API method from the system. It first refuses to go on if the method's FPH/FRONT
 * artifact is committed to git. Otherwise it deletes the method's FrontProcessHandler record,
 * drops the FPH draft, and then walks every permission catalog and every role to strip exact
 * references to the method. Stages are chained through GetNextStage lambdas, each reading the
 * previous call's Result and sharing state through Context: work queues, the current item and the
 * cleaned file. For each catalog or role that changed, the cleaned copy is compared with its git
 * version to decide whether to drop the draft or upsert the cleaned file, and Success reports the
 * collected lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;
using static SAL.Schema.JsonCheck;

namespace WFM.Sources.PROCESS
{
    /// <summary>
    /// Each stage method returns a definition: GetData builds the request for that stage, and
    /// GetNextStage reads Result and names the next stage method; Start is the entry point.
    /// </summary>
    [Process("System.WFM.API.Remove")]
    public class SystemWFMAPIRemove : BaseTypedProcess<SystemWFMAPIRemoveInitObject, SystemWFMAPIRemoveContext, SystemWFMAPIRemoveProcessResult>, IProcessScript
    {
        public SystemWFMAPIRemove(JToken initObject, JObject session)
            : base(initObject, session)
        { }

        public override string Layer
        {
            get
            {
                return "system"; //Доступно только в системном слое
            }
        }

        /// <summary>
        /// Вход
        /// </summary>
        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");
            stage.GetNextStage = () => FphRowsGet;
            return stage;
        }

        /// <summary>
        /// Выход с ошибкой
        /// </summary>
        public EndDefinition Failed()
        {
            EndDefinition stage = new EndDefinition("Failed");
            // Error is set by whichever stage routed here: FphRowsGet on a committed artifact,
            // RoleUpsert or CatalogUpsert on a failed write.
            stage.GetData = stage => FailedResult(Error);
            return stage;
        }

        /// <summary>
        /// Выход без ошибки
        /// </summary>
        public EndDefinition Success()
        {
            EndDefinition stage = new EndDefinition("Success");

            // Catalog holds only the last catalog that had the permission removed, because
            // CatalogGet overwrites it on each match; Roles, Drafts and DraftsDropped accumulate
            // across the whole run.
            stage.GetData = stage => SuccessResult(new
            {
                Method = InitObject.MethodName,
                FphDraft = Context.FphDraft,
                RecordDeleted = Context.RecordDeleted,
                Catalog = Context.Catalog,
                Roles = Context.Roles,
                Drafts = Context.Drafts,
                DraftsDropped = Context.DraftsDropped
            });

            return stage;
        }

        /// <summary>
        /// Читаем draft FPH-артефакт с фронтендом API
        /// </summary>
        public CRUDDefinition FphRowsGet()
        {
            // Queries Artifact rows of the FPH project, FRONT category, for this method's type
            // name, to learn in which origins the front artifact exists.
            CRUDDefinition stage = new CRUDDefinition("Строки FPH-артефакта",
                "Artifact",
                "QueryFilter");

            stage.GetData = stage =>
            {
                // The type name is the method name without dots, e.g. "Sales.Order.Get" becomes
                // "SalesOrderGet"; FphDraftDelete and the error text reuse it.
                Context.TypeName = InitObject.MethodName.Replace(".", "");
                // The result arrays are created in the first data stage because later stages Add
                // to them and Success returns them.
                Context.Roles = new JArray();
                Context.Drafts = new JArray();
                Context.DraftsDropped = new JArray();

                // Only the Origin column is selected, since the next step needs nothing but the
                // set of origins.
                return new
                {
                    Filter = QB.Filter("And",
                        QB.Condition("string", "Project", "Equal", "FPH"),
                        QB.Condition("string", "Category", "Equal", "FRONT"),
                        QB.Condition("string", "type_name", "Equal", Context.TypeName)),
                    Selected = new string[] { "Origin" }
                };
            };

            stage.GetNextStage = () =>
            {
                // Each returned row yields its Origin value, so one artifact present both as draft
                // and in git gives two entries.
                string[] origins = ((JArray)Result["Models"]).Select(row => (string)row["Origin"]).ToArray();

                // A git origin stops the run before anything is deleted or rewritten, so nothing
                // has been changed when Failed is reached.
                if (origins.Contains("git"))
                {
                    Error = SALError.Create("ApiCommitted",
                        $"API '{InitObject.MethodName}' закоммичен в git — снимите артефакт FPH/FRONT/{Context.TypeName} через System.Artifact.Delete (коммит) и уберите право из каталога и ролей в Hub");
                    return Failed;
                }

                // Remembered for later: the FPH draft is dropped after the handler record, or
                // directly if no record exists.
                Context.FphDraft = origins.Contains("draft");

                return FrontHandlerGet;
            };

            return stage;
        }

        /// <summary>
        /// Получаем запись фронтенд-обработчика API
        /// </summary>
        public CRUDDefinition FrontHandlerGet()
        {
            CRUDDefinition stage = new CRUDDefinition("Получаем FrontHandler",
                "FrontProcessHandler",
                "QueryFilter");

            // Looks up handler records by exact method name.
            stage.GetData = stage => new
            {
                Filter = QB.Filter("And",
                    QB.Condition("string", "Method", "Equal", InitObject.MethodName))
            };

            stage.GetNextStage = () =>
            {
                //Если запись есть, удаляем; иначе снимаем драфт FPH-артефакта или переходим к праву
                Context.FrontHandler = (JObject)((JArray)Result["Models"]).First;

                if (Context.FrontHandler != null)
                {
                    return FrontHandlerDelete;
                }
                else if (Context.FphDraft)
                {
                    return FphDraftDelete;
                }

                return PermissionTreeGet;
            };

            return stage;
        }

        /// <summary>
        /// Удаляем запись фронтенд-обработчика API
        /// </summary>
        public CRUDDefinition FrontHandlerDelete()
        {
            CRUDDefinition stage = new CRUDDefinition("Удаляем FrontHandler",
                "FrontProcessHandler",
                "Delete");

            // Deletes by the Id of the record found in FrontHandlerGet.
            stage.GetData = stage => new
            {
                Id = Context.FrontHandler["Id"]
            };

            stage.GetNextStage = () =>
            {
                // Reported by Success as RecordDeleted; it stays false when no handler record
                // existed.
                Context.RecordDeleted = true;

                //Если FPH-артефакт также черновик, снимаем и его; иначе переходим к праву
                if (Context.FphDraft)
                {
                    return FphDraftDelete;
                }

                return PermissionTreeGet;
            };

            return stage;
        }

        /// <summary>
        /// Снимаем черновик FPH-артефакта с фронтендом API
        /// </summary>
        public CommandDefinition FphDraftDelete()
        {
            CommandDefinition stage = new CommandDefinition("Снимаем драфт FPH-артефакта",
                "Dynamic.DeleteDraft");

            // Identifies the draft by project, category and the dotless type name computed in
            // FphRowsGet.
            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "FPH",
                    Category = "FRONT",
                    TypeName = Context.TypeName
                }
            };

            stage.GetNextStage = () =>
            {
                // Recorded as "FPH/FRONT/<TypeName>" so the caller sees which drafts were
                // discarded.
                Context.DraftsDropped.Add("FPH/FRONT/" + Context.TypeName);
                return PermissionTreeGet;
            };

            return stage;
        }

        /// <summary>
        /// Получаем каталоги прав
        /// </summary>
        public CommandDefinition PermissionTreeGet()
        {
            CommandDefinition stage = new CommandDefinition("Получаем каталоги прав",
                "Auth.Permission.GetTree");

            // The tree call takes no parameters.
            stage.GetData = stage => new
            {
            };

            stage.GetNextStage = () =>
            {
                // The queue holds catalog type names; catalogs with a missing or empty TypeName
                // are filtered out and never fetched.
                Context.CatalogQueue = new JArray(((JArray)Result["Catalogs"])
                    .Select(catalog => (string)catalog["TypeName"])
                    .Where(name => !string.IsNullOrEmpty(name)));

                return CatalogNext;
            };

            return stage;
        }

        /// <summary>
        /// Выбор следующего каталога прав
        /// </summary>
        public TransformDefinition CatalogNext()
        {
            // A routing-only stage with no external call; it forms the loop CatalogNext →
            // CatalogGet → … → CatalogNext.
            TransformDefinition stage = new TransformDefinition("Следующий каталог");

            stage.GetNextStage = () =>
            {
                // On an empty queue, First is null and the cast gives null, which ends the catalog
                // loop; roles are processed only after all catalogs.
                Context.CurrentCatalog = (string)Context.CatalogQueue.First;

                if (Context.CurrentCatalog == null)
                {
                    return RolesGetAll;
                }

                // Removing the head before fetching makes each catalog visited exactly once,
                // whichever branch CatalogGet later takes.
                Context.CatalogQueue.First.Remove();

                return CatalogGet;
            };

            return stage;
        }

        /// <summary>
        /// Получаем все роли
        /// </summary>
        public CommandDefinition RolesGetAll()
        {
            CommandDefinition stage = new CommandDefinition("Получаем роли",
                "Auth.Role.GetAll");

            stage.GetData = stage => new
            {
            };

            stage.GetNextStage = () =>
            {
                // Role names are queued the same way as catalogs; RoleNext consumes them one per
                // pass.
                Context.RoleQueue = new JArray(((JArray)Result["Roles"])
                    .Select(role => (string)role["Name"]));

                return RoleNext;
            };

            return stage;
        }

        /// <summary>
        /// Выбор следующей роли
        /// </summary>
        public TransformDefinition RoleNext()
        {
            TransformDefinition stage = new TransformDefinition("Следующая роль");

            stage.GetNextStage = () =>
            {
                // An exhausted queue yields null and finishes the run through Success.
                Context.CurrentRole = (string)Context.RoleQueue.First;

                if (Context.CurrentRole == null)
                {
                    return Success;
                }

                Context.RoleQueue.First.Remove();

                // RoleGet and every stage after it return to RoleNext, so one role's branch never
                // skips the remaining roles.
                return RoleGet;
            };

            return stage;
        }

        /// <summary>
        /// Получаем файл роли (с драфтом, если он есть)
        /// </summary>
        public CommandDefinition RoleGet()
        {
            CommandDefinition stage = new CommandDefinition("Получаем файл роли",
                "Dynamic.Artifact.Get");

            // Without an Origin, the read returns the role with its draft if one exists, which is
            // the version to clean.
            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "ROLE",
                    TypeName = Context.CurrentRole
                }
            };

            stage.GetNextStage = () =>
            {
                // A role whose file is not found is skipped without error.
                if (!(bool)Result["Found"])
                {
                    return RoleNext;
                }

                // Works on a deep copy so removing entries does not alter the fetched Result, and
                // the copy is kept in Context for the git comparison and upsert.
                JObject roleFile = (JObject)Result["SourceData"].DeepClone();
                // A missing or non-array Allow becomes an empty array, which yields no matches and
                // skips the role.
                JArray allow = roleFile["Allow"] as JArray ?? new JArray();

                //Удаляем только точные ссылки на удаляемый API-метод
                List<JToken> matches = allow.Where(item => (string)item == InitObject.MethodName).ToList();

                // Example: with Allow ["Sales.Order.Get", "Sales.Order.*"] and method
                // "Sales.Order.Get", only the first entry matches; with no match the role is left
                // alone.
                if (matches.Count == 0)
                {
                    return RoleNext;
                }

                // Matches were materialised with ToList first, so removing them does not modify
                // the array while it is being enumerated.
                foreach (JToken item in matches)
                {
                    item.Remove();
                }

                roleFile["Allow"] = allow;

                Context.RoleFile = roleFile;
                // The role is listed as affected whether its draft is later dropped or upserted.
                Context.Roles.Add(Context.CurrentRole);

                return RoleGitGet;
            };

            return stage;
        }

        /// <summary>
        /// Читаем git-версию роли, чтобы вернуть драфт в неизменном виде
        /// </summary>
        public CommandDefinition RoleGitGet()
        {
            CommandDefinition stage = new CommandDefinition("Git-версия роли",
                "Dynamic.Artifact.Get");

            // Origin "git" asks for the committed version only, to compare against the cleaned
            // draft.
            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "ROLE",
                    TypeName = Context.CurrentRole,
                    Origin = "git"
                }
            };

            // Example: git Allow ["A"], draft Allow ["A", "Sales.Order.Get"]; the cleaned draft is
            // ["A"], equal to git, so the draft is dropped. Any other draft edit makes the files
            // differ and leads to an upsert instead.
            stage.GetNextStage = () =>
            {
                //Если git-версия распарсилась и совпала с очищенным драфтом, право не было посажено на драфт — снимаем драфт
                //Если git-версии не осталось (роль была чисто драфтовая) или её содержимое отличается, записываем роль без права
                return ((bool)Result["Found"] && JToken.DeepEquals(Result["SourceData"], Context.RoleFile))
                    ? RoleDraftDelete
                    : RoleUpsert;
            };

            return stage;
        }

        /// <summary>
        /// Снимаем черновик роли, право в ней не было записано в git
        /// </summary>
        public CommandDefinition RoleDraftDelete()
        {
            CommandDefinition stage = new CommandDefinition("Снимаем драфт роли",
                "Dynamic.DeleteDraft");

            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "ROLE",
                    TypeName = Context.CurrentRole
                }
            };

            stage.GetNextStage = () =>
            {
                // Recorded as "AUTH/ROLE/<name>" in the dropped list, not in Drafts.
                Context.DraftsDropped.Add("AUTH/ROLE/" + Context.CurrentRole);
                return RoleNext;
            };

            return stage;
        }

        /// <summary>
        /// Записываем очищенную роль без права удаляемого метода
        /// </summary>
        public CommandDefinition RoleUpsert()
        {
            CommandDefinition stage = new CommandDefinition("Записываем роль без права",
                "Dynamic.Upsert");

            // Writes the whole cleaned role file kept in Context, not a patch of Allow.
            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "ROLE",
                    TypeName = Context.CurrentRole
                },
                SourceData = Context.RoleFile
            };

            stage.GetNextStage = () =>
            {
                // A failed write ends the run via Failed; changes from earlier stages are not
                // undone here.
                if (!(bool)Result["Success"])
                {
                    Error = SALError.Create("RoleUpsertFailed",
                        Context.CurrentRole + ": " + string.Join("; ", ((JArray)Result["Errors"]).Select(e => (string)e)));
                    return Failed;
                }

                // Recorded as "AUTH/ROLE/<name>" among drafts that were written.
                Context.Drafts.Add("AUTH/ROLE/" + Context.CurrentRole);

                return RoleNext;
            };

            return stage;
        }

        /// <summary>
        /// Получаем файл каталога прав (с драфтом, если он есть)
        /// </summary>
        public CommandDefinition CatalogGet()
        {
            CommandDefinition stage = new CommandDefinition("Получаем файл каталога",
                "Dynamic.Artifact.Get");

            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "CATALOG",
                    TypeName = Context.CurrentCatalog
                }
            };

            // Mirrors RoleGet for catalogs: a catalog that is not found, or that has no matching
            // permission, returns to CatalogNext.
            stage.GetNextStage = () =>
            {
                if (!(bool)Result["Found"])
                {
                    return CatalogNext;
                }

                JObject catalogFile = (JObject)Result["SourceData"].DeepClone();
                // A missing or non-array Permissions becomes an empty array, so such a catalog is
                // skipped.
                JArray permissions = catalogFile["Permissions"] as JArray ?? new JArray();

                //Удаляем только точные записи удаляемого права по StrId
                List<JToken> matches = permissions.Where(p => (string)p["StrId"] == InitObject.MethodName).ToList();

                if (matches.Count == 0)
                {
                    return CatalogNext;
                }

                // Matches were collected with ToList before removal, for the same reason as in
                // RoleGet.
                foreach (JToken item in matches)
                {
                    item.Remove();
                }

                catalogFile["Permissions"] = permissions;

                Context.CatalogFile = catalogFile;
                // Overwritten for each changed catalog, so Success reports only the last one.
                Context.Catalog = Context.CurrentCatalog;

                return CatalogGitGet;
            };

            return stage;
        }

        /// <summary>
        /// Читаем git-версию каталога, чтобы вернуть драфт в неизменном виде
        /// </summary>
        public CommandDefinition CatalogGitGet()
        {
            CommandDefinition stage = new CommandDefinition("Git-версия каталога",
                "Dynamic.Artifact.Get");

            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "CATALOG",
                    TypeName = Context.CurrentCatalog,
                    Origin = "git"
                }
            };

            // Same decision as RoleGitGet: drop the draft when the cleaned copy equals the git
            // version, otherwise upsert the cleaned catalog.
            stage.GetNextStage = () =>
            {
                //Если git-версия распарсилась и совпала с очищенным драфтом, право не было посажено на драфт — снимаем драфт
                //Если git-версии не осталось (каталог был чисто драфтовый) или её содержимое отличается, записываем каталог без права
                return ((bool)Result["Found"] && JToken.DeepEquals(Result["SourceData"], Context.CatalogFile))
                    ? CatalogDraftDelete
                    : CatalogUpsert;
            };

            return stage;
        }

        /// <summary>
        /// Снимаем черновик каталога, право в нём не было записано в git
        /// </summary>
        public CommandDefinition CatalogDraftDelete()
        {
            CommandDefinition stage = new CommandDefinition("Снимаем драфт каталога",
                "Dynamic.DeleteDraft");

            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "CATALOG",
                    TypeName = Context.CurrentCatalog
                }
            };

            stage.GetNextStage = () =>
            {
                // Recorded as "AUTH/CATALOG/<name>" among dropped drafts.
                Context.DraftsDropped.Add("AUTH/CATALOG/" + Context.CurrentCatalog);
                return CatalogNext;
            };

            return stage;
        }

        /// <summary>
        /// Записываем очищенный каталог без права удаляемого метода
        /// </summary>
        public CommandDefinition CatalogUpsert()
        {
            CommandDefinition stage = new CommandDefinition("Записываем каталог без права",
                "Dynamic.Upsert");

            stage.GetData = stage => new
            {
                command = new
                {
                    Project = "AUTH",
                    Category = "CATALOG",
                    TypeName = Context.CurrentCatalog
                },
                SourceData = Context.CatalogFile
            };

            stage.GetNextStage = () =>
            {
                // A failed write ends the run via Failed with the joined error messages, and the
                // role pass never starts.
                if (!(bool)Result["Success"])
                {
                    Error = SALError.Create("CatalogUpsertFailed",
                        string.Join("; ", ((JArray)Result["Errors"]).Select(e => (string)e)));
                    return Failed;
                }

                // Recorded as "AUTH/CATALOG/<name>" among written drafts before the loop
                // continues.
                Context.Drafts.Add("AUTH/CATALOG/" + Context.CurrentCatalog);

                return CatalogNext;
            };

            return stage;
        }
    }
}
