/*
 * Lists visible votings with their options and ballots, and lets a signed-in user who is not an
 * administrator cast, change or remove one ballot per voting. Index reads through a context with
 * change detection off, while the Vote actions and DeleteVote write through a second, tracked
 * context. Each write first checks that the voting is visible and open at the current time. It
 * then saves, logs through EventLogger (with a copy of the prior ballot for edits and deletes) and
 * redirects to Index with a fragment naming the voting. Options that need user text go through an
 * AddVoteModel form posted back to the POST Vote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Models;
using WebMatrix.WebData;
using System.Web.Security;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
	/// <summary>
	/// Authorize covers every action except Index, which opts out with AllowAnonymous.
	/// </summary>
	[Authorize]
	[InitializeSimpleMembership]
	public class VotingController : Controller
	{
		/// <summary>
		/// Used only by Index, which never saves, so change detection is switched off in the
		/// constructor to spare the scans it would cost.
		/// </summary>
		private readonly StandardDbContext readDbContext;

		public VotingController()
		{
			this.readDbContext = new StandardDbContext();
			this.readDbContext.Configuration.AutoDetectChangesEnabled = false;
		}

		/// <summary>
		/// Tracked context for the write actions; its pending changes are written only by the
		/// SaveChanges calls below.
		/// </summary>
		private readonly StandardDbContext dbContext = new StandardDbContext();

		[AllowAnonymous]
		public ActionResult Index()
		{
			// A null result means no user row matches the current id, and the rest of Index treats
			// the caller as anonymous.
			var user = this.readDbContext.Users.Find(WebSecurity.CurrentUserId);
			
			var model = new List<VotingDetailModel>();

			// Not run here; each Where and FirstOrDefault below issues its own query against this
			// set.
			var votes = this.readDbContext.Votes;

			// Newest start date first, then latest end date, then title, so two votings starting
			// together list the later-closing one first.
			foreach (var item in this.readDbContext.Votings.Where(v => v.Visible).OrderByDescending(v => v.StartDate).ThenByDescending(v => v.EndDate).ThenBy(v => v.Title))
			{
				// Votings not marked Public are shown to signed-in users only.
				if (user != null || item.Public)
				{
					var voteOptions = new List<VoteOptionDetailModel>();

					// Options are sorted by descending Priority, so an option with priority 5
					// precedes one with 1, and each option's ballots are sorted by voter surname,
					// then name.
					foreach (var voteOption in this.readDbContext.VoteOptions.Where(vo => vo.Voting.ID == item.ID).OrderByDescending(vo => vo.Priority).ThenBy(vo => vo.Title).ToList())
					{
						voteOptions.Add(new VoteOptionDetailModel
						{
							VoteOption = voteOption,
							Votes = votes.Where(vt => vt.SelectedOption.ID == voteOption.ID).OrderBy(vt => vt.User.Surname).ThenBy(vt => vt.User.Name).ToList()
						});
					}

					Vote userVote = null;

					if (user != null)
					{
						// Finds the caller's ballot in this voting by following the chosen option
						// to its voting.
						userVote = votes.FirstOrDefault(c => c.User.ID == user.ID && c.SelectedOption.Voting.ID == item.ID);

						if (userVote != null)
						{
							// The option is loaded explicitly so the view can show which option
							// the caller picked.
							this.readDbContext.Entry(userVote).Reference(c => c.SelectedOption).Load();
						}
					}

					model.Add(new VotingDetailModel
					{
						Voting = item,
						VoteOptionDetails = voteOptions,
						UserVote = userVote
					});
				}
			}

			return this.View(model);
		}

		public ActionResult Vote(int id)
		{
			// One timestamp serves the open-window check and the ballot date. The window is
			// inclusive: a voting ending exactly now still accepts votes.
			var now = DateTime.Now;

			var voteOption = this.dbContext.VoteOptions.Find(id);

			if (voteOption == null)
				return this.RedirectToAction("Index");

			this.dbContext.Entry(voteOption).Reference(c => c.Voting).Load();

			if (!voteOption.Voting.Visible || voteOption.Voting.StartDate > now || voteOption.Voting.EndDate < now)
				return this.RedirectToAction("Index");

			var user = this.dbContext.Users.Find(WebSecurity.CurrentUserId);

			if (user == null)
				return this.RedirectToAction("Index");
			
			// Administrators are turned away even when the voting is open.
			if (Roles.IsUserInRole("Administrator"))
				return this.RedirectToAction("Index");

			// A vote without text is cast by the form of Index (POST) only.
			if (!voteOption.HasUserText)
				return new RedirectResult(this.Url.Action("Index") + "#v-" + voteOption.Voting.ID);

			// At most one ballot per user and voting is expected, so the first match is treated as
			// the caller's ballot.
			var vote = this.dbContext.Votes.FirstOrDefault(c => c.SelectedOption.Voting.ID == voteOption.Voting.ID && c.User.ID == user.ID);

			if (vote == null)
			{
				if (voteOption.HasUserText)
				{
					var addVoteModel = new AddVoteModel();
					addVoteModel.VoteOptionID = voteOption.ID;
					addVoteModel.SelectedOption = voteOption;

					return this.View(addVoteModel);
				}

				vote = new Vote();
				vote.SelectedOption = voteOption;
				vote.Date = now;
				vote.User = user;
				vote.Text = null;

				this.dbContext.Votes.Add(vote);

				this.dbContext.SaveChanges();

				EventLogger.LogVoteNew(user.ID, vote);

				return new RedirectResult(this.Url.Action("Index") + "#v-" + voteOption.Voting.ID);
			}

			// When AllowVoteChange is off, an existing ballot stays as it is and the request only
			// redirects.
			if (!voteOption.Voting.AllowVoteChange)
				return new RedirectResult(this.Url.Action("Index") + "#v-" + voteOption.Voting.ID);

			this.dbContext.Entry(vote).Reference(c => c.SelectedOption).Load();
			this.dbContext.Entry(vote.SelectedOption).Reference(c => c.Voting).Load();
			this.dbContext.Entry(vote).Reference(c => c.User).Load();

			if (voteOption.HasUserText)
			{
				var addVoteModel = new AddVoteModel();
				addVoteModel.VoteOptionID = voteOption.ID;
				addVoteModel.SelectedOption = voteOption;
				addVoteModel.Text = vote.Text;

				// Prior text is prefilled only when the ballot is already on this option; moving
				// from option A to option B opens an empty form.
				if (vote.SelectedOption.ID != voteOption.ID)
					addVoteModel.Text = null;

				return this.View(addVoteModel);
			}

			// Snapshot taken before the tracked ballot is changed, so the log gets the old option,
			// date and text.
			var oldVote = new Vote
			{
				ID = vote.ID,
				Date = vote.Date,
				User = user,
				SelectedOption = vote.SelectedOption,
				Text = vote.Text
			};

			vote.SelectedOption = voteOption;
			vote.Date = now;
			vote.Text = null;

			this.dbContext.SaveChanges();

			EventLogger.LogVoteEdit(user.ID, vote, oldVote);

			return new RedirectResult(this.Url.Action(@"Index") + "#v-" + voteOption.Voting.ID);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult Vote(AddVoteModel model)
		{
			var now = DateTime.Now;

			var voteOption = this.dbContext.VoteOptions.Find(model.VoteOptionID);

			if (voteOption == null)
				return this.RedirectToAction("Index");

			this.dbContext.Entry(voteOption).Reference(c => c.Voting).Load();

			if (!voteOption.Voting.Visible || voteOption.Voting.StartDate > now || voteOption.Voting.EndDate < now)
				return this.RedirectToAction("Index");

			var user = this.dbContext.Users.Find(WebSecurity.CurrentUserId);

			if (user == null)
				return this.RedirectToAction("Index");
			
			if (Roles.IsUserInRole("Administrator"))
				return this.RedirectToAction("Index");

			// Same lookup as in the GET action; the posted option decides which voting is checked.
			var vote = this.dbContext.Votes.FirstOrDefault(c => c.SelectedOption.Voting.ID == voteOption.Voting.ID && c.User.ID == user.ID);

			if (vote == null)
			{
				if (voteOption.HasUserText)
				{
					// On invalid input, the option is attached to the model again and the form is
					// shown once more, with nothing saved.
					if (this.ModelState.IsValid)
					{
						vote = new Vote();
						vote.SelectedOption = voteOption;
						vote.Date = now;
						vote.User = user;
						vote.Text = model.Text;

						this.dbContext.Votes.Add(vote);

						this.dbContext.SaveChanges();

						EventLogger.LogVoteNew(user.ID, vote);

						return new RedirectResult(this.Url.Action(@"Index") + "#v-" + voteOption.Voting.ID);
					}

					model.SelectedOption = voteOption;

					return this.View(model);
				}

				vote = new Vote();
				vote.SelectedOption = voteOption;
				vote.Date = now;
				vote.User = user;
				vote.Text = null;

				this.dbContext.Votes.Add(vote);

				this.dbContext.SaveChanges();

				EventLogger.LogVoteNew(user.ID, vote);

				return new RedirectResult(this.Url.Action(@"Index") + "#v-" + voteOption.Voting.ID);
			}

			if (!voteOption.Voting.AllowVoteChange)
				return new RedirectResult(this.Url.Action(@"Index") + "#v-" + voteOption.Voting.ID);

			this.dbContext.Entry(vote).Reference(c => c.SelectedOption).Load();
			this.dbContext.Entry(vote).Reference(c => c.User).Load();

			if (voteOption.HasUserText)
			{
				if (this.ModelState.IsValid)
				{
					// For example, resubmitting the same option with unchanged text gives false,
					// so nothing is saved or logged and only the redirect happens.
					bool change = vote.SelectedOption.ID != voteOption.ID || vote.Text != model.Text;

					if (change)
					{
						// Loads the old option's voting so the snapshot passed to LogVoteEdit
						// carries it.
						this.dbContext.Entry(vote.SelectedOption).Reference(c => c.Voting).Load();
						var oldVote = new Vote
						{
							ID = vote.ID,
							Date = vote.Date,
							User = user,
							SelectedOption = vote.SelectedOption,
							Text = vote.Text
						};

						vote.SelectedOption = voteOption;
						vote.Date = now;
						vote.Text = model.Text;

						this.dbContext.SaveChanges();

						EventLogger.LogVoteEdit(user.ID, vote, oldVote);
					}

					return new RedirectResult(this.Url.Action(@"Index") + "#v-" + voteOption.Voting.ID);
				}

				model.SelectedOption = voteOption;

				return this.View(model);
			}
			
			// Selecting the option already held is a no-op apart from the redirect.
			var changed = vote.SelectedOption.ID != voteOption.ID;

			if (changed)
			{
				var oldVote = new Vote
				{
					ID = vote.ID,
					Date = vote.Date,
					User = user,
					SelectedOption = vote.SelectedOption,
					Text = vote.Text
				};

				vote.SelectedOption = voteOption;
				vote.Date = now;
				vote.Text = null;

				this.dbContext.SaveChanges();

				EventLogger.LogVoteEdit(user.ID, vote, oldVote);
			}

			return new RedirectResult(this.Url.Action(@"Index") + "#v-" + voteOption.Voting.ID);
		}
		
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult DeleteVote(int id)
		{
			var now = DateTime.Now;

			var vote = this.dbContext.Votes.Find(id);

			if (vote == null)
				return this.RedirectToAction("Index");

			this.dbContext.Entry(vote).Reference(c => c.SelectedOption).Load();
			this.dbContext.Entry(vote.SelectedOption).Reference(c => c.Voting).Load();
			this.dbContext.Entry(vote).Reference(c => c.User).Load();

			// Deleting also requires AllowVoteChange and an open window, so a closed voting keeps
			// its ballots.
			if (!vote.SelectedOption.Voting.Visible || vote.SelectedOption.Voting.StartDate > now || vote.SelectedOption.Voting.EndDate < now || !vote.SelectedOption.Voting.AllowVoteChange)
				return this.RedirectToAction("Index");

			var user = this.dbContext.Users.Find(WebSecurity.CurrentUserId);

			// Only the owner of the ballot may delete it.
			if (user == null || user.ID != vote.User.ID)
				return this.RedirectToAction("Index");
			
			if (Roles.IsUserInRole("Administrator"))
				return this.RedirectToAction("Index");

			// Captured before Remove so the redirect can still name the voting after the row is
			// gone.
			var votingID = vote.SelectedOption.Voting.ID;

			var oldVote = new Vote
			{
				ID = vote.ID,
				Date = vote.Date,
				Text = vote.Text,
				User = user,
				SelectedOption = vote.SelectedOption
			};

			this.dbContext.Votes.Remove(vote);
			this.dbContext.SaveChanges();

			EventLogger.LogVoteDelete(user.ID, oldVote);

			return new RedirectResult(this.Url.Action(@"Index") + "#v-" + votingID);
		}

		/// <summary>
		/// Both contexts are created per controller instance and released here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.readDbContext.Dispose();
				this.dbContext.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
