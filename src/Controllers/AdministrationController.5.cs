using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Models;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    [InitializeSimpleMembership]
    [Authorize(Roles = "Administrator")]
    public partial class AdministrationController : Controller
    {
        private StandardDbContext dbContext = new StandardDbContext();

        private void fillSelLists(EditRankRulesModel model)
        {
            var ard = new List<SelectListItem>();

            foreach (LeagueRankPointsRuleType r in Enum.GetValues(typeof(LeagueRankPointsRuleType)))
            {
                ard.Add(new SelectListItem() {
                    Text = LeagueRankPointsRuleTools.GetLocalizedName(r),
                    Value = ((byte)r).ToString()
                });
            }

            model.RplAddSel = new SelectList(ard, "Value", "Text", model.RplAdd);
            model.RptAddSel = new SelectList(ard, "Value", "Text", model.RptAdd);
            model.RplAddAtSel = positionsSelList(model.RankPointsForLeagueRules, model.RplAddAt);
            model.RptAddAtSel = positionsSelList(model.RankPointsForTournamentsRules, model.RptAddAt);
        }

        private SelectList positionsSelList(List<LeagueRankPointsRule> rules, int selected)
        {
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
    }
}
