/*
 * Holds a settings entity whose enums, lists and priority settings are stored as plain integer,
 * byte or string columns. Each [NotMapped] property is a typed view over one stored column. Enum
 * wrappers cast to and from the numeric field. List and object wrappers parse the string on every
 * get and rebuild it on every set. Because getters return newly built objects, changing a returned
 * list or setting in place leaves the column unchanged, so callers must assign the changed value
 * back. Pieces of a stored string that fail to parse are dropped silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Globalization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LRDSettings
    {
        public int ID { get; set; }

        #region GroupPointStrategy

        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public int GpsStrategy { set; get; }

        /// <summary>
        /// Typed view over GpsStrategy; the cast does not check that the stored integer is a
        /// defined GroupPointStrategy member, so any integer passes through unchanged in both
        /// directions.
        /// </summary>
        [NotMapped]
        public GroupPointStrategy GroupPointStrategy { 
            set { GpsStrategy = (int)value; }
            get { return (GroupPointStrategy)GpsStrategy; }
        }
        
        public int GpsStart { set; get; }
        
        public int GpsDifference { set; get; }

        #endregion

        #region MatchPointsSystemStrategy

        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public int MpsStrategy { set; get; }

        /// <summary>
        /// Same pattern as GroupPointStrategy: the enum lives only in the MpsStrategy integer
        /// column, and undefined values are not rejected by the cast.
        /// </summary>
        [NotMapped]
        public MatchPointsSystemStrategy MatchPointsSystemStrategy {
            set { MpsStrategy = (int)value; }
            get { return (MatchPointsSystemStrategy)MpsStrategy; }
        }

        /// <summary>
        /// Navigation property.
        /// </summary>
        public MatchPointsSystem MpsStrategyMps { set; get; }

        #endregion

        #region AdvancementRules

        public string AdvancementRulesString { set; get; }

        [NotMapped]
        public List<int> AdvancementRules
        {
            get
            {
                // A null or empty column yields null, not an empty list, so callers must handle
                // null.
                if (String.IsNullOrEmpty(AdvancementRulesString))
                    return null;

                List<int> rules = new List<int>();
                // For example, "3,x,,5" gives [3, 5]: the split removes the empty entry and "x"
                // fails Int32.TryParse and is skipped.
                string[] ar_values = AdvancementRulesString.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries);
                int result = 0;
                foreach (string value in ar_values)
                {
                    if (Int32.TryParse(value, out result))
                        rules.Add(result);
                }

                return rules;
            }
            set
            {
                // Null clears the column. An empty list writes an empty string, which the getter
                // reads back as null.
                if (value == null)
                {
                    AdvancementRulesString = null;
                    return;
                }

                StringBuilder sb = new StringBuilder();
                bool first = true;
                
                foreach (int val in value)
                {
                    // The first flag suppresses the separator before the first item, so [3, 5]
                    // becomes "3,5" with no leading or trailing comma.
                    if (first == true)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(',');
                        
                    }
                    sb.Append(val);
                }

                AdvancementRulesString = sb.ToString(0, sb.Length);
            }
        }

        #endregion

        public int StdGroupSize { set; get; }
        
        public int DivideAmongLastGroupCount { set; get; }
        
        public int MinUserCountInGroup { set; get; }

        public int MinUserExcessCountToCreateGroup { set; get; }

        /// <summary>
        /// For in db saving.
        /// </summary>
        public byte MGTMStrategy { set; get; } 

        /// <summary>
        /// This property wraps MGTMStrategy for generator wrappers.
        /// </summary>
        [NotMapped]
        public MucigGreaterThanMuectcgStrategy MucigGreaterThanMuectcgStrategy
        {
            // All reads and writes go through the byte column MGTMStrategy; neither cast checks
            // that the value is a defined member.
            set { MGTMStrategy = (byte)value; }
            get { return (MucigGreaterThanMuectcgStrategy)MGTMStrategy; }
        }

        #region RankGroupRules

        public string RankGroupRulesString { set; get; }

        [NotMapped]
        public List<RankGroupRule> RankGroupRules
        {
            get
            {
                if (String.IsNullOrEmpty(RankGroupRulesString))
                    return null;

                List<RankGroupRule> rules = new List<RankGroupRule>();
                // Uses the same comma format as AdvancementRules, but each entry must parse as a
                // byte (0 to 255). For example, "1,300,2" gives two rules, because 300 fails
                // Byte.TryParse and is skipped.
                string[] rgr_values = RankGroupRulesString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                byte result;
                foreach (string value in rgr_values)
                {
                    
                    if (Byte.TryParse(value, out result))
                        rules.Add((RankGroupRule)result);
                }

                return rules;
            }
            set
            {
                if (value == null)
                {
                    RankGroupRulesString = null;
                    return;
                }

                StringBuilder sb = new StringBuilder();
                bool first = true;

                foreach (RankGroupRule val in value)
                {
                    if (first == true)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(',');
                        
                    }
                    // Writes the numeric byte value, not the enum name, so the getter's
                    // Byte.TryParse can read it back.
                    sb.Append((byte)val);
                }
                
                RankGroupRulesString = sb.ToString(0, sb.Length);

            }
        }

        #endregion

        #region WildCardDefendingRules

        public string WildCardDefendingRulesString { set; get; }

        [NotMapped]
        public List<List<WildCardDefendingRule>> WildCardDefendingRules
        {
            get
            {
                if (String.IsNullOrEmpty(WildCardDefendingRulesString))
                {
                    return null;
                }

                // The string is split first on " OR " into alternative groups, then each group on
                // spaces into "type:value" tokens. For example, "1:0.5 2:3 OR 4:1" gives [[(1,
                // 0.5), (2, 3)], [(4, 1)]]. Splitting on " OR " first keeps its spaces away from
                // the inner split.
                string[] wcdr_values = WildCardDefendingRulesString.Split(new string[] { " OR " }, StringSplitOptions.RemoveEmptyEntries);

                List<List<WildCardDefendingRule>> rules = new List<List<WildCardDefendingRule>>(wcdr_values.Length);

                foreach (string val in wcdr_values)
                {
                    string[] values = val.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    List<WildCardDefendingRule> currRules = new List<WildCardDefendingRule>(values.Length);

                    foreach (string v in values)
                    {
                        string [] rsplit = v.Split(new char[]{ ':'}, StringSplitOptions.RemoveEmptyEntries);
                        // Tokens that do not split into exactly two non-empty parts, that have a
                        // type which is not a byte, or that have a value which is not a number are
                        // dropped without error.
                        if (rsplit.Length == 2)
                        {
                            byte typeN = 0;
                            if (Byte.TryParse(rsplit[0], out typeN))
                            {
                                
                                double value = 0;
                                // The invariant culture matches the setter's formatting, so a
                                // decimal point round-trips whatever the server culture is.
                                if (Double.TryParse(rsplit[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                                {
                                    currRules.Add(new WildCardDefendingRule()
                                    {
                                        Type = (WildCardDefendingRuleType)typeN,
                                        Value = value
                                    });
                                }
                            }
                        }
                    }

                    // A group whose tokens were all rejected is dropped instead of being kept as
                    // an empty alternative.
                    if (currRules.Count > 0)
                        rules.Add(currRules);
                }

                return rules;
            }
            set
            {
                // Null or an empty outer list clears the column.
                if (value == null || value.Count == 0)
                {
                    WildCardDefendingRulesString = null;
                    return;
                }

                StringBuilder sb = new StringBuilder();
                
                bool f1 = true;
                bool f2;
                foreach (List<WildCardDefendingRule> cRules in value)
                {
                    // Empty inner lists are skipped before f1 is cleared, so they produce no " OR
                    // " and none leads the string. If every inner list is empty, the column
                    // becomes an empty string, which the getter reads as null.
                    if (cRules.Count == 0)
                        continue;

                    if (f1 == false)
                    {
                        sb.Append(" OR ");
                    }
                    
                    f2 = true;
                    foreach (WildCardDefendingRule r in cRules)
                    {
                        if (f2 == false)
                        {
                            sb.Append(' ');
                        }
                        
                        // Formats each token with the invariant culture so that the getter's parse
                        // accepts it.
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "{0}:{1}", (byte)r.Type, r.Value));
                        f2 = false;
                    }
                    f1 = false;
                }

                WildCardDefendingRulesString = sb.ToString(0, sb.Length);
            }
        }

        #endregion

        #region SendUpAdvancementPrioritySetting

        public string SendUpAdvancementPrioritySettingString { set; get; }

        [NotMapped]
        public AdvancementPrioritySetting SendUpAdvancementPrioritySetting
        {
            get
            {
                // Send-up and send-down settings share one five-token codec in decodeAPS and
                // encodeAPS. Each get returns a new object, so changing its fields needs a set
                // afterwards to persist.
                return decodeAPS(SendUpAdvancementPrioritySettingString);
            }
            set
            {
                SendUpAdvancementPrioritySettingString = encodeAPS(value);
            }
        }
        #endregion

        #region SendDownAdvancementPrioritySetting

        public string SendDownAdvancementPrioritySettingString { set; get; }

        [NotMapped]
        public AdvancementPrioritySetting SendDownAdvancementPrioritySetting
        {
            get
            {
                return decodeAPS(SendDownAdvancementPrioritySettingString);
            }
            set
            {
                SendDownAdvancementPrioritySettingString = encodeAPS(value);
            }
        }
        #endregion

        private AdvancementPrioritySetting decodeAPS(string encoded)
        {
            if (encoded == null)
                return null;

            // Expects exactly the five space-separated tokens that encodeAPS writes: three byte
            // priorities, then two flags. An empty string splits into zero tokens and returns
            // null, just like a wrong count.
            string [] apsString = encoded.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // 5 items expected
            if (apsString.Length != 5)
                return null;

            AdvancementPrioritySetting aps = new AdvancementPrioritySetting();
            // If any token fails to parse, the whole setting is null; a partly filled object is
            // never returned.
            byte n = 0;

            // If not correct, return null;
            if(!Byte.TryParse(apsString[0], out n))
                return null;
            aps.First = (AdvancementPriority)n;
            
            // If not correct, return null;
            if (!Byte.TryParse(apsString[1], out n))
                return null;
            aps.Second = (AdvancementPriority)n;

            // If not correct, return null;
            if (!Byte.TryParse(apsString[2], out n))
                return null;
            aps.Third = (AdvancementPriority)n;

            // Boolean.TryParse accepts "True" and "False" in any letter case, which covers the
            // text String.Format writes for bool values.
            bool f;
            // If not correct, return null;
            if (!Boolean.TryParse(apsString[3], out f))
                return null;
            aps.LeastAdvancingHasPriority = f;

            // If not correct, return null;
            if (!Boolean.TryParse(apsString[4], out f))
                return null;
            aps.LeastFallingHasPriority = f;

            return aps;
        }

        private string encodeAPS(AdvancementPrioritySetting aps)
        {
            if (aps == null)
                return null;

            // Writes the layout decodeAPS reads, for example "1 0 2 True False", with the enums as
            // bytes and the flags as True or False.
            return String.Format("{0} {1} {2} {3} {4}", (byte)aps.First, (byte)aps.Second, (byte)aps.Third, aps.LeastAdvancingHasPriority, aps.LeastFallingHasPriority);
        }
    }
}
