/*
 * Ranks one group through the drawing with a given rule string, using confirmed results only. Rank
 * values are turned back into U indices, in order, so each case can state the expected order as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

/// <summary>The group ranking of the drawing: RankGroupRules applied in order, ties left at the end go by lower user ID.</summary>
[Collection("Db")]
public class GroupRankingTests : DbTests
{
	string Ranking(LeagueGroup group, string rankGroupRules)
	{
		LeagueRoundDrawingSettings settings = new LeagueRoundDrawingSettings(new LRDSettings { RankGroupRulesString = rankGroupRules });
		Dictionary<int, int> ranks = new LeagueRoundDrawing(Db).GetUsersRankInGroup(group, CalculateDataStrategy.UseConfirmedOnly, settings);
		// Ranks map user ID to rank. Ordering by rank and looking up each ID in U gives, for
		// example, "4,1,2,3".
		return string.Join(",", ranks.OrderBy(r => r.Value).Select(r => U.FindIndex(u => u != null && u.ID == r.Key)));
	}

	// Points 4, 4, 4, 6; 1, 2 and 3 beat each other in a circle; minitable points of 1, 2, 3: 4, 2, 3;
	// games won:lost 3:4, 4:4, 4:5, 5:3.
	[Theory]
	[InlineData("", "1,2,3,4")]
	[InlineData("0", "4,1,2,3")]
	[InlineData("0,2", "4,1,2,3")]
	[InlineData("0,1", "4,1,3,2")]
	[InlineData("0,7", "4,2,3,1")]
	public void RulesBreakTiesInTheirOrder(string rules, string ranking)
	{
		// With rules "0,7", player 4 leads on 6 points. Games ratios then order the tied players:
		// 2 has 4:4 = 1.0, 3 has 4:5 = 0.8 and 1 has 3:4 = 0.75, giving 4,2,3,1. Rule 2 leaves the
		// circle tied, so IDs decide.
		LeagueGroup g = Group(Round(1), 1, 0, 1, 2, 3, 4);
		Played(g, 1, 2, W20);
		Played(g, 2, 3, W21);
		Played(g, 3, 1, W21);
		Played(g, 4, 1, W20);
		Played(g, 2, 4, W21);
		Played(g, 4, 3, W21);

		Assert.Equal(ranking, Ranking(g, rules));
	}

	[Fact]
	public void MutualMatchesPutTheWinnerOfTiedPlayersFirstButTieACircleWithAnUnplayedMatch()
	{
		// In g, 1 and 2 tie on 6 points and 3 and 4 on 3, and the mutual winners 2 and 4 go first.
		// In circle, 8 leads with 6 points. 5, 6 and 7 tie on 3, but 5 against 6 is unplayed, so
		// IDs give 5,6,7.
		LeagueRound round = Round(1);
		LeagueGroup g = Group(round, 1, 0, 1, 2, 3, 4);
		Played(g, 2, 1, W20);
		Played(g, 1, 3, W20);
		Played(g, 1, 4, W20);
		Played(g, 2, 4, W20);
		Played(g, 3, 2, W20);
		Played(g, 4, 3, W20);
		LeagueGroup circle = Group(round, 2, 0, 5, 6, 7, 8);
		Played(circle, 5, 7, W20);
		Played(circle, 7, 6, W20);
		Played(circle, 8, 5, W20);
		Played(circle, 6, 8, W20);
		Played(circle, 8, 7, W20);

		Assert.Equal("2,1,4,3", Ranking(g, "0,2"));
		Assert.Equal("8,5,6,7", Ranking(circle, "0,2"));
	}

	[Fact]
	public void GamesRatioPutsAPlayerWithoutGamesBelowPlayersWhoWonSome()
	{
		// Player 1 has no games at all and ranks below 3, who won one game.
		LeagueGroup g = Group(Round(1), 1, 0, 1, 2, 3);
		Played(g, 2, 3, W21);

		Assert.Equal("2,3,1", Ranking(g, "7"));
	}

	[Theory]
	[InlineData("0,12", "3,1,2,4")]
	[InlineData("0,11", "4,3,1,2")]
	public void PreviousRankRulesUseTheRankBeforeTheRound(string rules, string ranking)
	{
		// Round 2 has no matches, so rule 0 ties everyone. Rule 12 leaves 4, who lost in round 1,
		// last. Rule 11 counts the tournament's 10 points and lifts 4 to first.
		Played(Group(Round(1), 1, 0, 1, 2, 3, 4), 3, 4, W20);
		Tournament t = Add(new Tournament { LeagueSeason = Season, Sequence = 1, Name = "T", StartDate = new DateTime(2020, 1, 25), EndDate = new DateTime(2020, 1, 26) });
		Add(new TournamentResult { Tournament = t, User = U[4], Points = 10 });
		LeagueGroup g = Group(Round(2), 1, 0, 1, 2, 3, 4);

		Assert.Equal(ranking, Ranking(g, rules));
	}
}
