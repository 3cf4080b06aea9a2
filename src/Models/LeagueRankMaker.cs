using System;
using System.Collections.Generic;
using System.Linq;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LeagueRankMaker
    {
        private StandardDbContext dbContext;

        public LeagueRankMaker(StandardDbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException("DbContext can not be null.");
            }
            this.dbContext = dbContext;
        }

        public List<LeagueRoundOrTournament> GetLrotList(LeagueSeason leagueSeason)
        {
            throw new NotImplementedException();
        }

        public LeagueRank Rank(LeagueRound leagueRound)
        {
            throw new NotImplementedException();
        }

        public LeagueRank Rank(List<LeagueRoundOrTournament> lrots)
        {
            throw new NotImplementedException();
        }
    }
}
