using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WebMatrix.WebData;
using CyteTor.VALROVAN.LORRILIA.Filters;
using CyteTor.VALROVAN.LORRILIA.Models;
using System.Security.Cryptography;

namespace CyteTor.VALROVAN.LORRILIA.Controllers
{
    public partial class AdministrationController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RevertDrawing(RevertDrawingModel model)
        {
            // Retrieve the latest league round connected to the specified league season
            ActualLeagueRound alr = dbContext.ActualLeagueRounds.FirstOrDefault(c => c.LeagueRound.LeagueSeason.ID == model.LeagueSeasonID);
            
            // If the aforementioned object does not exist, nothing drawn yet, therefor revert drawing immediatekly succeeded.
            if(alr == null)
            {
                // No ActualLeagueRound for the season means nothing has been drawn, so there is
                // nothing to revert.
                return RedirectToAction("LSRT");
            }
            
            // Loading attaced league round to actual league round.
            dbContext.Entry(alr).Reference(c => c.LeagueRound).Load();

            // Loading leauge season to attached league round.
            dbContext.Entry(alr.LeagueRound).Reference(c => c.LeagueSeason).Load();

            // Mark the league round to not drawn.
            alr.LeagueRound.Drawn = false;

            // Notify the dbContext of the modification.
            dbContext.Entry(alr.LeagueRound).State = System.Data.EntityState.Modified;

            // Save the changes to the database.
            dbContext.SaveChanges();

            // Retrieve all matches and unconfirmed matches connected to the group rounds connected to the actual league round being deleted
            IQueryable<Match> matches = dbContext.Matches.Where(m => m.Group.LeagueRound.ID == alr.LeagueRound.ID);
            // Both are queries, not lists: each foreach below runs them again. The context returns
            // the same tracked instances, so references loaded here stay set.
            IQueryable<UnconfirmedMatch> u_matches = dbContext.UnconfirmedMatches.Where(um => um.Group.LeagueRound.ID == alr.LeagueRound.ID);

            // Loading foreign key classes to avoid dbcontext.savechanges from throwing an exception.
            foreach(Match match in matches) {
                dbContext.Entry(match).Reference(c => c.Group).Load();
                dbContext.Entry(match).Reference(c => c.User1).Load();
                dbContext.Entry(match).Reference(c => c.User2).Load();
                dbContext.Entry(match).Reference(c => c.MatchOutcome).Load();
            }
            foreach(UnconfirmedMatch u_match in u_matches) {
                dbContext.Entry(u_match).Reference(c => c.Group).Load();
                dbContext.Entry(u_match).Reference(c => c.Player).Load();
                dbContext.Entry(u_match).Reference(c => c.Opponent).Load();
                dbContext.Entry(u_match).Reference(c => c.MatchOutcome).Load();
            }

            // If the specified save all matches is flagged, save all the matches in the journal.
            if (model.SaveMatches)
            {
                // Saving every match in the revert journal instance.
                foreach (Match match in matches)
                {
                    // The saved copies keep the players, the outcome and the round. Confirmed
                    // records whether a copy came from Matches or UnconfirmedMatches.
                    dbContext.RevertedMatches.Add(new RevertedMatch
                    {
                        User1 = match.User1,
                        User2 = match.User2,
                        LeagueRound = alr.LeagueRound,
                        MatchOutcome = match.MatchOutcome,
                        Confirmed = true
                    });
                }
                foreach (UnconfirmedMatch u_match in u_matches) {
                    dbContext.Entry(u_match).Reference(c => c.Group).Load();
                    dbContext.Entry(u_match).Reference(c => c.Player).Load();
                    dbContext.Entry(u_match).Reference(c => c.Opponent).Load();
                    dbContext.Entry(u_match).Reference(c => c.MatchOutcome).Load();
                    dbContext.RevertedMatches.Add(new RevertedMatch
                    {
                        User1 = u_match.Player,
                        User2 = u_match.Opponent,
                        LeagueRound = alr.LeagueRound,
                        MatchOutcome = u_match.MatchOutcome,
                        Confirmed = false
                    });
                }
            }

