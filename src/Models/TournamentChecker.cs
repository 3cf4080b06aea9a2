/*
 * Validates a tournament's start and end dates against each other and against the tournaments just
 * before and after it in the same league season, loaded through the shared database context.
 * CheckDateWithErrors collects every failed rule as an error code, while CheckDate applies the
 * same rules in the same order but returns false at the first failure. Both query the context on
 * every call, so stored tournaments are read fresh each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class TournamentChecker
    {
        /// <summary>
        /// Set once at construction and read by both checks to load the season's other tournaments.
        /// </summary>
        StandardDbContext dbContext;

        public TournamentChecker(StandardDbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException("DbContext can not be null.");
            }

            this.dbContext = dbContext;
        }

        public List<TCDateErrorType> CheckDateWithErrors(Tournament tournament)
        {
            // Capacity 3 matches the three rules that can fail together; an empty list means the
            // tournament passed.
            List<TCDateErrorType> result = new List<TCDateErrorType>(3);


            if (tournament == null)
            {
                // A null tournament yields only the Null code, because the later checks need its
                // season and sequence.
                result.Add(TCDateErrorType.Null);
                return result;
            }

            if (tournament.StartDate > tournament.EndDate)
            {
                // Only a start strictly after the end fails here, so a tournament that starts and
                // ends at the same moment passes.
                result.Add(TCDateErrorType.SDBiggerOrEqualToED);
            }

            // sequence and tournament
            Dictionary<Int32, Tournament> sequenceTournament =
                dbContext.Tournaments.Where(t => t.LeagueSeason.ID == tournament.LeagueSeason.ID).ToDictionary(c => c.Sequence);
            // LINQ formula
            if (tournament.Sequence > 1 && sequenceTournament.ContainsKey(tournament.Sequence - 1) && sequenceTournament[tournament.Sequence - 1].EndDate >= tournament.StartDate)
            {
                // Keyed by Sequence, so duplicate sequences in one season make ToDictionary throw.
                // Example: if tournament 1 ends on day 5 and tournament 2 starts on day 5, this
                // code is added.
                result.Add(TCDateErrorType.PreviousTournamentEDbiggerOrEqualToSD);
            }

            if (sequenceTournament.ContainsKey(tournament.Sequence + 1) 
                &&  sequenceTournament[tournament.Sequence + 1].StartDate <= tournament.EndDate)
            {
                // The next tournament must start strictly after this one ends; with no next
                // tournament nothing is added.
                result.Add(TCDateErrorType.EDBiggerOrEqualToNextTournamentSD);
            }

            return result;
        }

        public Boolean CheckDate(Tournament tournament)
        {
            if (tournament == null)
            {
                return false;
            }

            if (tournament.StartDate > tournament.EndDate)
            {
                return false;
            }

            // sequence and tournament
            Dictionary<Int32, Tournament> sequenceTournament =
                dbContext.Tournaments.Where(t => t.LeagueSeason.ID == tournament.LeagueSeason.ID).ToDictionary(c => c.Sequence);
            // LINQ formula
            if (tournament.Sequence > 1 && sequenceTournament.ContainsKey(tournament.Sequence - 1) && sequenceTournament[tournament.Sequence - 1].EndDate >= tournament.StartDate)
            {
                return false;
            }

            if (sequenceTournament.ContainsKey(tournament.Sequence + 1)
                && sequenceTournament[tournament.Sequence + 1].StartDate <= tournament.EndDate)
            {
                return false;
            }

            // Reached only when the own dates are ordered and neither neighbour overlaps.
            return true;
        }
    }
}
