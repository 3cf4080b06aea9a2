using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>
    /// Evaluates match outcome that represents match results of 2 players in match.
    /// Match outcome class itself contains only data against user the object was taken.
    /// E.J.:
    /// if Player 1 won 3:1 with Player 2 against him:
    /// MO1: PlayerWon = true, SetScore = 3:1 (that is what we saw)
    /// MO2: PlayerWon = false, OppositeMatchOutcome = MO1 (Playerwon has to be false, because Player 1 won (PlayerWon = false for Player 2)).
    /// </summary>
    public class MatchOutcomeEvaluator
    {
        #region Static method

        public static bool IsScratch(MatchOutcome matchOutcome)
        {
            // Scratch is enough to check. PlayerWon and OppositeOutcome.Scratch are obsolete to check.
            return matchOutcome.Scratch;
        }

        public static bool IsWonMatch(MatchOutcome matchOutcome)
        {
            return matchOutcome.PlayerWon && !matchOutcome.OppositeOutcome.PlayerWon;
        }

        public static bool IsWonMatchByScratch(MatchOutcome matchOutcome)
        {
            return matchOutcome.PlayerWon && matchOutcome.OppositeOutcome.Scratch;
        }

        public static bool IsLostMatch(MatchOutcome matchOutcome)
        {
            return matchOutcome.OppositeOutcome.PlayerWon && !matchOutcome.PlayerWon;
        }

        public static bool IsLostMatchByScratch(MatchOutcome matchOutcome)
        {
            return matchOutcome.OppositeOutcome.PlayerWon && matchOutcome.Scratch;
        }

        public static bool IsTie(MatchOutcome matchOutcome)
        {
            // Full tie (both players end in tie): 
            if ((matchOutcome.PlayerWon && matchOutcome.OppositeOutcome.PlayerWon) || (!matchOutcome.PlayerWon && !matchOutcome.OppositeOutcome.PlayerWon))
                return true;

            return false;
        }

        public static bool IsTieByScratch(MatchOutcome matchOutcome)
        {
            // Full tie by scratch (both players a ended in tie by scratch): 
            if (matchOutcome.Scratch && matchOutcome.OppositeOutcome.Scratch)
                return true;

            return false;
        }
        #endregion
    }
}
