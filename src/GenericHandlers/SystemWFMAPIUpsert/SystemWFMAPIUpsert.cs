/*
 * Declares the System.WFM.API.Upsert front method and binds it to an Execute handler that passes
 * the Autofac scope and this static config to BaseFrontHandlerExecute. Several command fields
 * share names with settings this config itself uses (MethodName, HandlerType, SaveCompleted,
 * SaveManual, CommandDTO). Alongside them sit ResultDTO, Catalog and Roles.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemWFMAPIUpsert {
    public static class SystemWFMAPIUpsertProcessConfig {
        /// <summary>
        /// Static readonly fixes only the reference. The object and its CommandDto array stay
        /// mutable and are shared by every handler instance.
        /// </summary>
        public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
            Method = "System.WFM.API.Upsert",
            HandlerType = "Execute",
            ProcessName = "System.WFM.API.Upsert",
            SaveManual = true,
            SaveCompleted = true,
            CommandDto = new PropertyConfig[] {
                new PropertyConfig() {
                    // Only MethodName is required; every other field, both bool flags included,
                    // carries no IsRequired. CommandDTO and ResultDTO are typed "JArray" and Roles
                    // "string[]".
                    Name = "MethodName",
                    Type = "string",
                    IsRequired = true
                },
                new PropertyConfig() {
                    Name = "Description",
                    Type = "string"
                },
                new PropertyConfig() {
                    Name = "HandlerType",
                    Type = "string"
                },
                new PropertyConfig() {
                    Name = "CommandDTO",
                    Type = "JArray"
                },
                new PropertyConfig() {
                    Name = "ResultDTO",
                    Type = "JArray"
                },
                new PropertyConfig() {
                    Name = "SaveCompleted",
                    Type = "bool"
                },
                new PropertyConfig() {
                    Name = "SaveManual",
                    Type = "bool"
                },
                new PropertyConfig() {
                    Name = "Catalog",
                    Type = "string",
                    Description = "Каталог прав — имя артефакта AUTH/CATALOG слоя процесса; пусто — право не заводится"
                },
                new PropertyConfig() {
                    Name = "Roles",
                    Type = "string[]",
                    Description = "Роли (AUTH/ROLE), получающие право"
                }
            }
        };
    }

    /// <summary>
    /// The attribute holds the same string as Method and ProcessName above.
    /// </summary>
    [SAL.Abstractions.Command("System.WFM.API.Upsert")]
    public class SystemWFMAPIUpsertFrontHandlerExecute : BaseFrontHandlerExecute {

        public SystemWFMAPIUpsertFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemWFMAPIUpsertProcessConfig.Value) {}
    }
}
