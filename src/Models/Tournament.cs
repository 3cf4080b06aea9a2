/*
 * Entities and a view model for tournaments within a league season. A Tournament belongs to one
 * LeagueSeason and has a sequence number, a name and dates. Each TournamentResult records one
 * participant's placing range and points, and TournamentResultsModel pairs a tournament with its
 * results for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Resources = CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class Tournament
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public LeagueSeason LeagueSeason { get; set; }
		public int Sequence { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "TournamentNameDisplayName", ResourceType = typeof(Resources))]
		public string Name { get; set; }
		[DataType(DataType.DateTime)]
		[Display(Name = "TournamentStartDateDisplayName", ResourceType = typeof(Resources))]
		public DateTime StartDate { get; set; }
		[DataType(DataType.DateTime)]
		[Display(Name = "TournamentEndDateDisplayName", ResourceType = typeof(Resources))]
		public DateTime EndDate { get; set; }
	}

	public class TournamentResult
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public Tournament Tournament { get; set; }
		/// <summary>Null for a player without an account.</summary>
		public User User { get; set; }
		/// <summary>
		/// Name and Surname are stored on the result itself, so a result can be shown without a
		/// User account.
		/// </summary>
		public string Name { get; set; }
		public string Surname { get; set; }
		public int RankFrom { get; set; }
		public int RankTo { get; set; }
		/// <summary>
		/// LeagueRankMaker counts Points as the tournament score of the result's User and skips
		/// results whose User is null.
		/// </summary>
		public int Points { get; set; }
	}

	public class TournamentResultsModel
	{
		public Tournament Tournament { get; set; }
		public List<TournamentResult> TournamentResults { get; set; }
	}
}
