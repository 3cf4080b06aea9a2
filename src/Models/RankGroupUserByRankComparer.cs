/*
 * Orders users by their place in a LeagueRank. Under an ascending sort, users missing from the
 * rank come first, then ranked users by descending RankFrom. A null rank makes all users equal.
 */
using System.Collections.Generic;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class RankGroupUserByRankComparer : IComparer<User>
	{
		private LeagueRank rank;
		
		public RankGroupUserByRankComparer(LeagueRank leagueRank)
		{
			rank = leagueRank;
		}
		
		public int Compare(User user1, User user2)
		{
			if(rank == null)
			{
				return 0;
			}
			
			int indOfUser1 = rank.UserLeagueRanks.FindIndex(d => d.User.ID == user1.ID);
			int indOfUser2 = rank.UserLeagueRanks.FindIndex(d => d.User.ID == user2.ID);
			
			// Only user2 is ranked, so the unranked user1 sorts first.
			if((indOfUser1 == -1)&&(indOfUser2 != -1))
			{
				return -1;
			}
			
			if((indOfUser1 != -1)&&(indOfUser2 == -1))
			{
				return 1;
			}
			
			if((indOfUser1 != -1)&&(indOfUser2 != -1))
			{
				int user1RankRank = rank.UserLeagueRanks[indOfUser1].RankFrom;
				int user2RankRank = rank.UserLeagueRanks[indOfUser2].RankFrom;
				// A higher RankFrom sorts earlier: RankFrom 5 against 2 returns -1. Equal RankFrom
				// values, or two unranked users, fall through to 0.
				if(user1RankRank > user2RankRank)
				{
					return -1;
				}
				else if(user1RankRank < user2RankRank)
				{
					return 1;
				}
			}
			return 0;
		}
	}
	
}