            // Creating entries regarding this match deletion
            EventLogger.LogMatchDelete(matches);
            // Logging happens before the removals, while the rows still exist. Removals are only
            // pending until a later SaveChanges.
            foreach(Match match in matches) {
                dbContext.Matches.Remove(match);
            }
            EventLogger.LogMatchDelete(u_matches);
            foreach(UnconfirmedMatch m in u_matches) {
                dbContext.UnconfirmedMatches.Remove(m);
            }

            // Retrieve all users in group connected to the group rounds connected to the league round being deleted
            IQueryable<UserInGroup> users = dbContext.UsersInGroups.Where(uig => uig.Group.LeagueRound.ID == alr.LeagueRound.ID);

            // Deleting all UserInGroup objects
            foreach(UserInGroup user in users)
            {
                // UserInGroup rows, matches and groups are all removed in one pending batch; the
                // later SaveChanges writes them together.
                dbContext.UsersInGroups.Remove(user);
            }

            // Retrieve all groups connected to the league round being deleted
            IQueryable<LeagueGroup> groups = dbContext.LeagueGroups.Where(lg => lg.LeagueRound.ID == alr.LeagueRound.ID);

            // Deleting all group objects.
            foreach (LeagueGroup group in groups)
            {
                dbContext.LeagueGroups.Remove(group);
            }
            
            
            // If the drawing being reverted is the first round of the season
            // delete the actual league round and redirect to the first round of this season
            if(alr.LeagueRound.Sequence == 1)
            {
                // Reverting the first round drops the ActualLeagueRound row itself, then sends the
                // user to FirstRound with the season ID as code.
                dbContext.ActualLeagueRounds.Remove(alr);
                dbContext.SaveChanges();
                return RedirectToAction("FirstRound", new { code = model.LeagueSeasonID });
            }

            // Retrieve the previous league round to attach that to the new most actual league round
            LeagueRound possibleLr = dbContext.LeagueRounds.FirstOrDefault(c => c.LeagueSeason.ID == alr.LeagueRound.LeagueSeason.ID && c.Sequence == alr.LeagueRound.Sequence - 1);

            // Loading attached league season to previous league round if exists
            if (possibleLr != null)
            {
                dbContext.Entry(possibleLr).Reference(c => c.LeagueSeason).Load();
            }
            
            // Loading the previous league round to the new actual league round and then saving to database
            alr.LeagueRound = possibleLr;
            // If no round with Sequence - 1 exists, possibleLr is null and alr is saved pointing
            // at no round.
            dbContext.Entry(alr).State = System.Data.EntityState.Modified;
            dbContext.SaveChanges();

            // Redirecting to htis pages index.
            return RedirectToAction("Index");
        }

