/*
 * Orders groups of users by the result between the first member of each group. Under an ascending
 * sort, a group whose first member lost comes before the group that won.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class DefaultGroupResultComponentComparer : IComparer<List<User>>
	{
		private UserXUserData<Result> results;

		public DefaultGroupResultComponentComparer(UserXUserData<Result> results)
		{
			this.results = results;
		}
		
		public int Compare(List<User> userList1, List<User> userList2)
		{
			if(userList1[0].ID == userList2[0].ID)
			{
				return 0;
			}
			else if(GroupResultsEvaluator.IsWonMatch(results, userList1[0], userList2[0]))
			{
				return 1;
			}
			else if(GroupResultsEvaluator.IsLostMatch(results, userList1[0], userList2[0]))
			{
				return -1;
			}
			
			// Reached when the two first members have neither a win nor a loss recorded between
			// them.
			throw new ArgumentException("UserList1 and UserList2 belong to the same component");
		}
	}
	
}
