/*
 * Exercises LeagueRoundDrawing against the test database. It sizes the groups of a first round
 * from its settings and fills a new round from an old one by results, wild cards, leavers,
 * entrants and advancement priority. It also sets group points and points systems, appends and
 * deletes groups, and handles reverted, unknown and unconfirmed matches. Each test builds rounds
 * and groups with the DbTests helpers, calls one drawing method and reads the outcome back through
 * Fresh() and Drawing(). Drawing writes player numbers with commas inside a group and a bar
 * between groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

[Collection("Db")]
public class LeagueRoundDrawingTests : DbTests
{
	LeagueRoundDrawing Drawer()
	{
		return new LeagueRoundDrawing(Db);
	}

	LeagueRoundDrawingSettings Settings(int stdGroupSize, params int[] advancementRules)
	{
		// Base settings for every test: one rank rule, points from the first group down, the
		// constant points system Mps and empty advancement priorities. The params become the
		// advancement rules list.
		return new LeagueRoundDrawingSettings(new LRDSettings
		{
			StdGroupSize = stdGroupSize,
			AdvancementRules = advancementRules.ToList(),
			RankGroupRules = new List<RankGroupRule> { RankGroupRule.MorePoints },
			GroupPointStrategy = GroupPointStrategy.FromFirstGroupDown,
			MatchPointsSystemStrategy = MatchPointsSystemStrategy.Constant,
			MpsStrategyMps = Mps,
			SendUpAdvancementPrioritySetting = new AdvancementPrioritySetting(),
			SendDownAdvancementPrioritySetting = new AdvancementPrioritySetting()
		});
	}

	void Enter(LeagueRound round, int player, int toGroup = 0, bool wildCard = false)
	{
		// toGroup 1 places the player in the first group, as the tests for players 8 and 10 show.
		Add(new UserEnteringLeagueRound { LeagueRound = round, User = U[player], ToGroup = toGroup, IsWildCard = wildCard });
	}

	/// <summary>Groups 1-4 and 5-8 of the round.</summary>
	LeagueGroup[] TwoGroupsOfFour(LeagueRound round)
	{
		return new[] { Group(round, 1, 0, 1, 2, 3, 4), Group(round, 2, 0, 5, 6, 7, 8) };
	}

	string Sizes(LeagueRound round)
	{
		// Turns a drawing into its group sizes, so "1,2|3" becomes "2,1".
		return string.Join(",", Drawing(round).Split('|').Select(g => g.Split(',').Length));
	}

	[Theory]
	[InlineData(10, 5, 0, 0, MucigGreaterThanMuectcgStrategy.DontCreateNewGroup, 0, "5,5")]
	[InlineData(3, 5, 0, 0, MucigGreaterThanMuectcgStrategy.DontCreateNewGroup, 0, "3")]
	[InlineData(11, 5, 0, 0, MucigGreaterThanMuectcgStrategy.DontCreateNewGroup, 0, "5,6")]
	[InlineData(12, 5, 3, 3, MucigGreaterThanMuectcgStrategy.DontCreateNewGroup, 0, "5,7")]
	[InlineData(12, 5, 3, 3, MucigGreaterThanMuectcgStrategy.DontCreateNewGroup, 2, "6,6")]
	[InlineData(13, 5, 3, 3, MucigGreaterThanMuectcgStrategy.DontCreateNewGroup, 0, "5,5,3")]
	[InlineData(13, 5, 4, 3, MucigGreaterThanMuectcgStrategy.CreateNewGroupIgnoreMucig, 0, "5,5,3")]
	[InlineData(13, 5, 4, 3, MucigGreaterThanMuectcgStrategy.DontCreateNewGroup, 1, "5,8")]
	[InlineData(13, 5, 4, 3, MucigGreaterThanMuectcgStrategy.CreateNewGroupFillOnlyIfPossible, 1, "5,4,4")]
	[InlineData(14, 6, 5, 2, MucigGreaterThanMuectcgStrategy.CreateNewGroupFillOnlyIfPossible, 1, "6,8")]
	[InlineData(14, 6, 5, 2, MucigGreaterThanMuectcgStrategy.CreateNewGroupFillAsManyAsYouCan, 2, "5,5,4")]
	[InlineData(14, 6, 5, 2, MucigGreaterThanMuectcgStrategy.CreateNewGroupFillAsManyAsYouCan, 0, "6,6,2")]
	public void DrawFirstRoundSizesGroupsBySettings(int players, int std, int minUserCount, int minExcessToCreate,
		MucigGreaterThanMuectcgStrategy strategy, int divideAmongLast, string sizes)
	{
		// Every player enters without a chosen group. The expected sizes show the effect of the
		// settings: 10 players with size 5 give 5,5, 11 put the extra one into the last group as
		// 5,6, and 13 with a minimum excess of 3 give a third group of 3.
		LeagueRound round = Round(1, false);
		for (int p = 1; p <= players; p++)
			Enter(round, p);
		LeagueRoundDrawingSettings settings = Settings(std);
		settings.MinUserCountInGroup = minUserCount;
		settings.MinUserExcessCountToCreateGroup = minExcessToCreate;
		settings.MucigGreaterThanMuectcgStrategy = strategy;
		settings.DivideAmongLastGroupCount = divideAmongLast;

		Drawer().DrawFirstRound(round, settings);

		Assert.Equal(sizes, Sizes(round));
		// With its default third argument DrawFirstRound marks the round as drawn.
		Assert.True(Fresh().LeagueRounds.Find(round.ID).Drawn);
	}

	[Fact]
	public void DrawFirstRoundKeepsTheChosenGroupAndAddsWildCardsOverTheSize()
	{
		LeagueRound round = Round(1, false);
		for (int p = 1; p <= 7; p++)
			Enter(round, p);
		Enter(round, 8, 1);
		Enter(round, 9, 0, true);

		// Passing false still saves the groups but leaves the round undrawn, as the last assert
		// shows.
		Drawer().DrawFirstRound(round, Settings(4), false);

		// Seven free players plus 8, who asked for group 1, fill two groups of four. Wild card 9
		// joins the second group over its size, which gives 4,5, and 9 is the only wild card
		// stored.
		Assert.Equal("4,5", Sizes(round));
		Assert.Contains("8", Drawing(round).Split('|')[0].Split(','));
		Assert.Contains("9", Drawing(round).Split('|')[1].Split(','));
		Assert.Equal(new[] { 9 }, Fresh().WildCards.ToList().Select(w => Player(w.UserInGroup.User)));
		Assert.False(Fresh().LeagueRounds.Find(round.ID).Drawn);
	}

	[Fact]
	public void DrawFirstRoundTakesUnsetAdvancementPrioritiesAsDefaults()
	{
		LeagueRound round = Round(1, false);
		for (int p = 1; p <= 10; p++)
			Enter(round, p);
		LeagueRoundDrawingSettings settings = Settings(5);
		// With both priority settings null the drawing still runs and splits ten players into 5,5.
		settings.SendUpAdvancementPrioritySetting = null;
		settings.SendDownAdvancementPrioritySetting = null;

		Drawer().DrawFirstRound(round, settings);

		Assert.Equal("5,5", Sizes(round));
	}

	[Fact]
	public void DrawNewRoundMovesTheLastUpAndTheFirstDownByResults()
	{
		LeagueRound old = Round(1), next = Round(2, false);
		LeagueGroup[] g = TwoGroupsOfFour(old);
		// Players 2–4 each play 1 in group 1 and 8 plays 5–7 in group 2. With one advancing, the
		// results make 8 change places with 1.
		for (int p = 2; p <= 4; p++)
			Played(g[0], p, 1, W20);
		for (int p = 5; p <= 7; p++)
			Played(g[1], 8, p, W20);

		Drawer().DrawNewRound(old, next, Settings(4, 1));

		Assert.Equal("2,3,4,8|1,5,6,7", Drawing(next));
		Assert.True(Fresh().LeagueRounds.Find(next.ID).Drawn);
	}

	[Theory]
	[InlineData(true, "1,2,4,5|3,6,7,8")]
	[InlineData(false, "1,2,5,6|3,4,7,8")]
	public void DrawNewRoundKeepsADefendedWildCardInItsGroupAndSendsAnotherToTheLast(bool wildCardWon, string drawing)
	{
		LeagueRound old = Round(1), next = Round(2, false);
		LeagueGroup[] g = TwoGroupsOfFour(old);
		// Player 4 of group 1 holds a wild card. It can be defended by winning every match or by
		// finishing first in the group.
		Add(new WildCard { UserInGroup = Db.UsersInGroups.First(u => u.User.ID == U[4].ID) });
		if (wildCardWon)
			Played(g[0], 4, 1, W20);
		LeagueRoundDrawingSettings settings = Settings(4, 1);
		settings.WildCardDefendingRules = new List<List<WildCardDefendingRule>>
		{
			new List<WildCardDefendingRule> { new WildCardDefendingRule { Type = WildCardDefendingRuleType.WonMatchesMinPercent, Value = 100 } },
			new List<WildCardDefendingRule> { new WildCardDefendingRule { Type = WildCardDefendingRuleType.GroupRankMin, Value = 1 } }
		};

		Drawer().DrawNewRound(old, next, settings);

		// When 4 beats 1 it keeps its place and only 3 swaps with 5. Otherwise 4 goes to the last
		// group together with 3, and 5 and 6 move up.
		Assert.Equal(drawing, Drawing(next));
	}

	[Fact]
	public void DrawNewRoundLeavesOutLeavingAndAddsEnteringPlayers()
	{
		LeagueRound old = Round(1), next = Round(2, false);
		TwoGroupsOfFour(old);
		// Player 1 leaves, and 9 and 10 enter, 10 as a wild card asking for group 1. The freed
		// place is filled from group 2, so 5 and 6 move up while 4 drops. 10 joins group 1 over
		// its size and 9 goes to the last group.
		Add(new UserLeavingLeagueRound { LeagueRound = next, User = U[1] });
		Enter(next, 9);
		Enter(next, 10, 1, true);

		Drawer().DrawNewRound(old, next, Settings(4, 1));

		Assert.Equal("2,3,5,6,10|4,7,8,9", Drawing(next));
		Assert.Equal(new[] { 10 }, Fresh().WildCards.ToList().Select(w => Player(w.UserInGroup.User)));
	}

	// Groups 1-3, 4-6, 7-9: 4 and 7 advance, 3 and 6 fall; with 1 leaving the first group takes one from the second, the second one from the third.
	[Theory]
	[InlineData(AdvancementPriority.Staying, "2,4,5|3,7,8|6,9")]
	[InlineData(AdvancementPriority.Advancing, "2,4,7|3,5,6|8,9")]
	[InlineData(AdvancementPriority.Falling, "2,3,4|5,6,7|8,9")]
	public void DrawNewRoundFillsAGroupFromTheNextByAdvancementPriority(AdvancementPriority first, string drawing)
	{
		LeagueRound old = Round(1), next = Round(2, false);
		Group(old, 1, 0, 1, 2, 3);
		Group(old, 2, 0, 4, 5, 6);
		Group(old, 3, 0, 7, 8, 9);
		Add(new UserLeavingLeagueRound { LeagueRound = next, User = U[1] });
		LeagueRoundDrawingSettings settings = Settings(3, 1);
		// Only the first priority is set. Staying gives the freed place to 5, Advancing takes 7 up
		// from group 3, and Falling keeps 3 in group 1.
		settings.SendUpAdvancementPrioritySetting = new AdvancementPrioritySetting { First = first };

		Drawer().DrawNewRound(old, next, settings);

		Assert.Equal(drawing, Drawing(next));
	}

	[Theory]
	[InlineData(GroupPointStrategy.CopyActualRound, MatchPointsSystemStrategy.CopyActualRound, "30,10,10", "A,B,B")]
	[InlineData(GroupPointStrategy.FromFirstGroupDown, MatchPointsSystemStrategy.Constant, "5,12,19", "B,B,B")]
	[InlineData(GroupPointStrategy.FromLastGroupUp, MatchPointsSystemStrategy.Constant, "19,12,5", "B,B,B")]
	public void DrawNewRoundGivesGroupsPointsAndPointsSystems(GroupPointStrategy gps, MatchPointsSystemStrategy mpss, string points, string systems)
	{
		LeagueRound old = Round(1), next = Round(2, false);
		LeagueGroup[] g = TwoGroupsOfFour(old);
		g[0].Points = 30;
		g[1].Points = 10;
		// The old groups carry 30 and 10 points and group 2 has system B. The four entrants below
		// form a third group.
		g[1].MatchPointsSystem = Points("B", 1, 1, 0, 0, 0);
		Db.SaveChanges();
		for (int p = 9; p <= 12; p++)
			Enter(next, p);
		LeagueRoundDrawingSettings settings = Settings(4, 1);
		settings.GroupPointStrategy = gps;
		// With start 5 and difference 7 the groups get 5, 12 and 19 from the first group down, or
		// the reverse from the last group up. When copying, each group takes the old group's
		// points and system, and the new third group copies the last old group: 30,10,10 and
		// A,B,B.
		settings.GpsStart = 5;
		settings.GpsDifference = 7;
		settings.MatchPointsSystemStrategy = mpss;
		settings.MpsStrategyMps = g[1].MatchPointsSystem;

		Drawer().DrawNewRound(old, next, settings);

		List<LeagueGroup> groups = Fresh().LeagueGroups.Where(x => x.LeagueRound.ID == next.ID).OrderBy(x => x.Sequence).ToList();
		Assert.Equal(points, string.Join(",", groups.Select(x => x.Points)));
		Assert.Equal(systems, string.Join(",", groups.Select(x => x.MatchPointsSystem.Name)));
	}

	[Fact]
	public void DrawNewRoundRefusesAConstantPointsSystemThatIsNotSet()
	{
		LeagueRound old = Round(1), next = Round(2, false);
		TwoGroupsOfFour(old);
		LeagueRoundDrawingSettings settings = Settings(4, 1);
		settings.MpsStrategyMps = null;

		// A constant strategy with no points system throws ArgumentException, and no group of the
		// new round is saved.
		Assert.Throws<ArgumentException>(() => Drawer().DrawNewRound(old, next, settings));
		Assert.Empty(Fresh().LeagueGroups.Where(x => x.LeagueRound.ID == next.ID));
	}

	[Fact]
	public void AppendGroupAddsTheLastGroupAndDeleteGroupMergesAGroupIntoThePreviousOne()
	{
		LeagueRound round = Round(2);
		LeagueGroup g1 = Group(round, 1, 0, 1, 2), g2 = Group(round, 2, 0, 3, 4), g3 = Group(round, 3, 0, 5, 6);
		LeagueRoundDrawingSettings settings = Settings(4);
		settings.GpsStart = 10;
		settings.GpsDifference = 10;

		// The appended group gets sequence 4, and the points of every group are recomputed from
		// start 10 with difference 10.
		int appended = Drawer().AppendGroup(round, settings);
		Assert.Equal(4, Fresh().LeagueGroups.Find(appended).Sequence);
		Assert.Equal("10,20,30,40", string.Join(",", Fresh().LeagueGroups.Where(x => x.LeagueRound.ID == round.ID).OrderBy(x => x.Sequence).Select(x => x.Points)));

		// The first group has no previous group: the call returns its own ID and the group is
		// kept. Deleting group 2 moves 3 and 4 into group 1, gives group 3 sequence 2 and
		// recomputes the points as 10,20,30. The empty last part of the drawing is the appended
		// group, which has no players.
		Assert.Equal(g1.ID, Drawer().DeleteGroup(g1, settings));
		Assert.Equal(g1.ID, Drawer().DeleteGroup(g2, settings));
		Assert.Equal("1,2,3,4|5,6|", Drawing(round));
		Assert.Equal(2, Fresh().LeagueGroups.Find(g3.ID).Sequence);
		Assert.Equal("10,20,30", string.Join(",", Fresh().LeagueGroups.Where(x => x.LeagueRound.ID == round.ID).OrderBy(x => x.Sequence).Select(x => x.Points)));
	}

	[Fact]
	public void AppendGroupWithoutAPreviousRoundToCopyGivesNoPointsAndTheConstantPointsSystem()
	{
		LeagueRound round = Round(1);
		Group(round, 1, 7, 1, 2);
		LeagueRoundDrawingSettings settings = Settings(4);
		settings.GroupPointStrategy = GroupPointStrategy.CopyActualRound;
		settings.MatchPointsSystemStrategy = MatchPointsSystemStrategy.CopyActualRound;
		settings.MpsStrategyMps = Points("B", 1, 1, 0, 0, 0);

		// Round 1 has no previous round to copy, so both groups end with 0 points, group 1's 7
		// included, and both use the constant system B.
		Drawer().AppendGroup(round, settings);

		List<LeagueGroup> groups = Fresh().LeagueGroups.Where(x => x.LeagueRound.ID == round.ID).ToList();
		Assert.Equal("0,0", string.Join(",", groups.Select(x => x.Points)));
		Assert.Equal("B,B", string.Join(",", groups.Select(x => x.MatchPointsSystem.Name)));
	}

	[Fact]
	public void RestoreMatchesRestoresRevertedMatchesOfPlayersInOneGroup()
	{
		LeagueRound round = Round(1);
		Group(round, 1, 0, 1, 2, 3);
		Group(round, 2, 0, 4, 5);
		Add(new RevertedMatch { LeagueRound = round, Confirmed = true, User1 = U[1], User2 = U[2], MatchOutcome = W20 });
		Add(new RevertedMatch { LeagueRound = round, Confirmed = true, User1 = U[1], User2 = U[4], MatchOutcome = W20 });
		Add(new RevertedMatch { LeagueRound = round, Confirmed = false, User1 = U[2], User2 = U[3], MatchOutcome = W21 });
		// The reverted matches are 1-2 inside group 1 and 1-4 across groups, both confirmed, plus
		// the unconfirmed 2-3 and 3-2 with different outcomes.
		Add(new RevertedMatch { LeagueRound = round, Confirmed = false, User1 = U[3], User2 = U[2], MatchOutcome = W20 });

		// Three matches are restored because 1-4 spans two groups, and the differing claims of 2
		// and 3 log one conflict event.
		Assert.Equal(3, Drawer().RestoreMatches(round, false));
		Assert.Equal(1, Fresh().Events.Count(e => e.Type == EventType.MatchConflict));
		// All reverted matches are gone after the first call, so the second call restores none.
		Assert.Equal(0, Drawer().RestoreMatches(round, true));

		StandardDbContext db = Fresh();
		Assert.Equal("1-2 2:0", string.Join(";", db.Matches.ToList().Select(m => Player(m.User1) + "-" + Player(m.User2) + " " + m.MatchOutcome.Outcome)));
		Assert.Equal("2-3 2:1;3-2 2:0", string.Join(";", db.UnconfirmedMatches.ToList().Select(m => Player(m.Player) + "-" + Player(m.Opponent) + " " + m.MatchOutcome.Outcome)));
		Assert.Empty(db.RevertedMatches);
	}

	[Fact]
	public void MarkAllUnknownMatchesAsSavesASymmetricOutcomeForPairsWithoutAnyResult()
	{
		LeagueRound round = Round(1);
		LeagueGroup g = Group(round, 1, 0, 1, 2, 3);
		Group(round, 2, 0, 4, 5);
		Played(g, 1, 2, W20);
		// Pair 1-2 is played and 3-1 is claimed, which leaves only 2-3 and group 2's 4-5 without
		// any result.
		Claimed(g, 3, 1, W20);

		// Marking with W20 saves nothing, while NotPlayed saves both pairs that have no result.
		Assert.Equal(0, Drawer().MarkAllUnknownMatchesAs(round, W20));
		Assert.Equal(2, Drawer().MarkAllUnknownMatchesAs(round, NotPlayed));

		Assert.Equal("2-3;4-5", string.Join(";", Fresh().Matches.Where(m => m.MatchOutcome.ID == NotPlayed.ID).ToList()
			.Select(m => Player(m.User1) + "-" + Player(m.User2)).OrderBy(s => s)));
	}

	[Fact]
	public void ConfirmAllUnconfirmedMatchesConfirmsAllButConflictedOnes()
	{
		LeagueRound round = Round(1);
		LeagueGroup g = Group(round, 1, 0, 1, 2, 3);
		Claimed(g, 1, 2, W21);
		Claimed(g, 1, 3, W20);
		// 1-2 has a single claim. 1 and 3 each claim W20 against the other, which conflicts, so
		// only 1-2 is confirmed and both conflicting claims stay unconfirmed.
		Claimed(g, 3, 1, W20);

		Assert.Equal(1, Drawer().ConfirmAllUnconfirmedMatches(round));

		StandardDbContext db = Fresh();
		Assert.Equal("1-2 2:1", string.Join(";", db.Matches.ToList().Select(m => Player(m.User1) + "-" + Player(m.User2) + " " + m.MatchOutcome.Outcome)));
		Assert.Equal(2, db.UnconfirmedMatches.Count());
	}

	[Fact]
	public void GetMatchesInfoCountsPairsOfTheRoundByState()
	{
		LeagueRound round = Round(1);
		LeagueGroup g = Group(round, 1, 0, 1, 2, 3, 4);
		Played(g, 1, 2, W20);
		Claimed(g, 1, 3, W20);
		Claimed(g, 2, 3, W20);
		Claimed(g, 3, 2, W20);
		// Group 1's six pairs are 1-2 confirmed, 1-3 unconfirmed, 2-3 conflicted, and 1-4, 2-4 and
		// 3-4 unknown. Group 2's single pair is confirmed, which totals 2,1,1,3.
		Played(Group(round, 2, 0, 5, 6), 6, 5, L12);

		MatchesInfo info = Drawer().GetMatchesInfo(round);

		Assert.Equal(new[] { 2, 1, 1, 3 }, new[] { info.ConfirmedMatchesCount, info.UnconfirmedMatchesCount, info.ConflictedMatchesCount, info.UnknownMatchesCount });
	}
}
