/*
 * Runs a staged process that asks the WFM.Back.ProcessAssembly.GetDTO command for the DTO schema
 * of a named process type. It then turns that schema into text shaped like a C# anonymous object.
 * Control goes from Start to CommandDTOGet, then PrepareData, then Success, and each stage names
 * the next one. CommandDTOGet stores the schema in Context, and PrepareData reads it from there.
 * Success returns the built text as a string value.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SAL.Flow;
using SAL.Flow.Implementations;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Sources.MODEL;

namespace WFM.Sources.PROCESS
{
    [Process("System.WFM.Process.GetInitObjectStructure")]
    public class SystemWFMProcessGetInitObjectStructure : BaseTypedProcess<SystemWFMProcessGetInitObjectStructureInitObject, SystemWFMProcessGetInitObjectStructureContext, SystemWFMProcessGetInitObjectStructureProcessResult>, IProcessScript
    {
        public SystemWFMProcessGetInitObjectStructure(JToken initObject, JObject session) : base(initObject, session)
        {
        }

        public override string Layer => "system";

        public StartDefinition Start() => new StartDefinition("Start")
        {
            GetNextStage = () => CommandDTOGet
        };

        public EndDefinition Failed() => new EndDefinition("Failed")
        {
            GetData = (stage) => FailedResult(Error)
        };

        public EndDefinition Success() => new EndDefinition("Success")
        {
            GetData = (stage) => SuccessResult(new ValueResult<string>(Context.InitObjectStructure!))
        };

        public CommandDefinition CommandDTOGet() => new CommandDefinition("CommandDTOGet", "WFM.Back.ProcessAssembly.GetDTO")
        {
            GetData = (stage) => new ValueBox<string>(InitObject.ProcessTypeName),
            GetNextStage = () =>
            {
                // The explicit cast throws InvalidCastException if CommandDTO is present but is
                // not an array.
                Context.CommandDTO = (JArray)Result["CommandDTO"];
                return PrepareData;
            }
        };

        public TransformDefinition PrepareData() => new TransformDefinition("Подготавливаем данные")
        {
            GetNextStage = () =>
            {
                var dto = Context.CommandDTO;

                var sb = new StringBuilder();
                sb.Append("new {");
                // Level 1 indents top-level fields by four spaces, and the closing brace gets
                // none. For example, [{Name:"Id",Type:"int"}] becomes new { then a line with four
                // spaces and Id = "int", then };.
                BuildInit(sb, dto, 1);
                sb.Append("\n};");
                Context.InitObjectStructure = sb.ToString();

                return Success;
            }
        };

        /// <summary>
        /// Writes each item as Name = value on its own line and recurses into nested Properties
        /// arrays.
        /// </summary>
        internal static void BuildInit(StringBuilder sb, JArray schema, int indentLevel)
        {
            var indent = new string(' ', indentLevel * 4);
            // A comma goes before every item except the first, so no trailing comma is written.
            var isFirst = true;
            foreach (var item in schema)
            {
                if (!isFirst)
                    sb.Append(',');
                isFirst = false;

                // A missing Name or Type is null and interpolates as empty text.
                var name = item["Name"]?.Value<string>();
                var type = item["Type"]?.Value<string>();

                sb.Append($"\n{indent}{name} = ");

                // A Properties value that is not an array falls through and is written as the
                // quoted type.
                if (item["Properties"] != null && item["Properties"] is JArray props)
                {
                    sb.Append("new {");
                    BuildInit(sb, props, indentLevel + 1);
                    // The closing brace of a nested block lines up with its parent's indent.
                    sb.Append($"\n{indent}}}");
                    continue;
                }

                sb.Append($"\"{type}\"");
            }
        }

        // Явные реализации, чтобы избежать конфликтов
        JObject IProcessScript.GetContext() => GetContext();
        /// <summary>
        /// These explicit interface members only forward to the base class methods of the same
        /// name.
        /// </summary>
        JObject IProcessScript.GetSession() => GetSession();
        void IProcessScript.Clear() => Clear();
        void IProcessScript.SetResult(StageResult result) => SetResult(result);
        void IProcessScript.SetContext(JObject context) => SetContext(context);
        void IProcessScript.SetSession(JObject session) => SetSession(session);
    }
}
