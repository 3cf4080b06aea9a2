/*
 * Static helpers that turn a LeagueRankPointsRuleType or a LeagueRankPointsRule into localized
 * resource text, and supply default and validated values for a rule. GetLocalized builds a rule's
 * display text from the format string chosen by GetLocalizedNameFormat. Any type outside the five
 * known ones falls back to the invalid-type resource string.
 */
using System;
using System.Web;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class LeagueRankPointsRuleTools
	{
		public static string GetLocalizedName(LeagueRankPointsRuleType type)
		{
			switch(type)
			{
				case LeagueRankPointsRuleType.UseLastOnly:
					return LocStrRes.LeagueRankPointsRuleTypeUseLastOnly;
				case LeagueRankPointsRuleType.UsePlayedOnly:
					return LocStrRes.LeagueRankPointsRuleTypeUsePlayedOnly;
				case LeagueRankPointsRuleType.UseBestOnly:
					return LocStrRes.LeagueRankPointsRuleTypeUseBestOnly;
				case LeagueRankPointsRuleType.DontUseBest:
					return LocStrRes.LeagueRankPointsRuleTypeDontUseBest;
				case LeagueRankPointsRuleType.DontUseWorst:
					return LocStrRes.LeagueRankPointsRuleTypeDontUseWorst;
				default:
					return LocStrRes.LeagueRankPointsRuleTypeInvalid;
			}
		}
		
		/// <summary>
		/// Returns a format string rather than a plain name, so the caller must fill its
		/// placeholders; unknown types get the invalid text.
		/// </summary>
		public static string GetLocalizedNameFormat(LeagueRankPointsRuleType type)
		{
			switch(type)
			{
				case LeagueRankPointsRuleType.UseLastOnly:
					return LocStrRes.LeagueRankPointsRuleTypeUseLastOnlyFormat;
				case LeagueRankPointsRuleType.UsePlayedOnly:
					return LocStrRes.LeagueRankPointsRuleTypeUsePlayedOnlyFormat;
				case LeagueRankPointsRuleType.UseBestOnly:
					return LocStrRes.LeagueRankPointsRuleTypeUseBestOnlyFormat;
				case LeagueRankPointsRuleType.DontUseBest:
					return LocStrRes.LeagueRankPointsRuleTypeDontUseBestFormat;
				case LeagueRankPointsRuleType.DontUseWorst:
					return LocStrRes.LeagueRankPointsRuleTypeDontUseWorstFormat;
				default:
					return LocStrRes.LeagueRankPointsRuleTypeInvalid;
			}
		}
		
		/// <summary>
		/// A null rule yields the not-used text instead of a formatted rule.
		/// </summary>
		public static string GetLocalized(LeagueRankPointsRule rule)
		{
			if(rule == null)
			{
				return LocStrRes.LeagueRankPointsRuleNotUsedAny;
			}
			// Value fills placeholder {0} and ApplyIfAtLeast fills {1}; a format that omits either
			// one leaves that argument out of the result.
			return string.Format(
				GetLocalizedNameFormat(rule.Type),
				rule.Value,
				rule.ApplyIfAtLeast
			);
		}
		
		/// <summary>
		/// UseLastOnly, UsePlayedOnly and UseBestOnly default to 6; every other type, including
		/// unknown ones, defaults to 1.
		/// </summary>
		public static int GetDefaultValue(LeagueRankPointsRuleType type)
		{
			int val = 0;
			
			switch(type)
			{
				case LeagueRankPointsRuleType.UseLastOnly:
					val = 6;
					break;
				case LeagueRankPointsRuleType.UsePlayedOnly:
					val = 6;
					break;
				case LeagueRankPointsRuleType.UseBestOnly:
					val = 6;
					break;
				case LeagueRankPointsRuleType.DontUseBest:
					val = 1;
					break;
				case LeagueRankPointsRuleType.DontUseWorst:
					val = 1;
					break;
				default:
					val = 1;
					break;
			}
			
			return val;
		}
		
		/// <summary>
		/// Negative values are raised to 0, so -3 gives 0, while 4 stays 4.
		/// </summary>
		public static int GetValidatedValue(LeagueRankPointsRuleType type, int value)
		{
			if(value < 0)
			{
				return 0;
			}
			return value;
		}
		
		/// <summary>
		/// True only for DontUseBest and DontUseWorst; every other type gives false.
		/// </summary>
		public static bool IsApplyUsed(LeagueRankPointsRuleType type)
		{
			if((type == LeagueRankPointsRuleType.DontUseBest)||(type == LeagueRankPointsRuleType.DontUseWorst))
			{
				return true;
			}
			return false;
		}
	}
}
