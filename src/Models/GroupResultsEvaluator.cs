using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>
    /// Evaluates, extracts and calculates data about matches in group.
    /// </summary>
    public class GroupResultsEvaluator
    {
        /// <summary>
        /// All queries and reference loads below go through this context, so every returned entity
        /// is tracked by it.
        /// </summary>
        private StandardDbContext dbContext;

        /// <summary>
        /// Class constructor with required parameters.
        /// </summary>
        /// <param name="dbContext">Active dbContext.</param>
        public GroupResultsEvaluator(StandardDbContext dbContext)
        {
            if (dbContext == null)
                throw new ArgumentNullException("DbContext can not be null.");

            this.dbContext = dbContext;
        }

        /// <summary>
        /// Loads confirmed and/or unconfirmed match results in specified league group and returns UserXUserData object with loaded Result objects.
        /// </summary>
        /// <param name="lg">Specified LeagueGroup.</param>
        /// <param name="confirmed">Load confirmed match results if true.</param>
        /// <param name="unconfirmed">Load unconfirmed match results if true.</param>
        /// <returns>UserXUserData object with loaded Result objects.</returns>
        public UserXUserData<Result> GetResults(LeagueGroup lg, bool confirmed = true, bool unconfirmed = true)
        {
            // Users come from the group's membership, ordered by surname and then name. This order
            // is the one handed to the returned matrix.
            List<User> users = dbContext.UsersInGroups.Where(u => u.Group.ID == lg.ID).OrderBy(u => u.User.Surname).ThenBy(u => u.User.Name).Select(u => u.User).ToList();
            UserXUserData<Result> results = new UserXUserData<Result>(users);

            // Every ordered pair of distinct users gets an empty Result, so each cell read or
            // compared with MatchOutcomeType.Unknown below has an entry. A user's own cell is
            // never set.
            for(int i = 0; i < users.Count; i++)
            {
                for (int j = 0; j < users.Count; j++)
                {
                    if (users[i].ID != users[j].ID)
                        results[users[i], users[j]] = new Result();
                }
            }

            // load confirmed matches
            if (confirmed == true)
            {
                // A confirmed match is stored once, as User1 against User2. Both directions of the
                // matrix are filled from it, the reverse one with the opposite outcome.
                List<Match> matches = dbContext.Matches.Where(m => m.Group.ID == lg.ID).ToList();
                foreach (Match m in matches)
                {
                    dbContext.Entry<Match>(m).Reference<User>(c => c.User1).Load();
                    dbContext.Entry<Match>(m).Reference<User>(c => c.User2).Load();

                    // Self-matches, matches with a player outside the group, and pairs already
                    // filled in either direction are logged and skipped. The first stored match
                    // for a pair wins.
                    if (m.User1.ID == m.User2.ID)
                    {
                        IntegrityErrorLogger.LogIntegrityError(String.Format("Match id={0} Player id{1} playing against himself. Skipping match.", m.ID, m.User1.ID));
                        continue;
                    }
                        
                    if (!results.ContainsKey(m.User1) || !results.ContainsKey(m.User2))
                    {
                        IntegrityErrorLogger.LogIntegrityError(String.Format("Match id={0} doesn't belong to LeagueGroup id={1}. Skipping match.", m.ID, lg.ID));
                        continue;
                    }

                    if (results[m.User1, m.User2].MatchOutcomeType != MatchOutcomeType.Unknown || 
                        results[m.User2, m.User1].MatchOutcomeType != MatchOutcomeType.Unknown)
                    {
                        IntegrityErrorLogger.LogIntegrityError(String.Format("Match User1 ID={0} vs User2 ID={1} saved as well in opposite order. Skipping match.", m.User1.ID, m.User2.ID));
                        continue;
                    }

                    // Loads the outcome, its opposite and the opposite's opposite, so both stored
                    // Results have two levels of outcome loaded. CalculateResultsData reads
                    // MatchOutcome.OppositeOutcome for lost games.
                    dbContext.Entry<Match>(m).Reference<MatchOutcome>(c => c.MatchOutcome).Load();
                    dbContext.Entry<MatchOutcome>(m.MatchOutcome).Reference<MatchOutcome>(c => c.OppositeOutcome).Load();
                    dbContext.Entry<MatchOutcome>(m.MatchOutcome.OppositeOutcome).Reference<MatchOutcome>(c => c.OppositeOutcome).Load();
                    
                    results[m.User1, m.User2] = new Result(MatchOutcomeType.Confirmed, m.MatchOutcome);
                    results[m.User2, m.User1] = new Result(MatchOutcomeType.Confirmed, m.MatchOutcome.OppositeOutcome);
                }
            }

            // load unconfirmed matches (or conflicted)
            if (unconfirmed == true)
            {
                // An unconfirmed match is one player's claim, so it fills only the
                // Player-to-Opponent cell.
                List<UnconfirmedMatch> umatches = dbContext.UnconfirmedMatches.Where(m => m.Group.ID == lg.ID).ToList();
                foreach (UnconfirmedMatch um in umatches)
                {
                    dbContext.Entry<UnconfirmedMatch>(um).Reference<User>(c => c.Player).Load();
                    dbContext.Entry<UnconfirmedMatch>(um).Reference<User>(c => c.Opponent).Load();

                    if (um.Player.ID == um.Opponent.ID)
                    {
                        IntegrityErrorLogger.LogIntegrityError(String.Format("UnconfirmedMatch id={0} Player id{1} playing against himself. Skipping match.", um.ID, um.Player.ID));
                        continue;
                    }

                    if (!results.ContainsKey(um.Player) || !results.ContainsKey(um.Opponent))
                    {
                        IntegrityErrorLogger.LogIntegrityError(String.Format("UnconfirmedMatch id={0} doesn't belong to LeagueGroup id={1}. Skipping match.", um.ID, lg.ID));
                        continue;
                    }

                    // A cell already set keeps its value. This also covers a pair with a confirmed
                    // match, because that match filled both directions.
                    if (results[um.Player, um.Opponent].MatchOutcomeType != MatchOutcomeType.Unknown)
                    {
                        IntegrityErrorLogger.LogIntegrityError(String.Format("UnconfirmedMatch Player ID={0} Opponent ID={1} already added. Skipping match.", um.Player.ID, um.Opponent.ID));
                        continue;
                    }

                    dbContext.Entry<UnconfirmedMatch>(um).Reference<MatchOutcome>(c => c.MatchOutcome).Load();
                    dbContext.Entry<MatchOutcome>(um.MatchOutcome).Reference<MatchOutcome>(c => c.OppositeOutcome).Load();
                    dbContext.Entry<MatchOutcome>(um.MatchOutcome.OppositeOutcome).Reference<MatchOutcome>(c => c.OppositeOutcome).Load();

                    MatchOutcomeType mot = MatchOutcomeType.Unconfirmed;

                    // If the opponent already claimed this pair and their outcome is not the
                    // mirror of this one, both cells become Conflicted. Matching claims stay
                    // Unconfirmed in both directions. Only the second claim of a pair can see the
                    // first, so the earlier cell is marked here too.
                    if (results[um.Opponent, um.Player].MatchOutcomeType != MatchOutcomeType.Unknown && results[um.Opponent, um.Player].MatchOutcome.ID != um.MatchOutcome.OppositeOutcome.ID)
                    {
                        mot = MatchOutcomeType.Conflicted;
                        results[um.Opponent, um.Player].MatchOutcomeType = MatchOutcomeType.Conflicted;
                    }

                    results[um.Player, um.Opponent] = new Result(mot, um.MatchOutcome);
                }
            }
            
            // Pairs with no match keep the empty Result from the pre-fill.
            return results;
        }

        /// <summary>
        /// Calculates tournament data like number of won or lost matches, games, scratches. 
        /// </summary>
        /// <param name="results">Data matches.</param>
        /// <param name="strategy">MatchOutcomeEvaluator stratgy, which match results to use in calculate.</param>
        /// <param name="mps">Match points system, used for points calculation.</param>
        /// <param name="forThisUsersOnly">Users which results are calculated. If null, the users are obtained from data results.</param>
        /// <param name="scratches">Calculate scratches in data if true.</param>
        /// <param name="wonGames">Calculate won games in data if true.</param>
        /// <param name="wonGamesScr">Calculate won games to user in matches by scratch in data if true.</param>
        /// <param name="lostGames">Calculate lost games in data if true.</param>
        /// <param name="lostGamesScr">Calculate lost games to user in matches by scratch in data if true.</param>
        /// <param name="wonMatches">Calculate won matches in data if true.</param>
        /// <param name="lostMatches">Calculate lost matches in data if true.</param>
        /// <param name="ties">Calculate ties in data if true.</param>
        /// <param name="wonMatchesScr">Calculate won matches by scratch in data if true.</param>
        /// <param name="lostMatchesScr">Calculate lost matches by scratch in data if true.</param>
        /// <param name="tiesScr">Calculate ties by scratch in data if true.</param>
        /// <returns>UsersData object with calculated data.</returns>
        public UsersData<ResultsData> CalculateResultsData(UserXUserData<Result> results,
                                          CalculateDataStrategy strategy = CalculateDataStrategy.UseConfirmedOnly,
                                          MatchPointsSystem mps = null,
                                          List<User> forThisUsersOnly = null,
                                          bool scratches = true,
                                          bool wonGames = true,
                                          bool wonGamesScr = true,
                                          bool lostGames = true,
                                          bool lostGamesScr = true,
                                          bool wonMatches = true,
                                          bool lostMatches = true,
                                          bool ties = true,
                                          bool wonMatchesScr = true,
                                          bool lostMatchesScr = true,
                                          bool tiesScr = true)
        {
            // With forThisUsersOnly, only pairs inside that list are counted. Matches against
            // users outside it are ignored.
            List<User> users = null;
            if (forThisUsersOnly != null)
                users = forThisUsersOnly;
            else
                users = results.GetUsers();
                
            UserXUserData<Result> d = null;
            
            // For these strategies a one-sided unconfirmed claim is mirrored into the opponent's
            // cell. For example, A's unconfirmed win over B also gives B the opposite outcome as
            // an unconfirmed loss. A new matrix is built, so the input stays unchanged.
            if (strategy == CalculateDataStrategy.UseUnconfirmedAsConfirmed ||
                strategy == CalculateDataStrategy.UseConflictedAlsoAndUnconfirmedAsConfirmed)
            {
                d = new UserXUserData<Result>(users);

                for (int i = 0; i < users.Count; i++)
                {
                    for (int j = 0; j < users.Count; j++)
                    {
                        if (i != j)
                        {
                            // The cell may already hold a mirror written while visiting the
                            // reverse pair, so it is copied from the input only while still null.
                            if (d[users[i], users[j]] == null)
                                d[users[i], users[j]] = results[users[i], users[j]];

                            // Only Unconfirmed cells are mirrored. Confirmed and Conflicted cells
                            // already have both directions set by GetResults.
                            if (d[users[i], users[j]].MatchOutcomeType == MatchOutcomeType.Unconfirmed)
                                d[users[j], users[i]] = new Result(MatchOutcomeType.Unconfirmed, d[users[i], users[j]].MatchOutcome.OppositeOutcome);
                        }
                    }
                }
            }
            else
            {
                // The input matrix is used as is; nothing below writes to it.
                d = results;
            }

            List<MatchOutcomePoints> mops = null;
            Dictionary<int, int> mop = null;
            
            if (mps != null)
            {
                // Maps MatchOutcome ID to points. Two entries for the same outcome in one system
                // make Dictionary.Add throw.
                mops = dbContext.MatchOutcomePoints.Where(p => p.MatchPointsSystem.ID == mps.ID).ToList();
                mop = new Dictionary<int, int>();
                foreach (MatchOutcomePoints mp in mops)
                {
                    dbContext.Entry<MatchOutcomePoints>(mp).Reference<MatchOutcome>(c => c.MatchOutcome).Load();
                    mop.Add(mp.MatchOutcome.ID, mp.Points);
                }
            }

            // Every user gets a ResultsData, so a user with no counted matches still appears in
            // the output.
            UsersData<ResultsData> data = new UsersData<ResultsData>(users);
            foreach (User u in users)
            {
                data[u] = new ResultsData();
            }

            // Each ordered pair is visited once and adds only to user1's totals. The reverse pair
            // adds to user2's.
            for (int i = 0; i < users.Count; i++)
            {
                for (int j = 0; j < users.Count; j++)
                {
                    if (i == j)
                        continue;

                    User user1 = users[i], user2 = users[j];
                    
                    // matchStrategy rejects Unknown cells (or throws for CheckConfirmed), so the
                    // private helpers below, which skip the Unknown check, never see an Unknown
                    // cell.
                    if (!matchStrategy(d, user1, user2, strategy))
                        continue;

                    if (mps != null)
                    {
                        // With a points system, a pair whose outcome has no points entry is
                        // skipped entirely, not only for points.
                        if (!mop.ContainsKey(d[user1, user2].MatchOutcome.ID))
                            continue;

                        data[user1].Points += mop[d[user1, user2].MatchOutcome.ID];
                    }
                        

                    if (scratches && isScratch(d, user1, user2))
                        data[user1].Scratches++;

                    if (wonGames)
                        data[user1].WonGames += d[user1, user2].MatchOutcome.ByPlayerWonGames;

                    if (wonGamesScr && isWonMatchByScratch(d, user1, user2))
                        data[user1].WonGamesByScratch += d[user1, user2].MatchOutcome.ByPlayerWonGames;
                    
                    // Lost games are the games the opponent won, read from the opposite outcome.
                    if (lostGames)
                        data[user1].LostGames += d[user1, user2].MatchOutcome.OppositeOutcome.ByPlayerWonGames;

                    if (lostGamesScr && isLostMatchByScratch(d, user1, user2))
                        data[user1].LostGamesByScratch += d[user1, user2].MatchOutcome.OppositeOutcome.ByPlayerWonGames;

                    if (wonMatches && isWonMatch(d, user1, user2))
                        data[user1].WonMatches++;

                    if (wonMatchesScr && isWonMatchByScratch(d, user1, user2))
                        data[user1].WonMatchesByScratch++;

                    if (lostMatches && isLostMatch(d, user1, user2))
                        data[user1].LostMatches++;

                    if (lostMatchesScr && isLostMatchByScratch(d, user1, user2))
                        data[user1].LostMatchesByScratch++;

                    if (ties && isTie(d, user1, user2))
                        data[user1].Ties++;

                    if (tiesScr && isTieByScratch(d, user1, user2))
                        data[user1].TiesByScratch++;
                }
            }

            return data;
        }

        private static bool isUnknown(UserXUserData<Result> results, User user1, User user2)
        {
            return results[user1, user2].MatchOutcomeType == MatchOutcomeType.Unknown;
        }

        /// <summary>
        /// Checks if match results between user1 and user2 belong to CalculateDataStrategy strategy.
        /// </summary>
        /// <param name="results">Data matches.</param>
        /// <param name="user1">Interesting user (user could be in category "won by".</param>
        /// <param name="user2">Secondary user.</param>
        /// <param name="strategy">MatchOutcomeEvaluator stratgy, which match results to use in calculate.</param>
        /// <returns>Return true if match results belong to specified strategy.</returns>
        private static bool matchStrategy(UserXUserData<Result> results, User user1, User user2, CalculateDataStrategy strategy)
        {
            switch (strategy)
            {
                // CheckConfirmed throws on any pair that is not confirmed, including one never
                // played, instead of skipping it.
                case CalculateDataStrategy.CheckConfirmed:
                    if (results[user1, user2].MatchOutcomeType != MatchOutcomeType.Confirmed)
                        throw new ArgumentException("Result is not confirmed.");
                    
                    break;
                case CalculateDataStrategy.UseConfirmedOnly:
                    if (results[user1, user2].MatchOutcomeType == MatchOutcomeType.Confirmed)
                        return true;

                    return false;
                case CalculateDataStrategy.UseUnconfirmedAslo:
                case CalculateDataStrategy.UseUnconfirmedAsConfirmed:
                    if (results[user1, user2].MatchOutcomeType == MatchOutcomeType.Confirmed ||
                        results[user1, user2].MatchOutcomeType == MatchOutcomeType.Unconfirmed)
                        return true;

                    return false;
                case CalculateDataStrategy.UseConflictedAlso:
                case CalculateDataStrategy.UseConflictedAlsoAndUnconfirmedAsConfirmed:
                    if (results[user1, user2].MatchOutcomeType == MatchOutcomeType.Confirmed ||
                        results[user1, user2].MatchOutcomeType == MatchOutcomeType.Unconfirmed ||
                        results[user1, user2].MatchOutcomeType == MatchOutcomeType.Conflicted)
                        return true;

                    return false;
                default:
                    throw new ArgumentException("Unknown CalculateDataStrategy");
            }
            // Reached only from CheckConfirmed.
            return true;
        }

        /// <summary>
        /// These private helpers read MatchOutcome without an Unknown check. Callers must keep
        /// Unknown cells out first.
        /// </summary>
        private static bool isScratch(UserXUserData<Result> results, User user1, User user2)
        {
            return MatchOutcomeEvaluator.IsScratch(results[user1, user2].MatchOutcome);
        }

        private static bool isWonMatch(UserXUserData<Result> results, User user1, User user2)
        {
            return MatchOutcomeEvaluator.IsWonMatch(results[user1, user2].MatchOutcome);
        }

        private static bool isWonMatchByScratch(UserXUserData<Result> results, User user1, User user2)
        {
            return MatchOutcomeEvaluator.IsWonMatchByScratch(results[user1, user2].MatchOutcome);
        }

        private static bool isLostMatch(UserXUserData<Result> results, User user1, User user2)
        {
            return MatchOutcomeEvaluator.IsLostMatch(results[user1, user2].MatchOutcome);
        }

        private static bool isLostMatchByScratch(UserXUserData<Result> results, User user1, User user2)
        {
            return MatchOutcomeEvaluator.IsLostMatchByScratch(results[user1, user2].MatchOutcome);
        }

        private static bool isTie(UserXUserData<Result> results, User user1, User user2)
        {
            return MatchOutcomeEvaluator.IsTie(results[user1, user2].MatchOutcome);
        }

        private static bool isTieByScratch(UserXUserData<Result> results, User user1, User user2)
        {
            return MatchOutcomeEvaluator.IsTieByScratch(results[user1, user2].MatchOutcome);
        }

        /// <summary>
        /// Checks if match results are by scratch (result of the match is 0:0).
        /// </summary>
        /// <param name="results">Input data matches (usually confirmed data or calculated data avoided unknown results).</param>
        /// <param name="user1">User 1 - interesting user.</param>
        /// <param name="user2">User 2 - secondary user.</param>
        public static bool IsScratch(UserXUserData<Result> results, User user1, User user2)
        {
            // The public checks return false for an Unknown cell instead of reading its outcome.
            if (isUnknown(results, user1, user2))
                return false;

            return isScratch(results, user1, user2);
        }

        /// <summary>
        /// Checks if user1 won match against user2 (user1 score is higher than user2 score).
        /// </summary>
        /// <param name="results">Input data matches.</param>
        /// <param name="user1">User 1 - interesting user.</param>
        /// <param name="user2">User 2 - secondary user.</param>
        public static bool IsWonMatch(UserXUserData<Result> results, User user1, User user2)
        {
            if (isUnknown(results, user1, user2))
                return false;

            return isWonMatch(results, user1, user2);
        }

        /// <summary>
        /// Checks if user1 won match by scratch (0:x) against user2.
        /// </summary>
        /// <param name="results">Input data matches.</param>
        /// <param name="user1">User 1 - interesting user.</param>
        /// <param name="user2">User 2 - secondary user.</param>
        public static bool IsWonMatchByScratch(UserXUserData<Result> results, User user1, User user2)
        {
            if (isUnknown(results, user1, user2))
                return false;

            return isWonMatchByScratch(results, user1, user2);
        }

        /// <summary>
        /// Checks if user1 lost match against user2 (user1 score is lower than user2 score).
        /// </summary>
        /// <param name="results">Input data matches.</param>
        /// <param name="user1">User 1 - interesting user.</param>
        /// <param name="user2">User 2 - secondary user.</param>
        public static bool IsLostMatch(UserXUserData<Result> results, User user1, User user2)
        {
            if (isUnknown(results, user1, user2))
                return false;

            return isLostMatch(results, user1, user2);
        }

        /// <summary>
        /// Checks if user1 lost match by scratch (0:x) against user2.
        /// </summary>
        /// <param name="results">Input data matches.</param>
        /// <param name="user1">User 1 - interesting user.</param>
        /// <param name="user2">User 2 - secondary user.</param>
        public static bool IsLostMatchByScratch(UserXUserData<Result> results, User user1, User user2)
        {
            if (isUnknown(results, user1, user2))
                return false;

            return isLostMatchByScratch(results, user1, user2);
        }

        /// <summary>
        /// Checks if match between user1 and user2 ended in tie.
        /// </summary>
        /// <param name="results">Input data matches.</param>
        /// <param name="user1">User 1 - interesting user.</param>
        /// <param name="user2">User 2 - secondary user.</param>
        public static bool IsTie(UserXUserData<Result> results, User user1, User user2)
        {
            bool unknown = isUnknown(results, user1, user2);
            bool unknownOpt = isUnknown(results, user2, user1);

            // A pair with no result in either direction counts as a tie. A pair known in only one
            // direction never does.
            if(unknown && unknownOpt)
                return true;

            if (unknown || unknownOpt)
                return false;

            return isTie(results, user1, user2);
        }

        /// <summary>
        /// Checks if user1 and user2 end in tie by scratch (0:0).
        /// </summary>
        /// <param name="results">Input data matches.</param>
        /// <param name="user1">User 1 - interesting user.</param>
        /// <param name="user2">User 2 - secondary user.</param>
        public static bool IsTieByScratch(UserXUserData<Result> results, User user1, User user2)
        {
            if (isUnknown(results, user1, user2))
                return false;

            return isTieByScratch(results, user1, user2);
        }
    }
}
