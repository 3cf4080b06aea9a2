/*
 * Holds the input for entering a match outcome, with an admin variant, and builds option lists of
 * outcomes. EnterMatchOutcomeList loads the outcomes of one match system into ID/text pairs,
 * headed by a placeholder entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class EnterMatchOutcomeModel
    {
        public int PlayerId { get; set; }

        public int OpponentId { get; set; }

        public int MatchOutcomeId { get; set; }

        public int GroupID { get; set; }
    }

    public class EnterMatchOutcomeAdminModel : EnterMatchOutcomeModel
    {
        /// <summary>Save as the player would (unconfirmed match), not as a confirmed match.</summary>
        public bool AsUser { get; set; }
    }

    public class IDValuePair
    {
        public int ID { get; set; }

        public string Value { get; set; }
    }

    public class EnterMatchOutcomeList
    {
        public List<IDValuePair> List { get; set; }

        StandardDbContext dbContext;

        /// <summary>
        /// The ID of ms is read when the query runs, so ms must not be null.
        /// </summary>
        public EnterMatchOutcomeList(MatchSystem ms)
        {
            dbContext = new StandardDbContext();

            List<IDValuePair> resultList = new List<IDValuePair>();
            var outcomeList = dbContext.MatchOutcomes.Where(o => o.MatchSystem.ID == ms.ID).OrderBy(o => o.ID);
            // The placeholder with ID 0 is added first, so it always heads the list, even when the
            // system has no outcomes.
            resultList.Add(new IDValuePair() { ID = 0, Value = "---" });
            // Enumerating here runs the query. This must finish before Dispose below, which closes
            // the context.
            foreach (var item in outcomeList)
            {
                resultList.Add(new IDValuePair() { ID = item.ID, Value = item.Outcome });
            }
            List = (resultList);
            dbContext.Dispose();
        }

    }
}
