/*
 * Entity Framework context for the application's data, with one DbSet per entity type.
 * LeagueRankMaker queries through these sets and loads related references explicitly with
 * Entry(...).Reference(...).Load().
 */
using System.Data.Entity;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class StandardDbContext : DbContext
	{
		/// <summary>
		/// Uses the connection string named DefaultConnection, the same name the membership filter
		/// passes to WebSecurity.
		/// </summary>
		public StandardDbContext()
			: base("DefaultConnection")
		{
		}

		/// <summary>
		/// The User entity's ID and Login are the columns that WebSecurity is told to use in the
		/// Users table.
		/// </summary>
		public DbSet<User> Users { get; set; }
		public DbSet<League> Leagues { get; set; }
		public DbSet<LeagueSeason> LeagueSeasons { get; set; }
		public DbSet<LeagueRound> LeagueRounds { get; set; }
		public DbSet<LeagueGroup> LeagueGroups { get; set; }
		public DbSet<UserInGroup> UsersInGroups { get; set; }
		public DbSet<WildCard> WildCards { get; set; }
		public DbSet<ActualLeagueRound> ActualLeagueRounds { get; set; }
		public DbSet<UserEnteringLeagueRound> UsersEnteringLeagueRounds { get; set; }
		public DbSet<UserLeavingLeagueRound> UsersLeavingLeagueRounds { get; set; }
		public DbSet<LRDSettings> LRDSettings { get; set; }
		public DbSet<MatchSystem> MatchSystems { get; set; }
		public DbSet<MatchOutcome> MatchOutcomes { get; set; }
		public DbSet<MatchPointsSystem> MatchPointsSystems { get; set; }
		public DbSet<MatchOutcomePoints> MatchOutcomePoints { get; set; }
		public DbSet<Match> Matches { get; set; }
		public DbSet<UnconfirmedMatch> UnconfirmedMatches { get; set; }
		public DbSet<RevertedMatch> RevertedMatches { get; set; }
		public DbSet<Tournament> Tournaments { get; set; }
		public DbSet<TournamentResult> TournamentResults { get; set; }
		public DbSet<Enrollment> Enrollments { get; set; }
		public DbSet<Enrolled> Enrolleds { get; set; }
		public DbSet<Voting> Votings { get; set; }
		public DbSet<VoteOption> VoteOptions { get; set; }
		public DbSet<Vote> Votes { get; set; }
		public DbSet<Event> Events { get; set; }
		public DbSet<WatchedEvent> WatchedEvents { get; set; }
		public DbSet<IntegrityError> IntegrityErrors { get; set; }
		public DbSet<Error> Errors { get; set; }
	}
}
