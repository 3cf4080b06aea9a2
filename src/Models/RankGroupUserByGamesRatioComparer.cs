/*
 * Orders users by their won-to-lost game ratio, reading wins and losses from the results data
 * passed to the constructor. Every user being compared must have an entry there. A higher ratio
 * compares as greater, so an ascending sort puts the best ratio last. Ties in some cases fall
 * through to a tie-breaker on raw wins or losses.
 */
using System.Collections.Generic;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class RankGroupUserByGamesRatioComparer : IComparer<User>
	{
		private UsersData<ResultsData> resultsData;

		public RankGroupUserByGamesRatioComparer(UsersData<ResultsData> resultsData)
		{
			this.resultsData = resultsData;
		}
		
		public int Compare(User user1, User user2)
		{

			// No wins gives a ratio of 0 whatever the losses. Wins with no losses divide by zero
			// and give positive infinity, e.g. 3 won and 0 lost; 6 won and 4 lost gives 1.5.
			double resOfU1 = resultsData[user1].WonGames == 0 ? 0 : (double)resultsData[user1].WonGames / resultsData[user1].LostGames;
			double resOfU2 = resultsData[user2].WonGames == 0 ? 0 : (double)resultsData[user2].WonGames / resultsData[user2].LostGames;
			
			if(resOfU1 > resOfU2)
			{
				return 1;
			}
			else if(resOfU1 < resOfU2)
			{
				return -1;
			}
			
			// Two unbeaten users both have infinite ratios, so the one with more wins ranks
			// higher.
			if((double.IsPositiveInfinity(resOfU1))&&(double.IsPositiveInfinity(resOfU2)))
			{
				if(resultsData[user1].WonGames > resultsData[user2].WonGames)
				{
					return 1;
				}
				else if(resultsData[user1].WonGames < resultsData[user2].WonGames)
				{
					return -1;
				}
			}
			if((double.IsNegativeInfinity(resOfU1))&&(double.IsNegativeInfinity(resOfU2)))
			{
				if(resultsData[user1].WonGames > resultsData[user2].WonGames)
				{
					return 1;
				}
				else if(resultsData[user1].WonGames < resultsData[user2].WonGames)
				{
					return -1;
				}
			}
			// Two users with no wins rank by losses: 2 losses beats 5, so user1 with 2 returns 1.
			if((resOfU1 == 0)&&(resOfU2 == 0))
			{
				if(resultsData[user1].LostGames > resultsData[user2].LostGames)
				{
					return -1;
				}
				else if(resultsData[user1].LostGames < resultsData[user2].LostGames)
				{
					return 1;
				}
			}
			
			// Equal finite nonzero ratios, or tie-breakers that also match, are treated as equal.
			return 0;
		}
	}
	
}
