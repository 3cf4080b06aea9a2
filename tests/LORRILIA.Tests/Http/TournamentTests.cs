/*
 * Checks the public pages of tournament 1 by the order in which the expected texts appear in the
 * served HTML.
 */
using Xunit;

namespace CyteTor.VALROVAN.LORRILIA.Tests.Http
{
	public class TournamentTests : SiteTests
	{
		[Fact]
		public void DetailShowsTheTournamentItsSeasonAndTheLinkToResults()
		{
			string page = Page(Get("/Tournament/Detail/1"));
			InOrder(page, "Autumn Cup 2026", "Lorrilia City League", "Season 1", "/Tournament/Results/1");
		}

		[Fact]
		public void ResultsListsTheRanksInOrderWithSharedRanks()
		{
			string page = Page(Get("/Tournament/Results/1"));
			// A shared rank appears as one range cell, 3–4, placed between the second and the
			// third named player.
			InOrder(page, "Novák", "Svoboda", "<td>3–4</td>", "Procházka", "Kolář");
		}
	}
}
