/*
 * Entities and view models for votings. A Voting has a title, visibility flags and start and end
 * dates, each VoteOption belongs to one Voting, and each Vote records one user's chosen option
 * with a date and optional text. The detail models group votes under each option and carry one
 * user's vote, and AddVoteModel binds a new vote's text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Resources = CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class Voting
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public string Title { get; set; }
		public bool Visible { get; set; }
		/// <summary>Seen by anonymous visitors too.</summary>
		public bool Public { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime StartDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime EndDate { get; set; }
		public bool AllowVoteChange { get; set; }
	}

	public class VoteOption
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public Voting Voting { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public string Title { get; set; }
		public int Priority { get; set; }
		/// <summary>
		/// HasUserText is a per-option flag, while Vote.Text and AddVoteModel.Text hold the text a
		/// voter enters.
		/// </summary>
		public bool HasUserText { get; set; }
	}

	public class Vote
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public VoteOption SelectedOption { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public User User { get; set; }
		public DateTime Date { get; set; }
		public string Text { get; set; }
	}

	public class VotingDetailModel
	{
		public Voting Voting { get; set; }
		public List<VoteOptionDetailModel> VoteOptionDetails { get; set; }
		public Vote UserVote { get; set; }
	}

	public class VoteOptionDetailModel
	{
		public VoteOption VoteOption { get; set; }
		public List<Vote> Votes { get; set; }
	}

	public class AddVoteModel
	{
		public int VoteOptionID { get; set; }
		public VoteOption SelectedOption { get; set; }
		/// <summary>
		/// Validation requires Text for every AddVoteModel, whatever the selected option's
		/// HasUserText says.
		/// </summary>
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "VotingModelsAddVoteModelTextDisplayName", ResourceType = typeof(Resources))]
		public string Text { get; set; }
	}
}
