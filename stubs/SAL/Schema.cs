// Stand-in for the SAL schema types (SAL.Schema): field descriptions of commands and the check of a
// command against them.
using Newtonsoft.Json.Linq;

namespace SAL.Schema
{
    public class PropertyConfig
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsRequired { get; set; }
        public string Description { get; set; }
        public object[] Enums { get; set; }
    }

    public interface ICommandSchemaProvider
    {
        PropertyConfig[] GetCommandSchema(string commandName);
        PropertyConfig[] GetResultSchema(string commandName);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SchemaPropertyAttribute : Attribute
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsRequired { get; set; }
    }

    /// <summary>
    /// Checks a JSON command against a field schema: a required field missing or null, or a value
    /// outside the field's Enums, gives one message naming the field.
    /// </summary>
    public static class JsonCheck
    {
        public static List<string> Check(PropertyConfig[] schema, JObject json)
        {
            var errors = new List<string>();
            foreach (var prop in schema ?? [])
            {
                var value = json?[prop.Name];
                var empty = value == null || value.Type == JTokenType.Null;
                if (prop.IsRequired && empty)
                {
                    errors.Add($"{prop.Name}: обязательное поле не задано");
                }
                else if (!empty && prop.Enums is { Length: > 0 } && !prop.Enums.Any(e => JToken.DeepEquals(JToken.FromObject(e), value)))
                {
                    errors.Add($"{prop.Name}: значение '{value}' не входит в [{string.Join(", ", prop.Enums)}]");
                }
            }
            return errors;
        }
    }
}
