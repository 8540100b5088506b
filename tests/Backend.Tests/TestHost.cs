using Backend;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

/// <summary>
/// Runs input lines through the program's own AppHost, as Main does, and resets tables by SQL.
/// </summary>
public abstract class TestHost : IDisposable
{
    protected readonly AppHost Host = AppHost.Build();

    private static readonly JObject Settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));

    /// <summary>
    /// Sends one {"command"|"process", "data"} line and returns the parsed answer line.
    /// </summary>
    protected async Task<JObject> Line(string kind, string name, object data = null)
    {
        var line = new JObject { [kind] = name, ["data"] = data == null ? new JObject() : JObject.FromObject(data) };
        return JObject.Parse(await Host.HandleLineAsync(line.ToString(Newtonsoft.Json.Formatting.None)));
    }

    protected Task<JObject> Command(string name, object data = null) => Line("command", name, data);

    protected Task<JObject> Process(string name, object data = null) => Line("process", name, data);

    /// <summary>
    /// The result of a line that must succeed.
    /// </summary>
    protected static JToken Ok(JObject answer) => answer["result"] ?? throw new Xunit.Sdk.XunitException("expected a result, got " + answer);

    /// <summary>
    /// The error code of a line that must fail.
    /// </summary>
    protected static string Code(JObject answer) => (string)answer["error"]?["code"] ?? throw new Xunit.Sdk.XunitException("expected an error, got " + answer);

    protected static string ConnectionString(string database) => (string)Settings["ConnectionStrings"][database];

    protected static void Sql(string database, string sql)
    {
        using var connection = new NpgsqlConnection(ConnectionString(database));
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    public virtual void Dispose() => Host.Dispose();
}
