/*
 * Orders users by descending ID: with IDs 3 and 7, negating the default comparison puts 7 first.
 */
using System.Collections.Generic;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class UserByIDDescComparer : IComparer<User>
	{
		public int Compare(User user1, User user2)
		{
			Comparer<int> comparer = Comparer<int>.Default;
			return -comparer.Compare(user1.ID, user2.ID);
		}
	}
	
}
