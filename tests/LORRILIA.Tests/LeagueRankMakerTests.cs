/*
 * Tests LeagueRankMaker on rounds and tournaments built with the DbTests helpers. The tests cover
 * which league points count toward the rank under a season's rules string, and how rounds and
 * tournaments are merged into one list and ranked with shared places. They also cover how a points
 * rule is described in words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

[Collection("Db")]
public class LeagueRankMakerTests : DbTests
{
	/// <summary>A round where each listed player, in a group of his own, gets the group's points.</summary>
	LeagueRound RoundWithPoints(int sequence, params int[] playerPoints)
	{
		LeagueRound round = Round(sequence);
		// playerPoints is read in pairs, player at i and points at i+1, and the pair index plus
		// one gives the group sequence: (1, 10, 2, 20) makes group 1 with player 1 at 10 points
		// and group 2 with player 2 at 20.
		for (int i = 0; i < playerPoints.Length; i += 2)
			Group(round, i / 2 + 1, playerPoints[i + 1], playerPoints[i]);
		return round;
	}

	UserLeagueRank RankOf(LeagueRank rank, int player)
	{
		// Single requires exactly one rank entry per player.
		return rank.UserLeagueRanks.Single(r => Player(r.User) == player);
	}

	// Player 1 gets 10, -, 30; player 2 gets 20, 20, 5.
	[Theory]
	[InlineData(null, 40, 45)]
	[InlineData("0 2 0", 30, 25)]
	[InlineData("1 2 0", 40, 25)]
	[InlineData("2 1 0", 30, 20)]
	[InlineData("3 1 3", 40, 25)]
	[InlineData("4 1 3", 40, 40)]
	public void LeagueRulesChooseThePointsThatCount(string rules, int points1, int points2)
	{
		// A null rules string counts every result: player 1 gets 10+30=40 and player 2 gets
		// 20+20+5=45. These equal LeaguePoints, which the last assert shows are the same under
		// every rule.
		Season.LeagueRankLeagueRulesString = rules;
		Db.SaveChanges();
		RoundWithPoints(1, 1, 10, 2, 20);
		RoundWithPoints(2, 2, 20);
		LeagueRound last = RoundWithPoints(3, 1, 30, 2, 5);

		// Only the last round is passed in, yet the earlier rounds of the season still count, as
		// the totals of 40 and 45 show.
		LeagueRank rank = new LeagueRankMaker(Db).Rank(last);

		Assert.Equal(new[] { points1, points2 }, new[] { RankOf(rank, 1).LeaguePointsToRank, RankOf(rank, 2).LeaguePointsToRank });
		Assert.Equal(new[] { 40, 45 }, new[] { RankOf(rank, 1).LeaguePoints, RankOf(rank, 2).LeaguePoints });
	}

	[Fact]
	public void RankAddsTournamentsInDateOrderAndSharesEqualRanks()
	{
		LeagueRound first = RoundWithPoints(1, 1, 10, 2, 20, 3, 5);
		Tournament t = Add(new Tournament { LeagueSeason = Season, Sequence = 1, Name = "T", StartDate = new DateTime(2020, 1, 25), EndDate = new DateTime(2020, 1, 26) });
		Add(new TournamentResult { Tournament = t, User = U[1], Points = 10 });
		Add(new TournamentResult { Tournament = t, User = U[3], Points = 20 });
		Add(new TournamentResult { Tournament = t, Name = "Guest", Surname = "G", Points = 50 });
		// Round 2 is made with false and its 99 points do not show. Player 1 has 10+10=20, player
		// 2 has 20 and player 3 has 5+20=25, which gives the order 3,1,2, with players 1 and 2
		// sharing places 2–3. The guest result without a user gets no rank.
		Group(Round(2, false), 1, 99, 1);

		LeagueRankMaker maker = new LeagueRankMaker(Db);
		List<LeagueRoundOrTournament> lrots = maker.GetLrotList(Season);
		LeagueRank rank = maker.Rank(lrots);

		// The list holds round 1 and then the tournament; round 2 is not in it.
		Assert.Equal(new[] { true, false }, lrots.Select(l => l.IsLeagueRound));
		Assert.Equal("3,1,2", string.Join(",", rank.UserLeagueRanks.Select(r => Player(r.User))));
		Assert.Equal(new[] { 1, 1, 2, 3, 2, 3 }, rank.UserLeagueRanks.SelectMany(r => new[] { r.RankFrom, r.RankTo }));
		Assert.Equal(10, RankOf(rank, 1).TournamentPoints);
		// Ranking round 1 alone yields a single header entry.
		Assert.Single(maker.Rank(first).Header);
	}

	[Fact]
	public void GetLocalizedDescribesARuleWithItsNumbers()
	{
		Assert.Equal("All results count", LeagueRankPointsRuleTools.GetLocalized(null));
		Assert.Equal("Drop the best 1 (if at least 3 played)", LeagueRankPointsRuleTools.GetLocalized(new LeagueRankPointsRule { Type = LeagueRankPointsRuleType.DontUseBest, Value = 1, ApplyIfAtLeast = 3 }));
		Assert.Equal("Invalid rule", LeagueRankPointsRuleTools.GetLocalized(new LeagueRankPointsRule { Type = (LeagueRankPointsRuleType)9 }));
	}
}
