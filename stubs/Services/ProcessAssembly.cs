// Stand-in for the back end's process assembly service: the loaded processes and the fields of a
// process's init object.
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using WFM.Engine;

namespace Platform
{
    [Command("WFM.Back.ProcessAssembly.GetModels")]
    [Command("WFM.Back.ProcessAssembly.GetDTO")]
    public class ProcessAssemblyService : IRawCommandHandler
    {
        private static readonly Dictionary<Type, string> Aliases = new()
        {
            [typeof(string)] = "string", [typeof(int)] = "int", [typeof(long)] = "long", [typeof(bool)] = "bool",
            [typeof(decimal)] = "decimal", [typeof(double)] = "double", [typeof(object)] = "object"
        };

        /// <summary>
        /// GetModels lists every process by name; GetDTO takes a process's class name as
        /// {"Value": name} and gives its init object's properties.
        /// </summary>
        public Task<JObject> Handle(string commandName, JObject command, SALContext context)
        {
            if (commandName == "WFM.Back.ProcessAssembly.GetModels")
                return Task.FromResult(new JObject { ["Models"] = new JArray(ProcessEngine.Processes.Keys.Select(n => new JObject { ["Name"] = n })) });

            var process = ProcessEngine.Processes.Values.FirstOrDefault(t => t.Name == (string)command["Value"])
                ?? throw new SALCommandException("ProcessNotFound", $"Процесс '{command["Value"]}' не найден среди загруженных");
            return Task.FromResult(new JObject { ["CommandDTO"] = Properties(process.BaseType.GetGenericArguments()[0]) });
        }

        /// <summary>
        /// Each property as {Name, Type} with the C# type name; a property of a class of the program
        /// also carries its own Properties.
        /// </summary>
        private static JArray Properties(Type type)
        {
            return new JArray(type.GetProperties().Select(p =>
            {
                var item = new JObject { ["Name"] = p.Name, ["Type"] = TypeName(p.PropertyType) };
                if (p.PropertyType.IsClass && p.PropertyType.Assembly == typeof(ProcessAssemblyService).Assembly)
                    item["Properties"] = Properties(p.PropertyType);
                return item;
            }));
        }

        private static string TypeName(Type type)
        {
            if (Nullable.GetUnderlyingType(type) is Type inner) return TypeName(inner) + "?";
            if (type.IsArray) return TypeName(type.GetElementType()) + "[]";
            if (type.IsGenericType) return type.Name[..type.Name.IndexOf('`')] + "<" + string.Join(", ", type.GetGenericArguments().Select(TypeName)) + ">";
            return Aliases.TryGetValue(type, out var alias) ? alias : type.Name;
        }
    }
}
