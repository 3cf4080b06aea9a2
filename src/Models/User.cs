/*
 * Entities for user accounts and leagues. A User has a required login, name and surname, an
 * optional email and an account-active flag, while a League has only a required name. Validation
 * messages and labels come from the localized string resources.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Resources = CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class User
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "UserLoginDisplayName", ResourceType = typeof(Resources))]
		public string Login { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "UserNameDisplayName", ResourceType = typeof(Resources))]
		public string Name { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "UserSurnameDisplayName", ResourceType = typeof(Resources))]
		public string Surname { get; set; }
		/// <summary>
		/// UserMailer sends its notices to this address, which may be empty because Email is not
		/// required.
		/// </summary>
		[Display(Name = "UserEmailDisplayName", ResourceType = typeof(Resources))]
		public string Email { get; set; }
		public bool AccountActive { get; set; }
	}

	public class League
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int ID { get; set; }
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "LeagueNameDisplayName", ResourceType = typeof(Resources))]
		public string Name { get; set; }
	}
}
