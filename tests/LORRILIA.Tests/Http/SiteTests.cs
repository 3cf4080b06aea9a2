using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyteTor.VALROVAN.LORRILIA.Tests.Http
{
	/// <summary>
	/// One Site is started for every class in the "Site" collection and stopped after the last one.
	/// xUnit runs the tests of one collection one at a time, which matters because they share one
	/// server and one data file.
	/// </summary>
	[CollectionDefinition("Site")]
	public class SiteCollection : ICollectionFixture<Site> { }

	/// <summary>The site as ./start-site serves it, in a web root of its own, on port LORRILIA_TEST_PORT (default 8190).</summary>
	public class Site : IDisposable
	{
		public static readonly string Port = Environment.GetEnvironmentVariable("LORRILIA_TEST_PORT") ?? "8190";
		/// <summary>
		/// Five levels up from the test output directory is taken as the repository root, where
		/// start-site and stop-site are found.
		/// </summary>
		public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
		/// <summary>
		/// The web root is named after the port, so runs on different ports keep separate data.
		/// </summary>
		public static readonly string WebRoot = Path.Combine(Path.GetTempPath(), "lorrilia-http-" + Port);

		public Site()
		{
			// A constructor that throws leaves no instance for xUnit to dispose, so a half-started
			// site is stopped here before rethrowing.
			try { Run("start-site"); }
			catch { Dispose(); throw; }
		}

		public void Dispose()
		{
			Run("stop-site");
		}

		static void Run(string script)
		{
			// EnvironmentVariables only takes effect with UseShellExecute false; with true,
			// Process.Start throws.
			var start = new ProcessStartInfo(Path.Combine(Repo, script)) { UseShellExecute = false, WorkingDirectory = Repo };
			start.EnvironmentVariables["PORT"] = Port;
			start.EnvironmentVariables["WEBROOT"] = WebRoot;
			using (Process p = Process.Start(start))
			{
				p.WaitForExit();
				// A script that exits non-zero fails the fixture, and with it every test in the
				// collection.
				if (p.ExitCode != 0)
					throw new Exception(script + " failed");
			}
		}
	}

	/// <summary>
	/// Each test starts from the starting data (the site reloads the file when its last-write time changes)
	/// and drives the site as a browser: one client with its cookies, redirects not followed.
	/// </summary>
	[Collection("Site")]
	public abstract class SiteTests
	{
		protected const string Token = "__RequestVerificationToken";
		static readonly string DataFile = Path.Combine(Site.WebRoot, "App_Data", "Lorrilia.json");
		/// <summary>
		/// Redirects are not followed, so Target can read the 302 and its Location. The cookie
		/// container keeps the sign-in and anti-forgery cookies across requests within one test.
		/// </summary>
		readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
		{
			BaseAddress = new Uri("http://127.0.0.1:" + Site.Port)
		};

		protected SiteTests()
		{
			// xUnit builds a new instance for every test, so each test starts by copying the
			// starting data over the site's file.
			File.WriteAllBytes(DataFile, File.ReadAllBytes(Path.Combine(Site.Repo, "stubs", "App_Data", "Lorrilia.json")));
		}

		protected static JObject Data()
		{
			return JObject.Parse(File.ReadAllText(DataFile));
		}

		protected static JToken Row(string section, int id)
		{
			// Returns null when the section has no row with that ID.
			return Data()[section].FirstOrDefault(r => (int)r["ID"] == id);
		}

		protected HttpResponseMessage Get(string url)
		{
			return http.GetAsync(url).Result;
		}

		/// <summary>Posts the fields given as name, value, name, value… with the anti-forgery token that the site's forms carry, unless they have one.</summary>
		protected HttpResponseMessage Post(string url, params string[] fields)
		{
			// When no token is given, the hidden fields of the home page supply it along with its
			// cookie.
			return PostFromElsewhere(url, fields.Contains(Token) ? fields : Form(Page(Get("/")), fields));
		}

		/// <summary>Posts the fields alone, as another site's page would, with this browser's cookies.</summary>
		protected HttpResponseMessage PostFromElsewhere(string url, params string[] fields)
		{
			var form = new List<KeyValuePair<string, string>>();
			// Fields come in name and value pairs; an odd count throws on the last name, which has
			// no value.
			for (int i = 0; i < fields.Length; i += 2)
				form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
			return http.PostAsync(url, new FormUrlEncodedContent(form)).Result;
		}

		/// <summary>The page's text with its character references decoded; it must have been served.</summary>
		protected static string Page(HttpResponseMessage response)
		{
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			// Decoding lets tests compare plain text such as "Dvořák" or "–" with the page.
			return WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
		}

		/// <summary>Where the response redirects to; it must be a redirect.</summary>
		protected static string Target(HttpResponseMessage response)
		{
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// OriginalString keeps the path as the site sent it, e.g.
			// "/Administration/ManageEnrolleds/1".
			return response.Headers.Location.OriginalString;
		}

		/// <summary>The page's hidden fields (the first of each name) followed by the given ones, as a browser submits its form.</summary>
		protected static string[] Form(string page, params string[] fields)
		{
			// The pattern only matches inputs written with name, type and value in that order. The
			// values are already decoded by Page and are encoded again when the form is posted.
			return Regex.Matches(page, "<input [^>]*name=\"([^\"]*)\" type=\"hidden\" value=\"([^\"]*)\"").Cast<Match>()
				.GroupBy(m => m.Groups[1].Value).SelectMany(g => new[] { g.Key, g.First().Groups[2].Value }).Concat(fields).ToArray();
		}

		protected static void InOrder(string page, params string[] texts)
		{
			List<int> at = texts.Select(t => page.IndexOf(t, StringComparison.Ordinal)).ToList();
			// Every text must appear somewhere on the page.
			Assert.DoesNotContain(-1, at);
			// The first occurrences must rise in the order the texts were given.
			Assert.Equal(at.OrderBy(i => i), at);
		}

		protected void SignIn(string login, string password = "player123")
		{
			string page = Page(Get("/Account/Login"));
			// A successful sign-in redirects to "/".
			Assert.Equal("/", Target(Post("/Account/Login", Form(page, "UserName", login, "Password", password))));
		}

		/// <summary>Signs in as the administrator and draws round 1 by the pages: default settings from FirstRound, then Draw.</summary>
		protected void DrawFirstRound()
		{
			SignIn("admin", "admin123");
			Assert.Contains("/Administration/FirstRound?code=1", Page(Get("/Administration/LSRT")));
			// The ret=2 query makes the redirect go back to FirstRound.
			Assert.Equal("/Administration/FirstRound?code=1", Target(Post("/Administration/AddDefaultLRDSettings/1?ret=2")));
			Assert.Contains("<form action=\"/Administration/FirstRound?code=1\" method=\"post\">", Page(Get("/Administration/FirstRound?code=1")));
			Assert.Equal("/Administration/EditDrawing/1", Target(Post("/Administration/FirstRound?code=1")));
		}

		/// <summary>Confirms the drawing of the round, then marks all its matches "Not played" from Administration Index.</summary>
		protected void ConfirmAndPlay(int round)
		{
			Assert.Equal("/Administration", Target(Post("/Administration/EditDrawingDraw/" + round)));
			// Outcome 5 is posted because the page offers it as "Not played".
			Assert.Contains("<option value=\"5\">Not played</option>", Page(Get("/Administration")));
			Assert.Equal("/Administration", Target(Post("/Administration/MarkAllUnknownMatchesAs/" + round, "outcomeId", "5")));
		}
	}
}
