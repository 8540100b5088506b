// Stand-in for the workflow script helpers (WFM.Script.Helpers): filter building, validation, mail
// through MailKit, and the container-management call.
using CRUD.Core.Implementations.Conditions;
using MailKit.Net.Smtp;
using System.Net.Sockets;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;

namespace WFM.Script.Helpers
{
    public enum PropertyTypes { String }

    /// <summary>
    /// Builds the JSON of filter conditions that the CRUD QueryFilter actions read.
    /// </summary>
    public static class QB
    {
        public static JObject Filter(string op, params JObject[] conditions)
        {
            return new JObject { ["Operator"] = op, ["Conditions"] = new JArray(conditions) };
        }

        public static JObject Filter(ConditionOperator op, params JObject[] conditions)
        {
            return Filter(op.ToString(), conditions);
        }

        public static JObject Condition(string type, string field, string op, object value)
        {
            return new JObject { ["Type"] = type, ["Field"] = field, ["Operator"] = op, ["Value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value) };
        }

        public static JObject Condition(PropertyTypes type, string field, CompareOperator op, object value)
        {
            return Condition(type.ToString().ToLowerInvariant(), field, op.ToString(), value);
        }

        public static JObject OrderBy(string field, bool desc)
        {
            return new JObject { ["Field"] = field, ["Desc"] = desc };
        }
    }

    /// <summary>
    /// Collects the names of empty required values.
    /// </summary>
    public class Validator
    {
        private readonly List<string> _empty = [];

        public void ValidateIsEmpty(string name, object value)
        {
            if (value == null || value is string { Length: 0 })
                _empty.Add(name);
        }

        public bool HasError() => _empty.Count > 0;

        public SALError GetDto() => SALError.Create("ValidationError", "Не заданы обязательные поля: " + string.Join(", ", _empty));
    }

    public static class MailHelper
    {
        /// <summary>
        /// Sends one message over SMTP to settings Host/Port from settings From, logging in only when
        /// User is set, and returns the message id. A failure is thrown as "Code: text".
        /// </summary>
        public static async Task<string> SendAsync(JObject settings, string to, string subject, string html, string text)
        {
            try
            {
                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse((string)settings["From"]));
                message.To.Add(MailboxAddress.Parse(to));
                message.Subject = subject;
                message.Body = new BodyBuilder { HtmlBody = html, TextBody = text }.ToMessageBody();

                using var client = new SmtpClient();
                await client.ConnectAsync((string)settings["Host"], int.Parse((string)settings["Port"] ?? "25"), SecureSocketOptions.Auto);
                if (!string.IsNullOrEmpty((string)settings["User"]))
                    await client.AuthenticateAsync((string)settings["User"], (string)settings["Password"]);
                await client.SendAsync(message);
                await client.DisconnectAsync(true);
                return message.MessageId;
            }
            catch (Exception ex)
            {
                throw new Exception((ex is SocketException ? "SmtpConnectFailed" : "SmtpSendFailed") + ": " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Plain stand-in for the container-management server, which commands other machines: the
    /// restart request is written to the log and never sent.
    /// </summary>
    public static class PortainerHelper
    {
        public static Task RestartContainer(string containerName, string url, string token, int timeout, bool wait)
        {
            Console.Error.WriteLine($"Portainer stand-in: restart of container '{containerName}' requested (timeout {timeout}, wait {wait}); nothing sent to {url}");
            return Task.CompletedTask;
        }
    }
}
