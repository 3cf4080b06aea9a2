/*
 * Draws league rounds. It ranks each group of a finished round by a configurable chain of
 * tie-break rules and decides which wild-card holders kept their place. It then moves players up
 * or down by advancement rules, sizes the new groups, balances players between them, and writes
 * groups, memberships and wild cards through the shared DbContext. GetUsersRankInGroup uses the
 * same ranking path, and the other public methods add or delete a group while recomputing group
 * points and match points systems, restore reverted matches, and bulk-mark, confirm or count
 * matches per group or round. Drawing state lives in instance fields (settings, old round, cached
 * old groups and previous ranks) that every call on one instance shares, so each public entry
 * point resets the fields it relies on before the private helpers read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LeagueRoundDrawing
    {
        /// <summary>
        /// Every query and save goes through this context; the constructor rejects null, so no
        /// later code checks it.
        /// </summary>
        private StandardDbContext dbContext;
        /// <summary>
        /// Round whose results are evaluated. It is also the round whose groups the CopyActualRound
        /// strategies read, and the base from which the previous-rank rules look further back.
        /// AppendGroup and DeleteGroup point it at the round before the one they edit.
        /// </summary>
        private LeagueRound oldRound;
        private LeagueRound newRound;
        /// <summary>
        /// Groups of oldRound in Sequence order, filled by evaluateRound or lazily by preparePoints
        /// and prepareMps; setting it to null forces a reload for whatever oldRound is current.
        /// </summary>
        private List<LeagueGroup> oldGroups;
        /// <summary>
        /// This is the caller's settings object itself, so the defaults filled in by the entry
        /// points and the strategy fallbacks in AppendGroup and DeleteGroup are written back into
        /// it.
        /// </summary>
        private LeagueRoundDrawingSettings lrdSettings;        
        /// <summary>
        /// Cached rank of the round before oldRound. The matching tried flag records that the
        /// lookup already ran, because null is a valid result (first round or no previous round)
        /// and must not trigger another query.
        /// </summary>
        private LeagueRank prevLRRank;
        private Boolean triedGetPrevLRRank;
        /// <summary>
        /// Cached rank over everything the season lists before oldRound, with its own tried flag
        /// for the same reason as the league-round cache.
        /// </summary>
        private LeagueRank prevLrotRank;
        private Boolean triedGetPrevLrotRank;        

        public LeagueRoundDrawing(StandardDbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException("DbContext can not be null.");
            }
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Builds the new round's groups from the old round's results and returns silently on any
        /// null argument. The order matters: evaluateRound fills oldGroups before preparePoints and
        /// prepareMps may copy from it, and createNewGroups saves the groups so
        /// assignPlayersToGroups can attach users to them. drawNew is written to newRound.Drawn in
        /// the final save.
        /// </summary>
        public void DrawNewRound(LeagueRound oldRound, LeagueRound newRound, LeagueRoundDrawingSettings settings, Boolean drawNew = true)
        {
            if (oldRound == null || newRound == null || settings == null)
            {
                return;
            }

            this.oldRound = oldRound;
            this.newRound = newRound;
            // The rank caches belong to one old round; clearing them keeps ranks from an earlier
            // call on this instance out of the PreviousRank rules.
            triedGetPrevLrotRank = false;
            triedGetPrevLRRank = false;
            prevLRRank = null;
            prevLrotRank = null;

            // copy user settings
            lrdSettings = settings;
            // A group size below 2 is raised to 2. The sizing arithmetic in drawPlayers divides by
            // it, so a zero would throw there.
            if (lrdSettings.StdGroupSize < 2)
            {
                lrdSettings.StdGroupSize = 2;
            }
            // Null rule lists become empty ones so later loops run unguarded. With no advancement
            // rules every ranked player stays, with no rank rules the whole group goes straight to
            // the ID tie-break in rankGroup, and with no defending rules no wild card counts as
            // defended.
            if (lrdSettings.AdvancementRules == null)
            {
                lrdSettings.AdvancementRules = new List<int>();
            }
            if (lrdSettings.RankGroupRules == null)
            {
                lrdSettings.RankGroupRules = new List<RankGroupRule>();
            }
            if (lrdSettings.WildCardDefendingRules == null)
            {
                lrdSettings.WildCardDefendingRules = new List<List<WildCardDefendingRule>>();
            }
            if (lrdSettings.SendUpAdvancementPrioritySetting == null)
            {
                lrdSettings.SendUpAdvancementPrioritySetting = new AdvancementPrioritySetting();
            }
            if (lrdSettings.SendDownAdvancementPrioritySetting == null)
            {
                lrdSettings.SendDownAdvancementPrioritySetting = new AdvancementPrioritySetting();
            }

            // evaluate old round
            Two<List<List<User>>, List<WildCardResult>> evaluateResult = evaluateRound(oldRound);
            // First holds each old group's users ranked best first, in group Sequence order;
            // Second holds one WildCardResult per wild-card holder found in those groups.
            List<WildCardResult> wildCardsResults = evaluateResult.Second;
            List<List<User>> rankedGroups = evaluateResult.First;

            // assign players to new groups
            List<List<AssignPlayerData>> usersInGroups = drawPlayers(rankedGroups, lrdSettings.StdGroupSize, lrdSettings.AdvancementRules,
                getEnteringPlayers(newRound), getEnteringWildCardPlayers(newRound), getLeavingPlayers(newRound), wildCardsResults);

            // prepare points and MPS for new groups
            List<Int32> points = preparePoints(usersInGroups.Count);
            List<MatchPointsSystem> mps = prepareMps(usersInGroups.Count);
            List<LeagueGroup> newGroups = createNewGroups(usersInGroups, newRound, points, mps); // create groups in database

            // assign users to groups in database
            assignPlayersToGroups(usersInGroups, newGroups);
            newRound.Drawn = drawNew;
            // Setting the state to Modified makes the save write the Drawn flag even when newRound
            // was not tracked by this context.
            dbContext.Entry(newRound).State = System.Data.EntityState.Modified;
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Draws a round that has no predecessor: only the new round's entering and wild-card
        /// entering players are used, nothing is ranked and no advancement applies. Unlike
        /// DrawNewRound it resets neither oldRound, oldGroups nor the rank caches. It also leaves
        /// the rank and defending rule lists untouched, since this path never reads them.
        /// </summary>
        public void DrawFirstRound(LeagueRound newRound, LeagueRoundDrawingSettings settings, Boolean drawNew = true)
        {
            if (newRound == null || settings == null)
            {
                return;
            }
            this.newRound = newRound;

            // copy user settings
            lrdSettings = settings;
            if (lrdSettings.StdGroupSize < 2)
            {
                lrdSettings.StdGroupSize = 2;
            }
            if (lrdSettings.AdvancementRules == null)
            {
                lrdSettings.AdvancementRules = new List<int>();
            }
            if (lrdSettings.SendUpAdvancementPrioritySetting == null)
            {
                lrdSettings.SendUpAdvancementPrioritySetting = new AdvancementPrioritySetting();
            }
            if (lrdSettings.SendDownAdvancementPrioritySetting == null)
            {
                lrdSettings.SendDownAdvancementPrioritySetting = new AdvancementPrioritySetting();
            }

            // assign players to new groups
            List<List<AssignPlayerData>> usersInGroups = drawPlayersForFirstRound(lrdSettings.StdGroupSize, getEnteringPlayers(newRound), getEnteringWildCardPlayers(newRound));

            // prepare points and MPS for new groups
            List<Int32> points = preparePoints(usersInGroups.Count);
            List<MatchPointsSystem> mps = prepareMps(usersInGroups.Count);
            List<LeagueGroup> newGroups = createNewGroups(usersInGroups, newRound, points, mps); // create groups in database

            // assign users to groups in database
            assignPlayersToGroups(usersInGroups, newGroups);
            newRound.Drawn = drawNew;
            dbContext.Entry(newRound).State = System.Data.EntityState.Modified;
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Recreates matches for forRound from stored RevertedMatch rows and returns how many
        /// confirmed plus unconfirmed matches were added, or 0 for a null round. A row is skipped
        /// when either user has no group in the round, when the two users sit in different groups,
        /// when its outcome belongs to another match system than the group's points system, or when
        /// the group already holds a match for the pair. With delete set, every fetched reverted
        /// row is removed afterwards.
        /// </summary>
        public int RestoreMatches(LeagueRound forRound, Boolean delete)
        {
            if (forRound == null)
            {
                return 0;
            }
            // Confirmed and unconfirmed reverted rows are restored into different tables (Matches
            // and UnconfirmedMatches), so they are fetched and processed separately.
            List<RevertedMatch> confirmedRevertedMatches = dbContext.RevertedMatches.Where(cm => cm.LeagueRound.ID == forRound.ID && cm.Confirmed == true).ToList();
            List<RevertedMatch> unconfirmedRevertedMatches = dbContext.RevertedMatches.Where(um => um.LeagueRound.ID == forRound.ID && um.Confirmed == false).ToList();
            List<Match> confirmedMatches = new List<Match>(confirmedRevertedMatches.Count);
            List<UnconfirmedMatch> unconfirmedMatches = new List<UnconfirmedMatch>(unconfirmedRevertedMatches.Count);
            List<Two<UnconfirmedMatch, MatchOutcome>> conflictMatches = new List<Two<UnconfirmedMatch, MatchOutcome>>(unconfirmedRevertedMatches.Count);

            foreach (RevertedMatch item in confirmedRevertedMatches)
            {
                // The references are loaded explicitly because their IDs and MatchSystem are read
                // by the checks below.
                dbContext.Entry(item).Reference(d => d.User1).Load();
                dbContext.Entry(item).Reference(d => d.User2).Load();
                dbContext.Entry(item).Reference(d => d.MatchOutcome).Load();
                dbContext.Entry(item.MatchOutcome).Reference(d => d.MatchSystem).Load();

                // Users are tied to the round through a group membership in it; a user with no
                // membership in this round makes the row skip.
                UserInGroup uig1 = dbContext.UsersInGroups.Where(d => d.Group.LeagueRound.ID == forRound.ID
                    && d.User.ID == item.User1.ID).FirstOrDefault();
                if (uig1 == null)
                {
                    continue;
                }
                UserInGroup uig2 = dbContext.UsersInGroups.Where(d => d.Group.LeagueRound.ID == forRound.ID
                    && d.User.ID == item.User2.ID).FirstOrDefault();
                if (uig2 == null)
                {
                    continue;
                }
                dbContext.Entry(uig1).Reference(d => d.Group).Load();
                dbContext.Entry(uig2).Reference(d => d.Group).Load();

                if (uig1.Group.ID != uig2.Group.ID)
                {
                    continue;
                }
                dbContext.Entry(uig1.Group).Reference(d => d.MatchPointsSystem).Load();
                dbContext.Entry(uig1.Group.MatchPointsSystem).Reference(d => d.MatchSystem).Load();
                // An outcome from a different match system cannot be scored by this group's points
                // system, so the row is not restored.
                if (item.MatchOutcome.MatchSystem.ID != uig1.Group.MatchPointsSystem.MatchSystem.ID)
                {
                    continue;
                }

                // Existing matches are looked up in both orientations, so a match stored as User2
                // against User1 also blocks the restore. The lookup only sees saved rows, so two
                // reverted rows for the same pair in this batch are both added.
                Match mt = dbContext.Matches.Where(c =>
                    (c.Group.ID == uig1.Group.ID) &&
                    (
                        (c.User1.ID == item.User1.ID && c.User2.ID == item.User2.ID) ||
                        (c.User1.ID == item.User1.ID && c.User2.ID == item.User2.ID) ||
                        (c.User1.ID == item.User2.ID && c.User2.ID == item.User1.ID)
                    )).FirstOrDefault();

                if (mt == null)
                {
                    dbContext.Entry(uig1.Group).Reference(d => d.LeagueRound).Load();
                    Match mm = new Match()
                    {
                        User1 = item.User1,
                        User2 = item.User2,
                        MatchOutcome = item.MatchOutcome,
                        Group = uig1.Group
                    };
                    confirmedMatches.Add(mm);
                }
            }

            foreach (RevertedMatch item in unconfirmedRevertedMatches)
            {
                dbContext.Entry(item).Reference(d => d.User1).Load();
                dbContext.Entry(item).Reference(d => d.User2).Load();
                dbContext.Entry(item).Reference(d => d.MatchOutcome).Load();
                dbContext.Entry(item.MatchOutcome).Reference(d => d.MatchSystem).Load();

                UserInGroup uig1 = dbContext.UsersInGroups.Where(d => 
                    d.Group.LeagueRound.ID == forRound.ID && 
                    d.User.ID == item.User1.ID).FirstOrDefault();

                if (uig1 == null)
                {
                    continue;
                }
                UserInGroup uig2 = dbContext.UsersInGroups.Where(d =>
                    d.Group.LeagueRound.ID == forRound.ID && 
                    d.User.ID == item.User2.ID).FirstOrDefault();
                
                if (uig2 == null)
                {
                    continue;
                }
                dbContext.Entry(uig1).Reference(d => d.Group).Load();                
                dbContext.Entry(uig2).Reference(d => d.Group).Load();                
                
                if (uig1.Group.ID != uig2.Group.ID)
                {
                    continue;
                }

                dbContext.Entry(uig1.Group).Reference(d => d.MatchPointsSystem).Load();
                dbContext.Entry(uig1.Group.MatchPointsSystem).Reference(d => d.MatchSystem).Load();
                if (item.MatchOutcome.MatchSystem.ID != uig1.Group.MatchPointsSystem.MatchSystem.ID)
                {
                    continue;
                }
                // Unconfirmed matches use Player and Opponent instead of User1 and User2; the
                // lookup again accepts either orientation.
                UnconfirmedMatch um = dbContext.UnconfirmedMatches.Where(c =>
                        c.Group.ID == uig1.Group.ID &&
                        ((c.Player.ID == item.User1.ID && c.Opponent.ID == item.User2.ID) ||
                        (c.Player.ID == item.User2.ID && c.Opponent.ID == item.User1.ID))
                    ).FirstOrDefault();
                if (um == null)
                {
                    dbContext.Entry(uig1.Group).Reference(d => d.LeagueRound).Load();
                    um = new UnconfirmedMatch()
                    {
                        Player = item.User1,
                        Opponent = item.User2,
                        MatchOutcome = item.MatchOutcome,
                        Group = uig1.Group
                    };
                    unconfirmedMatches.Add(um);
                }
            }
            // Confirmed matches are saved and logged before unconfirmed ones. Each batch is logged
            // only after its save returns, so a save that throws logs nothing for that batch.
            if (confirmedMatches.Count > 0)
            {
                foreach (Match item in confirmedMatches)
                {
                    dbContext.Matches.Add(item);
                }
                dbContext.SaveChanges();
                EventLogger.LogMatchNew(confirmedMatches);
            }

            if (unconfirmedMatches.Count > 0)
            {
                foreach (UnconfirmedMatch item in unconfirmedMatches)
                {
                    dbContext.UnconfirmedMatches.Add(item);
                }
                dbContext.SaveChanges();
                EventLogger.LogMatchNew(unconfirmedMatches);
            }
            
            
            // Pairs up newly restored unconfirmed matches that report the same game from opposite
            // sides: same group, with Player and Opponent swapped. If j holds outcome X, then i
            // must hold X.OppositeOutcome. Any other outcome on i records a conflict, together
            // with the outcome i would have needed. Only rows restored in this call take part, not
            // unconfirmed matches already in the database.
            for (int i = 1; i < unconfirmedMatches.Count; i++)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (unconfirmedMatches[i].Group.ID == unconfirmedMatches[j].Group.ID &&
                        unconfirmedMatches[i].Player.ID == unconfirmedMatches[j].Opponent.ID &&
                        unconfirmedMatches[i].Opponent.ID == unconfirmedMatches[j].Player.ID)
                    {
                        dbContext.Entry(unconfirmedMatches[j].MatchOutcome).Reference(d => d.OppositeOutcome).Load();
                        if (unconfirmedMatches[i].MatchOutcome.ID != unconfirmedMatches[j].MatchOutcome.OppositeOutcome.ID)
                        {
                            conflictMatches.Add(new Two<UnconfirmedMatch,MatchOutcome>(unconfirmedMatches[i],
                                unconfirmedMatches[j].MatchOutcome.OppositeOutcome));
                        }
                    }
                }
            }
            if (conflictMatches.Count > 0)
            {
                EventLogger.LogMatchConflict(conflictMatches);
            }

            // Deletion removes every fetched row, restored or skipped. Skipped rows are therefore
            // gone afterwards, and the return value counts only the restored ones.
            if (delete)
            {
                if(confirmedRevertedMatches.Count > 0 || unconfirmedRevertedMatches.Count > 0)
                {
                    foreach (RevertedMatch item in confirmedRevertedMatches)
                    {
                        dbContext.RevertedMatches.Remove(item);
                    }
                    foreach (RevertedMatch item in unconfirmedRevertedMatches)
                    {
                        dbContext.RevertedMatches.Remove(item);
                    }
                    dbContext.SaveChanges();
                }
                
            }
            return confirmedMatches.Count + unconfirmedMatches.Count;

        }

        /// <summary>
        /// Adds an empty group after the last group of forRound and recomputes points and the match
        /// points system for all groups, the new one included. It returns the new group's ID, or -1
        /// on null input. With either CopyActualRound strategy the values come from the round with
        /// Sequence one lower in the same season; if there is none, the settings object is switched
        /// in place to a fallback strategy.
        /// </summary>
        public int AppendGroup(LeagueRound forRound, LeagueRoundDrawingSettings settings)
        {
            if (forRound == null || settings == null)
            {
                return -1;
            }
            lrdSettings = settings;
            // Cleared so preparePoints and prepareMps reload the groups of the oldRound chosen
            // below instead of reusing groups from an earlier call.
            oldGroups = null;
            List<LeagueGroup> groups = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == forRound.ID).OrderBy(g => g.Sequence).ToList();

            // The new Sequence follows the highest existing one, and an empty round gets 1.
            // Example: groups with Sequence 1 to 4 give the new group Sequence 5.
            Int32 lastGroupSeq = 1;
            if (groups.Count > 0)
            {
                lastGroupSeq = groups[groups.Count - 1].Sequence + 1;
            }
            LeagueGroup newGroup = new LeagueGroup();
            newGroup.Sequence = lastGroupSeq;
            newGroup.LeagueRound = forRound;

            if (lrdSettings.GroupPointStrategy == GroupPointStrategy.CopyActualRound)
            {
                LeagueRound previousRound = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == forRound.LeagueSeason.ID && c.Sequence == forRound.Sequence - 1);
                if (previousRound != null)
                {
                    oldRound = previousRound;
                }
                else
                {
                    // Without a previous round, points fall back to FromFirstGroupDown with start
                    // 0 and difference 0, so every group gets 0 points.
                    lrdSettings.GroupPointStrategy = GroupPointStrategy.FromFirstGroupDown;
                    lrdSettings.GpsStart = 0;
                    lrdSettings.GpsDifference = 0;
                }
            }

            if (lrdSettings.MatchPointsSystemStrategy == MatchPointsSystemStrategy.CopyActualRound)
            {
                LeagueRound previousRound = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == forRound.LeagueSeason.ID && c.Sequence == forRound.Sequence - 1);
                if (previousRound != null)
                {
                    oldRound = previousRound;
                }
                else
                {
                    // The MPS fallback is Constant, using the configured MpsStrategyMps or, if
                    // none is set, the first match points system in the table; prepareMps throws
                    // if even that is null.
                    lrdSettings.MatchPointsSystemStrategy = MatchPointsSystemStrategy.Constant;
                    if (lrdSettings.MpsStrategyMps == null)
                    {
                        lrdSettings.MpsStrategyMps = dbContext.MatchPointsSystems.FirstOrDefault();
                    }
                }
            }

            // The lists have one more entry than there are existing groups so that the last entry
            // belongs to the new group. Existing groups take entries 0 to n-1 in Sequence order,
            // which overwrites their stored points and MPS.
            List<Int32> points = preparePoints(groups.Count + 1);
            List<MatchPointsSystem> mps = prepareMps(groups.Count + 1);

            for (int i = 0; i < groups.Count; i++)
            {
                dbContext.Entry(groups[i]).Reference(c => c.LeagueRound);
                dbContext.Entry(groups[i]).Reference(c => c.MatchPointsSystem);
                groups[i].MatchPointsSystem = mps[i];
                groups[i].Points = points[i];
            }
            newGroup.MatchPointsSystem = mps[mps.Count - 1];
            newGroup.Points = points[points.Count - 1];
            dbContext.LeagueGroups.Add(newGroup);
            dbContext.SaveChanges();
            return newGroup.ID;
        }

        /// <summary>
        /// Deletes lg by moving its users into the group directly above it (Sequence one lower),
        /// then renumbers the following groups and recomputes points and MPS for the rest. It
        /// returns the ID of the group that received the users. It returns lg.ID and changes
        /// nothing when no such group exists, which includes the first group, and -1 on null input.
        /// The strategy fallbacks mirror AppendGroup and read lg.LeagueRound.LeagueSeason, which
        /// must be set.
        /// </summary>
        public int DeleteGroup(LeagueGroup lg, LeagueRoundDrawingSettings settings)
        {
            if (lg == null || settings == null)
            {
                return -1;
            }
            lrdSettings = settings;
            oldGroups = null;

            if (lrdSettings.GroupPointStrategy == GroupPointStrategy.CopyActualRound)
            {
                LeagueRound previousRound = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == lg.LeagueRound.LeagueSeason.ID && c.Sequence == lg.LeagueRound.Sequence - 1);
                if (previousRound != null)
                {
                    oldRound = previousRound;
                }
                else
                {
                    lrdSettings.GroupPointStrategy = GroupPointStrategy.FromFirstGroupDown;
                    lrdSettings.GpsStart = 0;
                    lrdSettings.GpsDifference = 0;
                }
            }

            if (lrdSettings.MatchPointsSystemStrategy == MatchPointsSystemStrategy.CopyActualRound)
            {
                LeagueRound previousRound = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == lg.LeagueRound.LeagueSeason.ID && c.Sequence == lg.LeagueRound.Sequence - 1);
                if (previousRound != null)
                {
                    oldRound = previousRound;
                }
                else
                {
                    lrdSettings.MatchPointsSystemStrategy = MatchPointsSystemStrategy.Constant;
                    if (lrdSettings.MpsStrategyMps == null)
                    {
                        lrdSettings.MpsStrategyMps = dbContext.MatchPointsSystems.FirstOrDefault();
                    }
                }
            }

            List<LeagueGroup> groups = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == lg.LeagueRound.ID).OrderBy(g => g.Sequence).ToList();

            foreach (LeagueGroup item in groups)
            {
                dbContext.Entry(item).Reference(c => c.LeagueRound).Load();
                dbContext.Entry(item).Reference(c => c.MatchPointsSystem).Load();
            }
            // Positions are derived from Sequence, which assumes the round's groups are numbered 1
            // to n without gaps. Example: deleting Sequence 3 gives index 2 and prevIndex 1;
            // deleting Sequence 1 gives prevIndex -1 and returns early.
            int index = lg.Sequence - 1;
            int prevIndex = index - 1;
            if (prevIndex >= groups.Count || prevIndex < 0)
            {
                return lg.ID;
            }
            LeagueGroup previous = groups[prevIndex];
            // If the group at prevIndex is not Sequence lg.Sequence - 1, the numbering has a gap
            // and nothing is changed.
            if (previous.Sequence != lg.Sequence - 1)
            {
                return lg.ID;
            }

            var usersInGroup = dbContext.UsersInGroups
                .Where(uig => uig.Group.ID == lg.ID);

            // Members keep their UserInGroup rows and are repointed to the previous group; matches
            // are not touched here.
            foreach (UserInGroup item in usersInGroup)
            {
                dbContext.Entry(item).Reference(c => c.User).Load();
                dbContext.Entry(item).Reference(c => c.Group).Load();
                item.Group = previous;
            }
            // lg is taken out of the list before recomputing, so points and MPS are computed for
            // one group fewer and lg gets no new values.
            groups.RemoveAt(index);

            List<Int32> points = preparePoints(groups.Count);
            List<MatchPointsSystem> mps = prepareMps(groups.Count);

            for (int i = 0; i < groups.Count; i++)
            {
                dbContext.Entry(groups[i]).Reference(c => c.LeagueRound);
                dbContext.Entry(groups[i]).Reference(c => c.MatchPointsSystem);
                groups[i].MatchPointsSystem = mps[i];
                groups[i].Points = points[i];
                // After RemoveAt, positions from index onward hold the groups that followed lg,
                // and each moves up one Sequence. Example: deleting 3 of 5 turns groups 4 and 5
                // into 3 and 4.
                if (i >= index)
                {
                    groups[i].Sequence -= 1;
                }
            }
            // The removal, the moved memberships and the new values all reach the database in this
            // single save.
            dbContext.LeagueGroups.Remove(lg);
            dbContext.SaveChanges();
            return previous.ID;
        }

        #region drawing
        /// <summary>
        /// Returns null for a null round. Groups are evaluated in Sequence order, so position k of
        /// the ranked list belongs to the old group at position k. oldGroups stays filled for the
        /// copy strategies in preparePoints and prepareMps. The wild-card list is shared across
        /// groups, and evaluateGroupResults appends to it.
        /// </summary>
        private Two<List<List<User>>, List<WildCardResult>> evaluateRound(LeagueRound lr)
        {
            if (lr == null)
            {
                return null;
            }
            var groups = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == lr.ID).OrderBy(g => g.Sequence);
            oldGroups = groups.ToList();
            List<List<User>> rankedGroups = new List<List<User>>();
            List<WildCardResult> wildCardsResults = new List<WildCardResult>();
            foreach (LeagueGroup gr in groups)
            {
                // Loaded because scoring and ranking both take the group's MatchPointsSystem.
                dbContext.Entry(gr).Reference(c => c.MatchPointsSystem).Load();
                rankedGroups.Add(evaluateGroupResults(gr, wildCardsResults));
            }

            return new Two<List<List<User>>, List<WildCardResult>>(rankedGroups, wildCardsResults);
        }

        /// <summary>
        /// Ranks one group using the UseConfirmedOnly strategy. It then appends a WildCardResult
        /// for each user holding a WildCard in this group, with InGroup set to the group's
        /// Sequence. Wild-card holders are ranked like everyone else, and their defence is judged
        /// on the same data and the same final ranking.
        /// </summary>
        private List<User> evaluateGroupResults(LeagueGroup lg, List<WildCardResult> wcrs)
        {
            if (lg == null)
            {
                return null;
            }

            GroupResultsEvaluator gre = new GroupResultsEvaluator(dbContext);

            // get results
            UserXUserData<Result> results = gre.GetResults(lg, true, false);

            // calculate data for group ranking
            CalculateDataStrategy strategy = CalculateDataStrategy.UseConfirmedOnly;
            UsersData<ResultsData> data = gre.CalculateResultsData(results, strategy,
                lg.MatchPointsSystem, null, true, true, true, true, true, true, true, true, true, true, true);

            // rank group
            List<User> rankedGroup = rankGroup(results, data, gre, lg.MatchPointsSystem, strategy);

            // evaluate wild cards
            List<User> wcUsers = dbContext.WildCards.Where(wc => wc.UserInGroup.Group.ID == lg.ID)
                .Select(wc => wc.UserInGroup.User).ToList();

            foreach (User user in wcUsers)
            {
                WildCardResult wcr = new WildCardResult();
                wcr.User = user;
                wcr.InGroup = lg.Sequence;
                wcr.Defended = hasUserDefendedWildCard(user, rankedGroup, results, data, lg.Points);
                wcrs.Add(wcr);
            }
            return rankedGroup;
        }

        /// <summary>
        /// Refines a partition of the group's users. It starts with one component holding everyone,
        /// and each RankGroupRule splits every multi-user component into ordered sub-components.
        /// Components are kept worst first, so every rule must return its pieces in that order, and
        /// the final list is read backwards. It stops early once every component is a single user.
        /// Example: points A 6, B 6, C 3 give [C],[A,B]; a rule placing A above B gives
        /// [C],[B],[A], so the ranking is A, B, C.
        /// </summary>
        private List<User> rankGroup(UserXUserData<Result> results, UsersData<ResultsData> data, GroupResultsEvaluator gre,
            MatchPointsSystem mps, CalculateDataStrategy strategy)
        {
            UsersData<ResultsData> actualPredefinedData = data;
            List<User> groupUsers = results.GetUsers();
            List<List<User>> previousComponents = new List<List<User>>()
            {
                groupUsers
            };
            foreach (RankGroupRule rule in lrdSettings.RankGroupRules)
            {
                // The components are all singletons exactly when their count equals the user
                // count, and then later rules cannot change anything.
                if (previousComponents.Count == groupUsers.Count)
                {
                    break;
                }
                List<List<User>> newComponents = new List<List<User>>(groupUsers.Count);

                foreach (List<User> component in previousComponents)
                {
                    if (component.Count == 1)
                    {
                        newComponents.Add(component);
                        continue;
                    }
                    foreach (List<User> item in rankUsersInGroup(rule, component, results,
                        actualPredefinedData, gre, mps, strategy))
                    {
                        newComponents.Add(item);
                    }
                }
                previousComponents = newComponents;
            }

            // Ties left after all configured rules are split with EquivalentSetSorter and
            // UserByIDDescComparer; singleton components stay where they are.
            if(previousComponents.Count != groupUsers.Count)
            {
                EquivalentSetSorter<User> ess = new EquivalentSetSorter<User>();
                List<List<User>> newComponents = new List<List<User>>(groupUsers.Count);
                foreach (List<User> component in previousComponents)
                {
                    if (component.Count == 1)
                    {
                        newComponents.Add(component);
                        continue;
                    }
                    foreach (List<User> item in ess.SortToComponents(component, new UserByIDDescComparer()))
                    {
                        newComponents.Add(item);
                    }
                }
                previousComponents = newComponents;
            }
            // If a tie still remains the method throws, so callers never receive a partial
            // ranking.
            if (previousComponents.Count != groupUsers.Count)
            {
                throw new Exception("Exception in Rank Group - Group still not ranked.");
            }
            
            List<User> rankedUsers = new List<User>(groupUsers.Count);
            // Reading from the last component gives the best user first, so index 0 of the result
            // is rank 1.
            for (Int32 i = previousComponents.Count - 1; i >= 0; i--)
            {
                rankedUsers.Add(previousComponents[i][0]);
            }

            return rankedUsers;
        }

        /// <summary>
        /// Splits one tied component by a single rule and returns its pieces worst first. Plain
        /// rules read the whole-group data passed in. The Minitable variants first recompute
        /// groupData with the tied users passed to CalculateResultsData, where the whole-group call
        /// passes null. An unsupported rule throws ArgumentException.
        /// </summary>
        private List<List<User>> rankUsersInGroup(RankGroupRule rule, List<User> users, UserXUserData<Result> results,
            UsersData<ResultsData> groupData, GroupResultsEvaluator gre, MatchPointsSystem mps, CalculateDataStrategy strategy)
        {
            List<List<User>> result = new List<List<User>>(users.Count);
            EquivalentSetSorter<User> sorter = new EquivalentSetSorter<User>();
            switch (rule)
            {
                case RankGroupRule.MorePointsMinitable:
                case RankGroupRule.MoreWonMatchesMinitable:
                case RankGroupRule.LessScratchesMinitable:
                case RankGroupRule.BetterWonLostGamesRatioMinitable:
                case RankGroupRule.MoreWonGamesMinitable:
                case RankGroupRule.LessLostMatchesMinitable:
                case RankGroupRule.LessLostGamesMinitable:
                    groupData = gre.CalculateResultsData(results, strategy,
                        mps, users, true, true, true, true, true, true, true, true, true, true, true);
                    break;
                default:
                    break;
            }
            switch (rule)
            {
                case RankGroupRule.MorePoints:
                case RankGroupRule.MorePointsMinitable:
                    // Users are bucketed by exact point total and the buckets are emitted by
                    // ascending key, so the fewest points come first as the worst. Example: C 3, A
                    // 6, B 6 give [C],[A,B], and the 6-point tie goes on to the next rule.
                    Dictionary<Int32, List<User>> points2Users = new Dictionary<Int32, List<User>>();
                    foreach (User user in users)
                    {
                        if (points2Users.ContainsKey(groupData[user].Points))
                        {
                            points2Users[groupData[user].Points].Add(user);
                        }
                        else
                        {
                            points2Users.Add(groupData[user].Points, new List<User>() { user });
                        }
                    }
                    foreach (KeyValuePair<Int32, List<User>> item in points2Users.OrderBy(c => c.Key))
                    {
                        result.Add(item.Value);
                    }
                    break;
                // MutualMatches takes its split from RuwepComponentMaker and its order from
                // DefaultGroupResultComponentComparer over the results. Empty components are
                // dropped so that rankGroup can always take element 0.
                case RankGroupRule.MutualMatches:
                    RuwepComponentMaker rcm = new RuwepComponentMaker();
                    List<List<User>> ruwepComponents = rcm.GetComponents(users, results);
                    IComparer<List<User>> ruwepSorter = new DefaultGroupResultComponentComparer(results);
                    ruwepComponents.Sort(ruwepSorter);

                    foreach (List<User> item in ruwepComponents)
                    {
                        if(item.Count > 0)
                        {
                            result.Add(item);
                        }
                    }
                    break;
                case RankGroupRule.MoreWonMatches:
                case RankGroupRule.MoreWonMatchesMinitable:
                    Dictionary<Int32, List<User>> won2Users = new Dictionary<Int32, List<User>>();
                    foreach (User user in users)
                    {
                        if (won2Users.ContainsKey(groupData[user].WonMatches))
                        {
                            won2Users[groupData[user].WonMatches].Add(user);
                        }
                        else
                        {
                            won2Users.Add(groupData[user].WonMatches, new List<User>() { user });
                        }
                    }
                    foreach (KeyValuePair<Int32, List<User>> item in won2Users.OrderBy(c => c.Key))
                    {
                        result.Add(item.Value);
                    }
                    break;
                case RankGroupRule.LessScratches:
                case RankGroupRule.LessScratchesMinitable:
                    // For counts where fewer is better, buckets are emitted by descending key, so
                    // the most scratches come first as the worst. Example: scratches 0, 2, 2 give
                    // [both 2s],[the 0].
                    Dictionary<Int32, List<User>> scratches2Users = new Dictionary<Int32, List<User>>();
                    foreach (User user in users)
                    {
                        if (scratches2Users.ContainsKey(groupData[user].Scratches))
                        {
                            scratches2Users[groupData[user].Scratches].Add(user);
                        }
                        else
                        {
                            scratches2Users.Add(groupData[user].Scratches, new List<User>() { user });
                        }
                    }
                    foreach (KeyValuePair<Int32, List<User>> item in scratches2Users.OrderByDescending(c => c.Key))
                    {
                        result.Add(item.Value);
                    }
                    break;
                case RankGroupRule.BetterWonLostGamesRatio:
                case RankGroupRule.BetterWonLostGamesRatioMinitable:
                    // The games-ratio order comes from RankGroupUserByGamesRatioComparer through
                    // the EquivalentSetSorter, not from buckets.
                    result = sorter.SortToComponents(users, new RankGroupUserByGamesRatioComparer(groupData));
                    break;
                case RankGroupRule.MoreWonGames:
                case RankGroupRule.MoreWonGamesMinitable:
                    Dictionary<Int32, List<User>> gamesWon2Users = new Dictionary<Int32, List<User>>();
                    foreach (User user in users)
                    {
                        if(gamesWon2Users.ContainsKey(groupData[user].WonGames))
                        {
                            gamesWon2Users[groupData[user].WonGames].Add(user);
                        }
                        else
                        {
                            gamesWon2Users.Add(groupData[user].WonGames, new List<User>() { user });
                        }
                    }
                    foreach (KeyValuePair<Int32, List<User>> item in gamesWon2Users.OrderBy(c => c.Key))
                    {
                        result.Add(item.Value);
                    }
                    break;
                // Each previous-rank lookup runs once until an entry point clears its tried flag.
                // The cached rank, which may be null, is handed to RankGroupUserByRankComparer.
                case RankGroupRule.PreviousRankLrot:
                    if (!triedGetPrevLrotRank)
                    {
                        tryGetPrevLrotRank(oldRound);
                    }
                    result = sorter.SortToComponents(users, new RankGroupUserByRankComparer(prevLrotRank));
                    break;
                case RankGroupRule.PreviousRankLeagueRound:
                    if (!triedGetPrevLRRank)
                    {
                        tryGetPrevLRRank(oldRound);
                    }
                    result = sorter.SortToComponents(users, new RankGroupUserByRankComparer(prevLRRank));
                    break;
                case RankGroupRule.LessLostMatches:
                case RankGroupRule.LessLostMatchesMinitable:
                    // Handled like scratches: more lost matches sort first as worse; the
                    // lost-games rule below works the same way.
                    Dictionary<Int32, List<User>> lost2Users = new Dictionary<Int32, List<User>>();
                    foreach (User user in users)
                    {
                        if (lost2Users.ContainsKey(groupData[user].LostMatches))
                        {
                            lost2Users[groupData[user].LostMatches].Add(user);
                        }
                        else
                        {
                            lost2Users.Add(groupData[user].LostMatches, new List<User>() { user });
                        }
                    }
                    foreach (KeyValuePair<Int32, List<User>> item in lost2Users.OrderByDescending(c => c.Key))
                    {
                        result.Add(item.Value);
                    }
                    break;
                case RankGroupRule.LessLostGames:
                case RankGroupRule.LessLostGamesMinitable:
                    Dictionary<Int32, List<User>> lostGames2Users = new Dictionary<Int32, List<User>>();
                    foreach (User user in users)
                    {
                        if (lostGames2Users.ContainsKey(groupData[user].LostGames))
                        {
                            lostGames2Users[groupData[user].LostGames].Add(user);
                        }
                        else
                        {
                            lostGames2Users.Add(groupData[user].LostGames, new List<User>() { user });
                        }
                    }
                    foreach (KeyValuePair<Int32, List<User>> item in lostGames2Users.OrderByDescending(c => c.Key))
                    {
                        result.Add(item.Value);
                    }
                    break;
                default:
                    throw new ArgumentException("RankGroupRule not valid or not supported in sorting");
            }
            return result;
        }

        /// <summary>
        /// WildCardDefendingRules is a list of combinations, and a wild card is defended when every
        /// rule of at least one combination holds. Each combination stops at its first failing
        /// rule. An empty combination leaves previousResult false and never defends, and with no
        /// combinations nothing is defended. Example: [[GroupRankMin 2],[WonMatchesMinCount 4,
        /// LostMatchesMaxCount 1]] defends a user ranked 1st or 2nd, or one with at least 4 wins
        /// and at most 1 loss.
        /// </summary>
        private Boolean hasUserDefendedWildCard(User user, List<User> rankedGroup, UserXUserData<Result> results,
            UsersData<ResultsData> data, Int32 groupPoints)
        {
            foreach (List<WildCardDefendingRule> combination in lrdSettings.WildCardDefendingRules)
            {
                Boolean previousResult = false;
                foreach (WildCardDefendingRule rule in combination)
                {
                    previousResult = matchWcdRule(rule, user, rankedGroup, results, data, groupPoints);
                    if (previousResult == false)
                    {
                        break;
                    }
                }
                if (previousResult == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests one rule against the user's data from the whole group. rule.Value is a minimum for
        /// the Min types and a maximum for the Max types. Percentages are taken against
        /// rankedGroup.Count - 1, the number of other players in the group. Example: 3 wins in a
        /// 5-player group give 3 * 100 / 4 = 75, which meets a WonMatchesMinPercent of 75. An
        /// unsupported type throws.
        /// </summary>
        private Boolean matchWcdRule(WildCardDefendingRule rule, User user, List<User> rankedGroup,
            UserXUserData<Result> results, UsersData<ResultsData> data, Int32 groupPoints)
        {

            switch (rule.Type)
            {
                case WildCardDefendingRuleType.WonMatchesMinCount:
                    if (data[user].WonMatches >= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.WonMatchesMinPercent:
                    double wonPerc = (double)data[user].WonMatches * 100 / (rankedGroup.Count - 1);
                    if (wonPerc >= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.LostMatchesMaxCount:
                    if (data[user].LostMatches <= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.LostMatchesMaxPercent:
                    double lostPerc = (double)data[user].LostMatches * 100 / (rankedGroup.Count - 1);
                    if (lostPerc <= rule.Value)
                    {
                        return true;
                    }
                    return false;
                // Rank is the 1-based position in the final ranking, and a user missing from the
                // ranking fails. Example: a Value of 3 accepts ranks 1 to 3.
                case WildCardDefendingRuleType.GroupRankMin:
                    Int32 groupRank = -1;
                    for (Int32 i = 0; i < rankedGroup.Count; i++)
                    {
                        if (user.ID == rankedGroup[i].ID)
                        {
                            groupRank = i + 1;
                            break;
                        }
                    }
                    if (groupRank == -1)
                    {
                        return false;
                    }
                    if (groupRank <= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.MatchesPointsMin:
                    if (data[user].Points >= rule.Value)
                    {
                        return true;
                    }
                    return false;
                // Adds the group's own Points to the user's match points. Example: 7 match points
                // in a group worth 10 meet a Value of 15.
                case WildCardDefendingRuleType.MatchesAndGroupPointsMin:
                    if (data[user].Points + groupPoints >= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.ScratchesMaxCount:
                    if (data[user].Scratches <= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.ScratchesMaxPercent:
                    double scrPerc = (double)data[user].Scratches * 100 / (rankedGroup.Count - 1);
                    if (scrPerc <= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.WonLostMatchesRatioMin:
                    // Ratios use double division. With wins and no losses the ratio is positive
                    // infinity and meets any minimum; with neither it is NaN, and every comparison
                    // fails.
                    double wlaRatio = (double)data[user].WonMatches / data[user].LostMatches;
                    if (wlaRatio >= rule.Value)
                    {
                        return true;
                    }
                    return false;
                case WildCardDefendingRuleType.WonLostGamesRatioMin:
                    double wlgRatio = (double)data[user].WonGames / data[user].LostGames;
                    if (wlgRatio >= rule.Value)
                    {
                        return true;
                    }
                    return false;
                default:
                    throw new ArgumentException("WildCardDefendingRuleType not valid or not supported");
            }
        }

        /// <summary>
        /// Ranks the round with Sequence one lower than round in the same season and caches it in
        /// prevLRRank. For Sequence 1, or when that round is missing, the cache holds null. Every
        /// path that does not throw sets the tried flag. Called with oldRound, it yields the rank
        /// of the round before oldRound.
        /// </summary>
        private void tryGetPrevLRRank(LeagueRound round)
        {
            if (round == null)
            {
                throw new ArgumentNullException("LeagueRound can't be null");
            }
            if (round.Sequence == 1)
            {
                prevLRRank = null;
            }
            else
            {
                LeagueRound previousRound = dbContext.LeagueRounds.
                    FirstOrDefault(c => c.LeagueSeason.ID == round.LeagueSeason.ID && c.Sequence == round.Sequence - 1);
                if (previousRound == null)
                {
                    prevLRRank = null;
                    triedGetPrevLRRank = true;
                    return;
                }
                dbContext.Entry(previousRound).Reference(c => c.LeagueSeason).Load();
                dbContext.Entry(previousRound.LeagueSeason).Reference(c => c.League).Load();
                LeagueRankMaker lrm = new LeagueRankMaker(dbContext);
                prevLRRank = lrm.Rank(previousRound);
            }
            triedGetPrevLRRank = true;
        }

        /// <summary>
        /// Collects the entries GetLrotList returns for the season, in list order, up to the entry
        /// that is this league round; if round never appears, the whole list is used. If nothing
        /// precedes it the result is null. When the last preceding entry is a league round and the
        /// league-round lookup has already run, that cached rank is reused. Otherwise
        /// LeagueRankMaker ranks the whole collected prefix.
        /// </summary>
        private void tryGetPrevLrotRank(LeagueRound round)
        {
            if (round == null)
            {
                throw new ArgumentNullException("LeagueRound can't be null");
            }
            prevLrotRank = null;
            LeagueRankMaker lrm = new LeagueRankMaker(dbContext);
            List<LeagueRoundOrTournament> lrotList = lrm.GetLrotList(round.LeagueSeason);
            
            List<LeagueRoundOrTournament> usedLrotList = new List<LeagueRoundOrTournament>();
            foreach (LeagueRoundOrTournament lrot in lrotList)
            {
                if(lrot.IsLeagueRound && lrot.LeagueRound.ID == round.ID)
                {
                    break;
                }
                usedLrotList.Add(lrot);
            }
            if(usedLrotList.Count > 0)
            {
                if(usedLrotList[usedLrotList.Count - 1].IsLeagueRound && triedGetPrevLRRank)
                {
                    prevLrotRank = prevLRRank;
                }
                else
                {
                    prevLrotRank = lrm.Rank(usedLrotList);
                }
            }

            triedGetPrevLrotRank = true;
        }

        /// <summary>
        /// Returns the round's non-wild-card entries. Each has its User loaded because the drawing
        /// keys everything on User.ID.
        /// </summary>
        private List<UserEnteringLeagueRound> getEnteringPlayers(LeagueRound newLeagueRound)
        {
            List<UserEnteringLeagueRound> players = dbContext.UsersEnteringLeagueRounds
                .Where(u => u.LeagueRound.ID == newLeagueRound.ID && u.IsWildCard == false).ToList();
            foreach (UserEnteringLeagueRound item in players)
            {
                dbContext.Entry(item).Reference(c => c.User).Load();
            }
            return players;
        }

        /// <summary>
        /// Returns the round's wild-card entries, loaded the same way; drawPlayers ignores any of
        /// these users who are also regular entrants.
        /// </summary>
        private List<UserEnteringLeagueRound> getEnteringWildCardPlayers(LeagueRound newLeagueRound)
        {
            List<UserEnteringLeagueRound> players = dbContext.UsersEnteringLeagueRounds
            .Where(u => u.LeagueRound.ID == newLeagueRound.ID && u.IsWildCard == true).ToList();
            foreach (UserEnteringLeagueRound item in players)
            {
                dbContext.Entry(item).Reference(c => c.User).Load();
            }
            return players;
        }

        /// <summary>
        /// Users leaving at the new round; drawPlayers keeps them out of ranked placement.
        /// </summary>
        private List<User> getLeavingPlayers(LeagueRound newLeagueRound)
        {
            return dbContext.UsersLeavingLeagueRounds
                .Where(u => u.LeagueRound.ID == newLeagueRound.ID).Select(u => u.User).ToList();
        }

        /// <summary>
        /// Turns the old round's rankings into the new round's groups in four stages. Ranked
        /// players are placed by advancement, then fixed players (old wild-card holders and
        /// entrants) go to their target groups, then the size of every new group is computed, and
        /// finally players move between neighbouring groups until each group has that size. Index 0
        /// is the top group throughout, so advancing means a lower index. Wild-card entrants are
        /// appended after balancing.
        /// </summary>
        private List<List<AssignPlayerData>> drawPlayers(List<List<User>> usersInGroups, Int32 stdGroupSize, List<Int32> advancementRules,
            List<UserEnteringLeagueRound> enteringPlayers, List<UserEnteringLeagueRound> wcPlayers,
            List<User> leavingPlayers, List<WildCardResult> wildCardsResults)
        {
            // assignedUsers holds the users excluded from ranked placement: leaving players
            // (false) and, below, wild-card entrants (true). Duplicate IDs are ignored.
            Dictionary<Int32, Boolean> assignedUsers = new Dictionary<Int32, bool>(leavingPlayers.Count);
            foreach (User item in leavingPlayers)
            {
                if (!assignedUsers.ContainsKey(item.ID))
                {
                    assignedUsers.Add(item.ID, false);
                }
            }
            // The first entry for each user wins, and later duplicates are dropped.
            Dictionary<Int32, UserEnteringLeagueRound> enteringUsersDict = new Dictionary<Int32, UserEnteringLeagueRound>(enteringPlayers.Count);
            foreach (UserEnteringLeagueRound item in enteringPlayers)
            {
                if (!enteringUsersDict.ContainsKey(item.User.ID))
                {
                    enteringUsersDict.Add(item.User.ID, item);
                }
            }
            Dictionary<Int32, UserEnteringLeagueRound> wcUsersDict =  new Dictionary<Int32, UserEnteringLeagueRound>(wcPlayers.Count);
            foreach (UserEnteringLeagueRound item in wcPlayers)
            {
                // A user who is both a regular and a wild-card entrant is treated only as a
                // regular entrant.
                if (!wcUsersDict.ContainsKey(item.User.ID) && !enteringUsersDict.ContainsKey(item.User.ID))
                {
                    if (!assignedUsers.ContainsKey(item.User.ID))
                    {
                        assignedUsers.Add(item.User.ID, true);
                    }
                    wcUsersDict.Add(item.User.ID, item);
                }
            }
            // Creates one fixed DrawingData per old wild-card holder, with TargetGroup set to the
            // 1-based Sequence of the group where the card was held, so a defended holder stays in
            // that position. An undefended card gets target 0, which the later decrement turns
            // into -1, sending the user to the last group.
            Dictionary<Int32, DrawingData> defendedWildCardsDict = new Dictionary<Int32, DrawingData>();
            foreach (WildCardResult item in wildCardsResults)
            {
                if (!defendedWildCardsDict.ContainsKey(item.User.ID))
                {
                    DrawingData add = new DrawingData(item.User, true, item.Defended, 0, item.InGroup, 0);
                    if (!item.Defended)
                    {
                        add.TargetGroup = 0;
                    }
                    defendedWildCardsDict.Add(item.User.ID, add );
                }
            }

            Dictionary<Int32, Boolean> assignment = new Dictionary<Int32, bool>();
            List<List<DrawingData>> newGroups = new List<List<DrawingData>>(usersInGroups.Count);
            for (Int32 i = 0; i < usersInGroups.Count; i++)
            {
                // The new round starts with one bucket per old group; the count is adjusted once
                // the sizes are known.
                newGroups.Add(new List<DrawingData>(stdGroupSize * 2));
            }
            Int32 assigned = 0;
            for (Int32 i = 0; i < usersInGroups.Count; i++)
            {
                List<DrawingData> gr = new List<DrawingData>(usersInGroups[i].Count);
                for (Int32 j = 0; j < usersInGroups[i].Count; j++)
                {
                    // Every old wild-card holder, defended or not, leaves the ranking here and is
                    // placed later as a fixed player. GroupRank keeps j + 1, the position in the
                    // full ranking, so removed holders leave gaps.
                    if (defendedWildCardsDict.ContainsKey(usersInGroups[i][j].ID))
                    {
                        continue;
                    }
                    gr.Add(new DrawingData(usersInGroups[i][j], false, false, 0, 0, j + 1));
                }
                // advancementRules[j] is applied to the j-th best player as a positive value and
                // to the j-th worst as a negative one. The bottom step runs second and overwrites
                // on overlap, but never touches index 0. Example: with 5 players and rules [2,1],
                // positions 0 to 4 get +2, +1, 0, -1, -2. With 2 players and rules [1,1], the
                // second player ends at +1, because the j=1 step marks it only from the top.
                for (Int32 j = 0; j < advancementRules.Count; j++)
                {
                    if (j < gr.Count)
                    {
                        gr[j].Advancement = advancementRules[j];
                    }
                    if (gr.Count - 1 - j > 0)
                    {
                        gr[gr.Count - 1 - j].Advancement = -advancementRules[j];
                    }
                }
                foreach (DrawingData item in gr)
                {
                    // Leaving players and wild-card entrants are not placed by ranking.
                    if (assignedUsers.ContainsKey(item.User.ID))
                    {
                        continue;
                    }
                    // The target index is the old index minus the advancement. It is stored
                    // unclamped in TargetGroup for the comparers, while the bucket index is
                    // clamped to the existing buckets. Example: the winner of the top group with
                    // +1 gets target -1 and stays in bucket 0; a -2 player in the last of 4 groups
                    // gets target 5 and goes to bucket 3.
                    Int32 newGroup = i - item.Advancement;
                    item.TargetGroup = newGroup;
                    if (newGroup < 0)
                    {
                        newGroup = 0;
                    }
                    if (newGroup > newGroups.Count - 1)
                    {
                        newGroup = newGroups.Count - 1;
                    }
                    // A user ranked in more than one old group is placed only at the first
                    // occurrence.
                    if (!assignment.ContainsKey(item.User.ID))
                    {
                        assignment.Add(item.User.ID, false);
                        newGroups[newGroup].Add(item);
                        assigned++;
                    }
                }
            }
            // Fixed users are placed by a requested group rather than by ranking: first the old
            // wild-card holders, then entrants not already placed.
            List<DrawingData> fixedUsers = new List<DrawingData>(enteringUsersDict.Count);
            foreach (var item in defendedWildCardsDict)
            {
                // A holder who is leaving, or who enters again with a wild card, is not placed
                // here.
                if (!assignedUsers.ContainsKey(item.Value.User.ID))
                {
                    fixedUsers.Add(item.Value);
                    assignment.Add(item.Value.User.ID, true);
                }
            }
            foreach (var item in enteringUsersDict)
            {
                if (!assignment.ContainsKey(item.Value.User.ID))
                {
                    DrawingData add = new DrawingData(item.Value.User, true, false, 0, item.Value.ToGroup, 0);
                    fixedUsers.Add(add);
                    assignment.Add(item.Value.User.ID, false);
                }
            }
            // assigned now counts every player the sizes must cover; wild-card entrants are added
            // later and do not count.
            assigned += fixedUsers.Count;
            // Full standard-size groups come first, and the remainder is handled below. Example:
            // 20 players with size 6 give 3 groups and a remainder of 2. A remainder of 1 changes
            // no size, and the balancing loop then leaves the extra player in the last group.
            Int32 groupCount = assigned / stdGroupSize;
            Int32 remainingPlayers = assigned % stdGroupSize;
            List<Int32> newGroupsSizes = new List<Int32>(groupCount + 1);
            for (Int32 i = 0; i < groupCount; i++)
            {
                newGroupsSizes.Add(stdGroupSize);
            }
            bool lastGroupIssue = false;
            bool createLastGroup = false;
            Int32 canMove = 0;
            // The remainder cases are checked in order. With no full group, the remainder forms
            // one group. A remainder below MinUserExcessCountToCreateGroup is spread over existing
            // groups. A remainder of at least MinUserCountInGroup gets its own group. Otherwise
            // MucigGreaterThanMuectcgStrategy decides.
            if (remainingPlayers > 1)
            {
                if (groupCount == 0)
                {
                    groupCount++;
                    newGroupsSizes.Add(remainingPlayers);
                }
                else if (remainingPlayers < lrdSettings.MinUserExcessCountToCreateGroup)
                {
                    lastGroupIssue = true;
                }
                else if (remainingPlayers >= lrdSettings.MinUserCountInGroup)
                {
                    groupCount++;
                    newGroupsSizes.Add(remainingPlayers);
                }
                else if (lrdSettings.MucigGreaterThanMuectcgStrategy == MucigGreaterThanMuectcgStrategy.CreateNewGroupIgnoreMucig)
                {
                    groupCount++;
                    newGroupsSizes.Add(remainingPlayers);
                }
                else if (lrdSettings.MucigGreaterThanMuectcgStrategy == MucigGreaterThanMuectcgStrategy.DontCreateNewGroup)
                {
                    lastGroupIssue = true;
                }
                else
                {
                    // canMove is how many players the last DivideAmongLastGroupCount groups could
                    // give up while keeping MinUserCountInGroup. Example: 2 groups, size 6 and
                    // minimum 4 give 2 * (6 - 4) = 4. CreateNewGroupFillOnlyIfPossible creates the
                    // group only if that covers the shortfall, and spreads the remainder
                    // otherwise. The remaining strategy creates it whenever anything can move, and
                    // otherwise keeps the short group as it is.
                    canMove = Math.Min(lrdSettings.DivideAmongLastGroupCount, groupCount) * (lrdSettings.StdGroupSize - lrdSettings.MinUserCountInGroup);
                    if (lrdSettings.MucigGreaterThanMuectcgStrategy == MucigGreaterThanMuectcgStrategy.CreateNewGroupFillOnlyIfPossible)
                    {
                        if (canMove >= (lrdSettings.MinUserCountInGroup - remainingPlayers))
                        {
                            createLastGroup = true;
                        }
                        else
                        {
                            lastGroupIssue = true;
                        }
                    }
                    else
                    {
                        if (canMove > 0)
                        {
                            createLastGroup = true;
                        }
                        else
                        {
                            groupCount++;
                            newGroupsSizes.Add(remainingPlayers);
                        }
                    }
                }
            }
            // Spreading walks upward from the last group, adding one player per step over a window
            // of DivideAmongLastGroupCount groups, and wraps back to the last group; with a window
            // of 0 or 1 every player lands in the last group. Example: 3 groups of 6, window 2 and
            // remainder 3 grow indices 2, 1, 2, giving sizes 6, 7, 8.
            if (lastGroupIssue)
            {
                Int32 currentGroup = groupCount - 1;
                Int32 current = currentGroup;
                Int32 distributed = lrdSettings.DivideAmongLastGroupCount;

                while (remainingPlayers > 0)
                {
                    newGroupsSizes[current]++;
                    remainingPlayers--;
                    if (distributed > 0)
                    {
                        current--;
                        if (currentGroup - (current + distributed) >= 0 || current < 0)
                        {
                            current = currentGroup;
                        }
                    }
                }
            }
            // The new short group borrows one player at a time from the groups above it, cycling
            // over the same window. It stops when it reaches MinUserCountInGroup, when canMove
            // runs out, or when a donor is already at the minimum. Example: sizes 6, 6, 6 plus a
            // new 3, with minimum 4 and window 2: the third group gives one player, ending at 6,
            // 6, 5, 4.
            if (createLastGroup)
            {
                groupCount++;
                newGroupsSizes.Add(remainingPlayers);
                Int32 from = groupCount - 1;
                Int32 current = from - 1;
                Int32 distributed = lrdSettings.DivideAmongLastGroupCount;
                while (newGroupsSizes[from] < lrdSettings.MinUserCountInGroup && canMove > 0)
                {
                    if (newGroupsSizes[current] <= lrdSettings.MinUserCountInGroup)
                    {
                        break;
                    }
                    newGroupsSizes[current]--;
                    canMove--;
                    newGroupsSizes[from]++;
                    if (distributed > 0)
                    {
                        current--;
                        if ((from - 1) - (current + distributed) >= 0 || current < 0)
                        {
                            current = from - 1;
                        }
                    }
                }
            }

            // Buckets are matched to the computed group count. Missing buckets start empty, and
            // players in surplus buckets are merged into the last bucket kept.
            while (newGroups.Count < groupCount)
            {
                newGroups.Add(new List<DrawingData>());
            }
            if (newGroups.Count > groupCount && groupCount > 0)
            {
                List<DrawingData> overflow = new List<DrawingData>();
                for (Int32 i = groupCount; i < newGroups.Count; i++)
                {
                    foreach (DrawingData dd in newGroups[i])
                    {
                        overflow.Add(dd);
                    }
                }
                foreach (DrawingData dd in overflow)
                {
                    newGroups[groupCount - 1].Add(dd);
                }
                newGroups.RemoveRange(groupCount, newGroups.Count - groupCount);
            }

            List<List<DrawingData>> reArrangedUsers = newGroups;
            // Fixed users take their list order as GroupRank and turn their 1-based target into an
            // index. Targets past the end go to the last group; targets below 1 also go to the
            // last group, with TargetGroup set to int.MaxValue.
            for (Int32 i = 0; i < fixedUsers.Count; i++)
            {
                fixedUsers[i].GroupRank = i;
                fixedUsers[i].TargetGroup--;
                Int32 gr = fixedUsers[i].TargetGroup;
                if (gr > reArrangedUsers.Count - 1)
                {
                    gr = reArrangedUsers.Count - 1;
                }
                if (gr < 0)
                {
                    gr = reArrangedUsers.Count - 1;
                    fixedUsers[i].TargetGroup = int.MaxValue;
                }
                reArrangedUsers[gr].Add(fixedUsers[i]);
            }


            // Balancing walks the groups from top to bottom. A group over its size is sorted with
            // the send-down comparer and pushes its front players into the next group, which is
            // handled next, so surplus cascades downward. A group under its size pulls the front
            // players of the following groups, each sorted with the send-up comparer. The walk
            // stops when the last group is over size or when no donor is left.
            PriorityComparer sendUpPC = new SendUpPriorityComparer(lrdSettings.SendUpAdvancementPrioritySetting);
            PriorityComparer sendDownPC = new SendDownPriorityComparer(lrdSettings.SendDownAdvancementPrioritySetting);
            Int32 next = 0;
            Boolean extremeInBounds = false;
            while (next < reArrangedUsers.Count && !extremeInBounds)
            {
                if(reArrangedUsers[next].Count == newGroupsSizes[next])
                {
                    next++;
                    continue;
                }
                if(reArrangedUsers[next].Count > newGroupsSizes[next])
                {
                    if(next + 1 >= reArrangedUsers.Count)
                    {
                        extremeInBounds = true;
                        continue;
                    }
                    // The sort puts the players to move at the front; fixed players sort after
                    // every ranked one, so they move only when no ranked player is left.
                    reArrangedUsers[next].Sort(sendDownPC);
                    while (reArrangedUsers[next].Count > newGroupsSizes[next])
                    {
                        reArrangedUsers[next + 1].Add(reArrangedUsers[next][0]);
                        reArrangedUsers[next].RemoveAt(0);
                    }
                    next++;
                    continue;
                }

                Int32 sendUp = next + 1;
                while (sendUp < reArrangedUsers.Count && reArrangedUsers[next].Count < newGroupsSizes[next])
                {
                    reArrangedUsers[sendUp].Sort(sendUpPC);

                    // The Count > 1 check leaves at least one player in each donor group.
                    while (reArrangedUsers[sendUp].Count > 1 && reArrangedUsers[next].Count < newGroupsSizes[next])
                    {
                        reArrangedUsers[next].Add(reArrangedUsers[sendUp][0]);
                        reArrangedUsers[sendUp].RemoveAt(0);
                    }
                    if(reArrangedUsers[next].Count < newGroupsSizes[next])
                    {
                        sendUp++;
                        if(sendUp >= reArrangedUsers.Count)
                        {
                            extremeInBounds = true;
                            break;
                        }
                    }
                }
                next++;
                continue;
            }

            // Only the users carry over into the result. Every placed player is marked as not a
            // wild card, including old wild-card holders, so they get no new WildCard row.
            List<List<AssignPlayerData>> fin = new List<List<AssignPlayerData>>(reArrangedUsers.Count);
            foreach (List<DrawingData> item in reArrangedUsers)
            {
                List<AssignPlayerData> re = new List<AssignPlayerData>(item.Count);
                foreach (DrawingData user in item)
                {
                    re.Add(new AssignPlayerData() { User = user.User, IsWildCard = false });
                }
                fin.Add(re);
            }            
            
            // Wild-card entrants join after balancing, on top of the computed sizes. ToGroup is
            // 1-based: values past the end go to the last group, and values below 1 go to the last
            // group as well.
            foreach (var item in wcUsersDict)
            {
                if (!assignment.ContainsKey(item.Value.User.ID))
                {
                    Int32 assignInto = item.Value.ToGroup - 1;
                    if(assignInto > fin.Count - 1)
                    {
                        assignInto = fin.Count - 1;
                    }
                    if(assignInto < 0)
                    {
                        assignInto = reArrangedUsers.Count - 1;
                    }
                    fin[assignInto].Add(new AssignPlayerData() { User = item.Value.User, IsWildCard = true });
                }
            }

            return fin;
        }

        /// <summary>
        /// First-round version of drawPlayers. With nothing to rank, only regular entrants are
        /// sized, placed at their requested group and balanced, and wild-card entrants are then
        /// appended to their requested groups. The sizing and balancing steps match drawPlayers
        /// step for step. Every player here is fixed and none is a defended wild card, so the
        /// comparers find all players equal, and which players move is left to how List.Sort orders
        /// equal elements.
        /// </summary>
        private List<List<AssignPlayerData>> drawPlayersForFirstRound(Int32 stdGroupSize, List<UserEnteringLeagueRound> enteringPlayers,
            List<UserEnteringLeagueRound> wcPlayers)
        {
            Dictionary<Int32, UserEnteringLeagueRound> enteringUsersDict = new Dictionary<Int32, UserEnteringLeagueRound>(enteringPlayers.Count);
            foreach (UserEnteringLeagueRound item in enteringPlayers)
            {
                if (!enteringUsersDict.ContainsKey(item.User.ID))
                {
                    enteringUsersDict.Add(item.User.ID, item);
                }
            }
            Dictionary<Int32, UserEnteringLeagueRound> wcUsersDict = new Dictionary<Int32, UserEnteringLeagueRound>(wcPlayers.Count);
            foreach (UserEnteringLeagueRound item in wcPlayers)
            {
                if (!wcUsersDict.ContainsKey(item.User.ID) && !enteringUsersDict.ContainsKey(item.User.ID))
                {
                    wcUsersDict.Add(item.User.ID, item);
                }
            }

            List<DrawingData> fixedUsers = new List<DrawingData>(enteringUsersDict.Count);
            Int32 sequenceNr = 0;
            foreach (var item in enteringUsersDict)
            {
                // sequenceNr is later replaced by the same list index when GroupRank is
                // reassigned.
                DrawingData add = new DrawingData(item.Value.User, true, false, 0, item.Value.ToGroup, sequenceNr++);
                fixedUsers.Add(add);
            }

            // The group count comes from regular entrants only; wild-card entrants do not affect
            // sizes.
            Int32 assigned = fixedUsers.Count;
            Int32 groupCount = assigned / stdGroupSize;
            Int32 remainingPlayers = assigned % stdGroupSize;
            List<Int32> newGroupsSizes = new List<Int32>(groupCount + 1);
            for (Int32 i = 0; i < groupCount; i++)
            {
                newGroupsSizes.Add(stdGroupSize);
            }
            bool lastGroupIssue = false;
            bool createLastGroup = false;
            Int32 canMove = 0;
            if (remainingPlayers > 1)
            {
                if (groupCount == 0)
                {
                    groupCount++;
                    newGroupsSizes.Add(remainingPlayers);
                }
                else if (remainingPlayers < lrdSettings.MinUserExcessCountToCreateGroup)
                {
                    lastGroupIssue = true;
                }
                else if (remainingPlayers >= lrdSettings.MinUserCountInGroup)
                {
                    groupCount++;
                    newGroupsSizes.Add(remainingPlayers);
                }
                else if (lrdSettings.MucigGreaterThanMuectcgStrategy == MucigGreaterThanMuectcgStrategy.CreateNewGroupIgnoreMucig)
                {
                    groupCount++;
                    newGroupsSizes.Add(remainingPlayers);
                }
                else if (lrdSettings.MucigGreaterThanMuectcgStrategy == MucigGreaterThanMuectcgStrategy.DontCreateNewGroup)
                {
                    lastGroupIssue = true;
                }
                else
                {
                    canMove = Math.Min(lrdSettings.DivideAmongLastGroupCount, groupCount) * (lrdSettings.StdGroupSize - lrdSettings.MinUserCountInGroup);
                    if (lrdSettings.MucigGreaterThanMuectcgStrategy == MucigGreaterThanMuectcgStrategy.CreateNewGroupFillOnlyIfPossible)
                    {
                        if (canMove >= (lrdSettings.MinUserCountInGroup - remainingPlayers))
                        {
                            createLastGroup = true;
                        }
                        else
                        {
                            lastGroupIssue = true;
                        }
                    }
                    else
                    {
                        if (canMove > 0)
                        {
                            createLastGroup = true;
                        }
                        else
                        {
                            groupCount++;
                            newGroupsSizes.Add(remainingPlayers);
                        }
                    }
                }
            }

            if (lastGroupIssue)
            {
                Int32 currentGroup = groupCount - 1;
                Int32 current = currentGroup;
                Int32 distributed = lrdSettings.DivideAmongLastGroupCount;

                while (remainingPlayers > 0)
                {
                    newGroupsSizes[current]++;
                    remainingPlayers--;
                    if (distributed > 0)
                    {
                        current--;
                        if (currentGroup - (current + distributed) >= 0 || current < 0)
                        {
                            current = currentGroup;
                        }
                    }
                }
            }
            if (createLastGroup)
            {
                groupCount++;
                newGroupsSizes.Add(remainingPlayers);
                Int32 from = groupCount - 1;
                Int32 current = from - 1;
                Int32 distributed = lrdSettings.DivideAmongLastGroupCount;
                while (newGroupsSizes[from] < lrdSettings.MinUserCountInGroup && canMove > 0)
                {
                    if (newGroupsSizes[current] <= lrdSettings.MinUserCountInGroup)
                    {
                        break;
                    }
                    newGroupsSizes[current]--;
                    canMove--;
                    newGroupsSizes[from]++;
                    if (distributed > 0)
                    {
                        current--;
                        if ((from - 1) - (current + distributed) >= 0 || current < 0)
                        {
                            current = from - 1;
                        }
                    }
                }
            }
            List<List<DrawingData>> reArrangedUsers = new List<List<DrawingData>>(groupCount);
            for (Int32 i = 0; i < groupCount; i++)
            {
                reArrangedUsers.Add(new List<DrawingData>(stdGroupSize * 2));
            }
            for (Int32 i = 0; i < fixedUsers.Count; i++)
            {
                fixedUsers[i].GroupRank = i;
                fixedUsers[i].TargetGroup--;
                Int32 gr = fixedUsers[i].TargetGroup;
                if (gr > reArrangedUsers.Count - 1)
                {
                    gr = reArrangedUsers.Count - 1;
                }
                if (gr < 0)
                {
                    gr = reArrangedUsers.Count - 1;
                    fixedUsers[i].TargetGroup = int.MaxValue;
                }
                reArrangedUsers[gr].Add(fixedUsers[i]);
            }


            PriorityComparer sendUpPC = new SendUpPriorityComparer(lrdSettings.SendUpAdvancementPrioritySetting);
            PriorityComparer sendDownPC = new SendDownPriorityComparer(lrdSettings.SendDownAdvancementPrioritySetting);
            Int32 next = 0;
            Boolean extremeInBounds = false;
            while (next < reArrangedUsers.Count && !extremeInBounds)
            {
                if (reArrangedUsers[next].Count == newGroupsSizes[next])
                {
                    next++;
                    continue;
                }
                if (reArrangedUsers[next].Count > newGroupsSizes[next])
                {
                    if (next + 1 >= reArrangedUsers.Count)
                    {
                        extremeInBounds = true;
                        continue;
                    }
                    reArrangedUsers[next].Sort(sendDownPC);
                    while (reArrangedUsers[next].Count > newGroupsSizes[next])
                    {
                        reArrangedUsers[next + 1].Add(reArrangedUsers[next][0]);
                        reArrangedUsers[next].RemoveAt(0);
                    }
                    next++;
                    continue;
                }

                Int32 sendUp = next + 1;
                while (sendUp < reArrangedUsers.Count && reArrangedUsers[next].Count < newGroupsSizes[next])
                {
                    reArrangedUsers[sendUp].Sort(sendUpPC);

                    while (reArrangedUsers[sendUp].Count > 1 && reArrangedUsers[next].Count < newGroupsSizes[next])
                    {
                        reArrangedUsers[next].Add(reArrangedUsers[sendUp][0]);
                        reArrangedUsers[sendUp].RemoveAt(0);
                    }
                    if (reArrangedUsers[next].Count < newGroupsSizes[next])
                    {
                        sendUp++;
                        if (sendUp >= reArrangedUsers.Count)
                        {
                            extremeInBounds = true;
                            break;
                        }
                    }
                }
                next++;
                continue;
            }

            List<List<AssignPlayerData>> fin = new List<List<AssignPlayerData>>(reArrangedUsers.Count);
            foreach (List<DrawingData> item in reArrangedUsers)
            {
                List<AssignPlayerData> re = new List<AssignPlayerData>(item.Count);
                foreach (DrawingData user in item)
                {
                    re.Add(new AssignPlayerData() { User = user.User, IsWildCard = false });
                }
                fin.Add(re);
            }

            // Unlike drawPlayers, every wild-card entrant is appended without checking it against
            // players already placed.
            foreach (var item in wcUsersDict)
            {
                Int32 assignInto = item.Value.ToGroup - 1;
                if (assignInto > fin.Count - 1)
                {
                    assignInto = fin.Count - 1;
                }
                if (assignInto < 0)
                {
                    assignInto = reArrangedUsers.Count - 1;
                }
                fin[assignInto].Add(new AssignPlayerData() { User = item.Value.User, IsWildCard = true });
            }
            return fin;
        }

        /// <summary>
        /// Returns one points value per new group, top group first, and an empty list for zero
        /// groups. CopyActualRound copies oldGroups' Points by position and repeats the last old
        /// value for extra groups: old 10, 5, 0 with 5 new groups give 10, 5, 0, 0, 0, and no old
        /// groups give all zeros. FromFirstGroupDown yields GpsStart, GpsStart + GpsDifference, and
        /// so on. FromLastGroupUp reverses that sequence: start 0 and difference 10 over 3 groups
        /// give 20, 10, 0.
        /// </summary>
        private List<Int32> preparePoints(Int32 groupCount)
        {
            List<Int32> points = new List<Int32>(groupCount);
            if (groupCount > 0)
            {
                Int32 basePoint = lrdSettings.GpsStart;
                Int32 pointDiff = lrdSettings.GpsDifference;
                switch (lrdSettings.GroupPointStrategy)
                {
                    case GroupPointStrategy.CopyActualRound:
                        // oldGroups is loaded from oldRound on first use and shared with
                        // prepareMps. An existing list is used as it is, so AppendGroup and
                        // DeleteGroup set it to null first to get the groups of their oldRound.
                        if (oldGroups == null)
                        {
                            oldGroups = dbContext.LeagueGroups.Where(gr => gr.LeagueRound.ID == oldRound.ID).OrderBy(gr => gr.Sequence).ToList();
                        }
                        if (oldGroups.Count > 0)
                        {
                            Int32 index = 0;
                            for (int i = 0; i < groupCount; i++)
                            {
                                points.Add(oldGroups[index].Points);
                                if (index + 1 < oldGroups.Count)
                                {
                                    index++;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < groupCount; i++)
                            {
                                points.Add(0);
                            }
                        }
                        break;
                    case GroupPointStrategy.FromFirstGroupDown:
                        for (int i = 0; i < groupCount; i++)
                        {
                            points.Add(basePoint);
                            basePoint += pointDiff;
                        }
                        break;
                    case GroupPointStrategy.FromLastGroupUp:
                        for (int i = 0; i < groupCount; i++)
                        {
                            points.Add(basePoint);
                            basePoint += pointDiff;
                        }
                        points.Reverse();
                        break;
                    default:
                        throw new ArgumentException("Invalid GroupPointStrategy.");
                }
            }
            return points;
        }

        /// <summary>
        /// Returns one match points system per new group, using the same positional copy rule as
        /// preparePoints and loading each old group's MatchPointsSystem on the way. CopyActualRound
        /// with no old groups falls back to MpsStrategyMps. That fallback and Constant both throw
        /// ArgumentException when MpsStrategyMps is null.
        /// </summary>
        private List<MatchPointsSystem> prepareMps(Int32 groupCount)
        {
            List<MatchPointsSystem> mps = new List<MatchPointsSystem>(groupCount);
            if (groupCount > 0)
            {                
                switch (lrdSettings.MatchPointsSystemStrategy)
                {
                    case MatchPointsSystemStrategy.CopyActualRound:
                        if (oldGroups == null)
                        {
                            oldGroups = dbContext.LeagueGroups.Where(gr => gr.LeagueRound.ID == oldRound.ID).OrderBy(gr => gr.Sequence).ToList();
                        }
                        if (oldGroups.Count > 0)
                        {
                            Int32 index = 0;
                            for (int i = 0; i < groupCount; i++)
                            {
                                dbContext.Entry(oldGroups[index]).Reference(d => d.MatchPointsSystem).Load();
                                mps.Add(oldGroups[index].MatchPointsSystem);
                                if (index + 1 < oldGroups.Count)
                                {
                                    index++;
                                }
                            }
                        }
                        else
                        {
                            if (lrdSettings.MpsStrategyMps == null)
                            {
                                throw new ArgumentException("Can not copy previous round MPS nor use MpsStrategyMps.");
                            }
                            for (int i = 0; i < groupCount; i++)
                            {
                                mps.Add(lrdSettings.MpsStrategyMps);
                            }
                        }
                        break; 
                    case MatchPointsSystemStrategy.Constant:
                        if (lrdSettings.MpsStrategyMps == null)
                        {
                            throw new ArgumentException("MpsStrategyMps can't be null with MatchPointsSystemStrategy.Constant strategy.");
                        }
                        for (int i = 0; i < groupCount; i++)
                        {
                            mps.Add(lrdSettings.MpsStrategyMps);
                        }
                        break;
                    default:
                        throw new ArgumentException("Invalid MatchPointsSystemStrategy.");
                }
            }
            return mps;
        }

        /// <summary>
        /// Creates one group per drawn list, with Sequence i + 1 and the points and MPS at index i,
        /// so both lists must be at least as long as usersInGroups. A single save gives the groups
        /// their IDs before any membership refers to them.
        /// </summary>
        private List<LeagueGroup> createNewGroups(List<List<AssignPlayerData>> usersInGroups, LeagueRound newRound,
            List<Int32> points, List<MatchPointsSystem> matchPointsSystems)
        {
            List<LeagueGroup> result = new List<LeagueGroup>(usersInGroups.Count);
            for (int i = 0; i < usersInGroups.Count; i++)
            {
                LeagueGroup lg = new LeagueGroup()
                { 
                    LeagueRound = newRound,
                    Sequence = i + 1,
                    Points = points[i],
                    MatchPointsSystem = matchPointsSystems[i]
                };
                dbContext.LeagueGroups.Add(lg);
                result.Add(lg);
            }
            dbContext.SaveChanges();
            return result;
        }

        /// <summary>
        /// Inserts a UserInGroup for every drawn user, in the group at the same index. After that
        /// save it adds a WildCard row for each user flagged as a wild card, referencing the saved
        /// membership. It returns all created memberships; DrawNewRound and DrawFirstRound ignore
        /// the return value.
        /// </summary>
        private List<UserInGroup> assignPlayersToGroups(List<List<AssignPlayerData>> usersInGroups, List<LeagueGroup> groups)
        {
            List<UserInGroup> ret = new List<UserInGroup>();
            List<UserInGroup> wcTemp = new List<UserInGroup>();
            for (int i = 0; i < usersInGroups.Count; i++)
            {
                foreach (AssignPlayerData item in usersInGroups[i])
                {
                    UserInGroup uig = new UserInGroup() { User = item.User, Group = groups[i] };
                    if (item.IsWildCard)
                    {
                        wcTemp.Add(uig);
                    }
                    dbContext.UsersInGroups.Add(uig);
                    ret.Add(uig);
                }
            }
            dbContext.SaveChanges();
            if (wcTemp.Count > 0)
            {
                foreach (UserInGroup item in wcTemp)
                {
                    dbContext.WildCards.Add(new WildCard() { UserInGroup = item });
                }
                dbContext.SaveChanges();
            }

            return ret;
        }

        /// <summary>
        /// Records matchOutcome for every pair with no result in either direction and returns what
        /// MatchSaver.AddMatches returns. It returns 0 unless the outcome is its own opposite and
        /// belongs to the group's match system. matchOutcome.OppositeOutcome,
        /// matchOutcome.MatchSystem and the group's MatchPointsSystem.MatchSystem must be loaded.
        /// </summary>
        public Int32 MarkAllUnknownMatchesAs(LeagueGroup leagueGroup, MatchOutcome matchOutcome)
        {
            if(matchOutcome.ID != matchOutcome.OppositeOutcome.ID)
            {
                return 0;
            }
            if(matchOutcome.MatchSystem.ID != leagueGroup.MatchPointsSystem.MatchSystem.ID)
            {
                return 0;
            }

            GroupResultsEvaluator gre = new GroupResultsEvaluator(dbContext);
            UserXUserData<Result> results = gre.GetResults(leagueGroup, true, true);
            List<User> users = results.GetUsers();
            List<Match> unknown0Matches = new List<Match>();
            for (int i = 0; i < users.Count; i++)
            {
                for (int j = 0; j < users.Count; j++)
                {
                    if (i != j &&
                        results[users[i], users[j]].MatchOutcomeType == MatchOutcomeType.Unknown &&
                        results[users[j], users[i]].MatchOutcomeType == MatchOutcomeType.Unknown)
                    {
                        // Marking the cell as confirmed keeps the mirrored pass from adding the
                        // same pair again. Example: for users A and B, (A,B) adds a match; at
                        // (B,A) the A-to-B cell is no longer Unknown, so the pair is skipped.
                        results[users[i], users[j]] = new Result(MatchOutcomeType.Confirmed, matchOutcome);
                        unknown0Matches.Add(new Match()
                        {
                            Group = leagueGroup,
                            User1 = users[i],
                            User2 = users[j],
                            MatchOutcome = matchOutcome
                        });
                    }
                }
            }
            
            MatchSaver ms = new MatchSaver(dbContext);
            return ms.AddMatches(unknown0Matches);
        }

        /// <summary>
        /// Sums the per-group counts over every group of the round, loading each group's
        /// MatchPointsSystem first.
        /// </summary>
        public Int32 MarkAllUnknownMatchesAs(LeagueRound leagueRound, MatchOutcome matchOutcome)
        {
            Int32 result = 0;
            List<LeagueGroup> groups = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == leagueRound.ID).ToList();
            foreach (LeagueGroup group in groups)
            {
                dbContext.Entry(group).Reference(d => d.MatchPointsSystem).Load();
                result += MarkAllUnknownMatchesAs(group, matchOutcome);
            }
            return result;
        }

        /// <summary>
        /// Collects every unconfirmed result of the group, hands them to MatchSaver.ConfirmMatches
        /// and returns its count. Once one cell of a pair is taken, both cells are set to
        /// Confirmed, with the mirror receiving the opposite outcome, so the mirrored cell does not
        /// add the same game again.
        /// </summary>
        public Int32 ConfirmAllUnconfirmedMatches(LeagueGroup leagueGroup)
        {
            GroupResultsEvaluator gre = new GroupResultsEvaluator(dbContext);
            UserXUserData<Result> results = gre.GetResults(leagueGroup, false, true);
            List<User> users = results.GetUsers();
            List<UnconfirmedMatch> unconfirmedMatches = new List<UnconfirmedMatch>();
            for (int i = 0; i < users.Count; i++)
            {
                for (int j = 0; j < users.Count; j++)
                {
                    if (i != j &&
                        results[users[i], users[j]].MatchOutcomeType == MatchOutcomeType.Unconfirmed)
                    {
                        results[users[i], users[j]] = new Result(MatchOutcomeType.Confirmed, results[users[i], users[j]].MatchOutcome);
                        results[users[j], users[i]] = new Result(MatchOutcomeType.Confirmed, 
                            results[users[i], users[j]].MatchOutcome.OppositeOutcome);
                        // Player is the user whose row held the unconfirmed result, and Opponent
                        // is the other side.
                        unconfirmedMatches.Add(new UnconfirmedMatch()
                        {
                            Group = leagueGroup,
                            Player = users[i],
                            Opponent = users[j],
                            MatchOutcome = results[users[i], users[j]].MatchOutcome
                        });
                    }
                }
            }

            MatchSaver ms = new MatchSaver(dbContext);
            return ms.ConfirmMatches(unconfirmedMatches);
        }

        public Int32 ConfirmAllUnconfirmedMatches(LeagueRound leagueRound)
        {
            Int32 result = 0;
            List<LeagueGroup> groups = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == leagueRound.ID).ToList();
            foreach (LeagueGroup group in groups)
            {
                dbContext.Entry(group).Reference(d => d.MatchPointsSystem).Load();
                result += ConfirmAllUnconfirmedMatches(group);
            }
            return result;
        }

        /// <summary>
        /// Classifies every ordered pair of group users, then halves each total because each pair
        /// is visited from both sides. Both directions unknown counts as unknown, and one side
        /// unknown with the other reported counts as unconfirmed. Otherwise the cell's own type
        /// decides, with any type other than Confirmed or Unconfirmed counted as conflicted.
        /// Example: A reported against B while B reported nothing, so (A,B) and (B,A) both count as
        /// unconfirmed, and 2 halves to 1. Integer division drops odd totals.
        /// </summary>
        public MatchesInfo GetMatchesInfo(LeagueGroup leagueGroup)
        {
            MatchesInfo ret = new MatchesInfo();
            GroupResultsEvaluator gre = new GroupResultsEvaluator(dbContext);
            UserXUserData<Result> results = gre.GetResults(leagueGroup, true, true);
            List<User> users = results.GetUsers();
            for (int i = 0; i < users.Count; i++)
            {
                for (int j = 0; j < users.Count; j++)
                {
                    if(i == j)
                    {
                        continue;
                    }
                    if (results[users[i], users[j]].MatchOutcomeType == MatchOutcomeType.Unknown)
                    {
                        if(results[users[j], users[i]].MatchOutcomeType == MatchOutcomeType.Unknown)
                        {
                            ret.UnknownMatchesCount++;
                        }
                        else
                        {
                            ret.UnconfirmedMatchesCount++;
                        }
                    }
                    else
                    {
                        if(results[users[i], users[j]].MatchOutcomeType == MatchOutcomeType.Confirmed)
                        {
                            ret.ConfirmedMatchesCount++;
                        }
                        else if (results[users[i], users[j]].MatchOutcomeType == MatchOutcomeType.Unconfirmed)
                        {
                            ret.UnconfirmedMatchesCount++;
                        }
                        else
                        {
                            ret.ConflictedMatchesCount++;
                        }
                    }
                }
            }
            ret.ConfirmedMatchesCount /= 2;
            ret.ConflictedMatchesCount /= 2;
            ret.UnconfirmedMatchesCount /= 2;
            ret.UnknownMatchesCount /= 2;

            return ret;
        }

        /// <summary>
        /// Adds up the per-group counts for every group of the round into one total.
        /// </summary>
        public MatchesInfo GetMatchesInfo(LeagueRound leagueRound)
        {
            MatchesInfo ret = new MatchesInfo();
            List<LeagueGroup> groups = dbContext.LeagueGroups.Where(g => g.LeagueRound.ID == leagueRound.ID).ToList();
            foreach (LeagueGroup group in groups)
            {
                dbContext.Entry(group).Reference(d => d.MatchPointsSystem).Load();
                MatchesInfo temp = GetMatchesInfo(group);

                ret.ConfirmedMatchesCount += temp.ConfirmedMatchesCount;
                ret.ConflictedMatchesCount += temp.ConflictedMatchesCount;
                ret.UnconfirmedMatchesCount += temp.UnconfirmedMatchesCount;
                ret.UnknownMatchesCount += temp.UnknownMatchesCount;
            }
            return ret;
        }

        /// <summary>
        /// One entry per group in Sequence order, so entry k belongs to the k-th group of the
        /// round.
        /// </summary>
        public List<MatchesInfo> GetMatchesInfoList(LeagueRound leagueRound)
        {
            List<LeagueGroup> groups = dbContext.LeagueGroups.
                Where(g => g.LeagueRound.ID == leagueRound.ID).OrderBy(g => g.Sequence).ToList();
            List<MatchesInfo> ret = new List<MatchesInfo>(groups.Count);
            foreach (LeagueGroup group in groups)
            {
                dbContext.Entry(group).Reference(d => d.MatchPointsSystem).Load();
                ret.Add(GetMatchesInfo(group));
            }
            return ret;
        }
    
        /// <summary>
        /// Sums the four counters over the list; an empty list gives all zeros.
        /// </summary>
        public MatchesInfo AddUpMatchesInfos(List<MatchesInfo> mis)
        {
            MatchesInfo ret = new MatchesInfo();
            foreach (MatchesInfo item in mis)
            {
                ret.ConfirmedMatchesCount += item.ConfirmedMatchesCount;
                ret.ConflictedMatchesCount += item.ConflictedMatchesCount;
                ret.UnconfirmedMatchesCount += item.UnconfirmedMatchesCount;
                ret.UnknownMatchesCount += item.UnknownMatchesCount;
            }
            return ret;
        }

        /// <summary>
        /// Ranks one group with the same rule chain as the drawing and maps user ID to 1-based
        /// rank. Without settings it copies the season's LRDSettings through the
        /// LeagueRoundDrawingSettings constructor, which needs LeagueRound and LeagueSeason loaded.
        /// oldRound becomes the group's round, so the previous-rank rules look at rounds before it.
        /// leagueGroup.MatchPointsSystem must be loaded.
        /// </summary>
        public Dictionary<Int32, Int32> GetUsersRankInGroup(LeagueGroup leagueGroup, CalculateDataStrategy strategy = CalculateDataStrategy.UseConfirmedOnly
            , LeagueRoundDrawingSettings settings = null)
        {
            if (leagueGroup == null)
            {
                throw new ArgumentNullException("LeagueGroup can not be null.");
            }
            if (settings == null)
            {
                if (leagueGroup.LeagueRound == null || leagueGroup.LeagueRound.LeagueSeason == null
                    || leagueGroup.LeagueRound.LeagueSeason.LRDSettings == null)
                {
                    throw new ArgumentNullException("Can not get LRDSettings.");
                }
                lrdSettings = new LeagueRoundDrawingSettings(leagueGroup.LeagueRound.LeagueSeason.LRDSettings);
            }
            else
            {
                lrdSettings = settings;
            }
            if (lrdSettings.RankGroupRules == null)
            {
                lrdSettings.RankGroupRules = new List<RankGroupRule>();
            }
            oldRound = leagueGroup.LeagueRound;
            triedGetPrevLrotRank = false;
            triedGetPrevLRRank = false;
            prevLRRank = null;
            prevLrotRank = null;

            // evaluate group
            GroupResultsEvaluator gre = new GroupResultsEvaluator(dbContext);
            // For the four listed strategies GetResults is asked to include unconfirmed results;
            // any other strategy leaves the flag false.
            Boolean withUnconfirmed = false;
            switch (strategy)
            {
                case CalculateDataStrategy.UseUnconfirmedAslo:
                case CalculateDataStrategy.UseUnconfirmedAsConfirmed:
                case CalculateDataStrategy.UseConflictedAlso:
                case CalculateDataStrategy.UseConflictedAlsoAndUnconfirmedAsConfirmed:
                    withUnconfirmed = true;
                    break;
                default:
                    break;
            }
            UserXUserData<Result> results = gre.GetResults(leagueGroup, true, withUnconfirmed);
            UsersData<ResultsData> data = gre.CalculateResultsData(results, strategy,
                leagueGroup.MatchPointsSystem, null, true, true, true, true, true, true, true, true, true, true, true);
            List<User> rankedGroup = rankGroup(results, data, gre, leagueGroup.MatchPointsSystem, strategy);
            Dictionary<Int32, Int32> ret = new Dictionary<Int32, Int32>(rankedGroup.Count);
            for (Int32 i = 0; i < rankedGroup.Count; i++)
            {
                // Rank 1 is the best, and ranks are unique because rankGroup breaks every tie or
                // throws.
                ret.Add(rankedGroup[i].ID, i + 1);
            }
            return ret;
        }
        #endregion

        #region supporting classes
        /// <summary>
        /// One drawn user; IsWildCard makes assignPlayersToGroups add a WildCard row for the
        /// membership.
        /// </summary>
        private class AssignPlayerData
        {
            public User User;
            public Boolean IsWildCard;

            public AssignPlayerData()
            {
                User = null;
                IsWildCard = false;
            }
        }
        
        /// <summary>
        /// Outcome of one held wild card: InGroup is the 1-based Sequence of the old group, and
        /// Defended records whether any defending combination matched.
        /// </summary>
        private class WildCardResult
        {
            public User User;
            public Boolean Defended;
            public Int32 InGroup;
            
            public WildCardResult()
            {

            }
        }

        /// <summary>
        /// Working record for one player during drawing. IsFixed marks players placed by a
        /// requested group (entrants and old wild-card holders) rather than by ranking, and a
        /// positive Advancement means moving up. TargetGroup is an unclamped 0-based index for
        /// ranked players and the requested group turned into an index for fixed ones. GroupRank is
        /// the 1-based old ranking position for ranked players and the list index for fixed ones.
        /// </summary>
        private class DrawingData
        {
            public User User;
            public Boolean IsFixed;
            public Boolean IsDefendedWildCard;
            public Int32 Advancement;
            public Int32 TargetGroup;
            public Int32 GroupRank;
            public DrawingData(User user, Boolean isFixed, Boolean isDefendedWildCard,
                Int32 advancement, Int32 targetGroup, Int32 groupRank)
            {
                User = user;
                IsFixed = isFixed;
                IsDefendedWildCard = isDefendedWildCard;
                Advancement = advancement;
                TargetGroup = targetGroup;
                GroupRank = groupRank;                
            }
        }

        /// <summary>
        /// Base for the two balancing comparers. List.Sort puts smaller elements first and
        /// balancing moves players from the front, so comparing smaller means being moved earlier.
        /// </summary>
        private abstract class PriorityComparer : IComparer<DrawingData>
        {
            protected AdvancementPrioritySetting aps;

            public abstract int Compare(DrawingData dd1, DrawingData dd2);

            public PriorityComparer(AdvancementPrioritySetting aps)
            {
                if (aps == null)
                {
                    throw new ArgumentNullException("AdvancementPrioritySetting can't be null");
                }
                this.aps = aps;
            }

            /// <summary>
            /// Orders first by category: aps.First ranks 1, aps.Second ranks 2 and the rest rank 3,
            /// with lower moving earlier. Within one category, Advancing moves the largest
            /// advancement first unless LeastAdvancingHasPriority is set. Falling moves the
            /// stronger fall first (-2 before -1) unless LeastFallingHasPriority is set. Staying
            /// players tie.
            /// </summary>
            protected Int32 compareByAdv(DrawingData dd1, DrawingData dd2)
            {
                Comparer<Int32> comp = Comparer<Int32>.Default;
                AdvancementPriority advP1 = apByAdv(dd1.Advancement);
                AdvancementPriority advP2 = apByAdv(dd2.Advancement);
                Int32 ret = comp.Compare(priority(advP1), priority(advP2));
                if (ret != 0)
                {
                    return ret;
                }
                if (advP1 != AdvancementPriority.Staying)
                {
                    ret = comp.Compare(dd1.Advancement, dd2.Advancement);
                    if (advP1 == AdvancementPriority.Advancing && !aps.LeastAdvancingHasPriority)
                    {
                        return -ret;
                    }
                    else if (advP1 == AdvancementPriority.Falling && aps.LeastFallingHasPriority)
                    {
                        return -ret;
                    }
                }
                return ret;
            }

            private Int32 priority(AdvancementPriority priority)
            {
                if (priority == aps.First)
                {
                    return 1;
                }
                else if (priority == aps.Second)
                {
                    return 2;
                }
                return 3;
            }

            /// <summary>
            /// The sign of Advancement gives the category: 0 is staying, negative is falling,
            /// positive is advancing.
            /// </summary>
            private AdvancementPriority apByAdv(int advancement)
            {
                if (advancement == 0)
                {
                    return AdvancementPriority.Staying;
                }
                else if (advancement < 0)
                {
                    return AdvancementPriority.Falling;
                }
                else
                {
                    return AdvancementPriority.Advancing;
                }
            }
        }

        /// <summary>
        /// Orders a lower group's players for moving up. Ranked players come before fixed ones, and
        /// among fixed players those who are not defended wild cards come first, so defended wild
        /// cards move last. Among ranked players, the smallest TargetGroup (aiming highest) goes up
        /// first, then compareByAdv decides, then the best old GroupRank.
        /// </summary>
        private class SendUpPriorityComparer : PriorityComparer
        {
            public SendUpPriorityComparer(AdvancementPrioritySetting aps) : base(aps)
            {

            }

            public override int Compare(DrawingData dd1, DrawingData dd2)
            {
                int ret = Comparer<Boolean>.Default.Compare(dd1.IsFixed, dd2.IsFixed);
                if (ret != 0)
                {
                    return ret;
                }
                if (dd1.IsFixed)
                {
                    return Comparer<Boolean>.Default.Compare(dd1.IsDefendedWildCard, dd2.IsDefendedWildCard);
                }

                Comparer<Int32> comp = Comparer<Int32>.Default;
                ret = comp.Compare(dd1.TargetGroup, dd2.TargetGroup);
                if (ret != 0)
                {
                    return ret;
                }
                ret = compareByAdv(dd1, dd2);
                if (ret != 0)
                {
                    return ret;
                }
                return comp.Compare(dd1.GroupRank, dd2.GroupRank);
            }
        }

        /// <summary>
        /// Mirror ordering for moving down, with the same fixed-player rules: the largest
        /// TargetGroup first, then compareByAdv unchanged, then the worst GroupRank first. Example:
        /// in an overfull group, of two ranked players targeting indices 2 and 3, the one targeting
        /// 3 is pushed down first.
        /// </summary>
        private class SendDownPriorityComparer : PriorityComparer
        {
            public SendDownPriorityComparer(AdvancementPrioritySetting aps) : base(aps)
            {

            }

            public override int Compare(DrawingData dd1, DrawingData dd2)
            {
                int ret = Comparer<Boolean>.Default.Compare(dd1.IsFixed, dd2.IsFixed);
                if (ret != 0)
                {
                    return ret;
                }
                if (dd1.IsFixed)
                {
                    return Comparer<Boolean>.Default.Compare(dd1.IsDefendedWildCard, dd2.IsDefendedWildCard);
                }

                Comparer<Int32> comp = Comparer<Int32>.Default;
                ret = comp.Compare(dd1.TargetGroup, dd2.TargetGroup);
                if (ret != 0)
                {
                    return -ret;
                }
                ret = compareByAdv(dd1, dd2);
                if (ret != 0)
                {
                    return ret;
                }
                return -comp.Compare(dd1.GroupRank, dd2.GroupRank);
            }
        }

        #endregion
    }
}
