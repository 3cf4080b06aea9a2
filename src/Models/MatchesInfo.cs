/*
 * Counts matches in four states (unknown, unconfirmed, confirmed, conflicted), all starting at
 * zero, and returns their sum on request.
 */
using System;
using System.Web;


namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class MatchesInfo
    {
        public MatchesInfo()
        {
            ConfirmedMatchesCount =
            ConflictedMatchesCount =
            UnconfirmedMatchesCount =
            UnknownMatchesCount = 0;
        }

        public Int32 UnknownMatchesCount
        {
            get;
            set;
        }

        public Int32 UnconfirmedMatchesCount
        {
            get;
            set;
        }

        public Int32 ConfirmedMatchesCount
        {
            get;
            set;
        }

        public Int32 ConflictedMatchesCount
        {
            get;
            set;
        }


        /// <summary>
        /// The total is recomputed from the four counters on each call, so it always reflects
        /// current values. For example, 2 confirmed, 1 conflicted, 0 unconfirmed and 3 unknown
        /// gives 6.
        /// </summary>
        public Int32 GetTotal()
        {
            return ConfirmedMatchesCount + ConflictedMatchesCount + UnconfirmedMatchesCount + UnknownMatchesCount;
        }
    }
}
