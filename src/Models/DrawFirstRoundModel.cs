/*
 * Data carrier for drawing a season's first round, flagging whether players exist.
 */
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class DrawFirstRoundModel
	{
		public LeagueSeason LeagueSeason { get; set; }
		public LeagueRound FirstRound { get; set; }
		
		public bool HasPlayers { get; set; }
	}
	
}
