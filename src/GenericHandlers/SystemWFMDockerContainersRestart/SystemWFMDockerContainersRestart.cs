/*
 * Declares the System.WFM.Docker.Containers.Restart front method and binds it to an Execute
 * handler that passes the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemWFMDockerContainersRestart {
    public static class SystemWFMDockerContainersRestartProcessConfig {
        public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
            Method = "System.WFM.Docker.Containers.Restart",
            HandlerType = "Execute",
            ProcessName = "System.WFM.Docker.Containers.Restart",
            SaveManual = true,
            SaveCompleted = true,
            CommandDto = new PropertyConfig[] {
                new PropertyConfig() {
                    // ContainerName is the only field, and it lacks IsRequired.
                    Name = "ContainerName",
                    Type = "string"
                }
            }
        };
    }

    [SAL.Abstractions.Command("System.WFM.Docker.Containers.Restart")]
    public class SystemWFMDockerContainersRestartFrontHandlerExecute : BaseFrontHandlerExecute {

        public SystemWFMDockerContainersRestartFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemWFMDockerContainersRestartProcessConfig.Value) {}
    }
}
