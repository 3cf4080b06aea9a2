/*
 * ASP.NET MVC controller that renders a tournament's detail page and its results page. Each action
 * finds the tournament by id, redirects to the home index when it does not exist, and explicitly
 * loads the tournament's season and that season's league before rendering. Results also fetches
 * the tournament's result rows, sorted, and loads each row's user. Both actions share one context
 * per controller instance, which is disposed with the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WebMatrix.WebData;
using CyteTor.VALROVAN.LORRILIA.Models;
using CyteTor.VALROVAN.LORRILIA.Filters;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    [InitializeSimpleMembership]
    public class TournamentController : Controller
    {
        /// <summary>
        /// Shared by both actions and released only in Dispose.
        /// </summary>
        private StandardDbContext dbContext = new StandardDbContext();

        public ActionResult Detail(int id)
        {
            var item = this.dbContext.Tournaments.Find(id);            
            if (item == null)
                return RedirectToAction("Index", "Home");
    
            // The next line reads item.LeagueSeason, so this load must run first.
            this.dbContext.Entry<Tournament>(item).Reference(c => c.LeagueSeason).Load();
            this.dbContext.Entry<LeagueSeason>(item.LeagueSeason).Reference(c => c.League).Load();            
    
            return View(item);
        }

        public ActionResult Results(int id)
        {
            var item = this.dbContext.Tournaments.Find(id);            
            if (item == null)
                return RedirectToAction("Index", "Home");
    
            this.dbContext.Entry<Tournament>(item).Reference(c => c.LeagueSeason).Load();
            this.dbContext.Entry<LeagueSeason>(item.LeagueSeason).Reference(c => c.League).Load();            

            // Rows tied on RankFrom are ordered by surname, then by name.
            List<TournamentResult> tResults = dbContext.TournamentResults
                .Where(r => r.Tournament.ID == item.ID)
                .OrderBy(r => r.RankFrom)
                .ThenBy(r => r.Surname)
                .ThenBy(r => r.Name)
                .ToList();

            foreach (TournamentResult tResult in tResults)
            {
                // Loads each row's user separately, one load per result row.
                this.dbContext.Entry<TournamentResult>(tResult).Reference(c => c.User).Load();
            }
    
            return View(new TournamentResultsModel { Tournament = item, TournamentResults = tResults });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.dbContext.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
