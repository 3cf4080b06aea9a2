/*
 * Drives the enrollment administration pages of enrollment 1 as the signed-in administrator. After
 * each post it checks both the redirect the site returns and the stored data file. Each test
 * starts from the data the base class restores, so the IDs and names in the class summary hold for
 * every test. Post adds the anti-forgery token taken from the home page. PostFromElsewhere sends
 * the form without that token, and the tests use it to show that such a post leaves the data as it
 * was.
 */
using System.Linq;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyteTor.VALROVAN.LORRILIA.Tests.Http
{
	/// <summary>Enrollment 1 (round 2): Svoboda, Dvořák (confirmed), Černý and the anonymous Zeman Karel (ID 4, unconfirmed).</summary>
	public class EnrollmentTests : SiteTests
	{
		/// <summary>
		/// Every accepted post on these pages is expected to redirect back to this management page
		/// of enrollment 1.
		/// </summary>
		const string Manage = "/Administration/ManageEnrolleds/1";

		public EnrollmentTests()
		{
			// Runs before each test and after the base constructor has restored the data file, so
			// every test acts with administrator rights.
			SignIn("admin", "admin123");
		}

		[Fact]
		public void ManageEnrolledsSortsByUserOrByDate()
		{
			// The default order is by name, and only these three names are checked for their
			// relative order.
			InOrder(Page(Get(Manage)), "Dvořák", "Svoboda", "Zeman");
			// With sortOrder=date all four entries are expected in order of their enrollment date.
			InOrder(Page(Get(Manage + "?sortOrder=date")), "Svoboda", "Dvořák", "Černý", "Zeman");
		}

		[Fact]
		public void EnrolledAddPlayerOffersPlayersNotEnrolledAndAddsOneConfirmed()
		{
			// The picker offers only players not yet in the enrollment: Novák is listed, while the
			// enrolled Svoboda and the administrator account are left out.
			string page = Page(Get("/Administration/EnrolledAddPlayer/1"));
			Assert.Contains("Novák, Jan", page);
			Assert.DoesNotContain("Svoboda, Petr", page);
			Assert.DoesNotContain("Lorrilia, Administrator", page);

			// Adding user 2 redirects to the management page, and the new row is stored already
			// confirmed.
			Assert.Equal(Manage, Target(Post("/Administration/EnrolledAddPlayer/1", "EnrollmentID", "1", "UserID", "2")));
			var added = Data()["Enrolleds"].Single(e => (int?)e["User"] == 2 && (int)e["Enrollment"] == 1);
			Assert.True((bool)added["Confirmed"]);
		}

		[Fact]
		public void EnrolledAddAnonymousAddsANameAndRefusesADuplicate()
		{
			Assert.Contains("name=\"Surname\"", Page(Get("/Administration/EnrolledAddAnonymous/1")));
			Assert.Equal(Manage, Target(Post("/Administration/EnrolledAddAnonymous/1", "EnrollmentID", "1", "Surname", "Beneš", "Name", "Jiří")));
			// An anonymous entry is stored with a null User and the names given.
			Assert.Single(Data()["Enrolleds"], e => (string)e["Surname"] == "Beneš" && (string)e["Name"] == "Jiří" && e["User"].Type == JTokenType.Null);

			// Zeman Karel already exists as anonymous entry 4, so the form is served again with
			// the localized duplicate message instead of a redirect, and no second Zeman row is
			// written.
			string refused = Page(Post("/Administration/EnrolledAddAnonymous/1", "EnrollmentID", "1", "Surname", "Zeman", "Name", "Karel"));
			Assert.Contains(string.Format(LocStrRes.AdministrationEnrolledAddAnonymousDuplicateAnonymousFormat, "Zeman", "Karel"), refused);
			Assert.Single(Data()["Enrolleds"], e => (string)e["Surname"] == "Zeman");
		}

		[Fact]
		public void EnrolledEditAnonymousRenames()
		{
			Assert.Contains("value=\"Zeman\"", Page(Get("/Administration/EnrolledEditAnonymous/4")));
			// Entry 4 is renamed in place and keeps its ID.
			Assert.Equal(Manage, Target(Post("/Administration/EnrolledEditAnonymous/4", "EnrollmentID", "4", "Surname", "Zemanová", "Name", "Karla")));
			var enrolled = Row("Enrolleds", 4);
			Assert.Equal("Zemanová", (string)enrolled["Surname"]);
			Assert.Equal("Karla", (string)enrolled["Name"]);
		}

		[Fact]
		public void EnrolledDeleteRemovesTheEntry()
		{
			// Loads the confirmation page first, so the client holds the site's cookies before the
			// post without a token, which must leave row 4 in place.
			Get("/Administration/EnrolledDelete/4");
			PostFromElsewhere("/Administration/EnrolledDelete/4");
			Assert.NotNull(Row("Enrolleds", 4));

			Assert.Equal(Manage, Target(Post("/Administration/EnrolledDelete/4")));
			Assert.Null(Row("Enrolleds", 4));
			// Only entry 4 goes, and four rows remain in the whole file.
			Assert.Equal(4, Data()["Enrolleds"].Count());
		}

		[Fact]
		public void EnrolledConfirmConfirmsOnlyThatEntry()
		{
			Assert.Equal(Manage, Target(Post("/Administration/EnrolledConfirm/3")));
			Assert.True((bool)Row("Enrolleds", 3)["Confirmed"]);
			// Confirming entry 3 must leave the unconfirmed entry 4 as it was.
			Assert.False((bool)Row("Enrolleds", 4)["Confirmed"]);
		}

		[Fact]
		public void EnrolledConfirmAllUnconfirmedConfirmsTheWholeEnrollment()
		{
			Assert.Equal(Manage, Target(Post("/Administration/EnrolledConfirmAllUnconfirmed/1")));
			// The check covers every row in the file, not only enrollment 1's, so the starting
			// data must hold no unconfirmed entry in any other enrollment.
			Assert.All(Data()["Enrolleds"], e => Assert.True((bool)e["Confirmed"]));
		}
	}
}
