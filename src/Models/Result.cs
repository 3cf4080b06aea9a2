/*
 * Holds a match result as an outcome type paired with an outcome object, plus integer tallies of
 * points, scratches, games, matches and ties.
 */
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class Result
    {
        public MatchOutcomeType MatchOutcomeType;
        public MatchOutcome MatchOutcome;

        /// <summary>
        /// Chains to the two-argument constructor, so a new result starts as Unknown with no
        /// outcome object attached.
        /// </summary>
        public Result() : this(MatchOutcomeType.Unknown, null) { }

        public Result(MatchOutcomeType matchOutcomeType, MatchOutcome matchOutcome)
        {
            this.MatchOutcomeType = matchOutcomeType;
            this.MatchOutcome = matchOutcome;
        }
    }

    public class ResultsData
    {
        public int Points;
        public int Scratches;
        public int WonGames;
        public int WonGamesByScratch;
        public int LostGamesByScratch;
        public int LostGames;
        public int WonMatches;
        public int LostMatches;
        public int Ties;
        public int WonMatchesByScratch;
        public int LostMatchesByScratch;
        public int TiesByScratch;

        /// <summary>
        /// Sets every counter to zero explicitly, which matches the default value int fields
        /// already get.
        /// </summary>
        public ResultsData()
        {
            Points = 0;
            Scratches = 0;
            WonGames = 0;
            WonGamesByScratch = 0;
            LostGames = 0;
            LostGamesByScratch = 0;
            WonMatches = 0;
            LostMatches = 0;
            Ties = 0;
            WonMatchesByScratch = 0;
            LostMatchesByScratch = 0;
            TiesByScratch = 0;
        }
    }

}
