using System;
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

[Collection("Db")]
public class MatchSaverTests : DbTests
{
	readonly LeagueRound round;
	readonly LeagueGroup g;
	readonly MatchSaver saver;

	public MatchSaverTests()
	{
		// The round runs from yesterday to tomorrow, so date checks pass. ActualLeagueRound makes
		// it the current round.
		round = Add(new LeagueRound { LeagueSeason = Season, Sequence = 1, Drawn = true, StartDate = DateTime.Now.AddDays(-1), EndDate = DateTime.Now.AddDays(1) });
		Add(new ActualLeagueRound { LeagueRound = round });
		g = Group(round, 1, 0, 1, 2, 3);
		// Player 4 is alone in group 2, so 1 against 4 crosses groups.
		Group(round, 2, 0, 4);
		saver = new MatchSaver(Db);
	}

	bool SaveAs(int player, int opponent, MatchOutcome outcome, bool checkDates = true)
	{
		SignIn("p" + player);
		// A null outcome is sent as ID 0, which deletes the claim.
		return saver.SaveMatchAsUser(new EnterMatchOutcomeModel { PlayerId = U[player].ID, OpponentId = U[opponent].ID, GroupID = g.ID, MatchOutcomeId = outcome == null ? 0 : outcome.ID }, checkDates);
	}

	bool SaveAsAdmin(int player, int opponent, MatchOutcome outcome, bool asUser = false)
	{
		return saver.SaveMatchAsAdmin(new EnterMatchOutcomeAdminModel { PlayerId = U[player].ID, OpponentId = U[opponent].ID, GroupID = g.ID, MatchOutcomeId = outcome == null ? 0 : outcome.ID, AsUser = asUser });
	}

	string Matches()
	{
		return string.Join(";", Fresh().Matches.ToList().Select(m => Player(m.User1) + "-" + Player(m.User2) + " " + m.MatchOutcome.Outcome));
	}

	string Unconfirmed()
	{
		return string.Join(";", Fresh().UnconfirmedMatches.ToList().Select(m => Player(m.Player) + "-" + Player(m.Opponent) + " " + m.MatchOutcome.Outcome));
	}

	void AssertLastMail(int to, string subject)
	{
		// Each mail is kept as its RCPT line followed by its text.
		Assert.Equal("RCPT TO:<p" + to + "@example.com>", Mails.Last()[0]);
		Assert.Contains("\nSubject: " + subject + "\n", Mails.Last()[1]);
	}

	[Fact]
	public void SaveMatchAsUserAddsAndChangesAnUnconfirmedMatchAndMailsTheOpponent()
	{
		Assert.True(SaveAs(1, 2, W20));
		Assert.Equal("1-2 2:0", Unconfirmed());
		AssertLastMail(2, LocStrRes.UserMailerUnconfirmedMatchAddedSubject);

		Assert.True(SaveAs(1, 2, W21));
		Assert.Equal("1-2 2:1", Unconfirmed());
		// Changing one's own claim mails the opponent again, but nothing is confirmed.
		Assert.Equal(2, Mails.Count);
		Assert.Equal("", Matches());
	}

	[Theory]
	[InlineData("0:2", "2-1 0:2", "", "UserMailerUnconfirmedMatchConfirmedSubject")]
	[InlineData("2:0", "", "1-2 2:0;2-1 2:0", "UserMailerUnconfirmedMatchConflictedSubject")]
	public void SaveMatchAsUserOfTheOpponentConfirmsTheOppositeOutcomeOrConflicts(string outcome, string matches, string unconfirmed, string subjectKey)
	{
		SaveAs(1, 2, W20);

		// The opponent entering the opposite result confirms it into one match. Entering the same
		// win keeps both claims and mails the conflict.
		Assert.True(SaveAs(2, 1, outcome == "0:2" ? L02 : W20));

		Assert.Equal(matches, Matches());
		Assert.Equal(unconfirmed, Unconfirmed());
		AssertLastMail(1, LocStrRes.ResourceManager.GetString(subjectKey));
	}

	[Fact]
	public void SaveMatchAsUserWithoutOutcomeDeletesTheUnconfirmedMatch()
	{
		SaveAs(1, 2, W20);

		Assert.True(SaveAs(1, 2, null));

		Assert.Equal("", Unconfirmed());
		AssertLastMail(2, LocStrRes.UserMailerUnconfirmedMatchDeletedSubject);
		Assert.Equal(1, Fresh().Events.Count(e => e.Type == EventType.MatchDelete));
	}

	[Fact]
	public void SaveMatchAsUserRefusesOtherPlayersGroupsAndDates()
	{
		// The player is refused for an opponent in another group, an unknown group, saving while
		// signed in as p3 for player 1, and a round that ended an hour ago. Nothing is stored or
		// mailed.
		Assert.False(SaveAs(1, 4, W20));
		Assert.False(saver.SaveMatchAsUser(new EnterMatchOutcomeModel { PlayerId = U[1].ID, OpponentId = U[2].ID, GroupID = 999, MatchOutcomeId = W20.ID }));
		SignIn("p3");
		Assert.False(saver.SaveMatchAsUser(new EnterMatchOutcomeModel { PlayerId = U[1].ID, OpponentId = U[2].ID, GroupID = g.ID, MatchOutcomeId = W20.ID }));
		round.EndDate = DateTime.Now.AddHours(-1);
		Db.SaveChanges();
		Assert.False(SaveAs(1, 2, W20));
		Assert.Equal("", Unconfirmed());
		Assert.Empty(Mails);

		// With checkDates false the ended round is accepted.
		Assert.True(SaveAs(1, 2, W20, false));
	}

	[Fact]
	public void SaveMatchAsAdminWritesConfirmedMatchesOnlyForAnAdministrator()
	{
		Claimed(g, 1, 2, W20);
		SignIn("p1");
		Assert.False(SaveAsAdmin(2, 1, W21));

		SignIn("admin");
		// The administrator's result replaces player 1's claim with a confirmed match and clears
		// the unconfirmed row.
		Assert.True(SaveAsAdmin(2, 1, W21));
		Assert.Equal("2-1 2:1", Matches());
		Assert.Equal("", Unconfirmed());
		Assert.True(SaveAsAdmin(1, 2, W20));
		// Entering the pair from the other side rewrites the same match, still stored as 2-1.
		Assert.Equal("2-1 0:2", Matches());
		Assert.True(SaveAsAdmin(1, 2, null));
		Assert.Equal("", Matches());

		// With AsUser, the administrator's entry is saved unconfirmed, as a player's would be, and
		// no mail is sent.
		Assert.True(SaveAsAdmin(1, 3, W20, true));
		Assert.Equal("1-3 2:0", Unconfirmed());
		Assert.Empty(Mails);
	}
}
