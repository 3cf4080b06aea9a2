/*
 * Form model for editing a season's rank points rules. It keeps one rule list for the league and
 * one for tournaments, each with inputs for adding a rule.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class EditRankRulesModel
	{
		//ids
		public LeagueSeason LeagueSeason { get; set; }
		public int LeagueSeasonID { get; set; }
		
		//custom rules for league
		public List<LeagueRankPointsRule> RankPointsForLeagueRules { get; set; }
		
		/// <summary>
		/// Rpl fields hold chosen values and dropdown options for a rule added to the league list;
		/// Rpt fields mirror them for tournaments.
		/// </summary>
		public byte RplAdd { get; set; }
		public SelectList RplAddSel { get; set; }
		
		public int RplAddAt { get; set; }
		public SelectList RplAddAtSel { get; set; }
		
		public int RplAddValue { get; set; }
		
		//custom rules for tournament
		public List<LeagueRankPointsRule> RankPointsForTournamentsRules { get; set; }
		
		public byte RptAdd { get; set; }
		public SelectList RptAddSel { get; set; }
		
		public int RptAddAt { get; set; }
		public SelectList RptAddAtSel { get; set; }
		
		public int RptAddValue { get; set; }
	}
}
