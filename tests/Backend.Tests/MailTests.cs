/*
 * Tests mail templates, SMTP sending, the mail log and invitations against an SmtpListener on
 * 127.0.0.1. Settings writes the Mail environment group pointing at a port and reseeds the
 * templates. Tests call it with the listener's port for success or with SmtpListener.ClosedPort
 * for a connect failure. Failed sends surface the "Code: text" exception from MailHelper.SendAsync
 * as a separate error code.
 */
using static Backend.Tests.CrudCommandTests;

namespace Backend.Tests;

/// <summary>
/// Mail templates, sending through SMTP to a listener on 127.0.0.1, the mail log, and invitations.
/// </summary>
public class MailTests : TestHost
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own listener. This is why
    /// Assert.Single on Messages sees only that test's mail.
    /// </summary>
    private readonly SmtpListener _smtp = new();

    /// <summary>
    /// The Mail settings group pointing at the given port, and the seeded templates.
    /// </summary>
    private async Task Settings(int port)
    {
        // Clears the Mail group, the mail log and the auth.invite template so the settings and the
        // seed start from nothing. Only Host, Port and From are written. With User absent,
        // MailHelper.SendAsync connects without logging in.
        Sql("default", "DELETE FROM system.environment_value WHERE \"group\" = 'Mail'; DELETE FROM system.mail_log; DELETE FROM system.mail_template WHERE name = 'auth.invite'");
        foreach (var (name, value) in new[] { ("Host", "127.0.0.1"), ("Port", port.ToString()), ("From", "noreply@backend.local") })
            Ok(await Command("EnvironmentValues.Add", new { Group = "Mail", Name = name, Value = value }));
        Ok(await Command("System.Mail.Templates.Seed"));
    }

    [Fact]
    public async Task Templates_seed_adds_then_skips_then_overwrites()
    {
        Sql("default", "DELETE FROM system.mail_template WHERE name = 'auth.invite'");
        // The first seed adds the template, the second skips it because it exists, and Overwrite
        // updates it. The entity query then confirms there is still only one auth.invite row.
        Assert.Equal(1, (long)Ok(await Command("System.Mail.Templates.Seed"))["Added"]);
        Assert.Equal(1, (long)Ok(await Command("System.Mail.Templates.Seed"))["Skipped"]);
        Assert.Equal(1, (long)Ok(await Command("System.Mail.Templates.Seed", new { Overwrite = true }))["Updated"]);
        var template = Ok(await Command("MailTemplates.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "auth.invite") }))["Model"];
        Assert.Contains("{{Url}}", (string)template["Html"]);

        using var context = new CRUD.Models.MailTemplate.MailTemplateRepository(ConnectionString("default")).CreateContext();
        Assert.Single(context.Set<CRUD.Models.MailTemplate.MailTemplateEntity>().Where(t => t.Name == "auth.invite"));
    }

    [Fact]
    public async Task Execute_sends_the_message_or_splits_the_failure()
    {
        await Settings(_smtp.Port);
        // Execute sends the given Subject, Html and Text as they are. MailId equals the Message-ID
        // the listener received, and MailLogId is passed back unchanged.
        var sent = Ok(await Process("System.Mail.Execute", new { To = "ann@x.io", Subject = "Hi", Html = "<b>h</b>", Text = "t", MailLogId = 5 }));
        var message = Assert.Single(_smtp.Messages);
        Assert.Equal("Hi", message.Subject);
        Assert.Equal("<b>h</b>", message.HtmlBody.Trim());
        Assert.Equal("t", message.TextBody.Trim());
        Assert.Equal(message.MessageId, (string)sent["MailId"]);
        Assert.Equal(5, (long)sent["MailLogId"]);

        // On a closed port the connect throws a SocketException, which MailHelper reports as
        // SmtpConnectFailed. The result carries that as its code, and the error message no longer
        // repeats it.
        await Settings(SmtpListener.ClosedPort());
        var failed = await Process("System.Mail.Execute", new { To = "ann@x.io", Subject = "Hi", Text = "t" });
        Assert.Equal("SmtpConnectFailed", Code(failed));
        Assert.DoesNotContain("SmtpConnectFailed", (string)failed["error"]["message"]);
    }

    [Fact]
    public async Task Send_renders_the_template_and_logs_the_mail()
    {
        await Settings(_smtp.Port);
        // Send fills the template's {{...}} placeholders from Data and records a log row with
        // status "sent", the MailId and SentAt.
        var sent = Ok(await Process("System.Mail.Send", new { To = "ann@x.io", Template = "auth.invite", Data = new { Greeting = "Hello Ann", Url = "http://localhost/r?token=1", ExpiresAt = "tomorrow" } }));
        var message = Assert.Single(_smtp.Messages);
        Assert.Contains("Hello Ann", message.TextBody);
        Assert.Contains("http://localhost/r?token=1", message.HtmlBody);
        Assert.DoesNotContain("{{", message.TextBody);
        var log = Ok(await Command("MailLogs.Get", new { Id = (long)sent["MailLogId"] }))["Model"];
        Assert.Equal("sent", (string)log["Status"]);
        Assert.Equal((string)sent["MailId"], (string)log["MailId"]);
        Assert.NotEqual(JTokenType.Null, log["SentAt"].Type);

        // An unknown template name ends with TemplateNotFound.
        Assert.Equal("TemplateNotFound", Code(await Process("System.Mail.Send", new { To = "ann@x.io", Template = "nope" })));
    }

    [Fact]
    public async Task Send_logs_a_failed_send_and_ends_with_its_code()
    {
        await Settings(SmtpListener.ClosedPort());
        // A failed send still leaves a log row, with status "failed" and a non-empty Error. The
        // process ends with the send's own code.
        Assert.Equal("SmtpConnectFailed", Code(await Process("System.Mail.Send", new { To = "ann@x.io", Template = "auth.invite", Data = new { } })));
        var log = Ok(await Command("MailLogs.QueryFilterFirst", new { Filter = Filter("Equal", "To", "ann@x.io") }))["Model"];
        Assert.Equal("failed", (string)log["Status"]);
        Assert.False(string.IsNullOrEmpty((string)log["Error"]));
    }

    [Fact]
    public async Task Invite_issues_the_invitation_and_mails_the_link()
    {
        await Settings(_smtp.Port);
        // The invite returns RegisterUrl with a token query appended. ExpiresAt is expected more
        // than 23 hours ahead even though TtlHours is not sent. The mailed text contains both the
        // link and the name.
        var invite = Ok(await Command("System.Auth.Invite", new { Email = "a@b.c", Name = "Ann", RegisterUrl = "http://localhost/register" }));
        var url = (string)invite["Url"];
        Assert.StartsWith("http://localhost/register?token=", url);
        Assert.Equal("a@b.c", (string)invite["Email"]);
        Assert.True((DateTime)invite["ExpiresAt"] > DateTime.UtcNow.AddHours(23));
        var message = Assert.Single(_smtp.Messages);
        Assert.Contains(url, message.TextBody);
        Assert.Contains("Ann", message.TextBody);
        Assert.Equal(message.MessageId, (string)invite["MailId"]);

        await Settings(SmtpListener.ClosedPort());
        // When mailing fails the invite ends as MailNotSent, but its error message still contains
        // the registration link.
        var failed = await Command("System.Auth.Invite", new { Email = "b@b.c", RegisterUrl = "http://localhost/register" });
        Assert.Equal("MailNotSent", Code(failed));
        Assert.Contains("http://localhost/register?token=", (string)failed["error"]["message"]);
    }

    public override void Dispose()
    {
        // The listener is disposed before the base TestHost cleanup runs.
        _smtp.Dispose();
        base.Dispose();
    }
}
