/*
 * Administration actions list the entries of one enrollment and add new ones, either linked to a
 * registered user or as a bare surname and name. Every action first finds the Enrollment by id. It
 * then explicitly loads that enrollment's LeagueRound or Tournament, plus that owner's
 * LeagueSeason and League, and wraps the owner in a LeagueRoundOrTournament for the view. When the
 * enrollment is missing or has neither owner, the action redirects to LSRT. Each add action
 * refuses duplicates, saves the new Enrolled row, logs it through EventLogger, and returns to
 * ManageEnrolleds; a rejected post redisplays its form. All database work goes through the
 * dbContext that the rest of the partial class provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using WebMatrix.WebData;

using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Models;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    public partial class AdministrationController : Controller
    {
        //
        // GET: /Administration/ManageEnrolleds/5

        public ActionResult ManageEnrolleds(int id, string sortOrder = null)
        {
            // Find yields null for an unknown id, and that case leads to the LSRT redirect instead
            // of an empty page.
            Enrollment e = dbContext.Enrollments.Find(id);
            if (e == null)
            {
                return RedirectToAction("LSRT", "Administration");
            }
            // Both references are loaded explicitly so the branch below can test which one is set;
            // if both were set, LeagueRound wins because it is checked first.
            dbContext.Entry(e).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(e).Reference(c => c.Tournament).Load();

            EnrollmentDetailModel model = new EnrollmentDetailModel();

            if (e.LeagueRound != null)
            {
                // The season and its league are loaded before the wrapper is built, since the view
                // reads them through LROT.
                dbContext.Entry(e.LeagueRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(e.LeagueRound.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(e.LeagueRound);
            }
            else if (e.Tournament != null)
            {
                dbContext.Entry(e.Tournament).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(e.Tournament.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(e.Tournament);
            }
            else
            {
                return RedirectToAction("LSRT", "Administration");
            }

            model.Enrollment = e;

            // Any value other than "date", including null or an unknown string, becomes "user", so
            // the view always receives one of two known sort keys.
            switch (sortOrder)
            {
                case "date":
                    model.SortOrder = "date";
                    break;
                default:
                    model.SortOrder = "user";
                    break;
            }

            // This is still an unexecuted query, so the ordering chosen below becomes part of the
            // same database query.
            var enrolleds = dbContext.Enrolleds
                                .Where(ee => ee.Enrollment.ID == e.ID);
            switch (model.SortOrder)
            {
                case "date":
                    // Ties break in a fixed order; for example, two entries made at the same
                    // moment appear alphabetically by surname, then name.
                    enrolleds = enrolleds.OrderBy(ee => ee.Date).ThenBy(ee => ee.Surname).ThenBy(ee => ee.Name);
                    break;
                default:
                    enrolleds = enrolleds.OrderBy(ee => ee.Surname).ThenBy(ee => ee.Name).ThenBy(ee => ee.Date);
                    break;
            }
            // ToList runs the query, and then each row's User is loaded one by one; anonymous
            // entries have no user, so their User stays null.
            List<Enrolled> enrolledList = enrolleds.ToList();
            foreach (Enrolled d in enrolledList) { dbContext.Entry(d).Reference(c => c.User).Load(); }

            model.Enrolleds = enrolledList;

            return View(model);
        }

        //
        // GET: /Administration/EnrolledAddPlayer/5

        public ActionResult EnrolledAddPlayer(int id)
        {
            Enrollment en = dbContext.Enrollments.Find(id);
            if (en == null)
            {
                return RedirectToAction("LSRT");
            }

            AddEnrolledPlayerModel model = new AddEnrolledPlayerModel();
            dbContext.Entry(en).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(en).Reference(c => c.Tournament).Load();
            if (en.LeagueRound != null)
            {
                dbContext.Entry(en.LeagueRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.LeagueRound.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.LeagueRound);
            }
            else if (en.Tournament != null)
            {
                dbContext.Entry(en.Tournament).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.Tournament.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.Tournament);
            }
            else
            {
                return RedirectToAction("LSRT", "Administration");
            }

            model.Enrollment = en;
            model.EnrollmentID = en.ID;

            // The drop-down offers only users who are not already in this enrollment and are not
            // in the Administrator role, sorted by surname, then name.
            List<SelectListItem> us = new List<SelectListItem>();
            var users = dbContext.Users
                            .OrderBy(u => u.Surname).ThenBy(u => u.Name);
            // Only entries linked to a user contribute ids, so anonymous entries with the same
            // name never hide a registered user.
            var enrolleds = dbContext.Enrolleds
                                .Where(e => e.Enrollment.ID == en.ID && e.User != null)
                                .Select(e => e.User.ID);
            // The enrolled ids go into a set so each user in the loop is checked in constant time.
            HashSet<int> uids = new HashSet<int>();
            foreach (int id1 in enrolleds) { uids.Add(id1); }
            foreach (var u in users)
            {
                if (!uids.Contains(u.ID))
                {
                    // The role check runs once per remaining user, by login.
                    if (!Roles.IsUserInRole(u.Login, "Administrator"))
                    {
                        us.Add(new SelectListItem()
                        {
                            Value = u.ID.ToString(),
                            Text = u.Surname + ", " + u.Name
                        });
                    }
                }
            }
            // On GET, no item is preselected.
            model.UserSelectList = new SelectList(us, "Value", "Text");

            return View(model);
        }

        //
        // POST: /Administration/EnrolledAddPlayer/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnrolledAddPlayer(AddEnrolledPlayerModel model)
        {
            // Both the enrollment and the user are looked up again from the posted ids; if either
            // no longer exists, the action redirects to LSRT.
            Enrollment en = dbContext.Enrollments.Find(model.EnrollmentID);
            if (en == null)
            {
                return RedirectToAction("LSRT");
            }

            User u = dbContext.Users.Find(model.UserID);
            if (u == null)
            {
                return RedirectToAction("LSRT");
            }

            // LROT is rebuilt from the database so the form can be redisplayed with it if
            // validation fails further down.
            dbContext.Entry(en).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(en).Reference(c => c.Tournament).Load();
            if (en.LeagueRound != null)
            {
                dbContext.Entry(en.LeagueRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.LeagueRound.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.LeagueRound);
            }
            else if (en.Tournament != null)
            {
                dbContext.Entry(en.Tournament).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.Tournament.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.Tournament);
            }
            else
            {
                return RedirectToAction("LSRT", "Administration");
            }

            // If this user is already in the enrollment, the action returns to the list without
            // adding anything and without an error message.
            Enrolled d = dbContext.Enrolleds
                            .FirstOrDefault(c => c.Enrollment.ID == en.ID && c.User != null && c.User.ID == model.UserID);
            if (d != null)
            {
                return RedirectToAction("ManageEnrolleds", "Administration", new { id = en.ID });
            }

            if (ModelState.IsValid)
            {
                d = new Enrolled();
                // Entries added here are confirmed at once and stamped with the server's local
                // time.
                d.Confirmed = true;
                d.Date = DateTime.Now;
                d.Enrollment = en;
                d.User = u;
                // Surname and name are copied onto the entry so that sorting in ManageEnrolleds
                // treats user and anonymous entries alike.
                d.Surname = u.Surname;
                d.Name = u.Name;
                dbContext.Enrolleds.Add(d);
                // The entry is saved first and then logged with the acting administrator's id.
                dbContext.SaveChanges();
                EventLogger.LogEnrolledNew(WebSecurity.CurrentUserId, d);
                return RedirectToAction("ManageEnrolleds", "Administration", new { id = en.ID });
            }

            // Invalid input falls through to here; the model is refilled and the choice list
            // rebuilt exactly as in the GET action.
            model.Enrollment = en;
            model.EnrollmentID = en.ID;

            List<SelectListItem> us = new List<SelectListItem>();
            var users = dbContext.Users
                            .OrderBy(u1 => u1.Surname).ThenBy(u1 => u1.Name);
            var enrolleds = dbContext.Enrolleds
                                .Where(e => e.Enrollment.ID == en.ID && e.User != null)
                                .Select(e => e.User.ID);
            HashSet<int> uids = new HashSet<int>();
            foreach (int id1 in enrolleds) { uids.Add(id1); }
            foreach (var u1 in users)
            {
                if (!uids.Contains(u1.ID))
                {
                    if (!Roles.IsUserInRole(u1.Login, "Administrator"))
                    {
                        us.Add(new SelectListItem()
                        {
                            Value = u1.ID.ToString(),
                            Text = u1.Surname + ", " + u1.Name
                        });
                    }
                }
            }
            // The posted UserID is passed as the selected value, so the redisplayed drop-down
            // keeps the administrator's choice.
            model.UserSelectList = new SelectList(us, "Value", "Text", model.UserID);

            return View(model);
        }

        //
        // GET: /Administration/EnrolledAddAnonymous/5

        public ActionResult EnrolledAddAnonymous(int id)
        {
            Enrollment en = dbContext.Enrollments.Find(id);
            if (en == null)
            {
                return RedirectToAction("LSRT");
            }

            // The anonymous form needs no user list, only the owner context and the enrollment id
            // carried by the form.
            AddEnrolledAnonymousModel model = new AddEnrolledAnonymousModel();
            dbContext.Entry(en).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(en).Reference(c => c.Tournament).Load();
            if (en.LeagueRound != null)
            {
                dbContext.Entry(en.LeagueRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.LeagueRound.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.LeagueRound);
            }
            else if (en.Tournament != null)
            {
                dbContext.Entry(en.Tournament).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.Tournament.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.Tournament);
            }
            else
            {
                return RedirectToAction("LSRT", "Administration");
            }

            model.Enrollment = en;
            model.EnrollmentID = en.ID;

            return View(model);
        }

        //
        // POST: /Administration/EnrolledAddAnonymous/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EnrolledAddAnonymous(AddEnrolledAnonymousModel model)
        {
            // The enrollment is re-found from the posted id; a vanished enrollment redirects to
            // LSRT.
            Enrollment en = dbContext.Enrollments.Find(model.EnrollmentID);
            if (en == null)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(en).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(en).Reference(c => c.Tournament).Load();
            if (en.LeagueRound != null)
            {
                dbContext.Entry(en.LeagueRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.LeagueRound.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.LeagueRound);
            }
            else if (en.Tournament != null)
            {
                dbContext.Entry(en.Tournament).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(en.Tournament.LeagueSeason).Reference(c => c.League).Load();
                model.LROT = new LeagueRoundOrTournament(en.Tournament);
            }
            else
            {
                return RedirectToAction("LSRT", "Administration");
            }

            if (ModelState.IsValid)
            {
                // An anonymous duplicate is an entry in the same enrollment with no user and the
                // same surname and name; a registered user with that name does not count.
                Enrolled d = dbContext.Enrolleds
                                .FirstOrDefault(c => c.Enrollment.ID == en.ID && c.User == null && c.Name == model.Name && c.Surname == model.Surname);
                if (d != null)
                {
                    // The error has an empty key, so it is shown as a form-level message, and
                    // control falls through to redisplay the form with the entered names.
                    ModelState.AddModelError("", string.Format(LocStrRes.AdministrationEnrolledAddAnonymousDuplicateAnonymousFormat,
                                                                model.Surname, model.Name));
                }
                else
                {
                    // No User is set, which is what marks this entry as anonymous in the queries
                    // above.
                    d = new Enrolled();
                    d.Confirmed = true;
                    d.Date = DateTime.Now;
                    d.Enrollment = en;
                    d.Surname = model.Surname;
                    d.Name = model.Name;
                    dbContext.Enrolleds.Add(d);
                    dbContext.SaveChanges();
                    EventLogger.LogEnrolledNew(WebSecurity.CurrentUserId, d);
                    return RedirectToAction("ManageEnrolleds", "Administration", new { id = en.ID });
                }
            }

            // This path is reached when validation fails or a duplicate is found; the model keeps
            // the typed names for the redisplay.
            model.Enrollment = en;
            model.EnrollmentID = en.ID;

            return View(model);
        }
    }
}
