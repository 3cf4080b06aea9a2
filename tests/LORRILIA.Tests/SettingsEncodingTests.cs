using System.Collections.Generic;
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

public class SettingsEncodingTests
{
	static string Aps(AdvancementPrioritySetting aps)
	{
		return aps == null ? null : string.Join(" ", aps.First, aps.Second, aps.Third, aps.LeastAdvancingHasPriority, aps.LeastFallingHasPriority);
	}

	[Fact]
	public void AdvancementAndRankGroupRulesRoundTripAndSkipMalformedValues()
	{
		LRDSettings s = new LRDSettings
		{
			AdvancementRules = new List<int> { 2, 1 },
			RankGroupRules = new List<RankGroupRule> { RankGroupRule.MorePoints, RankGroupRule.MutualMatches, RankGroupRule.PreviousRankLeagueRound }
		};
		Assert.Equal("2,1", s.AdvancementRulesString);
		// Rank group rules are stored as their numeric enum values: MorePoints 0, MutualMatches 2,
		// PreviousRankLeagueRound 12.
		Assert.Equal("0,2,12", s.RankGroupRulesString);
		Assert.Equal(new[] { 2, 1 }, s.AdvancementRules);
		Assert.Equal("MorePoints,MutualMatches,PreviousRankLeagueRound", string.Join(",", s.RankGroupRules));

		// Non-numeric and empty entries are dropped without failing, as is 300 below.
		s.AdvancementRulesString = "2,x,,1";
		s.RankGroupRulesString = "0,300,2";
		Assert.Equal(new[] { 2, 1 }, s.AdvancementRules);
		Assert.Equal("MorePoints,MutualMatches", string.Join(",", s.RankGroupRules));

		// A null list encodes as null, and an empty string decodes to null.
		s.AdvancementRules = null;
		s.RankGroupRulesString = "";
		Assert.Null(s.AdvancementRulesString);
		Assert.Null(s.RankGroupRules);
	}

	[Fact]
	public void WildCardDefendingRulesRoundTripAsAlternativesOfRuleSets()
	{
		LRDSettings s = new LRDSettings
		{
			WildCardDefendingRules = new List<List<WildCardDefendingRule>>
			{
				new List<WildCardDefendingRule> { new WildCardDefendingRule { Type = WildCardDefendingRuleType.WonMatchesMinPercent, Value = 50 } },
				new List<WildCardDefendingRule>(),
				new List<WildCardDefendingRule>
				{
					new WildCardDefendingRule { Type = WildCardDefendingRuleType.GroupRankMin, Value = 1 },
					new WildCardDefendingRule { Type = WildCardDefendingRuleType.ScratchesMaxCount, Value = 0 }
				}
			}
		};
		// Alternatives are joined by OR and rules by spaces, each as type:value; the empty
		// alternative is left out.
		Assert.Equal("1:50 OR 4:1 7:0", s.WildCardDefendingRulesString);
		Assert.Equal("1:50|4:1 7:0", string.Join("|", s.WildCardDefendingRules.Select(c => string.Join(" ", c.Select(r => (byte)r.Type + ":" + r.Value)))));

		// Bad rules are dropped, and an alternative left with no rule vanishes; only 4:2 survives.
		s.WildCardDefendingRulesString = "1:x OR junk OR 4:2 5";
		Assert.Equal("4:2", string.Join("|", s.WildCardDefendingRules.Select(c => string.Join(" ", c.Select(r => (byte)r.Type + ":" + r.Value)))));

		// An empty outer list encodes as null.
		s.WildCardDefendingRules = new List<List<WildCardDefendingRule>>();
		Assert.Null(s.WildCardDefendingRulesString);
	}

	[Fact]
	public void AdvancementPrioritySettingsRoundTripAndMalformedOnesReadAsNone()
	{
		LRDSettings s = new LRDSettings { SendUpAdvancementPrioritySetting = new AdvancementPrioritySetting { First = AdvancementPriority.Advancing, LeastAdvancingHasPriority = true } };
		// Three priority numbers come first, then the two flags: Advancing 1, Staying 2, Falling
		// 3.
		Assert.Equal("1 3 2 True False", s.SendUpAdvancementPrioritySettingString);
		Assert.Equal("Advancing Falling Staying True False", Aps(s.SendUpAdvancementPrioritySetting));

		// A missing field, a non-numeric priority or a non-boolean flag each make the whole
		// setting null.
		foreach (string malformed in new[] { "1 3 2 True", "1 3 x True False", "1 3 2 yes False" })
		{
			s.SendDownAdvancementPrioritySettingString = malformed;
			Assert.Null(s.SendDownAdvancementPrioritySetting);
		}
	}

	[Fact]
	public void AdvancementPrioritySettingKeepsThePrioritiesAPermutation()
	{
		// Assigning a position swaps that priority with the position that held it, so the three
		// always stay a permutation.
		AdvancementPrioritySetting aps = new AdvancementPrioritySetting();
		Assert.Equal("Staying Falling Advancing False False", Aps(aps));
		aps.First = AdvancementPriority.Falling;
		Assert.Equal("Falling Staying Advancing False False", Aps(aps));
		aps.First = AdvancementPriority.Advancing;
		Assert.Equal("Advancing Staying Falling False False", Aps(aps));
		aps.Second = AdvancementPriority.Advancing;
		Assert.Equal("Staying Advancing Falling False False", Aps(aps));
		aps.Second = AdvancementPriority.Falling;
		Assert.Equal("Staying Falling Advancing False False", Aps(aps));
		aps.Third = AdvancementPriority.Staying;
		Assert.Equal("Advancing Falling Staying False False", Aps(aps));
		aps.Third = AdvancementPriority.Falling;
		Assert.Equal("Advancing Staying Falling False False", Aps(aps));
	}

	[Fact]
	public void SeasonRankPointsRulesRoundTripAndSkipMalformedRules()
	{
		LeagueSeason season = new LeagueSeason
		{
			RankPointsForLeagueRules = new List<LeagueRankPointsRule>
			{
				new LeagueRankPointsRule { Type = LeagueRankPointsRuleType.DontUseBest, Value = 1, ApplyIfAtLeast = 3 },
				new LeagueRankPointsRule { Type = LeagueRankPointsRuleType.UseLastOnly, Value = 6 }
			},
			LeagueRankTournamentRulesString = "3 1:x 1 1:0 6 0"
		};
		// Rules are joined by colons, each as type, value and ApplyIfAtLeast; in the tournament
		// string only "0 6 0" has three numeric fields.
		Assert.Equal("3 1 3:0 6 0", season.LeagueRankLeagueRulesString);
		Assert.Equal("DontUseBest 1 3|UseLastOnly 6 0", string.Join("|", season.RankPointsForLeagueRules.Select(r => r.Type + " " + r.Value + " " + r.ApplyIfAtLeast)));
		Assert.Equal("UseLastOnly 6 0", string.Join("|", season.RankPointsForTournamentsRules.Select(r => r.Type + " " + r.Value + " " + r.ApplyIfAtLeast)));

		// An empty list is stored as null and reads back as null, not as an empty list.
		season.RankPointsForLeagueRules = new List<LeagueRankPointsRule>();
		Assert.Null(season.LeagueRankLeagueRulesString);
		Assert.Null(season.RankPointsForLeagueRules);
	}
}
