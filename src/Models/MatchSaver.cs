/*
 * Records match results between two members of a league group through one shared database context
 * that every method reads from and commits to. A player's own submission uses a two-sided
 * handshake: each side stores a pending record with its outcome. When the submitted outcome is the
 * opposite of what the opponent stored, both pending records are replaced by a confirmed match; a
 * mismatch is kept and logged as a conflict. The administrator path either writes confirmed
 * matches directly or replays the same handshake for a player. The bulk add and confirm methods
 * skip incomplete entries and commit all accepted rows in one save. Changes are recorded through
 * event-log calls, and on the player path also through mail notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using WebMatrix.WebData;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class MatchSaver
    {
        /// <summary>
        /// Every method reads from and writes to this context. Changes made here are committed
        /// inside the methods through SaveChanges, so callers do not save afterwards.
        /// </summary>
        private StandardDbContext dbContext;

        /// <summary>
        /// The context is required up front because every method uses it without a null check of
        /// its own.
        /// </summary>
        public MatchSaver(StandardDbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException("DbContext can not be null.");
            }

            this.dbContext = dbContext;
        }

        /// <summary>
        /// Applies the logged-in player's claim about their match against model.OpponentId in
        /// model.GroupID. Returns false without touching data when any check fails. Returns true
        /// once the checks pass, even if nothing changed, for example a null outcome with no
        /// pending record to withdraw. Passing checkDates as false skips only the round's start/end
        /// window.
        /// </summary>
        public bool SaveMatchAsUser(EnterMatchOutcomeModel model, bool checkDates = true)
        {
            if (model == null)
            {
                return false;
            }

            // The submitter must be model.PlayerId; the condition below rejects submissions made
            // for another user.
            User loggedUser = dbContext.Users.Find(WebSecurity.CurrentUserId);

            User player = dbContext.Users.Find(model.PlayerId);
            User opponent = dbContext.Users.Find(model.OpponentId);
            LeagueGroup group = dbContext.LeagueGroups.Find(model.GroupID);
            if (group != null)
            {
                // LeagueRound is loaded explicitly because the condition below reads
                // group.LeagueRound.Drawn, and later steps read its dates and ID.
                dbContext.Entry(group).Reference(c => c.LeagueRound).Load();
            }
            // A null outcome is allowed and means the player withdraws their pending claim; it is
            // not a validation failure.
            MatchOutcome matchOutcome = dbContext.MatchOutcomes.Find(model.MatchOutcomeId);

            // Rejects unknown players or group, a round not marked Drawn, a player paired with
            // themselves, and submissions for anyone other than the logged-in user.
            if (player == null || opponent == null || group == null || !group.LeagueRound.Drawn ||player.ID == opponent.ID || player.ID != loggedUser.ID)
            {
                return false;
            }

            // The round must also appear among the actual league rounds; a round not listed there
            // accepts no results.
            var actualRound = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.ID == group.LeagueRound.ID);
            if (actualRound == null)
            {
                return false;
            }

            if (checkDates)
            {
                // Both bounds are inclusive, so a submission exactly at StartDate or EndDate
                // passes. The comparison uses local server time.
                var now = DateTime.Now;
                if (now > group.LeagueRound.EndDate || now < group.LeagueRound.StartDate)
                {
                    return false;
                }
            }

            // Both players must belong to this group. There is one query per player, and each
            // rejects the request when it returns zero rows.
            var uigQueryResult = from uig in dbContext.UsersInGroups where uig.User.ID == player.ID && uig.Group.ID == @group.ID select uig;
            if (uigQueryResult.Count() == 0)
            {
                return false;
            }

            uigQueryResult = from uig in dbContext.UsersInGroups where uig.User.ID == opponent.ID && uig.Group.ID == @group.ID select uig;
            if (uigQueryResult.Count() == 0)
            {
                return false;
            }

            if (matchOutcome != null)
            {
                // The outcome must belong to the same match system as the group's points system,
                // so a result from another scoring scheme cannot be stored. This is checked only
                // when an outcome was given.
                dbContext.Entry(group).Reference(c => c.MatchPointsSystem).Load();
                dbContext.Entry(group.MatchPointsSystem).Reference(c => c.MatchSystem).Load();
                if (matchOutcome.MatchSystem.ID != group.MatchPointsSystem.MatchSystem.ID)
                {
                    return false;
                }
            }

            // Once a confirmed match exists for the pair in this group, in either User1/User2
            // order, the player can no longer change it; only the administrator path edits
            // confirmed matches.
            var matchQueryResult = from m in dbContext.Matches where m.Group.ID == @group.ID && ((m.User1.ID == player.ID && m.User2.ID == opponent.ID) || (m.User1.ID == opponent.ID && m.User2.ID == player.ID)) select m;
            if (matchQueryResult.Count() > 0)
            {
                return false;
            }

            // Pending records are directional: unMatchQuery is the player's own claim, and
            // unMatchOppositeQuery is the opponent's claim about the same match.
            var unMatchQuery = dbContext.UnconfirmedMatches.FirstOrDefault(c => c.Player.ID == player.ID && c.Opponent.ID == opponent.ID && c.Group.ID == group.ID);
            var unMatchOppositeQuery = dbContext.UnconfirmedMatches.FirstOrDefault(c => c.Player.ID == opponent.ID && c.Opponent.ID == player.ID && c.Group.ID == group.ID);

            if (unMatchQuery != null)
            {
                // References are loaded so they stay readable for the copy, the logs and the mails
                // after the entity is removed or saved.
                dbContext.Entry(unMatchQuery).Reference(c => c.MatchOutcome).Load();
                dbContext.Entry(unMatchQuery).Reference(c => c.Player).Load();
                dbContext.Entry(unMatchQuery).Reference(c => c.Opponent).Load();
                dbContext.Entry(unMatchQuery).Reference(c => c.Group).Load();
            }
            if (unMatchOppositeQuery != null)
            {
                dbContext.Entry(unMatchOppositeQuery).Reference(c => c.MatchOutcome).Load();
                dbContext.Entry(unMatchOppositeQuery).Reference(c => c.Player).Load();
                dbContext.Entry(unMatchOppositeQuery).Reference(c => c.Opponent).Load();
                dbContext.Entry(unMatchOppositeQuery).Reference(c => c.Group).Load();
            }


            // With no outcome, only the player's own pending claim is deleted; the opponent's
            // claim, if any, stays.
            if (matchOutcome == null)
            {
                if (unMatchQuery != null)
                {
                    // A separate copy is taken before Remove so the log and the mail still receive
                    // the deleted record's ID and references.
                    UnconfirmedMatch unmatch = new UnconfirmedMatch
                    {
                        ID = unMatchQuery.ID,
                        Group = unMatchQuery.Group,
                        MatchOutcome = unMatchQuery.MatchOutcome,
                        Opponent = unMatchQuery.Opponent,
                        Player = unMatchQuery.Player,
                    };
                    dbContext.UnconfirmedMatches.Remove(unMatchQuery);
                    dbContext.SaveChanges();
                    EventLogger.LogMatchDelete(WebSecurity.CurrentUserId, unmatch);
                    UserMailer.UnconfirmedMatchDeleted(unmatch, false);
                }
            }
            else
            {
                // Without an opponent claim there is nothing to confirm against, so the player's
                // claim is only created or updated.
                if (unMatchOppositeQuery == null)
                {
                    if (unMatchQuery != null)
                    {
                        // Resubmitting the same outcome does nothing: no save, no log and no mail.
                        if (unMatchQuery.MatchOutcome.ID != matchOutcome.ID)
                        {
                            var temp = unMatchQuery.MatchOutcome;
                            unMatchQuery.MatchOutcome = matchOutcome;
                            dbContext.Entry(unMatchQuery).State = System.Data.EntityState.Modified;
                            dbContext.SaveChanges();
                            // temp carries the previous outcome, so the log records the change
                            // from the old value to the new one.
                            EventLogger.LogMatchEdit(WebSecurity.CurrentUserId, unMatchQuery, temp);
                            UserMailer.UnconfirmedMatchAdded(unMatchQuery, false);
                        }
                    }
                    else
                    {
                        UnconfirmedMatch unmatch = new UnconfirmedMatch
                        {
                            Player = player,
                            Opponent = opponent,
                            Group = group,
                            MatchOutcome = matchOutcome,
                        };
                        dbContext.UnconfirmedMatches.Add(unmatch);
                        dbContext.SaveChanges();
                        EventLogger.LogMatchNew(WebSecurity.CurrentUserId, unmatch);
                        UserMailer.UnconfirmedMatchAdded(unmatch, false);
                    }
                }
                else
                {
                    // Each outcome's OppositeOutcome describes the same result from the other
                    // player's side. Both are loaded for the agreement test and for the conflict
                    // report.
                    dbContext.Entry(matchOutcome).Reference(c => c.OppositeOutcome).Load();
                    dbContext.Entry(unMatchOppositeQuery.MatchOutcome).Reference(c => c.OppositeOutcome).Load();

                    // Agreement test: if outcome 5 has OppositeOutcome 6, and the player submits 5
                    // while the opponent's pending record holds 6, the claims agree and the match
                    // is confirmed.
                    if (matchOutcome.OppositeOutcome.ID == unMatchOppositeQuery.MatchOutcome.ID)
                    {
                        // The confirmed match is stored from the submitting player's side: the
                        // player is User1 and the outcome is the one they submitted.
                        Match m = new Match
                        {
                            User1 = player,
                            User2 = opponent,
                            Group = group,
                            MatchOutcome = matchOutcome,
                        };
                        // The add and both removals are committed by one SaveChanges, so the
                        // confirmed match and the deletion of the pending claims are stored
                        // together.
                        dbContext.Matches.Add(m);
                        if (unMatchQuery != null)
                        {
                            dbContext.UnconfirmedMatches.Remove(unMatchQuery);
                        }
                        dbContext.UnconfirmedMatches.Remove(unMatchOppositeQuery);
                        dbContext.SaveChanges();

                        EventLogger.LogMatchConfirm(WebSecurity.CurrentUserId, m);
                        UserMailer.UnconfirmedMatchConfirmed(m, false);
                    }
                    else
                    {
                        // This is the opponent's claim translated to the player's side, that is,
                        // what the opponent says the player's outcome was. The conflict log and
                        // the mail report it against the player's submission.
                        var conflictingMatchOutcome = unMatchOppositeQuery.MatchOutcome.OppositeOutcome;

                        // The conflict is logged and mailed only when the player's claim actually
                        // changes; resubmitting the same disagreeing outcome does nothing.
                        if (unMatchQuery != null)
                        {
                            if (unMatchQuery.MatchOutcome.ID != matchOutcome.ID)
                            {
                                var temp = unMatchQuery.MatchOutcome;
                                unMatchQuery.MatchOutcome = matchOutcome;
                                dbContext.Entry(unMatchQuery).State = System.Data.EntityState.Modified;
                                dbContext.SaveChanges();
                                var id = WebSecurity.CurrentUserId;
                                EventLogger.LogMatchEdit(id, unMatchQuery, temp);
                                EventLogger.LogMatchConflict(id, unMatchQuery, conflictingMatchOutcome);
                                UserMailer.UnconfirmedMatchConflicted(unMatchQuery, conflictingMatchOutcome, false);
                            }
                        }
                        else
                        {
                            // A new disagreeing claim is stored anyway; the pair stays unconfirmed
                            // until one side submits an outcome that matches the other.
                            UnconfirmedMatch unmatch = new UnconfirmedMatch
                            {
                                Player = player,
                                Opponent = opponent,
                                Group = group,
                                MatchOutcome = matchOutcome,
                            };
                            dbContext.UnconfirmedMatches.Add(unmatch);
                            dbContext.SaveChanges();
                            var id = WebSecurity.CurrentUserId;
                            EventLogger.LogMatchNew(id, unmatch);
                            EventLogger.LogMatchConflict(id, unmatch, conflictingMatchOutcome);
                            UserMailer.UnconfirmedMatchConflicted(unmatch, conflictingMatchOutcome, false);
                        }
                    }

                }
            }
            return true;
        }
        
        /// <summary>
        /// Lets a user in the Administrator role set the result for any two members of a group.
        /// Unlike the player path, it skips the Drawn flag, the actual-round check, the date check
        /// and the existing-match block. With AsUser false it writes the confirmed match directly.
        /// With AsUser true it clears confirmed matches and submits as model.PlayerId would,
        /// without mails. Returns false on failed checks and true otherwise.
        /// </summary>
        public bool SaveMatchAsAdmin(EnterMatchOutcomeAdminModel model)
        {
            if (model == null)
            {
                return false;
            }

            var isAdmin = System.Web.Security.Roles.IsUserInRole("Administrator");
            if (!isAdmin)
            {
                return false;
            }
            User player = dbContext.Users.Find(model.PlayerId);
            User opponent = dbContext.Users.Find(model.OpponentId);
            LeagueGroup group = dbContext.LeagueGroups.Find(model.GroupID);
            
            MatchOutcome matchOutcome = dbContext.MatchOutcomes.Find(model.MatchOutcomeId);

            // Only existence and distinct players are checked here; the group's round need not be
            // drawn or active.
            if (player == null || opponent == null || group == null ||player.ID == opponent.ID)
            {
                return false;
            }

            var uigQueryResult = from uig in dbContext.UsersInGroups where uig.User.ID == player.ID && uig.Group.ID == @group.ID select uig;
            if (uigQueryResult.Count() == 0)
            {
                return false;
            }

            uigQueryResult = from uig in dbContext.UsersInGroups where uig.User.ID == opponent.ID && uig.Group.ID == @group.ID select uig;
            if (uigQueryResult.Count() == 0)
            {
                return false;
            }

            if (matchOutcome != null)
            {
                // The outcome's MatchSystem is loaded before the comparison, along with the
                // group's chain of references.
                dbContext.Entry(matchOutcome).Reference(c => c.MatchSystem).Load();
                dbContext.Entry(group).Reference(c => c.MatchPointsSystem).Load();
                dbContext.Entry(group.MatchPointsSystem).Reference(c => c.MatchSystem).Load();
                if (matchOutcome.MatchSystem.ID != group.MatchPointsSystem.MatchSystem.ID)
                {
                    return false;
                }
            }

            // Direct mode: pending claims in both directions are discarded because the
            // administrator's result replaces them.
            if (!model.AsUser)
            {
                // ToList runs the query up front, before the loop removes items from the same set.
                var allUnmatches = (from um in dbContext.UnconfirmedMatches where um.Group.ID == @group.ID && ((um.Player.ID == player.ID && um.Opponent.ID == opponent.ID) || (um.Player.ID == opponent.ID && um.Opponent.ID == player.ID)) select um).ToList();
                var unmatchesBackup = new List<UnconfirmedMatch>(allUnmatches.Count());
                foreach (var unmatch in allUnmatches)
                {
                    dbContext.Entry(unmatch).Reference(c => c.Group).Load();
                    dbContext.Entry(unmatch).Reference(c => c.MatchOutcome).Load();
                    dbContext.Entry(unmatch).Reference(c => c.Player).Load();
                    dbContext.Entry(unmatch).Reference(c => c.Opponent).Load();
                    // The backup is built after the references are loaded, so the log sees full
                    // values once the entity is marked deleted. The removals are committed by the
                    // SaveChanges at the end of this branch.
                    unmatchesBackup.Add(new UnconfirmedMatch
                    {
                        ID = unmatch.ID,
                        Group = unmatch.Group,
                        MatchOutcome = unmatch.MatchOutcome,
                        Opponent = unmatch.Opponent,
                        Player = unmatch.Player,
                    });

                    dbContext.UnconfirmedMatches.Remove(unmatch);
                }
                // This is called even when no pending records were found, so it may receive an
                // empty list.
                EventLogger.LogMatchDelete(WebSecurity.CurrentUserId, unmatchesBackup);

                // Only the first matching confirmed match is read here, whereas the AsUser branch
                // removes all of them.
                var matchQueryResult = dbContext.Matches.FirstOrDefault(m => m.Group.ID == group.ID && ((m.User1.ID == player.ID && m.User2.ID == opponent.ID) || (m.User1.ID == opponent.ID && m.User2.ID == player.ID)));
                if (matchQueryResult != null)
                {
                    dbContext.Entry(matchQueryResult).Reference(c => c.MatchOutcome).Load();
                    dbContext.Entry(matchQueryResult).Reference(c => c.User1).Load();
                    dbContext.Entry(matchQueryResult).Reference(c => c.User2).Load();
                    dbContext.Entry(matchQueryResult).Reference(c => c.Group).Load();
                }

                // In direct mode, a null outcome deletes the confirmed match if there is one.
                if (matchOutcome == null)
                {
                    if (matchQueryResult != null)
                    {
                        var mBackup = new Match
                        {
                            ID = matchQueryResult.ID,
                            Group = matchQueryResult.Group,
                            MatchOutcome = matchQueryResult.MatchOutcome,
                            User2 = matchQueryResult.User2,
                            User1= matchQueryResult.User1,
                        };

                        dbContext.Matches.Remove(matchQueryResult);
                        EventLogger.LogMatchDelete(WebSecurity.CurrentUserId, mBackup);
                    }
                }
                else
                {
                    if (matchQueryResult != null)
                    {
                        // A match stored with the player as User1 takes the submitted outcome as
                        // it is.
                        if (matchQueryResult.User1.ID == player.ID)
                        {
                            if (matchQueryResult.MatchOutcome.ID != matchOutcome.ID)
                            {
                                var temp = matchQueryResult.MatchOutcome;
                                matchQueryResult.MatchOutcome = matchOutcome;
                                dbContext.Entry(matchQueryResult).State = System.Data.EntityState.Modified;
                                EventLogger.LogMatchEdit(WebSecurity.CurrentUserId, matchQueryResult, temp);
                            }
                        }
                        else
                        {
                            // Here the stored match has the opponent as User1, so its outcome is
                            // from the opponent's side and the submitted outcome is flipped. With
                            // outcome 5 whose OppositeOutcome is 6, the match is set to 6.
                            dbContext.Entry(matchOutcome).Reference(c => c.OppositeOutcome).Load();
                            if (matchQueryResult.MatchOutcome.ID != matchOutcome.OppositeOutcome.ID)
                            {
                                var temp = matchQueryResult.MatchOutcome;
                                matchQueryResult.MatchOutcome = matchOutcome.OppositeOutcome;
                                dbContext.Entry(matchQueryResult).State = System.Data.EntityState.Modified;
                                EventLogger.LogMatchEdit(WebSecurity.CurrentUserId, matchQueryResult, temp);
                            }
                        }
                    }
                    else
                    {
                        Match match = new Match
                        {
                            Group = group,
                            User1 = player,
                            User2 = opponent,
                            MatchOutcome = matchOutcome,
                        };
                        dbContext.Matches.Add(match);
                        EventLogger.LogMatchNew(WebSecurity.CurrentUserId, match);
                    }
                }
                // Commits the pending-claim removals together with the match insert, edit or
                // delete. The log calls above run before this save.
                dbContext.SaveChanges();
            }
            else
            {
                // AsUser mode first removes every confirmed match for the pair in either order, so
                // the handshake below starts with no confirmed result.
                var matchQueryResult = (from m in dbContext.Matches where m.Group.ID == @group.ID && ((m.User1.ID == player.ID && m.User2.ID == opponent.ID) || (m.User1.ID == opponent.ID && m.User2.ID == player.ID)) select m).ToList();
                var matchesBackup = new List<Match>(matchQueryResult.Count());
                if (matchQueryResult.Count() > 0)
                {
                    foreach (var m in matchQueryResult)
                    {
                        dbContext.Entry(m).Reference(c => c.Group).Load();
                        dbContext.Entry(m).Reference(c => c.MatchOutcome).Load();
                        dbContext.Entry(m).Reference(c => c.User1).Load();
                        dbContext.Entry(m).Reference(c => c.User2).Load();
                        matchesBackup.Add(new Match
                        {
                            ID = m.ID,
                            Group = m.Group,
                            MatchOutcome = m.MatchOutcome,
                            User2 = m.User2,
                            User1 = m.User1,
                        });
                        dbContext.Matches.Remove(m);
                    }

                    // This save runs only when something was removed; the log call below receives
                    // the possibly empty list either way.
                    dbContext.SaveChanges();
                }
                EventLogger.LogMatchDelete(WebSecurity.CurrentUserId, matchesBackup);

                // From here the code follows the same steps as SaveMatchAsUser on the player's
                // behalf, but sends no mails.
                var unMatchQuery = dbContext.UnconfirmedMatches.FirstOrDefault(c => c.Player.ID == player.ID && c.Opponent.ID == opponent.ID && c.Group.ID == group.ID);
                var unMatchOppositeQuery = dbContext.UnconfirmedMatches.FirstOrDefault(c => c.Player.ID == opponent.ID && c.Opponent.ID == player.ID && c.Group.ID == group.ID);

                if (unMatchQuery != null)
                {
                    dbContext.Entry(unMatchQuery).Reference(c => c.MatchOutcome).Load();
                    dbContext.Entry(unMatchQuery).Reference(c => c.Player).Load();
                    dbContext.Entry(unMatchQuery).Reference(c => c.Opponent).Load();
                    dbContext.Entry(unMatchQuery).Reference(c => c.Group).Load();
                }
                if (unMatchOppositeQuery != null)
                {
                    dbContext.Entry(unMatchOppositeQuery).Reference(c => c.MatchOutcome).Load();
                    dbContext.Entry(unMatchOppositeQuery).Reference(c => c.Player).Load();
                    dbContext.Entry(unMatchOppositeQuery).Reference(c => c.Opponent).Load();
                    dbContext.Entry(unMatchOppositeQuery).Reference(c => c.Group).Load();
                }


                // A null outcome withdraws only the player's own pending claim.
                if (matchOutcome == null)
                {
                    if (unMatchQuery != null)
                    {
                        UnconfirmedMatch unmatch = new UnconfirmedMatch
                        {
                            ID = unMatchQuery.ID,
                            Group = unMatchQuery.Group,
                            MatchOutcome = unMatchQuery.MatchOutcome,
                            Opponent = unMatchQuery.Opponent,
                            Player = unMatchQuery.Player,
                        };
                        dbContext.UnconfirmedMatches.Remove(unMatchQuery);
                        dbContext.SaveChanges();
                        EventLogger.LogMatchDelete(WebSecurity.CurrentUserId, unmatch);
                    }
                }
                else
                {
                    // With no opponent claim, the player's claim is created or updated just as on
                    // the player path.
                    if (unMatchOppositeQuery == null)
                    {
                        if (unMatchQuery != null)
                        {
                            if (unMatchQuery.MatchOutcome.ID != matchOutcome.ID)
                            {
                                var temp = unMatchQuery.MatchOutcome;
                                unMatchQuery.MatchOutcome = matchOutcome;
                                dbContext.Entry(unMatchQuery).State = System.Data.EntityState.Modified;
                                dbContext.SaveChanges();
                                EventLogger.LogMatchEdit(WebSecurity.CurrentUserId, unMatchQuery, temp);
                            }
                        }
                        else
                        {
                            UnconfirmedMatch unmatch = new UnconfirmedMatch
                            {
                                Player = player,
                                Opponent = opponent,
                                Group = group,
                                MatchOutcome = matchOutcome,
                            };
                            dbContext.UnconfirmedMatches.Add(unmatch);
                            dbContext.SaveChanges();
                            EventLogger.LogMatchNew(WebSecurity.CurrentUserId, unmatch);
                        }
                    }
                    else
                    {
                        dbContext.Entry(matchOutcome).Reference(c => c.OppositeOutcome).Load();
                        dbContext.Entry(unMatchOppositeQuery.MatchOutcome).Reference(c => c.OppositeOutcome).Load();

                        // This is the same agreement test as on the player path: the submission
                        // confirms the match only when its OppositeOutcome is the opponent's
                        // stored outcome.
                        if (matchOutcome.OppositeOutcome.ID == unMatchOppositeQuery.MatchOutcome.ID)
                        {
                            Match m = new Match
                            {
                                User1 = player,
                                User2 = opponent,
                                Group = group,
                                MatchOutcome = matchOutcome,
                            };
                            dbContext.Matches.Add(m);
                            if (unMatchQuery != null)
                            {
                                dbContext.UnconfirmedMatches.Remove(unMatchQuery);
                            }
                            dbContext.UnconfirmedMatches.Remove(unMatchOppositeQuery);
                            dbContext.SaveChanges();

                            EventLogger.LogMatchConfirm(WebSecurity.CurrentUserId, m);
                        }
                        else
                        {
                            // The opponent's claim seen from the player's side, reported in the
                            // conflict log.
                            var conflictingMatchOutcome = unMatchOppositeQuery.MatchOutcome.OppositeOutcome;

                            if (unMatchQuery != null)
                            {
                                if (unMatchQuery.MatchOutcome.ID != matchOutcome.ID)
                                {
                                    var temp = unMatchQuery.MatchOutcome;
                                    unMatchQuery.MatchOutcome = matchOutcome;
                                    dbContext.Entry(unMatchQuery).State = System.Data.EntityState.Modified;
                                    dbContext.SaveChanges();
                                    var id = WebSecurity.CurrentUserId;
                                    EventLogger.LogMatchEdit(id, unMatchQuery, temp);
                                    EventLogger.LogMatchConflict(id, unMatchQuery, conflictingMatchOutcome);
                                }
                            }
                            else
                            {
                                UnconfirmedMatch unmatch = new UnconfirmedMatch
                                {
                                    Player = player,
                                    Opponent = opponent,
                                    Group = group,
                                    MatchOutcome = matchOutcome,
                                };
                                dbContext.UnconfirmedMatches.Add(unmatch);
                                dbContext.SaveChanges();
                                var id = WebSecurity.CurrentUserId;
                                EventLogger.LogMatchNew(id, unmatch);
                                EventLogger.LogMatchConflict(id, unmatch, conflictingMatchOutcome);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts a ready-made match and saves it at once. It checks only that the group, both
        /// users and the outcome are set; membership, match system and duplicates are not checked.
        /// Otherwise it returns false and saves nothing.
        /// </summary>
        public bool AddMatch(Match match)
        {
            if (match.Group != null && match.User1 != null && match.User2 != null && match.MatchOutcome != null)
            {
                dbContext.Matches.Add(match);
                dbContext.SaveChanges();
                EventLogger.LogMatchNew(WebSecurity.CurrentUserId, match);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds every complete match from the sequence and returns how many were accepted;
        /// incomplete ones are skipped silently. With three inputs of which one lacks an outcome,
        /// two are added in one SaveChanges, logged as one list, and 2 is returned. With none
        /// accepted, nothing is saved or logged and 0 is returned.
        /// </summary>
        public int AddMatches(IEnumerable<Match> matches)
        {
            int i = 0;
            List<Match> added = new List<Match>();
            foreach (var m in matches)
            {
                if (m.Group != null && m.User1 != null && m.User2 != null && m.MatchOutcome != null)
                {
                    i++;
                    dbContext.Matches.Add(m);
                    added.Add(m);
                }
            }
            if (i > 0) 
            {
                dbContext.SaveChanges();
                EventLogger.LogMatchNew(WebSecurity.CurrentUserId, added);
            }
            return i;
        }

        /// <summary>
        /// Turns the given pending record into a confirmed match whatever the opponent claimed,
        /// using Player as User1 and the record's outcome. Every pending record for the pair in the
        /// group, in both directions, is removed in the same save.
        /// </summary>
        public bool ConfirmMatch(UnconfirmedMatch unMatch)
        {
            if(unMatch.Group==null || unMatch.Player==null || unMatch.Opponent==null || unMatch.MatchOutcome==null)
            {
                return false;
            }
            // The query uses the IDs of the record's group and players, so it finds pending
            // records in either Player/Opponent order.
            var allUnmatches = (from um in dbContext.UnconfirmedMatches where um.Group.ID == unMatch.Group.ID && ((um.Player.ID == unMatch.Player.ID && um.Opponent.ID == unMatch.Opponent.ID) || (um.Player.ID == unMatch.Opponent.ID && um.Opponent.ID == unMatch.Player.ID)) select um).ToList();
            foreach (var unmatch in allUnmatches)
            {
                dbContext.UnconfirmedMatches.Remove(unmatch);
            }

            Match m = new Match
            {
                Group = unMatch.Group,
                User1 = unMatch.Player,
                User2 = unMatch.Opponent,
                MatchOutcome = unMatch.MatchOutcome,
            };
            dbContext.Matches.Add(m);
            dbContext.SaveChanges();
            EventLogger.LogMatchConfirm(WebSecurity.CurrentUserId, m);
            return true;
        }

        /// <summary>
        /// Batch form of ConfirmMatch: each complete record is confirmed the same way, and
        /// incomplete ones are skipped. All removals and inserts are committed by one SaveChanges,
        /// and the method returns the number confirmed.
        /// </summary>
        public int ConfirmMatches(IEnumerable<UnconfirmedMatch> unMatches)
        {
            int i = 0;
            // unMatches is enumerated twice, here and in the loop, so the sequence must yield the
            // same items both times.
            List<Match> BackupList = new List<Match>(unMatches.Count());
            foreach (var unMatch in unMatches)
            {
                if (unMatch.Group != null && unMatch.Player != null && unMatch.Opponent != null && unMatch.MatchOutcome != null)
                {
                    i++;
                    var allUnmatches = (from um in dbContext.UnconfirmedMatches where um.Group.ID == unMatch.Group.ID && ((um.Player.ID == unMatch.Player.ID && um.Opponent.ID == unMatch.Opponent.ID) || (um.Player.ID == unMatch.Opponent.ID && um.Opponent.ID == unMatch.Player.ID)) select um).ToList();
                    foreach (var unmatch in allUnmatches)
                    {
                        dbContext.UnconfirmedMatches.Remove(unmatch);
                    }

                    Match m = new Match
                    {
                        Group = unMatch.Group,
                        User1 = unMatch.Player,
                        User2 = unMatch.Opponent,
                        MatchOutcome = unMatch.MatchOutcome,
                    };
                    dbContext.Matches.Add(m);
                    BackupList.Add(m);
                }
            }
            // Nothing is saved or logged when no record qualified, and 0 is returned.
            if (i > 0)
            {
                dbContext.SaveChanges();
                EventLogger.LogMatchConfirm(WebSecurity.CurrentUserId, BackupList);
            }
            return i;
        }
    }
}
