/*
 * Gives each test a private JSON data file, a context and seeded players, a match system and a
 * season. The static constructor runs once for the domain. It prepares System.Web hosting data and
 * membership, then starts a loopback SMTP listener that fills Mails. The instance constructor
 * writes the seed file and then saves entities one by one through Add, so later entities can refer
 * to earlier ones. Players are referred to by their index in U.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.Web;
using CyteTor.VALROVAN.LORRILIA.Models;
using WebMatrix.WebData;
using Xunit;

/// <summary>
/// Tests run one at a time because DataDirectory, HttpContext.Current and Mails are shared by the
/// whole process.
/// </summary>
[CollectionDefinition("Db", DisableParallelization = true)]
public class DbCollection { }

/// <summary>
/// Each test gets a fresh data file with 14 players and an administrator, the match system "sets to 2"
/// (2:0, 2:1, 1:2, 0:2, "Not played"), its points system A (3, 2, 1, 0, 0) and a league season.
/// </summary>
public abstract class DbTests
{
	static readonly string root = Path.Combine(Path.GetTempPath(), "lorrilia-tests-" + Guid.NewGuid().ToString("N"));
	/// <summary>Mails received by the test SMTP listener: recipients, then the message.</summary>
	protected static readonly List<string[]> Mails = new List<string[]>();
	protected readonly StandardDbContext Db;
	protected readonly User Admin;
	/// <summary>
	/// The leading null makes U[i] the player with login "p" + i, so helpers and assertions can use
	/// 1-based player numbers.
	/// </summary>
	protected readonly List<User> U = new List<User> { null };
	protected readonly MatchSystem Sets;
	protected readonly MatchOutcome W20, W21, L12, L02, NotPlayed;
	protected readonly MatchPointsSystem Mps;
	protected readonly LeagueSeason Season;

	static DbTests()
	{
		AppDomain.CurrentDomain.DomainUnload += (sender, e) => Directory.Delete(root, true);
		// Mono's System.Web outside a host: the application is "/" in the base directory, and once HttpRuntime starts, all configuration
		// is read from "<calling assembly>.config" there (xunit's domain has no entry assembly), i.e. System.Web.dll.config.
		AppDomain.CurrentDomain.SetData(".appVPath", "/");
		AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
		// The third argument overwrites the copy left by an earlier run.
		File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Web.dll.config"), true);
		// This comes after the copy, because configuration is read from that file once HttpRuntime
		// starts.
		string app = HttpRuntime.AppDomainAppVirtualPath;
		// Membership uses the Users table with ID and Login columns, and creates no tables. The
		// roles it needs come from the seed file.
		WebSecurity.InitializeDatabaseConnection("DefaultConnection", "Users", "ID", "Login", false);
		// Mono's SmtpClient ignores the configured delivery method, so mail goes to a listener on a free port.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		// Port 0 lets the system pick a free port. The next line writes that port into the SMTP
		// settings that SmtpClient reads by default.
		listener.Start();
		((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		// As a background thread, the listener does not keep the process alive after the tests.
		new Thread(() => ReceiveMails(listener)) { IsBackground = true }.Start();
	}

	/// <summary>
	/// Serves one connection at a time. It greets with 220 and collects RCPT lines into recipients.
	/// On DATA it reads the body up to a lone "." line. It ends with 221 on QUIT or when the stream
	/// closes.
	/// </summary>
	static void ReceiveMails(TcpListener listener)
	{
		while (true)
			using (TcpClient client = listener.AcceptTcpClient())
			using (StreamReader reader = new StreamReader(client.GetStream()))
			using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
			{
				writer.WriteLine("220 test");
				string recipients = "";
				// The loop's step answers every command with 250, including the one after a
				// message body.
				for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT"); writer.WriteLine("250 OK"))
				{
					if (line.StartsWith("RCPT"))
						recipients += line;
					if (!line.StartsWith("DATA"))
						continue;
					writer.WriteLine("354 go on");
					string data = "";
					for (string d; (d = reader.ReadLine()) != "."; )
						data += d + "\n";
					// Tests read Mails on their own threads, so additions are locked.
					lock (Mails)
						Mails.Add(new[] { recipients, data });
				}
				writer.WriteLine("221 bye");
			}
	}

	protected DbTests()
	{
		// A new directory per test gives a new file path, so no test sees another's rows.
		string dir = Path.Combine(root, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		AppDomain.CurrentDomain.SetData("DataDirectory", dir);
		// Links the Administrator role to user ID 1. Admin is the first user added below.
		File.WriteAllText(Path.Combine(dir, "Lorrilia.json"),
			"{\"webpages_Roles\":[{\"RoleId\":1,\"RoleName\":\"Administrator\"}],\"webpages_UsersInRoles\":[{\"UserId\":1,\"RoleId\":1}]}");
		// Clears any principal that SignIn set in an earlier test.
		HttpContext.Current = null;
		lock (Mails)
			Mails.Clear();
		Db = new StandardDbContext();
		Admin = Add(new User { Login = "admin", Name = "Ad", Surname = "Min", Email = "admin@example.com", AccountActive = true });
		for (int i = 1; i <= 14; i++)
			U.Add(Add(new User { Login = "p" + i, Name = "N", Surname = "P" + i.ToString("00"), Email = "p" + i + "@example.com", AccountActive = true }));
		Sets = Add(new MatchSystem { Name = "Sets to 2" });
		W20 = Outcome("2:0", 2, true);
		W21 = Outcome("2:1", 2, true);
		L12 = Outcome("1:2", 1, false);
		L02 = Outcome("0:2", 0, false);
		NotPlayed = Outcome("Not played", 0, false);
		NotPlayed.Scratch = true;
		W20.OppositeOutcome = L02; L02.OppositeOutcome = W20; W21.OppositeOutcome = L12; L12.OppositeOutcome = W21; NotPlayed.OppositeOutcome = NotPlayed;
		// Points A maps 2:0, 2:1, 1:2, 0:2 and Not played to 3, 2, 1, 0 and 0.
		Mps = Points("A", 3, 2, 1, 0, 0);
		Season = Add(new LeagueSeason { League = new League { Name = "L" }, Sequence = 1, Name = "S1" });
	}

	/// <summary>
	/// Finds the context's DbSet&lt;T&gt; property by type. First throws when the context has none.
	/// The entity is saved at once.
	/// </summary>
	protected T Add<T>(T entity) where T : class
	{
		((System.Data.Entity.DbSet<T>)typeof(StandardDbContext).GetProperties().First(p => p.PropertyType == typeof(System.Data.Entity.DbSet<T>)).GetValue(Db)).Add(entity);
		Db.SaveChanges();
		return entity;
	}

	MatchOutcome Outcome(string text, int games, bool won)
	{
		return Add(new MatchOutcome { MatchSystem = Sets, Outcome = text, ByPlayerWonGames = games, PlayerWon = won });
	}

	/// <summary>A points system of "sets to 2" giving the points for 2:0, 2:1, 1:2, 0:2 and "Not played".</summary>
	protected MatchPointsSystem Points(string name, params int[] points)
	{
		MatchPointsSystem mps = Add(new MatchPointsSystem { Name = name, MatchSystem = Sets });
		MatchOutcome[] outcomes = { W20, W21, L12, L02, NotPlayed };
		// Points pair with outcomes by position. Fewer points leave later outcomes without a row,
		// and more than five throw.
		for (int i = 0; i < points.Length; i++)
			Add(new MatchOutcomePoints { MatchPointsSystem = mps, MatchOutcome = outcomes[i], Points = points[i] });
		return mps;
	}

	/// <summary>A round from the 1st to the 20th of month "sequence" of 2020.</summary>
	protected LeagueRound Round(int sequence, bool drawn = true)
	{
		// The sequence doubles as the month, so only sequences 1 to 12 work. Rounds are drawn
		// unless told otherwise.
		return Add(new LeagueRound { LeagueSeason = Season, Sequence = sequence, Drawn = drawn,
			StartDate = new DateTime(2020, sequence, 1), EndDate = new DateTime(2020, sequence, 20) });
	}

	protected LeagueGroup Group(LeagueRound round, int sequence, int points, params int[] players)
	{
		// Players are U indices. For example, Group(r, 1, 0, 1, 2) puts p1 and p2 in group 1.
		// Every group uses Mps.
		LeagueGroup g = Add(new LeagueGroup { LeagueRound = round, Sequence = sequence, Points = points, MatchPointsSystem = Mps });
		foreach (int p in players)
			Add(new UserInGroup { User = U[p], Group = g });
		return g;
	}

	protected Match Played(LeagueGroup g, int player1, int player2, MatchOutcome outcome)
	{
		return Add(new Match { Group = g, User1 = U[player1], User2 = U[player2], MatchOutcome = outcome });
	}

	protected UnconfirmedMatch Claimed(LeagueGroup g, int player, int opponent, MatchOutcome outcome)
	{
		return Add(new UnconfirmedMatch { Group = g, Player = U[player], Opponent = U[opponent], MatchOutcome = outcome });
	}

	/// <summary>
	/// A new context reads what was saved, rather than the objects Db holds.
	/// </summary>
	protected static StandardDbContext Fresh()
	{
		return new StandardDbContext();
	}

	protected int Player(User user)
	{
		// Gives -1 for a user who is not in U, such as Admin.
		return U.FindIndex(u => u != null && u.ID == user.ID);
	}

	/// <summary>The players of the round's groups, by group sequence, as "1,2|3,4".</summary>
	protected string Drawing(LeagueRound round)
	{
		StandardDbContext db = Fresh();
		// ToList ends the group query before each group's own member query runs. Players are
		// listed in ascending index.
		return string.Join("|", db.LeagueGroups.Where(g => g.LeagueRound.ID == round.ID).OrderBy(g => g.Sequence).ToList()
			.Select(g => string.Join(",", db.UsersInGroups.Where(u => u.Group.ID == g.ID).Select(u => Player(u.User)).OrderBy(p => p))));
	}

	protected static void SignIn(string login)
	{
		// The principal carries the login with no roles.
		HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()))
		{
			User = new GenericPrincipal(new GenericIdentity(login), new string[0])
		};
	}
}
