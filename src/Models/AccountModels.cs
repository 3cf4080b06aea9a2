/*
 * Login form model filled by model binding. UserName and Password are required, with their error
 * message and field labels taken from the localized string resources, and Password is rendered as
 * a password input. RememberMe has no validation, so an unchecked box binds to false.
 */
using System.ComponentModel.DataAnnotations;
using Resources = CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
	public class LoginModel
	{
		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[Display(Name = "AccountModelsLoginModelUserNameDisplayName", ResourceType = typeof(Resources))]
		public string UserName { get; set; }

		[Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(Resources))]
		[DataType(DataType.Password)]
		[Display(Name = "AccountModelsLoginModelPasswordDisplayName", ResourceType = typeof(Resources))]
		public string Password { get; set; }

		[Display(Name = "AccountModelsLoginModelRememberMeDisplayName", ResourceType = typeof(Resources))]
		public bool RememberMe { get; set; }
	}
}
