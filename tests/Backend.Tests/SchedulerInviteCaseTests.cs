/*
 * Drives scheduler seeding, invitation cleanup and command-case saving through TestHost lines and
 * checks the counts and flags in their results. The seed test relies on the order of its three
 * calls on the same job table. The cleanup test builds invitations whose expiry lies at different
 * distances in the past. The case tests clear their table by SQL so the first save creates a new
 * row.
 */
using static Backend.Tests.CrudCommandTests;

namespace Backend.Tests;

/// <summary>
/// Seeding scheduler jobs, purging old invitations and saving command test cases.
/// </summary>
public class SchedulerInviteCaseTests : TestHost
{
    [Fact]
    public async Task Scheduler_jobs_seed_adds_then_skips_then_overwrites()
    {
        // First call adds both jobs, second finds them and skips, third with Overwrite rewrites
        // both.
        Assert.Equal(2, (long)Ok(await Command("System.Scheduler.Jobs.Seed"))["Added"]);
        Assert.Equal(2, (long)Ok(await Command("System.Scheduler.Jobs.Seed"))["Skipped"]);
        Assert.Equal(2, (long)Ok(await Command("System.Scheduler.Jobs.Seed", new { Overwrite = true }))["Updated"]);
        // The seeded job with this name carries OlderThanDays 30 in its command data.
        var cleanup = Ok(await Command("Scheduler.Job.Query", new { Group = "system", Name = "Очистка приглашений", Take = 5 }))["Items"].Single();
        Assert.Equal(30, (int)cleanup["Command"]["Data"]["OlderThanDays"]);
    }

    [Fact]
    public async Task Invitations_cleanup_purges_only_those_expired_long_enough()
    {
        // A negative TtlHours puts the expiry in the past: 40 days ago, 10 days ago, and one day
        // ahead for the live one.
        Ok(await Command("Auth.Invite.Create", new { Email = "old@x.io", TtlHours = -40 * 24 }));
        Ok(await Command("Auth.Invite.Create", new { Email = "recent@x.io", TtlHours = -10 * 24 }));
        Ok(await Command("Auth.Invite.Create", new { Email = "live@x.io", TtlHours = 24 }));
        // With no OlderThanDays only the 40-day invitation goes, so the default threshold lies
        // between 10 and 40 days.
        Assert.Equal(1, (long)Ok(await Process("System.Auth.Invitations.Cleanup"))["Purged"]);
        // At 5 days the 10-day invitation now qualifies. The 40-day one is already gone, so again
        // 1.
        Assert.Equal(1, (long)Ok(await Process("System.Auth.Invitations.Cleanup", new { OlderThanDays = 5 }))["Purged"]);
        // Even at 0 days the live invitation stays, since it has not expired.
        Assert.Equal(0, (long)Ok(await Process("System.Auth.Invitations.Cleanup", new { OlderThanDays = 0 }))["Purged"]);
    }

    [Fact]
    public async Task CaseSave_stores_a_valid_case_and_updates_it_in_place()
    {
        Sql("default", "DELETE FROM system.cmd_tester_case");
        var created = Ok(await Command("System.CmdTester.CaseSave", new { CommandName = "MailLogs.Add", Name = "c1", Description = "d", Case = new { To = "a@b.c", Status = "queued" } }));
        Assert.True((bool)created["Created"]);
        // AdapterType is the handler class resolved for the named command.
        Assert.Equal("MailLogAddCommandHandler", (string)created["AdapterType"]);

        // Same command and name updates the existing row, keeping its CaseId.
        var updated = Ok(await Command("System.CmdTester.CaseSave", new { CommandName = "MailLogs.Add", Name = "c1", Case = new { To = "a@b.c", Status = "sent" } }));
        Assert.False((bool)updated["Created"]);
        Assert.Equal((long)created["CaseId"], (long)updated["CaseId"]);

        var stored = Ok(await Command("CmdTesterCases.QueryFilterSingle", new { Filter = Filter("Equal", "Name", "c1") }))["Model"];
        // Description left out on update is stored as null, not kept as "d". Case is stored as a
        // JSON string.
        Assert.Equal(JTokenType.Null, stored["Description"].Type);
        Assert.Equal("sent", (string)JObject.Parse((string)stored["Case"])["Status"]);
    }

    [Fact]
    public async Task CaseSave_refuses_invalid_cases_and_unknown_commands()
    {
        // The case lacks To, which the command requires, and the message names that field.
        var invalid = await Command("System.CmdTester.CaseSave", new { CommandName = "MailLogs.Add", Name = "c2", Case = new { Status = "sent" } });
        Assert.Equal("CaseInvalid", Code(invalid));
        Assert.Contains("To", (string)invalid["error"]["message"]);
        Assert.Equal("CommandNotFound", Code(await Command("System.CmdTester.CaseSave", new { CommandName = "Nope", Name = "c2", Case = new { } })));
        // With Front true the command is looked up among front commands, where MailLogs.Add is not
        // found.
        Assert.Equal("CommandNotFound", Code(await Command("System.CmdTester.CaseSave", new { CommandName = "MailLogs.Add", Name = "c2", Front = true, Case = new { } })));
        // A name of only whitespace is refused as an invalid case.
        Assert.Equal("CaseInvalid", Code(await Command("System.CmdTester.CaseSave", new { CommandName = "MailLogs.Add", Name = " ", Case = new { } })));
    }
}
