/*
 * Tests the round and tournament date checkers against an unsaved sequence-2 candidate in the
 * seeded season. Each case compares the comma-joined error names with the expected text and checks
 * that the boolean CheckDate is true exactly when that text is empty.
 */
using System;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

/// <summary>Rounds and tournaments 1, 2, 3 of the season last from the 1st to the 20th of January, February, March 2020; the second is checked with other dates.</summary>
[Collection("Db")]
public class CheckerTests : DbTests
{
	/// <summary>
	/// The first row copies saved round 2's dates and expects no error, so the candidate is not
	/// compared with the saved round of its own sequence. A round that starts and ends on the same
	/// day is refused. A round that starts on round 1's last day, or ends on round 3's first day,
	/// counts as an overlap.
	/// </summary>
	[Theory]
	[InlineData("2020-02-01", "2020-02-20", "")]
	[InlineData("2020-02-10", "2020-02-10", "SDBiggerOrEqualToED")]
	[InlineData("2020-01-20", "2020-02-20", "PreviousRoundEDbiggerOrEqualToSD")]
	[InlineData("2020-02-01", "2020-03-01", "EDBiggerOrEqualToNextRoundSD")]
	[InlineData(null, null, "Null")]
	public void LeagueRoundCheckerFindsDateErrors(string start, string end, string errors)
	{
		Round(1); Round(2); Round(3);
		// A null start stands for passing no round at all, which the checker reports as "Null".
		LeagueRound round = start == null ? null : new LeagueRound { LeagueSeason = Season, Sequence = 2, StartDate = DateTime.Parse(start), EndDate = DateTime.Parse(end) };
		LeagueRoundChecker checker = new LeagueRoundChecker(Db);

		Assert.Equal(errors, string.Join(",", checker.CheckDateWithErrors(round)));
		Assert.Equal(errors == "", checker.CheckDate(round));
	}

	/// <summary>
	/// Unlike rounds, a one-day tournament passes. The start-after-end error needs a start one day
	/// past the end.
	/// </summary>
	[Theory]
	[InlineData("2020-02-10", "2020-02-10", "")]
	[InlineData("2020-02-11", "2020-02-10", "SDBiggerOrEqualToED")]
	[InlineData("2020-01-20", "2020-02-20", "PreviousTournamentEDbiggerOrEqualToSD")]
	[InlineData("2020-02-01", "2020-03-01", "EDBiggerOrEqualToNextTournamentSD")]
	[InlineData(null, null, "Null")]
	public void TournamentCheckerFindsDateErrors(string start, string end, string errors)
	{
		// Builds the same three monthly spans as Round, with the tournaments named T1 to T3.
		for (int i = 1; i <= 3; i++)
			Add(new Tournament { LeagueSeason = Season, Sequence = i, Name = "T" + i, StartDate = new DateTime(2020, i, 1), EndDate = new DateTime(2020, i, 20) });
		Tournament tournament = start == null ? null : new Tournament { LeagueSeason = Season, Sequence = 2, StartDate = DateTime.Parse(start), EndDate = DateTime.Parse(end) };
		TournamentChecker checker = new TournamentChecker(Db);

		Assert.Equal(errors, string.Join(",", checker.CheckDateWithErrors(tournament)));
		Assert.Equal(errors == "", checker.CheckDate(tournament));
	}

	/// <summary>
	/// Nothing is saved before the checks, so the candidate has no neighbour to collide with.
	/// </summary>
	[Fact]
	public void CheckersFindNoErrorWhereThePreviousRoundOrTournamentIsMissing()
	{
		LeagueRound round = new LeagueRound { LeagueSeason = Season, Sequence = 2, StartDate = new DateTime(2020, 2, 1), EndDate = new DateTime(2020, 2, 20) };
		Tournament tournament = new Tournament { LeagueSeason = Season, Sequence = 2, StartDate = round.StartDate, EndDate = round.EndDate };

		Assert.Empty(new LeagueRoundChecker(Db).CheckDateWithErrors(round));
		Assert.True(new LeagueRoundChecker(Db).CheckDate(round));
		Assert.Empty(new TournamentChecker(Db).CheckDateWithErrors(tournament));
		Assert.True(new TournamentChecker(Db).CheckDate(tournament));
	}
}
