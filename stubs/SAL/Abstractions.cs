// Stand-in for the SAL command framework (SAL.Abstractions): the command attribute, the raw handler
// contract, command errors and the JSON/date extensions that the models call.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SAL.Abstractions
{
    /// <summary>
    /// Where a command is offered; kept for the attribute's signature, it has no effect here.
    /// </summary>
    public enum Exposure { API, Both, Internal, External, Local }

    /// <summary>
    /// Binds a handler class to the command name the bus finds it by; a stand-in service may serve
    /// several names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public string Name { get; }
        public Exposure Exposure { get; }

        public CommandAttribute(string name, Exposure exposure = Exposure.Both)
        {
            Name = name;
            Exposure = exposure;
        }
    }

    public class SALContext
    {
    }

    public interface IRawCommandHandler
    {
        Task<JObject> Handle(string commandName, JObject command, SALContext context);
    }

    /// <summary>
    /// A command refused with a code the caller can act on, e.g. ValidationError.
    /// </summary>
    public class SALCommandException : Exception
    {
        public string Code { get; }

        public SALCommandException(string code, string message) : base(message)
        {
            Code = code;
        }
    }

    public class SALError
    {
        public string Code { get; set; }
        public string Message { get; set; }

        public static SALError Create(string code, string message, object details = null, object inner = null)
        {
            return new SALError { Code = code, Message = message };
        }
    }

    public static class SALExtensions
    {
        /// <summary>
        /// Same rule as DateHelper.ToUtc: Local is converted, Unspecified is relabelled as UTC.
        /// </summary>
        public static DateTime ToUtc(this DateTime value)
        {
            return value.Kind switch
            {
                DateTimeKind.Utc => value,
                DateTimeKind.Local => value.ToUniversalTime(),
                _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
            };
        }

        public static DateTime? ToUtc(this DateTime? value)
        {
            return value?.ToUtc();
        }

        public static string ToIndentedJson(this JObject value)
        {
            return value?.ToString(Formatting.Indented);
        }
    }
}
