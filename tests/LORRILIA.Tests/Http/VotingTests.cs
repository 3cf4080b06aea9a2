/*
 * Checks the voting pages for guests and signed-in players against the starting data, where the
 * file holds a single vote, ID 1, owned by novak. Posts carrying the token must redirect to the
 * voting's anchor on the index. Posts without it must leave the stored votes untouched.
 */
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using Xunit;

namespace CyteTor.VALROVAN.LORRILIA.Tests.Http
{
	public class VotingTests : SiteTests
	{
		/// <summary>
		/// Titles of the two votings; only the first is shown to guests.
		/// </summary>
		const string Public = "When should league matches be played?", Private = "Should the next season have a second tournament?";

		[Fact]
		public void IndexShowsPrivateVotingsAndTheOwnVoteOnlyToThoseSignedIn()
		{
			string guest = Page(Get("/Voting"));
			Assert.Contains(Public, guest);
			Assert.DoesNotContain(Private, guest);

			SignIn("novak");
			string page = Page(Get("/Voting"));
			Assert.Contains(Private, page);
			// The signed-in player's own choice carries the localized your-vote suffix.
			Assert.Contains("Saturday mornings (" + LocStrRes.VotingIndexYourVote + ")", page);
		}

		[Fact]
		public void VoteForAnOptionWithTextAsksForTheText()
		{
			SignIn("svoboda");
			Assert.Contains(Public + ": Other (write your own)", Page(Get("/Voting/Vote/3")));

			// Option 3 needs text, so an empty Text serves the form again with the required-field
			// message and stores no vote for user 3.
			string refused = Page(Post("/Voting/Vote/3", "VoteOptionID", "3", "Text", ""));
			Assert.Contains(">" + string.Format(LocStrRes.GeneralRequiredAttributeErrorMessage, LocStrRes.VotingModelsAddVoteModelTextDisplayName) + "</span>", refused);
			Assert.DoesNotContain(Data()["Votes"], v => (int)v["User"] == 3);

			Assert.Equal("/Voting#v-1", Target(Post("/Voting/Vote/3", "VoteOptionID", "3", "Text", "Sunday afternoons")));
			var vote = Data()["Votes"].Single(v => (int)v["User"] == 3);
			Assert.Equal(3, (int)vote["SelectedOption"]);
			Assert.Equal("Sunday afternoons", (string)vote["Text"]);
		}

		[Fact]
		public void VoteForAnotherOptionChangesTheVote()
		{
			SignIn("novak");
			Get("/Voting/Vote/2");
			// Without the token the existing vote still points at option 1.
			PostFromElsewhere("/Voting/Vote", "VoteOptionID", "2");
			Assert.Equal(1, (int)Data()["Votes"].Single()["SelectedOption"]);

			// Choosing option 2 updates vote 1 in place instead of adding a second vote.
			Assert.Equal("/Voting#v-1", Target(Post("/Voting/Vote", "VoteOptionID", "2")));
			var vote = Data()["Votes"].Single();
			Assert.Equal(1, (int)vote["ID"]);
			Assert.Equal(2, (int)vote["SelectedOption"]);
		}

		[Fact]
		public void DeleteVoteRemovesTheVote()
		{
			SignIn("novak");
			Get("/Voting/DeleteVote/1");
			PostFromElsewhere("/Voting/DeleteVote/1");
			Assert.Single(Data()["Votes"]);

			// With the token the only vote is removed.
			Assert.Equal("/Voting#v-1", Target(Post("/Voting/DeleteVote/1")));
			Assert.Empty(Data()["Votes"]);
		}
	}
}
