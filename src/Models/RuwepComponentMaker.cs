/*
 * Splits users into strongly connected components with Tarjan's algorithm, treating a win or tie
 * by one user over another as a directed edge. GetComponents resets every shared field, then
 * starts a recursive depth-first visit from each unvisited user. Components are appended as they
 * close, so a component with no edges to unfinished ones comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	
	public class RuwepComponentMaker
	{
		/// <summary>
		/// Next discovery index handed out by iterate; a -1 in inds marks a user not yet visited.
		/// </summary>
		private int index;
		private Dictionary<int, int> inds;
		private Dictionary<int, int> ltrgt;
		private Dictionary<int, User> usrDic;
		private Stack<int> stk;
		private List<List<User>> comps;
		
		private List<User> usrs;
		private UserXUserData<Result> res;
		
		public List<List<User>> GetComponents(List<User> users, UserXUserData<Result> results)
		{
			usrs = users;
			res = results;
			
			index = 0;
			
			inds = new Dictionary<int, int>(usrs.Count);
			ltrgt = new Dictionary<int, int>(usrs.Count);
			usrDic = new Dictionary<int, User>(usrs.Count);
			
			foreach(var u in usrs)
			{
				// Duplicate user IDs make Add throw here.
				inds.Add(u.ID, -1);
				ltrgt.Add(u.ID, -1);
				usrDic.Add(u.ID, u);
			}
			
			stk = new Stack<int>(usrs.Count);
			comps = new List<List<User>>(usrs.Count);
			
			foreach(var u in usrs)
			{
				if(inds[u.ID] == -1)
				{
					iterate(u);
				}
			}
			
			return comps;
		}
		
		private void iterate(User user)
		{
			inds[user.ID] = index;
			ltrgt[user.ID] = index;
			index++;
			stk.Push(user.ID);
			
			foreach(var u in usrs)
			{
				if(user.ID == u.ID)
				{
					continue;
				}
				// Only users this user beat or tied are followed as edges.
				if(!GroupResultsEvaluator.IsWonMatch(res, user, u) && !GroupResultsEvaluator.IsTie(res, user, u))
				{
					continue;
				}
				if(inds[u.ID] == -1)
				{
					iterate(u);
					// After the recursive visit, this user's low link takes the smaller of its own
					// and the child's.
					ltrgt[user.ID] = Math.Min(ltrgt[user.ID], ltrgt[u.ID]);
				}
				else if(stk.Contains(u.ID))
				{
					// A user still on the stack lies in the current search path, so its discovery
					// index can lower this user's low link.
					ltrgt[user.ID] = Math.Min(ltrgt[user.ID], inds[u.ID]);
				}
			}
			
			// A user whose low link equals its own index roots a component; popping down to it
			// collects every member.
			if(inds[user.ID] == ltrgt[user.ID])
			{
				int vID = 0;
				List<User> list = new List<User>();
				while(vID != user.ID)
				{
					vID = stk.Pop();
					list.Add(usrDic[vID]);
				}
				
				comps.Add(list);
			}
		}
	}
	
}
