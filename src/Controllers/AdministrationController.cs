/*
 * Administrative actions for editing and finalising the draw of a league round: moving a user into
 * the next group, adding a user to a group, drawing the round, and preparing the page that reverts
 * a draw. Each action works through the shared dbContext and answers with a redirect or a view;
 * the edit actions return to EditDrawing with a "#lg-<groupId>" fragment that points at the
 * affected group. The edit actions stop once the round is Drawn, and for any round after the first
 * they require an ActualLeagueRound already linked to that round. EditDrawingDraw marks the round
 * drawn, then sets or clears AccountActive by comparing the users in this round with those in the
 * previous round of the season.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using WebMatrix.WebData;
using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Models;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    public partial class AdministrationController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditDrawingMoveUserDown(int id, int usId)
        {
            LeagueRound lr = dbContext.LeagueRounds.Find(id);
            if (lr == null || lr.Drawn)
            {
                return RedirectToAction("LSRT");
            }

            // A later round may only be edited when an ActualLeagueRound already points at it.
            if (lr.Sequence != 1)
            {
                ActualLeagueRound prevAlr = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.ID == lr.ID);
                if (prevAlr == null)
                {
                    return RedirectToAction("LSRT");
                }
            }
            
            // Finds the user's membership among all groups of this round, so the group that
            // matters is whichever one the user is in now.
            UserInGroup uig = dbContext.UsersInGroups.FirstOrDefault(c => c.Group.LeagueRound.ID == lr.ID && c.User.ID == usId);
            if (uig == null)
            {
                return RedirectToAction("EditDrawing", new {id = lr.ID});
            }

            dbContext.Entry(uig).Reference(c => c.User).Load();
            dbContext.Entry(uig).Reference(c => c.Group).Load();

            LeagueGroup nextGroup = dbContext.LeagueGroups.FirstOrDefault(c => c.LeagueRound.ID == lr.ID && c.Sequence == uig.Group.Sequence + 1);
            // The anchor defaults to the current group and changes only when the move happens.
            int resultGroupId = uig.Group.ID;
            if (nextGroup != null)
            {
                resultGroupId = nextGroup.ID;
                dbContext.Entry(nextGroup).Reference(c => c.LeagueRound).Load();
                dbContext.Entry(nextGroup).Reference(c => c.MatchPointsSystem).Load();

                uig.Group = nextGroup;
                dbContext.SaveChanges();
            }

            return new RedirectResult(Url.Action("EditDrawing", new { id }) + "#lg-" + resultGroupId);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditDrawingAddUser(EditDrawingAddUserModel model)
        {
            LeagueGroup lg = dbContext.LeagueGroups.Find(model.LeagueGroupID);
            if (lg == null)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(lg).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(lg).Reference(c => c.MatchPointsSystem).Load();

            if (lg.LeagueRound.Sequence != 1)
            {
                ActualLeagueRound prevAlr = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.ID == lg.LeagueRound.ID);
                if (prevAlr == null)
                {
                    return RedirectToAction("LSRT");
                }
            }
            
            User user = dbContext.Users.Find(model.UserID);
            if (user == null)
            {
                // An unknown user sends the page back to the same group with nothing changed.
                return new RedirectResult(Url.Action("EditDrawing", new { id = lg.LeagueRound.ID }) + "#lg-" + lg.ID);
            }

            if (lg.LeagueRound.Drawn)
            {
                return RedirectToAction("LSRT");
            }

            // If the user is already in any group of this round, that group is shown and no second
            // membership is created.
            UserInGroup uig = dbContext.UsersInGroups.FirstOrDefault(c => c.Group.LeagueRound.ID == lg.LeagueRound.ID && c.User.ID == model.UserID);
            if (uig != null)
            {
                dbContext.Entry(uig).Reference(c => c.Group).Load();
                return new RedirectResult(Url.Action("EditDrawing", new { id = lg.LeagueRound.ID }) + "#lg-" + uig.Group.ID);
            }

            UserInGroup uigNew = new UserInGroup();
            uigNew.User = user;
            uigNew.Group = lg;
            dbContext.UsersInGroups.Add(uigNew);

            dbContext.SaveChanges();
            return new RedirectResult(Url.Action("EditDrawing", new { id = lg.LeagueRound.ID }) + "#lg-" + lg.ID);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditDrawingDraw(int id)
        {
            LeagueRound lr = dbContext.LeagueRounds.Find(id);
            if (lr == null || lr.Drawn)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(lr).Reference(c => c.LeagueSeason).Load();

            ActualLeagueRound prevAlr = null;

            // For a later round, the ActualLeagueRound must already point at this round. For the
            // first round, any ActualLeagueRound in the season must also point at this round; if
            // there is none, one is created below.
            if (lr.Sequence != 1)
            {
                prevAlr = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.ID == lr.ID);
                if (prevAlr == null)
                {
                    return RedirectToAction("LSRT");
                }

                dbContext.Entry(prevAlr).Reference(c => c.LeagueRound).Load();
            }
            else
            {
                prevAlr = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.LeagueSeason.ID == lr.LeagueSeason.ID);
                if (prevAlr != null)
                {
                    dbContext.Entry(prevAlr).Reference(c => c.LeagueRound).Load();
                    if (prevAlr.LeagueRound.ID != lr.ID)
                    {
                        return RedirectToAction("LSRT");
                    }
                }
            }

            var lgs = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == lr.ID).ToList();
            // A round with no groups, or with any group holding fewer than two users, cannot be
            // drawn and returns to the edit page.
            if (lgs.Count == 0)
            {
                return RedirectToAction("EditDrawing", new {id = lr.ID});
            }
            foreach (LeagueGroup lg in lgs)
            {
                dbContext.Entry(lg).Reference(c => c.LeagueRound).Load();
                dbContext.Entry(lg).Reference(c => c.MatchPointsSystem).Load();
                var usersInGroup = dbContext.UsersInGroups.Where(u => u.Group.ID == lg.ID).Select(u => u.User).ToList();
                if (usersInGroup.Count < 2)
                {
                    return RedirectToAction("EditDrawing", new { id = lr.ID });
                }
            }

            // prevAlr is null only for a first round that has no ActualLeagueRound in its season
            // yet.
            if (prevAlr == null)
            {
                dbContext.ActualLeagueRounds.Add(new ActualLeagueRound { LeagueRound = lr });
            }
            
            LeagueRoundDrawing lrd = new LeagueRoundDrawing(dbContext);
            lrd.RestoreMatches(lr, true);
            lr.Drawn = true;
            // This first save commits the drawn state, the new ActualLeagueRound and whatever
            // RestoreMatches changed, before any account states are looked at.
            dbContext.SaveChanges();

            Dictionary<int, User> roundUsers = new Dictionary<int, User>();
            Dictionary<int, User> previousRoundUsers = new Dictionary<int, User>();
            var usersInRound = dbContext.UsersInGroups
                .Where(u => u.Group.LeagueRound.ID == lr.ID)
                .OrderBy(u => u.User.Surname).ThenBy(u => u.User.Name)
                .Select(u => u.User);
            foreach (User user in usersInRound)
            {
                // Dictionary.Add throws on a duplicate key, so this depends on each user having
                // only one membership in the round, which EditDrawingAddUser maintains.
                roundUsers.Add(user.ID, user);
            }

            // The previous round is the one in the same season whose Sequence is one lower. For
            // the first round none exists, previousRoundUsers stays empty, and no one is
            // deactivated.
            LeagueRound previousLeagueRound = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == lr.LeagueSeason.ID && c.Sequence == lr.Sequence - 1);
            if (previousLeagueRound != null)
            {
                var usersInPreviousRound = dbContext.UsersInGroups
                    .Where(u => u.Group.LeagueRound.ID == previousLeagueRound.ID)
                    .OrderBy(u => u.User.Surname).ThenBy(u => u.User.Name)
                    .Select(u => u.User);
                foreach (User user in usersInPreviousRound)
                {
                    previousRoundUsers.Add(user.ID, user);
                }
            }

            // Check which users need to have their AccountActive property set to false, and check
            // which users need to have their AccountActive property set to true.
            foreach (var roundUser in roundUsers)
            {
                // Users who are new compared with the previous round are activated if they are
                // inactive, and the change is logged.
                if (!previousRoundUsers.ContainsKey(roundUser.Key))
                {
                    if (!roundUser.Value.AccountActive)
                    {
                        roundUser.Value.AccountActive = true;
                        EventLogger.LogAccountActiveStateAppLrd(roundUser.Value, lr);
                    }
                }
            }

            foreach (var previousRoundUser in previousRoundUsers)
            {
                // A user who was in the previous round but is not in this one is deactivated only
                // if they have no membership in a group of any other round that has an
                // ActualLeagueRound.
                if (!roundUsers.ContainsKey(previousRoundUser.Key))
                {
                    if (previousRoundUser.Value.AccountActive)
                    {
                        // Joins every ActualLeagueRound except this round's with the memberships
                        // of its round, keeping only rows for this user. For example, a user who
                        // left round 3 but still plays in another round that has one keeps an
                        // active account.
                        var otherActualRounds = dbContext.ActualLeagueRounds
                            .Where(alr2 => alr2.LeagueRound.ID != lr.ID)
                            .Join(dbContext.UsersInGroups, alr2 => alr2.LeagueRound.ID, uig => uig.Group.LeagueRound.ID, (alr2, uig) => new { alr2, uig })
                            .Where(h => h.uig.User.ID == previousRoundUser.Key).Select(h => h.alr2.LeagueRound);
                        if (otherActualRounds.Count() == 0)
                        {
                            previousRoundUser.Value.AccountActive = false;
                            EventLogger.LogAccountActiveStateAppLrd(previousRoundUser.Value, lr);
                        }
                    }
                }
            }

            // The second save persists the AccountActive changes made in the two loops.
            dbContext.SaveChanges();

            return RedirectToAction("Index", "Administration");
        }

        /// <summary>
        /// Builds the confirmation view for reverting the draw of season id, using the season's
        /// ActualLeagueRound to find the round. It changes nothing itself; with no
        /// ActualLeagueRound the request is redirected.
        /// </summary>
        public ActionResult RevertDrawing(int id)
        {
            var alr = dbContext.ActualLeagueRounds
                .FirstOrDefault(c => c.LeagueRound.LeagueSeason.ID == id);
            if (alr == null)
            {
                return RedirectToAction("LSRT");
            }

            // Loads round, season and league explicitly so the view can show them through
            // LeagueRoundToRevert.
            dbContext.Entry(alr).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(alr.LeagueRound).Reference(c => c.LeagueSeason).Load();
            dbContext.Entry(alr.LeagueRound.LeagueSeason).Reference(c => c.League).Load();

            RevertDrawingModel viewModel = new RevertDrawingModel();
            viewModel.LeagueSeasonID = id;
            viewModel.LeagueRoundToRevert = alr.LeagueRound;
            viewModel.SaveMatches = true;

            // HasMatchesToSave is set when the round has at least one match or unconfirmed match
            // in its groups; otherwise it keeps the model's own value.
            Match match = dbContext.Matches.FirstOrDefault(c => c.Group.LeagueRound.ID == alr.LeagueRound.ID);
            if (match != null)
            {
                viewModel.HasMatchesToSave = true;
            }
            else
            {
                UnconfirmedMatch unconfirmedMatch = dbContext.UnconfirmedMatches.FirstOrDefault(c => c.Group.LeagueRound.ID == alr.LeagueRound.ID);
                if (unconfirmedMatch != null)
                {
                    viewModel.HasMatchesToSave = true;
                }
            }

            return View(viewModel);
        }
    }
}
