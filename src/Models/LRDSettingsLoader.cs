using System;
using System.Web;
using System.Data.Entity;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LRDSettingsLoader
    {
        /// <summary>
        /// This method loads lrds navigation properties. The lrds is not usually touched, so we have to explicitly load it by me calling this method.
        /// </summary>
        /// <param name="loadMpsMatchSystem">Match system can be uselessly loaded, so if no match system operation needed, leave false.</param>
        public static void LoadLRDSettings(LRDSettings settings, StandardDbContext dbContext, bool loadMpsMatchSystem = false)
        {
            if (settings == null)
                return;

            if (dbContext == null)
                throw new ArgumentNullException("DbContext can't be null.");

            dbContext.Entry<LRDSettings>(settings).Reference(c => c.MpsStrategyMps).Load();
            if (loadMpsMatchSystem && settings.MpsStrategyMps != null)
            {
                dbContext.Entry<MatchPointsSystem>(settings.MpsStrategyMps).Reference(c => c.MatchSystem).Load();
            }
        }
    }
}
