/*
 * Records actions on matches, enrollments, votes and account state as Event rows and gives every
 * administrator a WatchedEvent that points to each new event. Each public method chooses an
 * EventType and builds the message from describe overloads, which write IDs and the match outcome.
 * Overloads that take a collection join the texts with "; " into a single event. Overloads without
 * a user ID leave Event.User empty. Each call opens its own context and saves at once, so the
 * event is stored whether or not the caller's own changes are saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Web.Security;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>Záznam o události (kdo, kdy, co).</summary>
    public class Event
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        public EventType Type { get; set; }

        public DateTime DateTime { get; set; }

        /// <summary>Uživatel, který událost vyvolal (null, pokud ji vyvolal systém).</summary>
        public User User { get; set; }

        public string Message { get; set; }
    }

    /// <summary>Událost, kterou má administrátor ke shlédnutí.</summary>
    public class WatchedEvent
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        [Required]
        public User User { get; set; }

        [Required]
        public Event Event { get; set; }
    }

    public class EventLogger
    {
        public static void LogMatchNew(int userId, Match m) { log(EventType.MatchNew, userId, describe(m)); }
        public static void LogMatchNew(int userId, UnconfirmedMatch m) { log(EventType.MatchNew, userId, describe(m)); }
        /// <summary>
        /// An empty collection still writes one event, with an empty message, because joining no
        /// items gives an empty string.
        /// </summary>
        public static void LogMatchNew(int userId, IEnumerable<Match> ms) { log(EventType.MatchNew, userId, ms.Select(describe)); }
        public static void LogMatchNew(IEnumerable<Match> ms) { log(EventType.MatchNew, null, ms.Select(describe)); }
        public static void LogMatchNew(IEnumerable<UnconfirmedMatch> ms) { log(EventType.MatchNew, null, ms.Select(describe)); }

        /// <summary>
        /// oldOutcome may be null, as in "Match ID=5 User1 ID=2 User2 ID=3 MatchOutcome ID=7 … (was
        /// MatchOutcome none)".
        /// </summary>
        public static void LogMatchEdit(int userId, Match m, MatchOutcome oldOutcome) { log(EventType.MatchEdit, userId, describe(m) + " (was " + describe(oldOutcome) + ")"); }
        public static void LogMatchEdit(int userId, UnconfirmedMatch m, MatchOutcome oldOutcome) { log(EventType.MatchEdit, userId, describe(m) + " (was " + describe(oldOutcome) + ")"); }

        public static void LogMatchDelete(int userId, Match m) { log(EventType.MatchDelete, userId, describe(m)); }
        public static void LogMatchDelete(int userId, UnconfirmedMatch m) { log(EventType.MatchDelete, userId, describe(m)); }
        public static void LogMatchDelete(int userId, IEnumerable<Match> ms) { log(EventType.MatchDelete, userId, ms.Select(describe)); }
        public static void LogMatchDelete(int userId, IEnumerable<UnconfirmedMatch> ms) { log(EventType.MatchDelete, userId, ms.Select(describe)); }
        public static void LogMatchDelete(IEnumerable<Match> ms) { log(EventType.MatchDelete, null, ms.Select(describe)); }
        public static void LogMatchDelete(IEnumerable<UnconfirmedMatch> ms) { log(EventType.MatchDelete, null, ms.Select(describe)); }

        public static void LogMatchConfirm(int userId, Match m) { log(EventType.MatchConfirm, userId, describe(m)); }
        public static void LogMatchConfirm(int userId, IEnumerable<Match> ms) { log(EventType.MatchConfirm, userId, ms.Select(describe)); }

        public static void LogMatchConflict(int userId, UnconfirmedMatch m, MatchOutcome conflicting) { log(EventType.MatchConflict, userId, describe(m) + " (conflicts with " + describe(conflicting) + ")"); }
        /// <summary>
        /// Each pair holds the unconfirmed match and the outcome it conflicts with; all pairs
        /// become one event with no user.
        /// </summary>
        public static void LogMatchConflict(IEnumerable<Two<UnconfirmedMatch, MatchOutcome>> ms) { log(EventType.MatchConflict, null, ms.Select(t => describe(t.First) + " (conflicts with " + describe(t.Second) + ")")); }

        /// <summary>
        /// Logged with no user although it concerns one; the text records user.AccountActive as it
        /// is at the call, together with the round's ID.
        /// </summary>
        public static void LogAccountActiveStateAppLrd(User user, LeagueRound lr)
        {
            log(EventType.AccountActiveState, null, String.Format("User ID={0} AccountActive={1} at drawing of LeagueRound ID={2}", user.ID, user.AccountActive, lr.ID));
        }

        public static void LogEnrolledNew(int userId, Enrolled e) { log(EventType.EnrolledNew, userId, describe(e)); }
        /// <summary>
        /// The old surname and name are appended after the new description in parentheses.
        /// </summary>
        public static void LogEnrolledEdit(int userId, Enrolled e, string oldSurname, string oldName) { log(EventType.EnrolledEdit, userId, describe(e) + String.Format(" (was {0} {1})", oldSurname, oldName)); }
        public static void LogEnrolledDelete(int userId, Enrolled e) { log(EventType.EnrolledDelete, userId, describe(e)); }
        public static void LogEnrolledConfirm(int userId, Enrolled e) { log(EventType.EnrolledConfirm, userId, describe(e)); }
        public static void LogEnrolledConfirm(int userId, IEnumerable<Enrolled> es) { log(EventType.EnrolledConfirm, userId, es.Select(describe)); }

        public static void LogVoteNew(int userId, Vote v) { log(EventType.VoteNew, userId, describe(v)); }
        public static void LogVoteEdit(int userId, Vote v, Vote oldVote) { log(EventType.VoteEdit, userId, describe(v) + " (was " + describe(oldVote) + ")"); }
        public static void LogVoteDelete(int userId, Vote v) { log(EventType.VoteDelete, userId, describe(v)); }

        /// <summary>
        /// Reads m.User1, m.User2 and m.MatchOutcome, so both users must be loaded on m before
        /// logging; only the outcome may be null.
        /// </summary>
        private static string describe(Match m) { return String.Format("Match ID={0} User1 ID={1} User2 ID={2} {3}", m.ID, m.User1.ID, m.User2.ID, describe(m.MatchOutcome)); }
        private static string describe(UnconfirmedMatch m) { return String.Format("UnconfirmedMatch ID={0} Player ID={1} Opponent ID={2} {3}", m.ID, m.Player.ID, m.Opponent.ID, describe(m.MatchOutcome)); }
        private static string describe(MatchOutcome o) { return o == null ? "MatchOutcome none" : String.Format("MatchOutcome ID={0} {1}", o.ID, o.Outcome); }
        /// <summary>
        /// Enrolled.User may be null and is then written as "none", but Enrollment must be set.
        /// </summary>
        private static string describe(Enrolled e) { return String.Format("Enrolled ID={0} Enrollment ID={1} User ID={2} {3} {4} Confirmed={5}", e.ID, e.Enrollment.ID, e.User == null ? "none" : e.User.ID.ToString(), e.Surname, e.Name, e.Confirmed); }
        /// <summary>
        /// SelectedOption and User must be loaded on the vote.
        /// </summary>
        private static string describe(Vote v) { return String.Format("Vote ID={0} VoteOption ID={1} User ID={2} Text={3}", v.ID, v.SelectedOption.ID, v.User.ID, v.Text); }

        private static void log(EventType type, int? userId, IEnumerable<string> messages)
        {
            // Several descriptions become one message, for example "Match ID=1 …; Match ID=2 …".
            log(type, userId, String.Join("; ", messages));
        }

        /// <summary>Zapíše událost a pro každého administrátora záznam, že ji má ke shlédnutí.</summary>
        private static void log(EventType type, int? userId, string message)
        {
            using (StandardDbContext dbContext = new StandardDbContext())
            {
                Event e = new Event { Type = type, DateTime = DateTime.Now, Message = message };
                if (userId.HasValue)
                {
                    // Find gives null for an unknown ID, and the event is then stored with no
                    // user.
                    e.User = dbContext.Users.Find(userId.Value);
                }
                dbContext.Events.Add(e);
                // Every user is loaded and filtered in memory because Roles.IsUserInRole cannot be
                // translated into a query; one WatchedEvent is added per administrator, including
                // the acting user when they are one.
                foreach (User admin in dbContext.Users.ToList().Where(u => Roles.IsUserInRole(u.Login, "Administrator")))
                {
                    dbContext.WatchedEvents.Add(new WatchedEvent { User = admin, Event = e });
                }
                // One SaveChanges stores the event and all of its watch rows together.
                dbContext.SaveChanges();
            }
        }
    }
}
