/*
 * Drives the administration pages over HTTP. Each test signs in, posts forms and then checks where
 * the response leads, what the page shows and the rows in the saved data file.
 */
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyteTor.VALROVAN.LORRILIA.Tests.Http
{
	/// <summary>Season 1 has rounds 1–3; nine players enter round 1, which draws into group 1 (ID 1) of five and group 2 (ID 2) of four.</summary>
	public class AdministrationTests : SiteTests
	{
		[Fact]
		public void APlayerIsSentToSignIn()
		{
			SignIn("novak");
			// A player without the Administrator role is sent to the login page, which carries a
			// ReturnUrl.
			Assert.StartsWith("/Account/Login?ReturnUrl=", Target(Get("/Administration")));
		}

		[Fact]
		public void AddDefaultLRDSettingsGivesTheSeasonSettings()
		{
			SignIn("admin", "admin123");
			Assert.Contains("/Administration/AddDefaultLRDSettings/1", Page(Get("/Administration/LSRT")));
			Assert.Equal("/Administration", Target(Post("/Administration/AddDefaultLRDSettings/1")));
			// The season refers to the new settings row by ID, which holds group size 5 and points
			// system 1.
			JToken settings = Row("LRDSettings", (int)Row("LeagueSeasons", 1)["LRDSettings"]);
			Assert.Equal(5, (int)settings["StdGroupSize"]);
			Assert.Equal(1, (int)settings["MpsStrategyMps"]);
		}

		[Fact]
		public void EditDrawingMoveUserDownMovesToTheNextGroup()
		{
			DrawFirstRound();
			// User 2 sits in group 1, so moving down lands in group 2, and the redirect anchors at
			// lg-2.
			Assert.Equal("/Administration/EditDrawing/1#lg-2", Target(Post("/Administration/EditDrawingMoveUserDown/1?usId=2")));
			Assert.Equal(2, (int)Data()["UsersInGroups"].Single(u => (int)u["User"] == 2)["Group"]);
		}

		[Fact]
		public void EditDrawingAddUserAddsToTheGroup()
		{
			DrawFirstRound();
			// Posted by PostFromElsewhere, the same form leaves user 11 out of every group. Only
			// the normal post adds the user.
			PostFromElsewhere("/Administration/EditDrawingAddUser", "LeagueGroupID", "2", "UserID", "11");
			Assert.DoesNotContain(Data()["UsersInGroups"], u => (int)u["User"] == 11);

			Assert.Equal("/Administration/EditDrawing/1#lg-2", Target(Post("/Administration/EditDrawingAddUser", "LeagueGroupID", "2", "UserID", "11")));
			Assert.Equal(2, (int)Data()["UsersInGroups"].Single(u => (int)u["User"] == 11)["Group"]);
			Assert.Contains("/Administration/EditDrawingMoveUserDown/1?usId=11", Page(Get("/Administration/EditDrawing/1")));
		}

		[Fact]
		public void EditDrawingDrawMakesTheRoundDrawnAndActual()
		{
			DrawFirstRound();
			Assert.Contains("/Administration/EditDrawingDraw/1", Page(Get("/Administration/EditDrawing/1")));
			Assert.Equal("/Administration", Target(Post("/Administration/EditDrawingDraw/1")));
			Assert.True((bool)Row("LeagueRounds", 1)["Drawn"]);
			Assert.Equal(1, (int)Data()["ActualLeagueRounds"].Single()["LeagueRound"]);
			// The administration page must list round 1 before group 2.
			InOrder(Page(Get("/Administration")), string.Format(LocStrRes.AdministrationRoundFormat, 1), string.Format(LocStrRes.AdministrationGroupFormat, 2));
		}

		static int MatchesOfRound(int round)
		{
			// Collects round's group IDs from the raw data first, then counts the matches in those
			// groups.
			JObject data = Data();
			var groups = data["LeagueGroups"].Where(g => (int)g["LeagueRound"] == round).Select(g => (int)g["ID"]).ToList();
			return data["Matches"].Count(m => groups.Contains((int)m["Group"]));
		}

		[Fact]
		public void RevertDrawingKeepsTheMatchesForTheNextDrawing()
		{
			DrawFirstRound();
			ConfirmAndPlay(1);
			Assert.Equal("/Administration/EditDrawing/2", Target(Post("/Administration/DrawNextRound/1")));
			ConfirmAndPlay(2);
			int played = MatchesOfRound(2);
			Assert.NotEqual(0, played);

			Assert.Contains("name=\"SaveMatches\"", Page(Get("/Administration/RevertDrawing/1")));
			// Reverting with SaveMatches keeps each round-2 match as a reverted match, undraws
			// round 2 and makes round 1 the actual round again. Drawing again brings back the same
			// number of matches.
			Assert.Equal("/Administration", Target(Post("/Administration/RevertDrawing/1", "LeagueSeasonID", "1", "SaveMatches", "true")));
			Assert.Equal(played, Data()["RevertedMatches"].Count());
			Assert.False((bool)Row("LeagueRounds", 2)["Drawn"]);
			Assert.Equal(1, (int)Data()["ActualLeagueRounds"].Single()["LeagueRound"]);

			Assert.Equal("/Administration/EditDrawing/2", Target(Post("/Administration/DrawNextRound/1")));
			Assert.Equal("/Administration", Target(Post("/Administration/EditDrawingDraw/2")));
			Assert.Equal(played, MatchesOfRound(2));
		}

		[Fact]
		public void EditRankRulesInsertsRulesWhereChosenAndSavesThem()
		{
			SignIn("admin", "admin123");
			const string url = "/Administration/EditRankRules";
			string page = Page(Get(url + "/1"));
			// Each insert posts the current page's form with the new rule. Inserting at position 0
			// puts the later rule first, so "don't use best 1" shows before "use last only 6".
			page = Page(Post(url, Form(page, "RplAdd", "0", "RplAddValue", "6", "RplAddAt", "0", "action:EditRankRulesInsertRpl", "Insert")));
			page = Page(Post(url, Form(page, "RplAdd", "3", "RplAddValue", "1", "RplAddAt", "0", "action:EditRankRulesInsertRpl", "Insert")));
			InOrder(page, string.Format(LocStrRes.LeagueRankPointsRuleTypeDontUseBestFormat, 1, 1), string.Format(LocStrRes.LeagueRankPointsRuleTypeUseLastOnlyFormat, 6));
			page = Page(Post(url, Form(page, "RptAdd", "2", "RptAddValue", "4", "RptAddAt", "0", "action:EditRankRulesInsertRpt", "Insert")));

			Assert.Equal("/Administration/LSRT", Target(Post(url, Form(page, "action:EditRankRules", "Save"))));
			JToken season = Row("LeagueSeasons", 1);
			// The saved strings keep the rules in display order, with the last rule inserted
			// listed first.
			Assert.Equal("3 1 1:0 6 1", (string)season["LeagueRankLeagueRulesString"]);
			Assert.Equal("2 4 1", (string)season["LeagueRankTournamentRulesString"]);
		}
	}
}
