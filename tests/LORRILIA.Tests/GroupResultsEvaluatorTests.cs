/*
 * Tests GroupResultsEvaluator on round 1's four-player group, made in the constructor. GetResults
 * reads each pair of players from both sides. CalculateResultsData then sums those results per
 * player under a strategy and the points system A.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

[Collection("Db")]
public class GroupResultsEvaluatorTests : DbTests
{
	readonly LeagueGroup g;
	readonly GroupResultsEvaluator gre;

	public GroupResultsEvaluatorTests()
	{
		g = Group(Round(1), 1, 0, 1, 2, 3, 4);
		gre = new GroupResultsEvaluator(Db);
	}

	string State(UserXUserData<Result> results, int player, int opponent)
	{
		Result r = results[U[player], U[opponent]];
		// Gives text such as "Confirmed 2:0", or just "Unknown" when there is no outcome.
		return r.MatchOutcomeType + (r.MatchOutcome == null ? "" : " " + r.MatchOutcome.Outcome);
	}

	[Fact]
	public void GetResultsGivesConfirmedUnconfirmedAndConflictedResultsFromBothSides()
	{
		// The confirmed match shows the opposite outcome from player 2's side. A claim shows
		// Unknown from the opponent's side. Two claims that both say "won" conflict, and each side
		// keeps its own claim.
		Played(g, 1, 2, W20);
		Claimed(g, 1, 3, W21);
		Claimed(g, 2, 3, W20);
		Claimed(g, 3, 2, W21);

		UserXUserData<Result> results = gre.GetResults(g);

		Assert.Equal("Confirmed 2:0", State(results, 1, 2));
		Assert.Equal("Confirmed 0:2", State(results, 2, 1));
		Assert.Equal("Unconfirmed 2:1", State(results, 1, 3));
		Assert.Equal("Unknown", State(results, 3, 1));
		Assert.Equal("Conflicted 2:0", State(results, 2, 3));
		Assert.Equal("Conflicted 2:1", State(results, 3, 2));
		Assert.Equal("Unknown", State(results, 1, 4));
		// By these rows, a false second flag drops unconfirmed results and a false first flag
		// drops confirmed ones.
		Assert.Equal("Unknown", State(gre.GetResults(g, true, false), 1, 3));
		Assert.Equal("Unknown", State(gre.GetResults(g, false, true), 1, 2));
	}

	[Fact]
	public void GetResultsSkipsAndLogsMatchesThatDoNotFitTheGroup()
	{
		// The count is taken before the bad matches, because errors are counted in the saved file.
		int logged = Fresh().IntegrityErrors.Count();
		// Six entries are expected: self-matches, player 5 from outside the group, and the second
		// of each duplicate pair. The next asserts show the first-saved match or claim is kept.
		Played(g, 1, 1, W20);
		Played(g, 1, 5, W20);
		Played(g, 3, 4, W20);
		Played(g, 4, 3, W20);
		Claimed(g, 2, 2, W20);
		Claimed(g, 2, 5, W20);
		Claimed(g, 2, 1, W20);
		Claimed(g, 2, 1, W21);

		UserXUserData<Result> results = gre.GetResults(g);

		Assert.Equal(6, Fresh().IntegrityErrors.Count() - logged);
		Assert.Equal("Confirmed 2:0", State(results, 3, 4));
		Assert.Equal("Unconfirmed 2:0", State(results, 2, 1));

		// Requests that log at the same time.
		Parallel.For(0, 40, i => IntegrityErrorLogger.LogIntegrityError("Request " + i));
		// All 40 concurrent logs must land, giving 6 + 40 = 46.
		Assert.Equal(46, Fresh().IntegrityErrors.Count() - logged);
	}

	[Theory]
	[InlineData(CalculateDataStrategy.UseConfirmedOnly, "3,0,0")]
	[InlineData(CalculateDataStrategy.UseUnconfirmedAslo, "5,0,0")]
	[InlineData(CalculateDataStrategy.UseUnconfirmedAsConfirmed, "5,0,1")]
	[InlineData(CalculateDataStrategy.UseConflictedAlso, "5,3,2")]
	[InlineData(CalculateDataStrategy.UseConflictedAlsoAndUnconfirmedAsConfirmed, "5,3,3")]
	public void CalculateResultsDataCountsTheResultsTheStrategyTakes(CalculateDataStrategy strategy, string points)
	{
		// The totals for players 1, 2 and 3 follow A. Player 1 gets 3, plus 2 for an unconfirmed
		// 2:1. Player 3 gets 1 for the 1:2 side only as confirmed. Conflicted claims add 3 for
		// player 2 and 2 for player 3. So "5,3,3" is 5, 0+3 and 2+1.
		Played(g, 1, 2, W20);
		Claimed(g, 1, 3, W21);
		Claimed(g, 2, 3, W20);
		Claimed(g, 3, 2, W21);

		UsersData<ResultsData> data = gre.CalculateResultsData(gre.GetResults(g), strategy, Mps);

		Assert.Equal(points, string.Join(",", Enumerable.Range(1, 3).Select(p => data[U[p]].Points)));
	}

	[Fact]
	public void CalculateResultsDataWhenCheckingConfirmedRefusesUnconfirmedResultsAndCountsConfirmedOnes()
	{
		Claimed(g, 1, 3, W21);

		// A single unconfirmed claim makes CheckConfirmed throw. A group with only confirmed
		// matches is summed, 2:1 giving 2 and 1 points.
		Assert.Throws<ArgumentException>(() => gre.CalculateResultsData(gre.GetResults(g), CalculateDataStrategy.CheckConfirmed, Mps));

		LeagueGroup pair = Group(Round(2), 1, 0, 5, 6);
		Played(pair, 5, 6, W21);
		UsersData<ResultsData> data = gre.CalculateResultsData(gre.GetResults(pair), CalculateDataStrategy.CheckConfirmed, Mps);
		Assert.Equal(new[] { 2, 1 }, new[] { data[U[5]].Points, data[U[6]].Points });
	}

	[Fact]
	public void CalculateResultsDataCountsMatchesGamesScratchesTiesAndPoints()
	{
		// For player 1, the Not played match counts as a scratch and a tie by scratch, not a loss,
		// and gives 0 points.
		Played(g, 1, 2, W21);
		Played(g, 3, 1, NotPlayed);

		UsersData<ResultsData> data = gre.CalculateResultsData(gre.GetResults(g), CalculateDataStrategy.UseConfirmedOnly, Mps);
		ResultsData d1 = data[U[1]], d2 = data[U[2]];

		Assert.Equal(new[] { 2, 1, 0, 2, 1, 1, 1, 1 }, new[] { d1.Points, d1.WonMatches, d1.LostMatches, d1.WonGames, d1.LostGames, d1.Scratches, d1.Ties, d1.TiesByScratch });
		Assert.Equal(new[] { 1, 0, 1, 1, 2, 0, 0 }, new[] { d2.Points, d2.WonMatches, d2.LostMatches, d2.WonGames, d2.LostGames, d2.Scratches, d2.Ties });
		// Without a strategy and points system given, player 1's points come out 0.
		Assert.Equal(0, gre.CalculateResultsData(gre.GetResults(g))[U[1]].Points);
	}
}
