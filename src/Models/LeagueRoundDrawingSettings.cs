/*
 * Holds the settings for drawing a league round. WildCardDefendingRule pairs a rule type with a
 * Double value. LeagueRoundDrawingSettings copies each property of an LRDSettings entity into
 * settable properties of its own. These cover group point values, the match point system choice,
 * advancement rules, group sizing limits, rank-group and wild-card rules, and the advancement
 * priority settings for sending users up and down.
 */
using System;
using System.Collections.Generic;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class WildCardDefendingRule
    {
        public WildCardDefendingRuleType Type { get; set; }
        public Double Value { get; set; }
    }

    /// <summary>
    /// Copy of LRDSettings used (and possibly changed) by LeagueRoundDrawing, so the saved settings stay untouched.
    /// </summary>
    public class LeagueRoundDrawingSettings
    {
        /// <summary>
        /// The settings argument must not be null, since every property is read from it right away;
        /// reassigning a property here later leaves the LRDSettings object unchanged.
        /// </summary>
        public LeagueRoundDrawingSettings(LRDSettings settings)
        {
            GroupPointStrategy = settings.GroupPointStrategy;
            GpsStart = settings.GpsStart;
            GpsDifference = settings.GpsDifference;
            MatchPointsSystemStrategy = settings.MatchPointsSystemStrategy;
            MpsStrategyMps = settings.MpsStrategyMps;
            AdvancementRules = settings.AdvancementRules;
            StdGroupSize = settings.StdGroupSize;
            DivideAmongLastGroupCount = settings.DivideAmongLastGroupCount;
            MinUserCountInGroup = settings.MinUserCountInGroup;
            MinUserExcessCountToCreateGroup = settings.MinUserExcessCountToCreateGroup;
            MucigGreaterThanMuectcgStrategy = settings.MucigGreaterThanMuectcgStrategy;
            RankGroupRules = settings.RankGroupRules;
            WildCardDefendingRules = settings.WildCardDefendingRules;
            SendUpAdvancementPrioritySetting = settings.SendUpAdvancementPrioritySetting;
            SendDownAdvancementPrioritySetting = settings.SendDownAdvancementPrioritySetting;
        }

        public GroupPointStrategy GroupPointStrategy { get; set; }
        public Int32 GpsStart { get; set; }
        public Int32 GpsDifference { get; set; }
        public MatchPointsSystemStrategy MatchPointsSystemStrategy { get; set; }
        public MatchPointsSystem MpsStrategyMps { get; set; }
        public List<Int32> AdvancementRules { get; set; }
        public Int32 StdGroupSize { get; set; }
        public Int32 DivideAmongLastGroupCount { get; set; }
        public Int32 MinUserCountInGroup { get; set; }
        public Int32 MinUserExcessCountToCreateGroup { get; set; }
        public MucigGreaterThanMuectcgStrategy MucigGreaterThanMuectcgStrategy { get; set; }
        public List<RankGroupRule> RankGroupRules { get; set; }
        /// <summary>
        /// The outer list holds one inner list of wild-card defending rules per entry, and the
        /// nesting is taken over from LRDSettings as it is.
        /// </summary>
        public List<List<WildCardDefendingRule>> WildCardDefendingRules { get; set; }
        public AdvancementPrioritySetting SendUpAdvancementPrioritySetting { get; set; }
        public AdvancementPrioritySetting SendDownAdvancementPrioritySetting { get; set; }
    }
}
