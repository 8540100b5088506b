/*
 * Declares the System.CmdTester.CaseSave front method and binds it to an Execute handler that
 * passes the Autofac scope and this static config to BaseFrontHandlerExecute.
 */
using ProcessHandler.Core.Implementations.Front;
using ProcessHandler.Core.Settings;
using SAL.Schema;
using Autofac;

namespace GenericHandlers.SystemCmdTesterCaseSave {
	public static class SystemCmdTesterCaseSaveProcessConfig {
		/// <summary>
		/// Unlike the other handler configs in this group, SaveCompleted is not set here, so it
		/// stays at whatever FrontProcessConfig defaults to.
		/// </summary>
		public static readonly FrontProcessConfig Value = new FrontProcessConfig() {
			Method = "System.CmdTester.CaseSave",
			HandlerType = "Execute",
			ProcessName = "System.CmdTester.CaseSave",
			SaveManual = true,
			CommandDto = new PropertyConfig[] {
				new PropertyConfig() {
					// CommandName, Name and Case are required. Front is typed "bool?" and Case
					// "JObject".
					Name = "CommandName",
					Type = "string",
					IsRequired = true
				},
				new PropertyConfig() {
					Name = "Name",
					Type = "string",
					IsRequired = true
				},
				new PropertyConfig() {
					Name = "Description",
					Type = "string"
				},
				new PropertyConfig() {
					Name = "Front",
					Type = "bool?"
				},
				new PropertyConfig() {
					Name = "Case",
					Type = "JObject",
					IsRequired = true
				}
			}
		};
	}

	[SAL.Abstractions.Command("System.CmdTester.CaseSave")]
	public class SystemCmdTesterCaseSaveFrontHandlerExecute : BaseFrontHandlerExecute {

		public SystemCmdTesterCaseSaveFrontHandlerExecute(ILifetimeScope scope) : base(scope, SystemCmdTesterCaseSaveProcessConfig.Value) {}
	}
}
