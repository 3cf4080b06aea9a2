using System;
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Models;
using Xunit;

[Collection("Db")]
public class ProbeTests : DbTests
{
	string Draw(int n, LRDSettings s)
	{
		LeagueRound round = Round(1, false);
		for (int p = 1; p <= n; p++) Add(new UserEnteringLeagueRound { LeagueRound = round, User = U[p] });
		try { new LeagueRoundDrawing(Db).DrawFirstRound(round, new LeagueRoundDrawingSettings(s)); }
		catch (Exception e) { return e.GetType().Name + " " + e.Message; }
		return string.Join(",", Drawing(round).Split('|').Select(g => g.Split(',').Length));
	}
	[Fact] public void FillOnly() { Assert.Equal("?", Draw(14, new LRDSettings { StdGroupSize = 6, MinUserCountInGroup = 5, MinUserExcessCountToCreateGroup = 2, MucigGreaterThanMuectcgStrategy = MucigGreaterThanMuectcgStrategy.CreateNewGroupFillOnlyIfPossible, DivideAmongLastGroupCount = 1, MatchPointsSystemStrategy = MatchPointsSystemStrategy.Constant, MpsStrategyMps = Mps, GroupPointStrategy = GroupPointStrategy.FromFirstGroupDown, SendUpAdvancementPrioritySetting = new AdvancementPrioritySetting(), SendDownAdvancementPrioritySetting = new AdvancementPrioritySetting() })); }
	[Fact] public void NoAps() { Assert.Equal("?", Draw(8, new LRDSettings { StdGroupSize = 4, MatchPointsSystemStrategy = MatchPointsSystemStrategy.Constant, MpsStrategyMps = Mps, GroupPointStrategy = GroupPointStrategy.FromFirstGroupDown })); }
	[Fact] public void One() { Assert.Equal("?", Draw(1, new LRDSettings { StdGroupSize = 4, MatchPointsSystemStrategy = MatchPointsSystemStrategy.Constant, MpsStrategyMps = Mps, GroupPointStrategy = GroupPointStrategy.FromFirstGroupDown, SendUpAdvancementPrioritySetting = new AdvancementPrioritySetting(), SendDownAdvancementPrioritySetting = new AdvancementPrioritySetting() })); }
	[Fact] public void CheckConfirmed()
	{
		LeagueGroup g = Group(Round(1), 1, 0, 1, 2);
		Played(g, 1, 2, W20);
		var gre = new GroupResultsEvaluator(Db);
		Assert.Equal(-1, gre.CalculateResultsData(gre.GetResults(g), CalculateDataStrategy.CheckConfirmed, Mps)[U[1]].Points);
	}
}
