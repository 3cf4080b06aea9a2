/*
 * Validates a league round's start and end dates against each other and against the rounds just
 * before and after it in the same season, loaded through the shared database context.
 * CheckDateWithErrors collects every failed rule as an error code, while CheckDate applies the
 * same rules in the same order but returns false at the first failure. Both query the context on
 * every call, so the result reflects the rounds stored at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LeagueRoundChecker
    {
        /// <summary>
        /// Set once at construction and read by both checks to load the season's other rounds.
        /// </summary>
        StandardDbContext dbContext;

        public LeagueRoundChecker(StandardDbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException("DbContext can not be null.");
            }

            this.dbContext = dbContext;
        }

        public List<LRCDateErrorType> CheckDateWithErrors(LeagueRound leagueRound)
        {
            // Capacity 3 covers the three date rules that can fail together; an empty list on
            // return means the round passed every check.
            List<LRCDateErrorType> result = new List<LRCDateErrorType>(3);


            if (leagueRound == null)
            {
                // A null round yields only the Null code, because the later checks need its season
                // and sequence.
                result.Add(LRCDateErrorType.Null);
                return result;
            }

            // Equal start and end also fails, so a round must span a positive interval.
            if (leagueRound.StartDate >= leagueRound.EndDate)
            {
                result.Add(LRCDateErrorType.SDBiggerOrEqualToED);
            }

            // sequence and round
            Dictionary<Int32, LeagueRound> sequenceLeagueRound =
                dbContext.LeagueRounds.Where(lr => lr.LeagueSeason.ID == leagueRound.LeagueSeason.ID).ToDictionary(c => c.Sequence);
            // LINQ formula
            if (leagueRound.Sequence > 1 && sequenceLeagueRound.ContainsKey(leagueRound.Sequence - 1) && sequenceLeagueRound[leagueRound.Sequence - 1].EndDate >= leagueRound.StartDate)
            {
                // Rounds are keyed by Sequence, so two stored rounds with the same sequence in one
                // season make ToDictionary throw. Sequence 1 has no predecessor, so that lookup is
                // skipped. Example: if round 2 ends on day 10 and round 3 starts on day 10,
                // EndDate >= StartDate holds and this code is added.
                result.Add(LRCDateErrorType.PreviousRoundEDbiggerOrEqualToSD);
            }

            if (sequenceLeagueRound.ContainsKey(leagueRound.Sequence + 1) 
                &&  sequenceLeagueRound[leagueRound.Sequence + 1].StartDate <= leagueRound.EndDate)
            {
                // The next round must start strictly after this one ends, and a missing next round
                // adds nothing.
                result.Add(LRCDateErrorType.EDBiggerOrEqualToNextRoundSD);
            }

            return result;
        }

        /// <summary>
        /// Returns true only when all three date rules pass, and false for a null round.
        /// </summary>
        public Boolean CheckDate(LeagueRound leagueRound)
        {
            if (leagueRound == null)
            {
                return false;
            }

            if (leagueRound.StartDate >= leagueRound.EndDate)
            {
                return false;
            }

            // sequence and round
            Dictionary<Int32, LeagueRound> sequenceLeagueRound =
                dbContext.LeagueRounds.Where(lr => lr.LeagueSeason.ID == leagueRound.LeagueSeason.ID).ToDictionary(c => c.Sequence);
            // LINQ formula
            if (leagueRound.Sequence > 1 && sequenceLeagueRound.ContainsKey(leagueRound.Sequence - 1) && sequenceLeagueRound[leagueRound.Sequence - 1].EndDate >= leagueRound.StartDate)
            {
                return false;
            }

            if (sequenceLeagueRound.ContainsKey(leagueRound.Sequence + 1)
                && sequenceLeagueRound[leagueRound.Sequence + 1].StartDate <= leagueRound.EndDate)
            {
                return false;
            }

            return true;
        }
    }
}
