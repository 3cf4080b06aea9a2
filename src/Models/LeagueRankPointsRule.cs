/*
 * A rank points rule: its type, a value and an at-least threshold.
 */
using System;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class LeagueRankPointsRule
	{
		public LeagueRankPointsRuleType Type { get; set; }
		public int Value { get; set; }
		public int ApplyIfAtLeast { get; set; }
	}
}
