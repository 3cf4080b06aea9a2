/*
 * Entity and view models for enrollments to a league round or a tournament. Enrollment holds the
 * target and its start and end dates, and each Enrolled row links one person to one Enrollment.
 * The three view models carry an enrollment, together with its round or tournament, to the detail
 * and add screens. Validation messages and labels come from the localized string resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Mvc;
using Resources = CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	/// <summary>
	/// Enrollment to a league round or to a tournament (exactly one of them is set).
	/// </summary>
	public class Enrollment
	{
		/// <summary>
		/// The database generates ID on insert, so a new entity keeps 0 here until it is saved.
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		public LeagueRound LeagueRound { get; set; }
		public Tournament Tournament { get; set; }
		public bool Visible { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime StartDate { get; set; }
		[DataType(DataType.DateTime)]
		public DateTime EndDate { get; set; }
	}

	/// <summary>
	/// A player (User set) or an anonymous participant (User null) enrolled to an enrollment.
	/// </summary>
	public class Enrolled
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		/// <summary>
		/// Validation fails unless the Enrollment reference is set at the time the entity is
		/// validated.
		/// </summary>
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		public Enrollment Enrollment { get; set; }
		public User User { get; set; }
		public string Surname { get; set; }
		public string Name { get; set; }
		public bool Confirmed { get; set; }
		public DateTime Date { get; set; }
	}

	public class EnrollmentDetailModel
	{
		public Enrollment Enrollment { get; set; }
		/// <summary>
		/// LROT wraps either the enrollment's league round or its tournament, whichever of the two
		/// is set.
		/// </summary>
		public LeagueRoundOrTournament LROT { get; set; }
		public List<Enrolled> Enrolleds { get; set; }
		public string SortOrder { get; set; }
	}

	public class AddEnrolledPlayerModel
	{
		public int EnrollmentID { get; set; }
		public Enrollment Enrollment { get; set; }
		public LeagueRoundOrTournament LROT { get; set; }
		/// <summary>
		/// UserID binds the value picked from UserSelectList; because it is a non-nullable int, it
		/// stays 0 when nothing is posted.
		/// </summary>
		[Display(Name = "AdministrationModelsAddEnrolledPlayerModelUserIDDisplayName", ResourceType = typeof(Resources))]
		public int UserID { get; set; }
		public SelectList UserSelectList { get; set; }
	}

	public class AddEnrolledAnonymousModel
	{
		/// <summary>The enrollment's ID when adding, the enrolled's ID when editing.</summary>
		public int EnrollmentID { get; set; }
		public Enrollment Enrollment { get; set; }
		public LeagueRoundOrTournament LROT { get; set; }
		/// <summary>
		/// Both names are required here because an anonymous participant has no User account to
		/// supply them.
		/// </summary>
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "AdministrationModelsAddEnrolledAnonymousModelSurnameDisplayName", ResourceType = typeof(Resources))]
		public string Surname { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "AdministrationModelsAddEnrolledAnonymousModelNameDisplayName", ResourceType = typeof(Resources))]
		public string Name { get; set; }
	}
}
