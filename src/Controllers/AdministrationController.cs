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

            if (lr.Sequence != 1)
            {
                ActualLeagueRound prevAlr = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.ID == lr.ID);
                if (prevAlr == null)
                {
                    return RedirectToAction("LSRT");
                }
            }
            
            UserInGroup uig = dbContext.UsersInGroups.FirstOrDefault(c => c.Group.LeagueRound.ID == lr.ID && c.User.ID == usId);
            if (uig == null)
            {
                return RedirectToAction("EditDrawing", new {id = lr.ID});
            }

            dbContext.Entry(uig).Reference(c => c.User).Load();
            dbContext.Entry(uig).Reference(c => c.Group).Load();

            LeagueGroup qg = dbContext.LeagueGroups.FirstOrDefault(c => c.LeagueRound.ID == lr.ID && c.Sequence == uig.Group.Sequence + 1);
            int resultGroupId = uig.Group.ID;
            if (qg != null)
            {
                resultGroupId = qg.ID;
                dbContext.Entry(qg).Reference(c => c.LeagueRound).Load();
                dbContext.Entry(qg).Reference(c => c.MatchPointsSystem).Load();

                uig.Group = qg;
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
            
            User pz = dbContext.Users.Find(model.UserID);
            if (pz == null)
            {
                return new RedirectResult(Url.Action("EditDrawing", new { id = lg.LeagueRound.ID }) + "#lg-" + lg.ID);
            }

            if (lg.LeagueRound.Drawn)
            {
                return RedirectToAction("LSRT");
            }

            UserInGroup uig = dbContext.UsersInGroups.FirstOrDefault(c => c.Group.LeagueRound.ID == lg.LeagueRound.ID && c.User.ID == model.UserID);
            if (uig != null)
            {
                dbContext.Entry(uig).Reference(c => c.Group).Load();
                return new RedirectResult(Url.Action("EditDrawing", new { id = lg.LeagueRound.ID }) + "#lg-" + uig.Group.ID);
            }

            UserInGroup uigNew = new UserInGroup();
            uigNew.User = pz;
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

            if (lr.Sequence != 1)
            {
                var prevAlr1 = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.ID == lr.ID);
                if (prevAlr1 == null)
                {
                    return RedirectToAction("LSRT");
                }

                dbContext.Entry(prevAlr1).Reference(c => c.LeagueRound).Load();
                prevAlr = prevAlr1;
            }
            else
            {
                var prevAlr1 = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.LeagueSeason.ID == lr.LeagueSeason.ID);
                if (prevAlr1 != null)
                {
                    dbContext.Entry(prevAlr1).Reference(c => c.LeagueRound).Load();
                    if (prevAlr1.LeagueRound.ID != lr.ID)
                    {
                        return RedirectToAction("LSRT");
                    }
                    prevAlr = prevAlr1;
                }
            }

            var lgs = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == lr.ID).ToList();
            if (lgs.Count == 0)
            {
                return RedirectToAction("EditDrawing", new {id = lr.ID});
            }
            foreach (LeagueGroup lg in lgs)
            {
                dbContext.Entry(lg).Reference(c => c.LeagueRound).Load();
                dbContext.Entry(lg).Reference(c => c.MatchPointsSystem).Load();
                var pzs = dbContext.UsersInGroups.Where(u => u.Group.ID == lg.ID).Select(u => u.User).ToList();
                if (pzs.Count < 2)
                {
                    return RedirectToAction("EditDrawing", new { id = lr.ID });
                }
            }

            if (prevAlr == null)
            {
                dbContext.ActualLeagueRounds.Add(new ActualLeagueRound { LeagueRound = lr });
            }
            
            LeagueRoundDrawing lrd = new LeagueRoundDrawing(dbContext);
            lrd.RestoreMatches(lr, true);
            lr.Drawn = true;
            dbContext.SaveChanges();

            Dictionary<int, User> pzList = new Dictionary<int, User>();
            Dictionary<int, User> tzList = new Dictionary<int, User>();
            var pzlst = dbContext.UsersInGroups
                .Where(u => u.Group.LeagueRound.ID == lr.ID)
                .OrderBy(u => u.User.Surname).ThenBy(u => u.User.Name)
                .Select(u => u.User);
            foreach (User ptzen in pzlst)
            {
                pzList.Add(ptzen.ID, ptzen);
            }

            LeagueRound previousLeagueRound = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == lr.LeagueSeason.ID && c.Sequence == lr.Sequence - 1);
            if (previousLeagueRound != null)
            {
                var tzlst = dbContext.UsersInGroups
                    .Where(u => u.Group.LeagueRound.ID == previousLeagueRound.ID)
                    .OrderBy(u => u.User.Surname).ThenBy(u => u.User.Name)
                    .Select(u => u.User);
                foreach (User ptzen in tzlst)
                {
                    tzList.Add(ptzen.ID, ptzen);
                }
            }

            // Check which users need to have their AccountActive property set to false, and check
            // which users need to have their AccountActive property set to true.
            foreach (var novaekv in pzList)
            {
                if (!tzList.ContainsKey(novaekv.Key))
                {
                    if (!novaekv.Value.AccountActive)
                    {
                        novaekv.Value.AccountActive = true;
                        EventLogger.LogAccountActiveStateAppLrd(novaekv.Value, lr);
                    }
                }
            }

            foreach (var senaekv in tzList)
            {
                if (!pzList.ContainsKey(senaekv.Key))
                {
                    if (senaekv.Value.AccountActive)
                    {
                        var depzs = dbContext.ActualLeagueRounds
                            .Where(alr2 => alr2.LeagueRound.ID != lr.ID)
                            .Join(dbContext.UsersInGroups, alr2 => alr2.LeagueRound.ID, uig => uig.Group.LeagueRound.ID, (alr2, uig) => new { alr2, uig })
                            .Where(h => h.uig.User.ID == senaekv.Key).Select(h => h.alr2.LeagueRound);
                        if (depzs.Count() == 0)
                        {
                            senaekv.Value.AccountActive = false;
                            EventLogger.LogAccountActiveStateAppLrd(senaekv.Value, lr);
                        }
                    }
                }
            }

            dbContext.SaveChanges();

            return RedirectToAction("Index", "Administration");
        }

        public ActionResult RevertDrawing(int id)
        {
            var alr = dbContext.ActualLeagueRounds
                .FirstOrDefault(c => c.LeagueRound.LeagueSeason.ID == id);
            if (alr == null)
            {
                return RedirectToAction("LSRT");
            }

            dbContext.Entry(alr).Reference(c => c.LeagueRound).Load();
            dbContext.Entry(alr.LeagueRound).Reference(c => c.LeagueSeason).Load();
            dbContext.Entry(alr.LeagueRound.LeagueSeason).Reference(c => c.League).Load();

            RevertDrawingModel viewModel = new RevertDrawingModel();
            viewModel.LeagueSeasonID = id;
            viewModel.LeagueRoundToRevert = alr.LeagueRound;
            viewModel.SaveMatches = true;

            Match saisiiKsLo = dbContext.Matches.FirstOrDefault(c => c.Group.LeagueRound.ID == alr.LeagueRound.ID);
            if (saisiiKsLo != null)
            {
                viewModel.HasMatchesToSave = true;
            }
            else
            {
                UnconfirmedMatch saisiiNknMa = dbContext.UnconfirmedMatches.FirstOrDefault(c => c.Group.LeagueRound.ID == alr.LeagueRound.ID);
                if (saisiiNknMa != null)
                {
                    viewModel.HasMatchesToSave = true;
                }
            }

            return View(viewModel);
        }
    }
}
