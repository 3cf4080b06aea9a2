/*
 * Administrator-only pages for running a league. They cover the current rounds with their groups
 * and match states, bulk marking and confirming of matches, drawing the first and the next round,
 * and editing a round's groups while its Drawn flag is false. Every action uses the one
 * StandardDbContext field and gives the real work to a LeagueRoundDrawing built on that same
 * context. Related entities are loaded explicitly with Entry(...).Reference(...).Load() before
 * their properties are read. FirstRound and DrawNextRound create the groups of a round that is not
 * yet Drawn and then redirect to EditDrawing, where groups can be appended or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Models;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    [InitializeSimpleMembership]
    [Authorize(Roles = "Administrator", Order = 1)]
    public partial class AdministrationController : Controller
    {
        /// <summary>
        /// One context per controller instance is shared by every action and by each
        /// LeagueRoundDrawing made here, so entities loaded in an action can be handed to it;
        /// Dispose releases it.
        /// </summary>
        private StandardDbContext dbContext = new StandardDbContext();

        public ActionResult Index()
        {
            // One drawing helper serves all rounds on the page and reads through the same context.
            LeagueRoundDrawing lrd = new LeagueRoundDrawing(dbContext);
            ActualLeagueRoundManagementModel model = new ActualLeagueRoundManagementModel();
            model.ALRModel = new List<ALRModel>();

            // The actual rounds are read into a list before the loop, so the queries inside the
            // loop do not run while this one is still being read.
            foreach (ActualLeagueRound alr in dbContext.ActualLeagueRounds.ToList())
            {
                dbContext.Entry(alr).Reference(c => c.LeagueRound).Load();
                LeagueRound lr = alr.LeagueRound;
                // Season and league are loaded along the chain because lr.LeagueSeason.ID is used
                // below and the model carries the round with them.
                dbContext.Entry(lr).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(lr.LeagueSeason).Reference(c => c.League).Load();

                ALRModel item = new ALRModel();
                item.LeagueRound = lr;
                item.GroupInfos = new List<ActualRoundGroupInfo>();
                item.MarkAs = new List<MatchOutcome>();
                foreach (LeagueGroup lg in dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == lr.ID).OrderBy(g => g.Sequence).ToList())
                {
                    dbContext.Entry(lg).Reference(c => c.MatchPointsSystem).Load();
                    item.GroupInfos.Add(new ActualRoundGroupInfo() { LeagueGroup = lg, Info = lrd.GetMatchesInfo(lg) });
                }
                // The mark-as choices come from the first group's points system only; a round
                // without groups keeps the empty list set above.
                if (item.GroupInfos.Count > 0)
                {
                    MatchPointsSystem mps = item.GroupInfos[0].LeagueGroup.MatchPointsSystem;
                    dbContext.Entry(mps).Reference(c => c.MatchSystem).Load();
                    // Keeps the outcomes of that match system whose OppositeOutcome is the outcome
                    // itself, that is, outcomes that read the same from either player's side.
                    item.MarkAs = dbContext.MatchOutcomes.Where(o => o.MatchSystem.ID == mps.MatchSystem.ID && o.OppositeOutcome.ID == o.ID).ToList();
                }
                item.MatchesInfo = lrd.GetMatchesInfo(lr);
                // The next round is the one of the same season whose Sequence is one higher; it is
                // null for the season's last round.
                item.NextLeagueRound = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == lr.LeagueSeason.ID && c.Sequence == lr.Sequence + 1);
                model.ALRModel.Add(item);
            }

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult MarkAllUnknownMatchesAs(int id, int outcomeId)
        {
            // Both IDs come from the posted form; if either is unknown, nothing is marked and the
            // action only redirects.
            LeagueRound lr = dbContext.LeagueRounds.Find(id);
            MatchOutcome mo = dbContext.MatchOutcomes.Find(outcomeId);
            if (lr != null && mo != null)
            {
                // The outcome's match system and opposite outcome are loaded so that they are
                // filled when MarkAllUnknownMatchesAs receives it.
                dbContext.Entry(mo).Reference(c => c.MatchSystem).Load();
                dbContext.Entry(mo).Reference(c => c.OppositeOutcome).Load();
                new LeagueRoundDrawing(dbContext).MarkAllUnknownMatchesAs(lr, mo);
            }
            return RedirectToAction("Index");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ConfirmAllUnconfirmedMatches(int id)
        {
            LeagueRound lr = dbContext.LeagueRounds.Find(id);
            if (lr != null)
            {
                new LeagueRoundDrawing(dbContext).ConfirmAllUnconfirmedMatches(lr);
            }
            return RedirectToAction("Index");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DrawNextRound(int id)
        {
            // Only a round that is currently actual can be advanced; id is the LeagueRound ID, not
            // the ActualLeagueRound's.
            ActualLeagueRound alr = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.ID == id);
            if (alr == null)
            {
                return RedirectToAction("Index");
            }
            dbContext.Entry(alr).Reference(c => c.LeagueRound).Load();
            LeagueRound lr = alr.LeagueRound;
            dbContext.Entry(lr).Reference(c => c.LeagueSeason).Load();
            LeagueRound next = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == lr.LeagueSeason.ID && c.Sequence == lr.Sequence + 1);
            // Refuses when there is no next round, the current round is not yet Drawn, or the next
            // one is already Drawn, so an already drawn next round is not drawn again.
            if (next == null || !lr.Drawn || next.Drawn)
            {
                return RedirectToAction("Index");
            }
            dbContext.Entry(next).Reference(c => c.LeagueSeason).Load();

            // The actual-round pointer moves to the next round before drawing, and the single
            // SaveChanges after DrawNewRound stores that move together with any change
            // DrawNewRound leaves unsaved on the shared context.
            alr.LeagueRound = next;
            new LeagueRoundDrawing(dbContext).DrawNewRound(lr, next, drawingSettings(lr.LeagueSeason), false);
            dbContext.SaveChanges();

            // Continues to EditDrawing of the new round, whose groups can still be changed while
            // it is not Drawn.
            return RedirectToAction("EditDrawing", new { id = next.ID });
        }

        public ActionResult LSRT()
        {
            // Built once and shared by every season model instead of being queried per season.
            HashSet<int> actualRoundIDs = new HashSet<int>(dbContext.ActualLeagueRounds.Select(c => c.LeagueRound.ID));
            List<AllRoundsAndTournamentsForLeagueModel> model = new List<AllRoundsAndTournamentsForLeagueModel>();

            foreach (League l in dbContext.Leagues.OrderBy(c => c.Name).ToList())
            {
                AllRoundsAndTournamentsForLeagueModel lm = new AllRoundsAndTournamentsForLeagueModel() { League = l, AllRoundsLSModels = new List<AllRoundsAndTournamentsLSModel>() };
                foreach (LeagueSeason ls in dbContext.LeagueSeasons.Where(c => c.League.ID == l.ID).OrderBy(c => c.Sequence).ToList())
                {
                    dbContext.Entry(ls).Reference(c => c.LRDSettings).Load();
                    List<LeagueRoundOrTournament> lrots = new List<LeagueRoundOrTournament>();
                    foreach (LeagueRound lr in dbContext.LeagueRounds.Where(c => c.LeagueSeason.ID == ls.ID).ToList())
                    {
                        lrots.Add(new LeagueRoundOrTournament(lr));
                    }
                    foreach (Tournament t in dbContext.Tournaments.Where(c => c.LeagueSeason.ID == ls.ID).ToList())
                    {
                        lrots.Add(new LeagueRoundOrTournament(t));
                    }
                    // One comparer orders the season's rounds and tournaments together in a single
                    // list.
                    lrots.Sort(new LeagueRoundOrTournamentByDatesAndSequenceComparer());
                    lm.AllRoundsLSModels.Add(new AllRoundsAndTournamentsLSModel() { LeagueSeason = ls, ActualRoundIDs = actualRoundIDs, LeagueRoundOrTournaments = lrots });
                }
                model.Add(lm);
            }

            List<Enrollment> enrollments = dbContext.Enrollments.ToList();
            foreach (Enrollment e in enrollments)
            {
                // Each enrollment gets both references loaded, because it may belong to a league
                // round or to a tournament.
                dbContext.Entry(e).Reference(c => c.LeagueRound).Load();
                dbContext.Entry(e).Reference(c => c.Tournament).Load();
            }
            ViewBag.Enrollments = enrollments;
            // IDs of rounds that have at least one group; the set collapses the repeats that come
            // from rounds with several groups.
            ViewBag.RoundsWithGroups = new HashSet<int>(dbContext.LeagueGroups.Select(g => g.LeagueRound.ID));

            return View(model);
        }

        public ActionResult FirstRound(int code)
        {
            // code is the LeagueSeason ID, and the first round is the season's round with Sequence
            // 1; both must exist for the page to show.
            LeagueSeason ls = dbContext.LeagueSeasons.Find(code);
            LeagueRound lr = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == code && c.Sequence == 1);
            if (ls == null || lr == null)
            {
                return RedirectToAction("LSRT");
            }
            dbContext.Entry(ls).Reference(c => c.League).Load();
            dbContext.Entry(ls).Reference(c => c.LRDSettings).Load();

            DrawFirstRoundModel model = new DrawFirstRoundModel();
            model.LeagueSeason = ls;
            model.FirstRound = lr;
            // True when at least one user has entered the first round.
            model.HasPlayers = dbContext.UsersEnteringLeagueRounds.Any(c => c.LeagueRound.ID == lr.ID);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [ActionName("FirstRound")]
        public ActionResult FirstRoundDraw(int code)
        {
            LeagueRound lr = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == code && c.Sequence == 1);
            // Drawing is refused when there is no first round, when it is already Drawn, or when
            // it already has groups, so posting the form a second time does not draw over an
            // existing drawing.
            if (lr == null || lr.Drawn || dbContext.LeagueGroups.Any(c => c.LeagueRound.ID == lr.ID))
            {
                return RedirectToAction("LSRT");
            }
            dbContext.Entry(lr).Reference(c => c.LeagueSeason).Load();
            dbContext.Entry(lr.LeagueSeason).Reference(c => c.LRDSettings).Load();
            // Without drawing settings the season cannot be drawn, so the user goes back to the
            // FirstRound page.
            if (lr.LeagueSeason.LRDSettings == null)
            {
                return RedirectToAction("FirstRound", new { code });
            }

            // This action calls no SaveChanges itself; the drawing is stored only as far as
            // DrawFirstRound saves it.
            new LeagueRoundDrawing(dbContext).DrawFirstRound(lr, drawingSettings(lr.LeagueSeason), false);

            return RedirectToAction("EditDrawing", new { id = lr.ID });
        }

        public ActionResult EditDrawing(int id)
        {
            LeagueRound lr = dbContext.LeagueRounds.Find(id);
            // Only rounds whose Drawn flag is false can be edited here.
            if (lr == null || lr.Drawn)
            {
                return RedirectToAction("LSRT");
            }
            dbContext.Entry(lr).Reference(c => c.LeagueSeason).Load();
            dbContext.Entry(lr.LeagueSeason).Reference(c => c.League).Load();

            EditDrawingModel model = new EditDrawingModel();
            model.LeagueRound = lr;
            model.Drawing = new List<EditDrawingGroupUsersModel>();
            foreach (LeagueGroup lg in dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == lr.ID).OrderBy(g => g.Sequence).ToList())
            {
                dbContext.Entry(lg).Reference(c => c.MatchPointsSystem).Load();
                // The users of each group are listed by surname, then by name.
                model.Drawing.Add(new EditDrawingGroupUsersModel() {
                    Group = lg,
                    Users = dbContext.UsersInGroups.Where(u => u.Group.ID == lg.ID).Select(u => u.User).OrderBy(u => u.Surname).ThenBy(u => u.Name).ToList()
                });
            }
            // The IDs of users who hold a wild card in any group of this round, kept in a set so
            // that each user can be looked up directly.
            model.WildCards = new HashSet<int>(dbContext.WildCards.Where(w => w.UserInGroup.Group.LeagueRound.ID == lr.ID).Select(w => w.UserInGroup.User.ID));

            // Users already placed in any group of the round are left out of the add list; this ID
            // list becomes a Contains filter in the query.
            List<int> inGroups = dbContext.UsersInGroups.Where(u => u.Group.LeagueRound.ID == lr.ID).Select(u => u.User.ID).ToList();
            var users = new List<SelectListItem>();
            // The administrator filter runs after ToList, in memory, because Roles.IsUserInRole
            // cannot be turned into a database query; it costs one role check for each remaining
            // user.
            foreach (User u in dbContext.Users.Where(u => !inGroups.Contains(u.ID)).OrderBy(u => u.Surname).ThenBy(u => u.Name).ToList().Where(u => !Roles.IsUserInRole(u.Login, "Administrator")))
            {
                users.Add(new SelectListItem() {
                    Text = u.Surname + " " + u.Name,
                    Value = u.ID.ToString()
                });
            }
            model.EditDrawingAddUserModel = new EditDrawingAddUserModel() { UserSelectList = new SelectList(users, "Value", "Text") };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditDrawingAddGroup(int id)
        {
            LeagueRound lr = dbContext.LeagueRounds.Find(id);
            if (lr == null || lr.Drawn)
            {
                return RedirectToAction("LSRT");
            }
            dbContext.Entry(lr).Reference(c => c.LeagueSeason).Load();

            // AppendGroup returns the new group's ID, which becomes the anchor of the redirect, so
            // group 34 gives an EditDrawing address ending in #lg-34 and the browser scrolls to
            // it.
            int groupId = new LeagueRoundDrawing(dbContext).AppendGroup(lr, drawingSettings(lr.LeagueSeason));

            return new RedirectResult(Url.Action("EditDrawing", new { id }) + "#lg-" + groupId);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditDrawingDeleteGroup(int id)
        {
            LeagueGroup lg = dbContext.LeagueGroups.Find(id);
            if (lg == null)
            {
                return RedirectToAction("LSRT");
            }
            // The round is read before the deletion, so the redirect still knows which round to
            // show.
            dbContext.Entry(lg).Reference(c => c.LeagueRound).Load();
            LeagueRound lr = lg.LeagueRound;
            if (lr.Drawn)
            {
                return RedirectToAction("LSRT");
            }
            dbContext.Entry(lr).Reference(c => c.LeagueSeason).Load();

            // The returned group ID serves only as the scroll anchor on EditDrawing.
            int groupId = new LeagueRoundDrawing(dbContext).DeleteGroup(lg, drawingSettings(lr.LeagueSeason));

            return new RedirectResult(Url.Action("EditDrawing", new { id = lr.ID }) + "#lg-" + groupId);
        }

        /// <summary>
        /// Loads the season's LRDSettings, lets LRDSettingsLoader fill in their parts and wraps
        /// them for LeagueRoundDrawing; each call reads them anew.
        /// </summary>
        private LeagueRoundDrawingSettings drawingSettings(LeagueSeason ls)
        {
            dbContext.Entry(ls).Reference(c => c.LRDSettings).Load();
            LRDSettingsLoader.LoadLRDSettings(ls.LRDSettings, dbContext);
            return new LeagueRoundDrawingSettings(ls.LRDSettings);
        }

        private void fillSelLists(EditRankRulesModel model)
        {
            var ruleTypes = new List<SelectListItem>();

            // Each rule type becomes an entry valued by its byte code, and that code is what the
            // form posts back.
            foreach (LeagueRankPointsRuleType r in Enum.GetValues(typeof(LeagueRankPointsRuleType)))
            {
                ruleTypes.Add(new SelectListItem() {
                    Text = LeagueRankPointsRuleTools.GetLocalizedName(r),
                    Value = ((byte)r).ToString()
                });
            }

            model.RplAddSel = new SelectList(ruleTypes, "Value", "Text", model.RplAdd);
            model.RptAddSel = new SelectList(ruleTypes, "Value", "Text", model.RptAdd);
            model.RplAddAtSel = positionsSelList(model.RankPointsForLeagueRules, model.RplAddAt);
            model.RptAddAtSel = positionsSelList(model.RankPointsForTournamentsRules, model.RptAddAt);
        }

        private SelectList positionsSelList(List<LeagueRankPointsRule> rules, int selected)
        {
            // A null rule list counts as empty. Positions run from 0 to count, one more than there
            // are rules, so that a new rule can go after the last one. The shown numbers are
            // 1-based: with 2 rules the items are 1→0, 2→1 and 3→2.
            int count = (rules != null) ? rules.Count : 0;
            var positions = new List<SelectListItem>();
            for (int i = 0; i <= count; i++)
            {
                positions.Add(new SelectListItem() {
                    Text = (i + 1).ToString(),
                    Value = i.ToString()
                });
            }
            return new SelectList(positions, "Value", "Text", selected);
        }

        /// <summary>
        /// The shared context is disposed only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                dbContext.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
