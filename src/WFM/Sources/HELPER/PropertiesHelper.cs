/*
 * Renders a JSON field schema as C#-like anonymous-object text. The schema is an array of objects
 * with Name, Type and optional nested Properties arrays. Each field becomes Name = "Type", and a
 * Properties array recurses into an inner new { ... } block one indent step (four spaces) deeper.
 * For example, [{Name:"A",Type:"int"}] yields new { then a line "    A = "int"", then };.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace WFM.Sources.HELPER
{
    public class PropertiesHelper
    {


        private static string GetObjectStructureString(JArray schema)
        {
            var sb = new StringBuilder();
            sb.Append("new {");
            WriteObjectStructureBody(sb, schema, 1);
            sb.Append("\n};");
            return sb.ToString();
        }

        private static void WriteObjectStructureBody(StringBuilder sb, JArray schema, int indentLevel)
        {
            var indent = new string(' ', indentLevel * 4);
            var first = true;

            foreach(var item in schema)
            {
                // The comma is written before every field but the first, so none trails the last
                // one.
                if(!first)
                    sb.Append(',');
                first = false;

                // A missing Name or Type gives null, which string interpolation writes as empty
                // text.
                string name = item["Name"]?.Value<string>();
                string type = item["Type"]?.Value<string>();

                sb.Append($"\n{indent}{name} = ");

                if(item["Properties"] != null && item["Properties"] is JArray nestedSchema)
                {
                    sb.Append("new {");
                    WriteObjectStructureBody(sb, nestedSchema, indentLevel + 1);
                    sb.Append($"\n{indent}}}");
                }
                else
                {
                    sb.Append($"\"{type}\"");
                }
            }
        }
    }
}
