/*
 * Static helpers that email a match participant about another player's action. Each public method
 * picks the recipient and fills a localized subject and body format with the other player's full
 * name and the match outcome. It then returns whether Mailer.SendOne reported success, and
 * isBodyHtml is passed through unchanged.
 */
using System;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using CyteTor.VALROVAN.LORRILIA.Services;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>
    /// Informuje soupeře o změnách zápasu, který zadal druhý hráč.
    /// </summary>
    public class UserMailer
    {
        public static bool UnconfirmedMatchAdded(UnconfirmedMatch um, bool isBodyHtml)
        {
            // In the format, {0} is the entering player's full name and {1} the outcome; the
            // conflicted variant adds the conflicting outcome as {2}.
            return send(um.Opponent, LocStrRes.UserMailerUnconfirmedMatchAddedSubject,
                String.Format(LocStrRes.UserMailerUnconfirmedMatchAddedBodyFormat, fullName(um.Player), um.MatchOutcome.Outcome), isBodyHtml);
        }

        public static bool UnconfirmedMatchConfirmed(Match m, bool isBodyHtml)
        {
            // For a confirmed match, the notice goes to User2 and names User1.
            return send(m.User2, LocStrRes.UserMailerUnconfirmedMatchConfirmedSubject,
                String.Format(LocStrRes.UserMailerUnconfirmedMatchConfirmedBodyFormat, fullName(m.User1), m.MatchOutcome.Outcome), isBodyHtml);
        }

        public static bool UnconfirmedMatchConflicted(UnconfirmedMatch um, MatchOutcome conflictingMatchOutcome, bool isBodyHtml)
        {
            return send(um.Opponent, LocStrRes.UserMailerUnconfirmedMatchConflictedSubject,
                String.Format(LocStrRes.UserMailerUnconfirmedMatchConflictedBodyFormat, fullName(um.Player), um.MatchOutcome.Outcome, conflictingMatchOutcome.Outcome), isBodyHtml);
        }

        public static bool UnconfirmedMatchDeleted(UnconfirmedMatch um, bool isBodyHtml)
        {
            return send(um.Opponent, LocStrRes.UserMailerUnconfirmedMatchDeletedSubject,
                String.Format(LocStrRes.UserMailerUnconfirmedMatchDeletedBodyFormat, fullName(um.Player), um.MatchOutcome.Outcome), isBodyHtml);
        }

        private static string fullName(User user)
        {
            // Name comes first and then surname, so Name "A" and Surname "B" give "A B".
            return user.Name + " " + user.Surname;
        }

        private static bool send(User to, string subject, string body, bool isBodyHtml)
        {
            return Mailer.SendOne(to.Email, subject, body, isBodyHtml);
        }
    }
}
