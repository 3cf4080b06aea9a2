/*
 * Data carrier naming a league season by ID and object, with its round count.
 */
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class CloseLeagueSeasonModel
	{
		public int LeagueSeasonID { get; set; }
		public LeagueSeason LeagueSeason { get; set; }
		public int LeagueRoundsCount { get; set; }
	}
}