        // This function establishes default LRD Settings depending on a league season's position in its league
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddDefaultLRDSettings(int id, int ret = 0)
        {
            // Finding the league season asssociated with the id
            LeagueSeason ls = dbContext.LeagueSeasons.Find(id);

            // If the league season does not exist or it already has LRD settings, nothing is added
            if (ls != null)
            {
                // Loading LRD settings if not already loaded
                dbContext.Entry(ls).Reference(c => c.LRDSettings).Load();
                // Settings are created only once. A season that already has them, or a missing
                // season, just gets the redirect.
                if (ls.LRDSettings == null)
                {
                    dbContext.Entry(ls).Reference(c => c.League).Load();

                    // Finding the match points system of a league group that has already been drawn, thus establishing constant match points systems between chronological league seasons
                    MatchPointsSystem constantMPS = null;
                    // The points system is picked in order: a drawn group of this season, then a
                    // drawn group of the previous season (Sequence - 1) of the same league, then
                    // the first MatchPointsSystem row, which is null when the table is empty.
                    LeagueGroup lg = dbContext.LeagueGroups.FirstOrDefault(c => c.LeagueRound.LeagueSeason.ID == ls.ID && c.LeagueRound.Drawn);
                    if (lg != null)
                    {
                        dbContext.Entry(lg).Reference(c => c.MatchPointsSystem).Load();
                        constantMPS = lg.MatchPointsSystem;
                    }
                    else
                    {
                        lg = dbContext.LeagueGroups.FirstOrDefault(c => c.LeagueRound.LeagueSeason.League.ID == ls.League.ID && c.LeagueRound.LeagueSeason.Sequence == ls.Sequence - 1 && c.LeagueRound.Drawn);
                    }

                    if(lg != null)
                    {
                        dbContext.Entry(lg).Reference(c => c.MatchPointsSystem).Load();
                        constantMPS = lg.MatchPointsSystem;
                    }
                    else 
                    {
                        constantMPS = dbContext.MatchPointsSystems.FirstOrDefault();
                    }

                    // Creating advancement priority settings.
                    AdvancementPrioritySetting first = new AdvancementPrioritySetting
                    {
                        First = AdvancementPriority.Staying,
                        Second = AdvancementPriority.Falling,
                        LeastAdvancingHasPriority = true,
                        LeastFallingHasPriority = false
                    };
                    // Send-down uses this setting and send-up uses the one above; the two differ
                    // in Second and in which Least...HasPriority flag is set.
                    AdvancementPrioritySetting last = new AdvancementPrioritySetting
                    {
                        First = AdvancementPriority.Staying,
                        Second = AdvancementPriority.Advancing,
                        LeastAdvancingHasPriority = false,
                        LeastFallingHasPriority = true
                    };

                    // These are fixed defaults shared by every season; only MpsStrategyMps depends
                    // on the data found above.
                    LRDSettings settings = new LRDSettings
                    {
                        AdvancementRules = new List<int> { 2, 1 },
                        GpsDifference = 5,
                        GpsStart = 5,
                        GroupPointStrategy = GroupPointStrategy.FromLastGroupUp,
                        MatchPointsSystemStrategy = MatchPointsSystemStrategy.Constant,
                        MpsStrategyMps = constantMPS,
                        StdGroupSize = 5,
                        DivideAmongLastGroupCount = 1,
                        MinUserExcessCountToCreateGroup = 3,
                        MinUserCountInGroup = 4,
                        MucigGreaterThanMuectcgStrategy = MucigGreaterThanMuectcgStrategy.CreateNewGroupIgnoreMucig,
                        RankGroupRules = new List<RankGroupRule> { RankGroupRule.MorePoints, RankGroupRule.BetterWonLostGamesRatio, RankGroupRule.MutualMatches, RankGroupRule.MorePointsMinitable, RankGroupRule.BetterWonLostGamesRatioMinitable, RankGroupRule.MoreWonGames, RankGroupRule.PreviousRankLeagueRound },
                        WildCardDefendingRules = new List<List<WildCardDefendingRule>> { 
                            new List<WildCardDefendingRule> {
                                new WildCardDefendingRule {
                                    Type = WildCardDefendingRuleType.WonMatchesMinPercent,
                                    Value = 100.0
                                }
                            },
                            new List<WildCardDefendingRule> {
                                new WildCardDefendingRule {
                                    Type = WildCardDefendingRuleType.GroupRankMin,
                                    Value = 1.0
                                }
                            }
                        },
                        SendDownAdvancementPrioritySetting = last,
                        SendUpAdvancementPrioritySetting = first
                    };
                    // The settings are added and attached to the season, so one SaveChanges writes
                    // both the new row and the season's link to it.
                    dbContext.LRDSettings.Add(settings);
                    ls.LRDSettings = settings;
                    dbContext.Entry(ls).State = System.Data.EntityState.Modified;
                    dbContext.SaveChanges();
                }
            }
            // ret == 2 returns to FirstRound for this season; every other value goes to Index.
            if(ret == 2)
            {
                return RedirectToAction("FirstRound", new { code = id });
            }
            return RedirectToAction("Index");
        }
    }
}
