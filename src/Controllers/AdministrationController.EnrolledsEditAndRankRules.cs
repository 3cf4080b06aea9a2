/*
 * Administration actions that edit, delete and confirm participants of an enrollment, and that
 * edit a league season's two ordered lists of rank-point rules. Each action finds its entity by
 * id, loads related references explicitly with dbContext.Entry(...).Reference(...).Load(), and
 * redirects to LSRT if the lookup finds nothing. Participant actions return to ManageEnrolleds for
 * the owning enrollment, and each saved change is reported to EventLogger after SaveChanges. The
 * rank-rule page is a single form with several submit buttons that MultipleButton routes to
 * separate POST actions. The insert actions change only the posted model and re-render the view;
 * only the EditRankRules POST writes the lists to the season.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Data.Entity;
using CyteTor.VALROVAN.LORRILIA.Models;
using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using WebMatrix.WebData;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    public partial class AdministrationController : Controller
    {
        /// <summary>
        /// GET form for renaming a participant that has no linked user, loading enough related data
        /// for the view to show which league round or tournament the enrollment belongs to.
        /// </summary>
        public ActionResult EnrolledEditAnonymous(int id)
        {
            var enrolled = dbContext.Enrolleds.Find(id);

            if (enrolled == null)
            {
                return RedirectToAction("LSRT");
            }

            // Loading the reference first means the null test below reflects the stored link
            // rather than a property that was never loaded.
            dbContext.Entry(enrolled).Reference(c => c.User).Load();

            if (enrolled.User != null)
            {
                // Can only edit anonymous participants.
                return RedirectToAction("LSRT");
            }

            var model = new AddEnrolledAnonymousModel();

            dbContext.Entry(enrolled).Reference(c => c.Enrollment).Load();
            dbContext.Entry(enrolled.Enrollment).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(enrolled.Enrollment).Reference(c => c.Tournament).Load();

            // A league round takes precedence, so if an enrollment has both a round and a
            // tournament, the tournament is ignored. Season and league are loaded so
            // LeagueRoundOrTournament can reach them.
            if (enrolled.Enrollment.LeagueRound != null)
            {
                dbContext.Entry(enrolled.Enrollment.LeagueRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(enrolled.Enrollment.LeagueRound.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(enrolled.Enrollment.LeagueRound);
            }
            else if (enrolled.Enrollment.Tournament != null)
            {
                dbContext.Entry(enrolled.Enrollment.Tournament).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(enrolled.Enrollment.Tournament.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(enrolled.Enrollment.Tournament);
            }
            else
            {
                // Enrollment unrelated to LSRT?
                return RedirectToAction("LSRT", "Administration");
            }

            model.Enrollment = enrolled.Enrollment;
            // EnrollmentID holds the participant's own ID, not the enrollment's; the POST action
            // finds the participant by this value.
            model.EnrollmentID = enrolled.ID;

            model.Surname = enrolled.Surname;
            model.Name = enrolled.Name;

            return View(model);
        }

        /// <summary>
        /// Repeats every lookup and check from the GET action, because the posted ID may refer to
        /// any participant. LROT is rebuilt from the database so it is available if the view is
        /// shown again.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnrolledEditAnonymous(AddEnrolledAnonymousModel model)
        {
            var en = dbContext.Enrolleds.Find(model.EnrollmentID);

            if (en == null)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(en).Reference(c => c.User).Load();

            if (en.User != null)
            {
                // Can only edit anonymous participants.
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(en).Reference(c => c.Enrollment).Load();
            dbContext.Entry(en.Enrollment).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(en.Enrollment).Reference(c => c.Tournament).Load();

            if (en.Enrollment.LeagueRound != null)
            {
                dbContext.Entry(en.Enrollment.LeagueRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.Enrollment.LeagueRound.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.Enrollment.LeagueRound);
            }
            else if (en.Enrollment.Tournament != null)
            {
                dbContext.Entry(en.Enrollment.Tournament).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.Enrollment.Tournament.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.Enrollment.Tournament);
            }
            else
            {
                // Enrollment unrelated to LSRT?
                return RedirectToAction("LSRT", "Administration");
            }

            if (ModelState.IsValid)
            {
                // The duplicate search only runs when at least one name part differs. For example,
                // posting the unchanged names redirects at once without saving or logging
                // anything.
                if (model.Surname != en.Surname || model.Name != en.Name)
                {
                    // Check if the participant isn't duplicated.
                    Enrolled ten = dbContext.Enrolleds.Where(
                        c =>
                        c.Enrollment.ID == en.Enrollment.ID &&
                        c.User == null &&
                        c.Name == model.Name &&
                        c.Surname == model.Surname &&
                        c.ID != en.ID
                    ).FirstOrDefault();

                    // A duplicate is another anonymous participant in the same enrollment with
                    // exactly the same surname and name. Registered participants and this row
                    // itself are excluded. The error is form-level, and the method falls through
                    // to show the view again.
                    if (ten != null)
                    {
                        // Duplicated participant.
                            ModelState.AddModelError(string.Empty, string.Format(LocStrRes.AdministrationEnrolledAddAnonymousDuplicateAnonymousFormat, model.Surname, model.Name));
                    }
                    else
                    {
                        // The old values are captured before assignment so the log entry can
                        // record both the previous and the new names.
                        bool edited = (en.Surname != model.Surname || en.Name != model.Name);
                        string surname = en.Surname;
                        string name = en.Name;

                        en.Surname = model.Surname;
                        en.Name = model.Name;

                        dbContext.SaveChanges();

                        if (edited)
                        {
                            EventLogger.LogEnrolledEdit(WebSecurity.CurrentUserId, en, surname, name);
                        }

                        // On success, returns to the participant list of the enrollment the
                        // participant belongs to.
                        return RedirectToAction("ManageEnrolleds", "Administration", new { id = en.Enrollment.ID });
                    }
                }
                else
                {
                    // No change in the name.
                    return RedirectToAction("ManageEnrolleds", "Administration", new { id = en.Enrollment.ID });
                }
            }

            // Reached when model validation fails or a duplicate is found. The enrollment and the
            // participant ID are restored before the form is shown again.
            model.Enrollment = en.Enrollment;
            model.EnrollmentID = en.ID;

            return View(model);
        }

        /// <summary>
        /// Removes a participant of either kind and logs the removal with a snapshot taken
        /// beforehand.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnrolledDelete(int id)
        {
            var enrolled = dbContext.Enrolleds.Find(id);

            if (enrolled == null)
            {
                return RedirectToAction("LSRT");
            }

            // Both references are loaded so the snapshot below holds the enrollment and user, not
            // unloaded references.
            dbContext.Entry(enrolled).Reference(c => c.Enrollment).Load();
            dbContext.Entry(enrolled).Reference(c => c.User).Load();

            // The copy keeps the participant's values available to the logger and the redirect
            // after the tracked entity has been removed and saved.
            var eCopy = new Enrolled {
                ID = enrolled.ID,
                User = enrolled.User,
                Confirmed = enrolled.Confirmed,
                Surname = enrolled.Surname,
                Name = enrolled.Name,
                Enrollment = enrolled.Enrollment,
                Date = enrolled.Date
            };

            dbContext.Enrolleds.Remove(enrolled);
            dbContext.SaveChanges();

            EventLogger.LogEnrolledDelete(WebSecurity.CurrentUserId, eCopy);

            // The redirect takes the enrollment ID from the copy, whose Enrollment was captured
            // before removal.
            return RedirectToAction("ManageEnrolleds", "Administration", new { id = eCopy.Enrollment.ID});
        }

        /// <summary>
        /// Confirming is idempotent: an already confirmed participant causes no save and no log
        /// entry, but the method still redirects.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnrolledConfirm(int id)
        {
            var enrolled = dbContext.Enrolleds.Find(id);

            if (enrolled == null)
            {
                return RedirectToAction("LSRT");
            }

            // References are loaded before the change so the logger receives a participant whose
            // enrollment and user are filled in.
            dbContext.Entry(enrolled).Reference(c => c.Enrollment).Load();
            dbContext.Entry(enrolled).Reference(c => c.User).Load();

            if (!enrolled.Confirmed)
            {
                enrolled.Confirmed = true;

                dbContext.SaveChanges();

                EventLogger.LogEnrolledConfirm(WebSecurity.CurrentUserId, enrolled);
            }

            return RedirectToAction("ManageEnrolleds", "Administration", new { id = enrolled.Enrollment.ID });
        }

        /// <summary>
        /// Here id is an Enrollment ID. Every unconfirmed participant of that enrollment is
        /// confirmed in one save.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnrolledConfirmAllUnconfirmed(int id)
        {
            var en = dbContext.Enrollments.Find(id);

            if (en == null)
            {
                return RedirectToAction("LSRT");
            }

            // If no participant is unconfirmed, the list is empty, so nothing is saved or logged.
            List<Enrolled> enrolleds = dbContext.Enrolleds.Where(e => e.Enrollment.ID == en.ID && !e.Confirmed).ToList();

            if (enrolleds.Count > 0)
            {
                foreach (Enrolled en_i in enrolleds)
                {
                    // References are loaded for each participant so the logger gets them filled
                    // in, the same as in EnrolledConfirm.
                    dbContext.Entry(en_i).Reference(c => c.Enrollment).Load();
                    dbContext.Entry(en_i).Reference(c => c.User).Load();
                    en_i.Confirmed = true;
                }
                // A single SaveChanges covers the whole batch, followed by one log call with the
                // full list.
                dbContext.SaveChanges();
                EventLogger.LogEnrolledConfirm(WebSecurity.CurrentUserId, enrolleds);
            }

            return RedirectToAction("ManageEnrolleds", "Administration", new { id = en.ID });
        }

        /// <summary>
        /// GET editor for the season's league and tournament rank-point rule lists. It also
        /// prepares the type, value and insert-position fields used to add a rule to either list.
        /// </summary>
        public ActionResult EditRankRules(int id)
        {
            LeagueSeason ls = dbContext.LeagueSeasons.Find(id);

            if (ls == null)
            {
                return RedirectToAction("LSRT");
            }

            EditRankRulesModel model = new EditRankRulesModel();

            model.LeagueSeasonID = ls.ID;

            dbContext.Entry(ls).Reference(c => c.League).Load();

            model.LeagueSeason = ls;
            model.RankPointsForLeagueRules = ls.RankPointsForLeagueRules;
            model.RankPointsForTournamentsRules = ls.RankPointsForTournamentsRules;

            var ruleTypes = new List<SelectListItem>();

            // One option per enum member. The option value is the member's numeric byte value as a
            // string, which the insert actions cast back to the enum.
            foreach (LeagueRankPointsRuleType r in Enum.GetValues(typeof(LeagueRankPointsRuleType)))
            {
                ruleTypes.Add(new SelectListItem() {
                    Text = LeagueRankPointsRuleTools.GetLocalizedName(r),
                    Value = ((byte)r).ToString()
                });
            }

            model.RplAddSel = new SelectList(ruleTypes, "Value", "Text");
            // The value field for a new league rule starts with the default for UseLastOnly.
            model.RplAddValue = LeagueRankPointsRuleTools.GetDefaultValue(LeagueRankPointsRuleType.UseLastOnly);

            // A null list counts as zero rules.
            int rplcount = (model.RankPointsForLeagueRules != null) ? model.RankPointsForLeagueRules.Count : 0;

            var rplPositions = new List<SelectListItem>();

            // Positions run from 0 to the count inclusive, so there is one more option than there
            // are rules. With 2 rules the options read 1, 2, 3 with values 0, 1, 2, and the
            // preselected value 2 appends at the end.
            for (int i = 0; i <= rplcount; i++)
            {
                rplPositions.Add(new SelectListItem() {
                    Text = (i + 1).ToString(),
                    Value = i.ToString()
                });
            }

            model.RplAddAt = rplcount;
            model.RplAddAtSel = new SelectList(rplPositions, "Value", "Text", model.RplAddAt);

            // The same rule-type options are reused for the tournament list, which gets its own
            // value, positions and default.
            model.RptAddSel = new SelectList(ruleTypes, "Value", "Text");
            model.RptAddValue = LeagueRankPointsRuleTools.GetDefaultValue(LeagueRankPointsRuleType.UseLastOnly);

            int rptcount = (model.RankPointsForTournamentsRules != null) ? model.RankPointsForTournamentsRules.Count : 0;

            var rptPositions = new List<SelectListItem>();
            for (int i = 0; i <= rptcount; i++)
            {
                rptPositions.Add(new SelectListItem()
                {
                    Text = (i + 1).ToString(),
                    Value = i.ToString()
                });
            }

            model.RptAddAt = rptcount;
            model.RptAddAtSel = new SelectList(rptPositions, "Value", "Text", model.RptAddAt);

            return View(model);
        }

        /// <summary>
        /// MultipleButton with argument EditRankRules picks this action from the form's POST
        /// actions; it is the only one that saves the lists.
        /// </summary>
        [MultipleButton(Name = "action", Argument = "EditRankRules")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditRankRules(EditRankRulesModel model)
        {
            LeagueSeason ls = dbContext.LeagueSeasons.Find(model.LeagueSeasonID);

            if (ls == null)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(ls).Reference(c => c.League).Load();
            dbContext.Entry(ls).Reference(c => c.LRDSettings).Load();

            model.LeagueSeason = ls;

            if (ModelState.IsValid)
            {
                // An empty posted list is stored as null, so "no rules" is stored the same way
                // whether the list arrived null or empty.
                if (model.RankPointsForLeagueRules == null || model.RankPointsForLeagueRules.Count == 0)
                {
                    ls.RankPointsForLeagueRules = null;
                }
                else
                {
                    ls.RankPointsForLeagueRules = model.RankPointsForLeagueRules;
                }

                if (model.RankPointsForTournamentsRules == null || model.RankPointsForTournamentsRules.Count == 0)
                {
                    ls.RankPointsForTournamentsRules = null;
                }
                else
                {
                    ls.RankPointsForTournamentsRules = model.RankPointsForTournamentsRules;
                }

                // Marks the whole season as modified so all of its properties are written on save.
                dbContext.Entry(ls).State = EntityState.Modified;
                dbContext.SaveChanges();

                return RedirectToAction("LSRT");
            }
            else
            {
                // The select lists are rebuilt before the form is shown again with its validation
                // errors.
                fillSelLists(model);
                return View(model);
            }
        }

        /// <summary>
        /// Inserts a new league rule into the posted list and shows the form again. Nothing is
        /// saved; the list only persists when the EditRankRules button is pressed later.
        /// </summary>
        [MultipleButton(Name = "action", Argument = "EditRankRulesInsertRpl")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditRankRulesInsertRpl(EditRankRulesModel model)
        {
            // When there are no rules yet, the chosen position is ignored and the new rule becomes
            // the only entry.
            if (model.RankPointsForLeagueRules == null || model.RankPointsForLeagueRules.Count == 0)
            {
                model.RankPointsForLeagueRules = new List<LeagueRankPointsRule>();
                model.RankPointsForLeagueRules.Add(new LeagueRankPointsRule() { Type = (LeagueRankPointsRuleType)model.RplAdd, Value = model.RplAddValue, ApplyIfAtLeast = 1 });
            }
            else
            {
                // The position is clamped: a negative value inserts at the front, and a value at
                // or past the count appends. With 3 rules, position 5 appends at index 3, and
                // position 1 inserts before the second rule. New rules always start with
                // ApplyIfAtLeast set to 1.
                int index = model.RplAddAt;

                if (index < 0)
                {
                    index = 0;
                }

                if (index >= model.RankPointsForLeagueRules.Count)
                {
                    model.RankPointsForLeagueRules.Add(new LeagueRankPointsRule() { Type = (LeagueRankPointsRuleType)model.RplAdd, Value = model.RplAddValue, ApplyIfAtLeast = 1 });
                }
                else
                {
                    model.RankPointsForLeagueRules.Insert(index, new LeagueRankPointsRule() { Type = (LeagueRankPointsRuleType)model.RplAdd, Value = model.RplAddValue, ApplyIfAtLeast = 1 });
                }
            }

            // The season is looked up after the list is changed; if it is missing, the redirect
            // discards the change.
            LeagueSeason ls = dbContext.LeagueSeasons.Find(model.LeagueSeasonID);

            if (ls == null)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(ls).Reference(c => c.League).Load();

            model.LeagueSeason = ls;

            // The insert position is reset to the end of the list, which now has one more rule,
            // ready for the next insertion.
            model.RplAddAt = model.RankPointsForLeagueRules.Count;

            // Clearing ModelState makes the view's HTML helpers render from the changed model.
            // Otherwise they would show the posted values, which are shifted by one after an
            // insert in the middle of the list.
            ModelState.Clear();

            fillSelLists(model);
            return View("EditRankRules", model);
        }

        /// <summary>
        /// Same as EditRankRulesInsertRpl, but for the tournament rule list, using the Rpt type,
        /// value and position fields.
        /// </summary>
        [MultipleButton(Name = "action", Argument = "EditRankRulesInsertRpt")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditRankRulesInsertRpt(EditRankRulesModel model)
        {
            if (model.RankPointsForTournamentsRules == null || model.RankPointsForTournamentsRules.Count == 0)
            {
                model.RankPointsForTournamentsRules = new List<LeagueRankPointsRule>();
                model.RankPointsForTournamentsRules.Add(new LeagueRankPointsRule() { Type = (LeagueRankPointsRuleType)model.RptAdd, Value = model.RptAddValue, ApplyIfAtLeast = 1 });
            }
            else
            {
                // Same clamping as for the league list: a negative position goes to the front, and
                // a position at or past the count appends.
                int index = model.RptAddAt;

                if (index < 0)
                {
                    index = 0;
                }

                if (index >= model.RankPointsForTournamentsRules.Count)
                {
                    model.RankPointsForTournamentsRules.Add(new LeagueRankPointsRule() { Type = (LeagueRankPointsRuleType)model.RptAdd, Value = model.RptAddValue, ApplyIfAtLeast = 1 });
                }
                else
                {
                    model.RankPointsForTournamentsRules.Insert(index, new LeagueRankPointsRule() { Type = (LeagueRankPointsRuleType)model.RptAdd, Value = model.RptAddValue, ApplyIfAtLeast = 1 });
                }
            }

            LeagueSeason ls = dbContext.LeagueSeasons.Find(model.LeagueSeasonID);

            if (ls == null)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(ls).Reference(c => c.League).Load();

            model.LeagueSeason = ls;

            // The insert position again points past the last tournament rule.
            model.RptAddAt = model.RankPointsForTournamentsRules.Count;

            // Cleared for the same reason as in the league insert, so the shifted list renders
            // from the model.
            ModelState.Clear();

            fillSelLists(model);
            return View("EditRankRules", model);
        }
    }
}
