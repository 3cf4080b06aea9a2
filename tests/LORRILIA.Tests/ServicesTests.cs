/*
 * Tests Mailer and the InfoForAdmin counts against the test database and the mail capture that
 * DbTests exposes as Mails. Each captured mail is held as its recipient commands followed by its
 * message text.
 */
using System;
using System.Linq;
using System.Reflection;
using CyteTor.VALROVAN.LORRILIA.ConfigurationSections;
using CyteTor.VALROVAN.LORRILIA.Models;
using CyteTor.VALROVAN.LORRILIA.Services;
using Xunit;

[Collection("Db")]
public class ServicesTests : DbTests
{
	[Fact]
	public void MailerSendsNothingWhenTheServiceIsOff()
	{
		// The configuration sits in a private static field shared by every test, so it is switched
		// off through reflection and restored in finally.
		MailerConfiguration config = (MailerConfiguration)typeof(Mailer).GetField("mailerConfig", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		config.Active = false;
		try
		{
			// While inactive each send method returns false and no mail is captured.
			Assert.False(Mailer.SendOne("p1@example.com", "S", "B"));
			Assert.False(Mailer.SendMany(new[] { "p1@example.com" }, "S", "B"));
			Assert.False(Mailer.SendManyBcc(new[] { "p1@example.com" }, "S", "B"));
		}
		finally
		{
			config.Active = true;
		}
		Assert.Empty(Mails);
	}

	[Fact]
	public void MailerSendsToTheRecipientsWhenTheServiceIsOn()
	{
		Assert.True(Mailer.SendOne("p1@example.com", "One", "B"));
		// The empty address in the list is skipped, so the mail goes to p1 and p2 only.
		Assert.True(Mailer.SendMany(new[] { "p1@example.com", "", "p2@example.com" }, "Many", "B"));
		Assert.True(Mailer.SendManyBcc(new[] { "p3@example.com" }, "Hidden", "B"));
		// An empty single recipient returns false and sends nothing, so three mails are captured
		// in all.
		Assert.False(Mailer.SendOne("", "None", "B"));

		Assert.Equal(3, Mails.Count);
		Assert.Equal("RCPT TO:<p1@example.com>", Mails[0][0]);
		Assert.Contains("\nFrom: league@example.com\n", Mails[0][1]);
		Assert.Contains("\nSubject: One\n", Mails[0][1]);
		Assert.Equal("RCPT TO:<p1@example.com>RCPT TO:<p2@example.com>", Mails[1][0]);
		Assert.Equal("RCPT TO:<p3@example.com>", Mails[2][0]);
		// The Bcc recipient is in the envelope but not in the message text.
		Assert.DoesNotContain("p3@example.com", Mails[2][1]);
	}

	[Fact]
	public void MailerLogsAnErrorWhenSendingFails()
	{
		// With an argument that is not an address the send fails, returns false, writes one Errors
		// row and captures no mail.
		Assert.False(Mailer.SendOne("not an address", "p1@example.com", "S", "B"));

		Assert.Single(Fresh().Errors);
		Assert.Empty(Mails);
	}

	[Fact]
	public void InfoForAdminCountsUnconfirmedEnrolledsOfOpenVisibleEnrollments()
	{
		DateTime now = DateTime.Now;
		Enrollment open = Add(new Enrollment { Visible = true, StartDate = now.AddDays(-1), EndDate = now.AddDays(1) });
		Enrollment hidden = Add(new Enrollment { Visible = false, StartDate = now.AddDays(-1), EndDate = now.AddDays(1) });
		Enrollment closed = Add(new Enrollment { Visible = true, StartDate = now.AddDays(-3), EndDate = now.AddDays(-1) });
		Enrollment future = Add(new Enrollment { Visible = true, StartDate = now.AddDays(1), EndDate = now.AddDays(3) });
		// Only open is visible with now inside its dates. It has two unconfirmed rows and one
		// confirmed row, so the count is 2.
		foreach (Enrollment e in new[] { open, open, hidden, closed, future })
			Add(new Enrolled { Enrollment = e, Name = "N", Surname = "S", Date = now });
		Add(new Enrolled { Enrollment = open, Name = "N", Surname = "S", Date = now, Confirmed = true });

		Assert.Equal(2, InfoForAdmin.ActualUnconfirmedEnrolledCount());
	}

	[Fact]
	public void InfoForAdminCountsTheWatchedEventsOfTheSignedInUser()
	{
		Enrolled enrolled = Add(new Enrolled { Enrollment = Add(new Enrollment()), User = U[1], Name = "N", Surname = "S" });
		EventLogger.LogEnrolledNew(U[1].ID, enrolled);
		EventLogger.LogEnrolledConfirm(U[1].ID, enrolled);
		// Two events are logged for the enrolled, and user 5 also watches the last of them.
		Add(new WatchedEvent { User = U[5], Event = Fresh().Events.ToList().Last() });

		SignIn("admin");
		// The count depends on who is signed in: the admin gets both events, p5 the one it
		// watches, and p1 none.
		Assert.Equal(2, InfoForAdmin.WatchedEventsCount());
		SignIn("p5");
		Assert.Equal(1, InfoForAdmin.WatchedEventsCount());
		SignIn("p1");
		Assert.Equal(0, InfoForAdmin.WatchedEventsCount());
	}
}
