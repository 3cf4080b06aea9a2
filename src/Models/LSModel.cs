/*
 * Defines the entities and view models for league seasons, rounds, groups and ranking displays.
 * LeagueSeason keeps two lists of rank-points rules as plain strings in persisted columns and
 * exposes them through unmapped list properties that encode on set and decode on every get.
 * LeagueRoundOrTournament wraps either a LeagueRound or a Tournament so both can sit in one list,
 * and the comparer below orders such mixed lists by sequence and dates. The remaining classes
 * carry form input or bundle data, select lists and lookups for views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Mvc;
using CyteTor.VALROVAN.LORRILIA.Filters;
using Resources = CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	#region group phase

	/// <summary>
	/// Persisted season of a League; the two rule strings are the stored form of the RankPointsFor*
	/// lists and should normally be changed through those properties so the encoding stays valid.
	/// </summary>
	public class LeagueSeason
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public League League { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "LeagueModelsLeagueSeasonSequenceDisplayName", ResourceType = typeof(Resources))]
		public int Sequence { get; set; }
		[Display(Name = "LeagueModelsLeagueSeasonNameDisplayName", ResourceType = typeof(Resources))]
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public string Name { get; set; }
		public LRDSettings LRDSettings { get; set; }
		/// <summary>
		/// Stored format is "type value atLeast" per rule, with rules joined by ':'; for example
		/// rules (1, 10, 3) and (2, 5, 0) are stored as "1 10 3:2 5 0".
		/// </summary>
		public string LeagueRankLeagueRulesString { get; set; }
		public string LeagueRankTournamentRulesString { get; set; }

		/// <summary>
		/// Each get decodes the string into a new list, so editing the returned list changes
		/// nothing stored until the list is assigned back through the setter.
		/// </summary>
		[NotMapped]
		public List<LeagueRankPointsRule> RankPointsForLeagueRules
		{
			get { return decodeLRRs(LeagueRankLeagueRulesString); }
			// Assigning null or an empty list stores null, which the getter returns as null rather
			// than as an empty list.
			set { LeagueRankLeagueRulesString = encodeLRRs(value); }
		}
		[NotMapped]
		public List<LeagueRankPointsRule> RankPointsForTournamentsRules
		{
			get { return decodeLRRs(LeagueRankTournamentRulesString); }
			set { LeagueRankTournamentRulesString = encodeLRRs(value); }
		}

		/// <summary>
		/// Produces the ':'-joined form read by decodeLRRs; the rule type is written as its value
		/// cast to byte, and Value and ApplyIfAtLeast as integers.
		/// </summary>
		private string encodeLRRs(List<LeagueRankPointsRule> rules)
		{
			if (rules == null || rules.Count == 0)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			// The first flag puts a ':' only between entries, so there is never a leading or
			// trailing separator.
			bool first = true;
			foreach (LeagueRankPointsRule rule in rules)
			{
				if (!first)
				{
					sb.Append(':');
				}

				sb.Append(string.Format("{0} {1} {2}", (byte)rule.Type, rule.Value, rule.ApplyIfAtLeast));
				first = false;
			}
			// Returns the whole builder contents, the same as calling ToString() without
			// arguments.
			return sb.ToString(0, sb.Length);
		}

		/// <summary>
		/// Inverse of encodeLRRs. Null or empty input gives null, while a non-empty string whose
		/// entries are all invalid gives an empty list, so callers must handle both.
		/// </summary>
		private List<LeagueRankPointsRule> decodeLRRs(string encoded)
		{
			if (string.IsNullOrEmpty(encoded))
			{
				return null;
			}
			// RemoveEmptyEntries drops the empty pieces left by "::" or a trailing ':', so they do
			// not count as entries.
			string[] rulesStrs = encoded.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
			List<LeagueRankPointsRule> rules = new List<LeagueRankPointsRule>(rulesStrs.Length);
			foreach (string ruleStr in rulesStrs)
			{
				string[] rule = ruleStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// Repeated spaces are tolerated because empty tokens are removed; an entry with
				// more or fewer than three tokens is skipped without error.
				if (rule.Length != 3)
				{
					continue;
				}
				byte rt = 0;
				// A type that is not a number or lies outside 0 to 255 (such as "300") drops the
				// entry; any value that does parse is cast to the enum unchecked, so numbers with
				// no named member pass through.
				if (!byte.TryParse(rule[0], out rt)) continue;
				int val = 0;
				if (!int.TryParse(rule[1], out val)) continue;
				int at = 0;
				if (!int.TryParse(rule[2], out at)) continue;
				rules.Add(new LeagueRankPointsRule() { Type = (LeagueRankPointsRuleType)rt, Value = val, ApplyIfAtLeast = at });
			}
			return rules;
		}
	}

	/// <summary>
	/// Form model for editing a season; it carries the ID and LRDSettings but neither of the rule
	/// strings.
	/// </summary>
	public class EditLeagueSeasonModel
	{
		public int ID { get; set; }
		public League League { get; set; }
		[Display(Name = "LeagueModelsLeagueSeasonSequenceDisplayName", ResourceType = typeof(Resources))]
		public int Sequence { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "LeagueModelsLeagueSeasonNameDisplayName", ResourceType = typeof(Resources))]
		public string Name { get; set; }
		public LRDSettings LRDSettings { get; set; }
	}

	/// <summary>
	/// Form model for adding a season, holding both a LeagueID and a League reference.
	/// </summary>
	public class AddLeagueSeasonModel
	{
		public int LeagueID { get; set; }
		public League League { get; set; }
		[Display(Name = "LeagueModelsAddLeagueSeasonModelSequenceDisplayName", ResourceType = typeof(Resources))]
		public int Sequence { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "LeagueModelsAddLeagueSeasonModelNameDisplayName", ResourceType = typeof(Resources))]
		public string Name { get; set; }
	}

	/// <summary>
	/// Persisted round within a LeagueSeason, ordered by Sequence; both dates carry the required
	/// and MinDateValidation checks, and Drawn is a stored flag.
	/// </summary>
	public class LeagueRound
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public LeagueSeason LeagueSeason { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public int Sequence { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[DataType(DataType.DateTime)]
		[Display(Name = "LeagueModelsLeagueRoundStartDateDisplayName", ResourceType = typeof(Resources))]
		[MinDateValidation(ErrorMessageResourceName = "GeneralMinDateValidationAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public DateTime StartDate { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[DataType(DataType.DateTime)]
		[Display(Name = "LeagueModelsLeagueRoundEndDateDisplayName", ResourceType = typeof(Resources))]
		[MinDateValidation(ErrorMessageResourceName = "GeneralMinDateValidationAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public DateTime EndDate { get; set; }
		public bool Drawn { get; set; }
	}

	/// <summary>
	/// Form model for editing a round; it repeats the round's date validation attributes so the
	/// form is checked the same way as the entity.
	/// </summary>
	public class EditLeagueRoundModel
	{
		public int ID { get; set; }
		public LeagueSeason LeagueSeason { get; set; }
		public int Sequence { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[DataType(DataType.DateTime)]
		[Display(Name = "LeagueModelsLeagueRoundStartDateDisplayName", ResourceType = typeof(Resources))]
		[MinDateValidation(ErrorMessageResourceName = "GeneralMinDateValidationAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public DateTime StartDate { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[DataType(DataType.DateTime)]
		[Display(Name = "LeagueModelsLeagueRoundEndDateDisplayName", ResourceType = typeof(Resources))]
		[MinDateValidation(ErrorMessageResourceName = "GeneralMinDateValidationAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public DateTime EndDate { get; set; }
		public bool Drawn { get; set; }
	}

	/// <summary>
	/// Form model for adding a round, identifying its season by LeagueSeasonID alongside the
	/// LeagueSeason reference.
	/// </summary>
	public class AddLeagueRoundModel
	{
		public int LeagueSeasonID { get; set; }
		public LeagueSeason LeagueSeason { get; set; }
		public int Sequence { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[DataType(DataType.DateTime)]
		[Display(Name = "LeagueModelsLeagueRoundStartDateDisplayName", ResourceType = typeof(Resources))]
		[MinDateValidation(ErrorMessageResourceName = "GeneralMinDateValidationAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public DateTime StartDate { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[DataType(DataType.DateTime)]
		[Display(Name = "LeagueModelsLeagueRoundEndDateDisplayName", ResourceType = typeof(Resources))]
		[MinDateValidation(ErrorMessageResourceName = "GeneralMinDateValidationAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public DateTime EndDate { get; set; }
		public bool Drawn { get; set; }
	}

	/// <summary>
	/// Persisted group inside a LeagueRound with its own Sequence, Points and MatchPointsSystem.
	/// </summary>
	public class LeagueGroup
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public LeagueRound LeagueRound { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public int Sequence { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public int Points { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public MatchPointsSystem MatchPointsSystem { get; set; }
	}

	/// <summary>
	/// Links a User to a LeagueGroup through a separate identity key rather than a composite key of
	/// the two references.
	/// </summary>
	public class UserInGroup
	{
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public User User { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public LeagueGroup Group { get; set; }
	}

	/// <summary>
	/// Persisted record that points at one UserInGroup entry.
	/// </summary>
	public class WildCard
	{
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public UserInGroup UserInGroup { get; set; }
	}

	#endregion

	#region partner phase

	/// <summary>
	/// Persisted record that points at one LeagueRound.
	/// </summary>
	public class ActualLeagueRound
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public LeagueRound LeagueRound { get; set; }
	}

	#endregion

	#region special models

	/// <summary>
	/// View model pairing a User with a UserID and a SelectList for choosing the user, plus a flag
	/// for showing contacts.
	/// </summary>
	public class PlayerHistoryModel
	{
		public User User { get; set; }

		public int UserID { get; set; }
		public SelectList UserSel { get; set; }
		public bool DisplayContacts { get; set; }
	}

	/// <summary>
	/// Bundles per-league lists of rounds and tournaments with two int-keyed Enrollment
	/// dictionaries and a set of ints for a view.
	/// </summary>
	public class ARATModel
	{
		public List<AllRoundsAndTournamentsForLeagueModel> AllRaT { get; set; }
		public Dictionary<int, Enrollment> EnrollmentLRs { get; set; }
		public Dictionary<int, Enrollment> EnrollmentTs { get; set; }
		public HashSet<int> UserEnrolleds { get; set; }
	}
	public class AllRoundsAndTournamentsForLeagueModel
	{
		public League League { get; set; }
		public List<AllRoundsAndTournamentsLSModel> AllRoundsLSModels { get; set; }
	}
	public class AllRoundsAndTournamentsLSModel
	{
		public LeagueSeason LeagueSeason { get; set; }
		public HashSet<int> ActualRoundIDs { get; set; }
		public List<LeagueRoundOrTournament> LeagueRoundOrTournaments { get; set; }
	}
	/// <summary>
	/// Immutable wrapper holding one LeagueRound or one Tournament; IsLeagueRound says which one,
	/// and the other property is null.
	/// </summary>
	public class LeagueRoundOrTournament
	{
		private bool isLeagueRound;
		private LeagueRound leagueRound;
		private Tournament tournament;

		/// <summary>
		/// The argument is stored without a null check, so a null here leaves IsLeagueRound true
		/// with a null LeagueRound, and the comparer would then throw.
		/// </summary>
		public LeagueRoundOrTournament(LeagueRound leagueRound)
		{
			this.isLeagueRound = true;
			this.tournament = null;
			this.leagueRound = leagueRound;
		}
		public LeagueRoundOrTournament(Tournament tournament)
		{
			this.isLeagueRound = false;
			this.tournament = tournament;
			this.leagueRound = null;
		}

		public bool IsLeagueRound
		{ get { return isLeagueRound; } }
		public LeagueRound LeagueRound
		{ get { return leagueRound; } }
		public Tournament Tournament
		{ get { return tournament; } }
	}
	/// <summary>
	/// sequence, end date, start date
	/// </summary>
	public class LeagueRoundOrTournamentByDatesAndSequenceComparer : IComparer<LeagueRoundOrTournament>
	{
		/// <summary>
		/// Items of the same kind compare by Sequence, then EndDate, then StartDate. A tournament
		/// and a round compare only by EndDate, then StartDate, ignoring Sequence, and on a full
		/// tie the tournament sorts first; for example a round with Sequence 2 ending on the 1st
		/// sorts before a tournament ending on the 3rd.
		/// </summary>
		public int Compare(LeagueRoundOrTournament lrot1, LeagueRoundOrTournament lrot2)
		{
			int cmpRes;
			if (lrot1.IsLeagueRound && lrot2.IsLeagueRound)
			{
				cmpRes = Comparer<int>.Default.Compare(lrot1.LeagueRound.Sequence, lrot2.LeagueRound.Sequence);
				if (cmpRes != 0)
				{
					return cmpRes;
				}
				cmpRes = Comparer<DateTime>.Default.Compare(lrot1.LeagueRound.EndDate, lrot2.LeagueRound.EndDate);
				if (cmpRes != 0)
				{
					return cmpRes;
				}
				return Comparer<DateTime>.Default.Compare(lrot1.LeagueRound.StartDate, lrot2.LeagueRound.StartDate);
			}
			if (!lrot1.IsLeagueRound && !lrot2.IsLeagueRound)
			{
				cmpRes = Comparer<int>.Default.Compare(lrot1.Tournament.Sequence, lrot2.Tournament.Sequence);
				if (cmpRes != 0)
				{
					return cmpRes;
				}
				cmpRes = Comparer<DateTime>.Default.Compare(lrot1.Tournament.EndDate, lrot2.Tournament.EndDate);
				if (cmpRes != 0)
				{
					return cmpRes;
				}
				return Comparer<DateTime>.Default.Compare(lrot1.Tournament.StartDate, lrot2.Tournament.StartDate);
			}
			// Tie case returns -1 instead of 0, so the tournament always comes before a round with
			// identical dates.
			if (!lrot1.IsLeagueRound && lrot2.IsLeagueRound)
			{
				cmpRes = Comparer<DateTime>.Default.Compare(lrot1.Tournament.EndDate, lrot2.LeagueRound.EndDate);
				if (cmpRes != 0)
				{
					return cmpRes;
				}
				cmpRes = Comparer<DateTime>.Default.Compare(lrot1.Tournament.StartDate, lrot2.LeagueRound.StartDate);
				if (cmpRes != 0)
				{
					return cmpRes;
				}
				return -1;
			}
			// Reached only when lrot1 is a round and lrot2 a tournament; swapping the two
			// arguments lands in the branch above, and negating its result keeps both orders
			// consistent, so the recursion is one level deep.
			return -1 * this.Compare(lrot2, lrot1);
		}
	}

	/// <summary>
	/// One user's row in a ranking, with a rank range and separate league and tournament point
	/// totals.
	/// </summary>
	public class UserLeagueRank
	{
		public int RankFrom { get; set; }
		public int RankTo { get; set; }
		public User User { get; set; }
		public int LeaguePoints { get; set; }
		public int LeaguePointsToRank { get; set; }
		public int TournamentPoints { get; set; }
		public int TournamentPointsToRank { get; set; }
	}

	/// <summary>
	/// Ranking result: per-user rows, a header list of LeagueRoundOrTournament entries and per-user
	/// int data.
	/// </summary>
	public class LeagueRank
	{
		public List<UserLeagueRank> UserLeagueRanks { get; set; }
		public List<LeagueRoundOrTournament> Header { get; set; }
		public List<UsersData<int>> Data { get; set; }
	}

	/// <summary>
	/// View model for the ranking page; LeagueSeasonID and LrotID carry the selection posted back
	/// from the form, while LeagueSeason, LROT and LrotSelectList hold the objects used to render
	/// it.
	/// </summary>
	public class LeagueRankModel
	{
		public int LeagueSeasonID { get; set; }
		public LeagueSeason LeagueSeason { get; set; }
		public int LrotID { get; set; }
		public LeagueRoundOrTournament LROT { get; set; }
		public LeagueRank LeagueRank { get; set; }
		public bool Detailed { get; set; }
		public SelectList LrotSelectList { get; set; }
	}

	#endregion
}
