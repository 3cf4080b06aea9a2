/*
 * Plain data holders for managing league rounds: the management model carries a list of ALRModel
 * entries, plus LGChangeMPSModel and LGChangePointsModel. Each ALRModel entry pairs a round with
 * per-group match info, its next round and outcome options.
 */
using System.Collections.Generic;
using System.Web;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class ActualLeagueRoundManagementModel
	{
		public List<ALRModel> ALRModel { get; set; }
		
		public LGChangeMPSModel LGChangeMPSModel { get; set; }
		public LGChangePointsModel LGChangePointsModel { get; set; }
	}
	
	public class ALRModel
	{
		public LeagueRound LeagueRound { get; set; }
		public List<ActualRoundGroupInfo> GroupInfos { get; set; }
		public MatchesInfo MatchesInfo { get; set; }
		public LeagueRound NextLeagueRound { get; set; }
		public List<MatchOutcome> MarkAs { get; set; }
	}
	
	/// <summary>
	/// Pairs one league group with the MatchesInfo for that group alone.
	/// </summary>
	public class ActualRoundGroupInfo
	{
		public LeagueGroup LeagueGroup { get; set; }
		public MatchesInfo Info { get; set; }
	}
}
