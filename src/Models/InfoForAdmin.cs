/*
 * Two read-only counters for an admin view, each opening its own short-lived database context and
 * returning a row count: unconfirmed enrollees in enrollments that are visible and currently open,
 * and watched events belonging to the logged-in user.
 */
using System;
using System.Linq;
using System.Web;
using WebMatrix.WebData;
using System.Data.Entity;
using System.Web.Http;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class InfoForAdmin
	{
		public static int ActualUnconfirmedEnrolledCount()
		{
			using (StandardDbContext context = new StandardDbContext())
			{
				// Change tracking is turned off because these queries only read rows and never
				// save.
				context.Configuration.AutoDetectChangesEnabled = false;
				
				DateTime now = DateTime.Now;
				
				// Both the start and end dates are inclusive, so an enrollment that ends exactly
				// now still counts.
				var enrolleds = context.Enrolleds
					.Where(e => ((e.Enrollment.Visible == true) && (e.Enrollment.StartDate <= now) && (e.Enrollment.EndDate >= now) && (e.Confirmed == false)))
					.ToList();
				
				
				// The matching rows are loaded with ToList before counting, so the count comes
				// from memory.
				return enrolleds.Count;
			}
		}
		
		public static int WatchedEventsCount()
		{
			using (StandardDbContext context = new StandardDbContext())
			{
				context.Configuration.AutoDetectChangesEnabled = false;
				
				// Only the current user's watched events are counted.
				int currUsId = WebSecurity.CurrentUserId;
				
				var watchedEvents = context.WatchedEvents.Where(we => (we.User.ID == currUsId)).ToList();
				
				return watchedEvents.Count;
			}
		}
	}
}
