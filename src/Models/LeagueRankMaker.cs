/*
 * Builds a season's league ranking from its drawn league rounds and its tournaments. GetLrotList
 * collects and orders those entries, and Rank(LeagueRound) cuts the list after the given round.
 * Rank(list) asks getPoints for each entry's per-user points, then applies the season's point
 * rules through applyRules and removeExtremes. Finally it sorts the users and assigns shared rank
 * ranges. The StandardDbContext passed in serves every query and explicit reference load, so it
 * must stay usable while any method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LeagueRankMaker
    {
        private StandardDbContext dbContext;

        public LeagueRankMaker(StandardDbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException("DbContext can not be null.");
            }
            this.dbContext = dbContext;
        }

        public List<LeagueRoundOrTournament> GetLrotList(LeagueSeason leagueSeason)
        {
            List<LeagueRoundOrTournament> lrots = new List<LeagueRoundOrTournament>();
            // Only drawn rounds count, while every tournament of the season is taken.
            foreach (LeagueRound lr in dbContext.LeagueRounds.Where(c => c.LeagueSeason.ID == leagueSeason.ID && c.Drawn).ToList())
            {
                lrots.Add(new LeagueRoundOrTournament(lr));
            }
            foreach (Tournament t in dbContext.Tournaments.Where(c => c.LeagueSeason.ID == leagueSeason.ID).ToList())
            {
                lrots.Add(new LeagueRoundOrTournament(t));
            }
            // Rank relies on this order both to cut the list after a round and for what "last"
            // means in the UseLastOnly and UsePlayedOnly rules.
            lrots.Sort(new LeagueRoundOrTournamentByDatesAndSequenceComparer());
            return lrots;
        }

        public LeagueRank Rank(LeagueRound leagueRound)
        {
            // The LeagueSeason reference must be loaded first, because GetLrotList reads
            // leagueSeason.ID.
            dbContext.Entry(leagueRound).Reference(c => c.LeagueSeason).Load();
            List<LeagueRoundOrTournament> lrots = new List<LeagueRoundOrTournament>();
            foreach (LeagueRoundOrTournament lrot in GetLrotList(leagueRound.LeagueSeason))
            {
                lrots.Add(lrot);
                // A round that is not in the list, such as one not yet drawn, never matches, so
                // every entry of the season is kept.
                if (lrot.IsLeagueRound && lrot.LeagueRound.ID == leagueRound.ID)
                {
                    break;
                }
            }
            return Rank(lrots);
        }

        public LeagueRank Rank(List<LeagueRoundOrTournament> lrots)
        {
            // Header and Data stay index-aligned: Data[i] holds the points for Header[i].
            LeagueRank rank = new LeagueRank() { Header = lrots, Data = new List<UsersData<int>>(), UserLeagueRanks = new List<UserLeagueRank>() };
            Dictionary<int, User> users = new Dictionary<int, User>();
            GroupResultsEvaluator gre = new GroupResultsEvaluator(dbContext);
            foreach (LeagueRoundOrTournament lrot in lrots)
            {
                UsersData<int> data = getPoints(lrot, gre);
                foreach (User user in data.GetUsers())
                {
                    // Keying by ID means a user who scores in several entries is ranked once.
                    users[user.ID] = user;
                }
                rank.Data.Add(data);
            }
            // For an empty list, the rank comes back with empty Data and UserLeagueRanks, and no
            // season is looked up.
            if (lrots.Count == 0)
            {
                return rank;
            }

            LeagueSeason season;
            // The rules of the first entry's season are applied to every entry.
            if (lrots[0].IsLeagueRound)
            {
                dbContext.Entry(lrots[0].LeagueRound).Reference(c => c.LeagueSeason).Load();
                season = lrots[0].LeagueRound.LeagueSeason;
            }
            else
            {
                dbContext.Entry(lrots[0].Tournament).Reference(c => c.LeagueSeason).Load();
                season = lrots[0].Tournament.LeagueSeason;
            }
            // Either rules list may be null, in which case applyRules simply sums all the points.
            List<LeagueRankPointsRule> leagueRules = season.RankPointsForLeagueRules;
            List<LeagueRankPointsRule> tournamentRules = season.RankPointsForTournamentsRules;

            List<UserLeagueRank> ulrs = new List<UserLeagueRank>();
            foreach (User user in users.Values)
            {
                List<int?> leaguePoints = new List<int?>();
                List<int?> tournamentPoints = new List<int?>();
                for (int i = 0; i < lrots.Count; i++)
                {
                    // Null marks an entry where the user has no points, as distinct from 0;
                    // UsePlayedOnly and the ApplyIfAtLeast count depend on that difference.
                    int? points = null;
                    if (rank.Data[i].ContainsKey(user))
                    {
                        points = rank.Data[i][user];
                    }
                    (lrots[i].IsLeagueRound ? leaguePoints : tournamentPoints).Add(points);
                }
                // Initializers run in order, so LeaguePoints is summed before applyRules can
                // remove items from leaguePoints in place.
                ulrs.Add(new UserLeagueRank()
                {
                    User = user,
                    LeaguePoints = leaguePoints.Sum(p => p ?? 0),
                    LeaguePointsToRank = applyRules(leaguePoints, leagueRules),
                    TournamentPoints = tournamentPoints.Sum(p => p ?? 0),
                    TournamentPointsToRank = applyRules(tournamentPoints, tournamentRules)
                });
            }

            // Users are ordered by total ranked points, descending, with ties broken by surname
            // and then name.
            rank.UserLeagueRanks = ulrs.OrderByDescending(u => u.LeaguePointsToRank + u.TournamentPointsToRank)
                .ThenBy(u => u.User.Surname).ThenBy(u => u.User.Name).ToList();
            List<UserLeagueRank> ranks = rank.UserLeagueRanks;
            // Forward pass: a tie copies the previous RankFrom. Totals 10, 8, 8, 5 give RankFrom
            // 1, 2, 2, 4.
            for (int i = 0; i < ranks.Count; i++)
            {
                bool tie = i > 0 && ranks[i - 1].LeaguePointsToRank + ranks[i - 1].TournamentPointsToRank == ranks[i].LeaguePointsToRank + ranks[i].TournamentPointsToRank;
                ranks[i].RankFrom = tie ? ranks[i - 1].RankFrom : i + 1;
            }
            // Backward pass: a user whose RankFrom equals the next one's copies that RankTo. The
            // same totals give RankTo 1, 3, 3, 4.
            for (int i = ranks.Count - 1; i >= 0; i--)
            {
                bool tie = i < ranks.Count - 1 && ranks[i + 1].RankFrom == ranks[i].RankFrom;
                ranks[i].RankTo = tie ? ranks[i + 1].RankTo : i + 1;
            }
            return rank;
        }

        private UsersData<int> getPoints(LeagueRoundOrTournament lrot, GroupResultsEvaluator gre)
        {
            List<User> users = new List<User>();
            List<int> points = new List<int>();
            if (lrot.IsLeagueRound)
            {
                // Groups are taken in Sequence order, and each user's score is collected group by
                // group.
                List<LeagueGroup> groups = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == lrot.LeagueRound.ID).OrderBy(g => g.Sequence).ToList();
                foreach (LeagueGroup group in groups)
                {
                    dbContext.Entry(group).Reference(c => c.MatchPointsSystem).Load();
                    UsersData<ResultsData> resultsData = gre.CalculateResultsData(gre.GetResults(group, true, false), CalculateDataStrategy.UseConfirmedOnly, group.MatchPointsSystem);
                    foreach (User user in resultsData.GetUsers())
                    {
                        users.Add(user);
                        // A user's score is the group's own Points plus the points that user
                        // earned from confirmed matches in that group.
                        points.Add(group.Points + resultsData[user].Points);
                    }
                }
            }
            else
            {
                // Results without a User are skipped, since they cannot be matched to a ranked
                // user.
                List<TournamentResult> results = dbContext.TournamentResults.Where(r => r.Tournament.ID == lrot.Tournament.ID && r.User != null).ToList();
                foreach (TournamentResult result in results)
                {
                    // The query does not bring the User along, so it is loaded explicitly before
                    // use.
                    dbContext.Entry(result).Reference(c => c.User).Load();
                    users.Add(result.User);
                    points.Add(result.Points);
                }
            }
            // users and points are paired by index, and the dictionary inside UsersData is keyed
            // by user ID.
            UsersData<int> data = new UsersData<int>(users);
            for (int i = 0; i < users.Count; i++)
            {
                data[users[i]] = points[i];
            }
            return data;
        }

        /// <summary>
        /// Rules run in list order, and each one acts on what the previous rules left. For example,
        /// [5, null, 3, 7] with UseBestOnly Value 2 drops the null (counted as 0) and then 3, which
        /// sums to 12.
        /// </summary>
        private int applyRules(List<int?> points, List<LeagueRankPointsRule> rules)
        {
            if (rules != null)
            {
                foreach (LeagueRankPointsRule rule in rules)
                {
                    switch (rule.Type)
                    {
                        case LeagueRankPointsRuleType.UseLastOnly:
                            // Skip with a negative count returns everything, so a Value larger
                            // than the count keeps all entries. For [5, null, 3, 7] with Value 2,
                            // the result is [3, 7].
                            points = points.Skip(points.Count - rule.Value).ToList();
                            break;
                        case LeagueRankPointsRuleType.UsePlayedOnly:
                            // Missing entries are dropped before taking the last Value. For [5,
                            // null, 3, 7] with Value 2, this gives [5, 3, 7] and then [3, 7].
                            points = points.Where(p => p.HasValue).ToList();
                            points = points.Skip(points.Count - rule.Value).ToList();
                            break;
                        case LeagueRankPointsRuleType.UseBestOnly:
                            // Removes the Count minus Value lowest entries; if Value is at least
                            // Count, nothing is removed.
                            removeExtremes(points, points.Count - rule.Value, false);
                            break;
                        case LeagueRankPointsRuleType.DontUseBest:
                        case LeagueRankPointsRuleType.DontUseWorst:
                            // Only entries that hold points count toward ApplyIfAtLeast. For
                            // example, [5, null, 3, 7] has 3 such entries.
                            if (points.Count(p => p.HasValue) >= rule.ApplyIfAtLeast)
                            {
                                removeExtremes(points, rule.Value, rule.Type == LeagueRankPointsRuleType.DontUseBest);
                            }
                            break;
                    }
                }
            }
            // Entries still missing add 0 to the sum.
            return points.Sum(p => p ?? 0);
        }

        private void removeExtremes(List<int?> points, int count, bool highest)
        {
            // The loop stops early once the list is empty, and a count of 0 or less removes
            // nothing.
            for (int i = 0; i < count && points.Count > 0; i++)
            {
                // A missing entry counts as 0, so it is removed first when the lowest value is
                // wanted.
                int extreme = highest ? points.Max(p => p ?? 0) : points.Min(p => p ?? 0);
                // Only the first entry holding the extreme value is removed in each pass.
                points.RemoveAt(points.FindIndex(p => (p ?? 0) == extreme));
            }
        }
    }
}
