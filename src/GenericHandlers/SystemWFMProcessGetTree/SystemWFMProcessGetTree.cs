/*
 * Declares the System.WFM.Process.GetTree front method and binds it to an Execute handler that
 * passes the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using Autofac;

namespace GenericHandlers.SystemWFMProcessGetTree {
    public static class SystemWFMProcessGetTreeProcessConfig {
        /// <summary>
        /// No CommandDto is set, so the method declares no command fields.
        /// </summary>
        public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
            Method = "System.WFM.Process.GetTree",
            HandlerType = "Execute",
            ProcessName = "System.WFM.Process.GetTree",
            SaveManual = true,
            SaveCompleted = true
        };
    }

    [SAL.Abstractions.Command("System.WFM.Process.GetTree")]
    public class SystemWFMProcessGetTreeFrontHandlerExecute : BaseFrontHandlerExecute {

        public SystemWFMProcessGetTreeFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemWFMProcessGetTreeProcessConfig.Value) {}
    }
}
