using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>
    /// User is part of current league round if there is (possibly many) object UserLeavingLeagueRound in db.
    /// Only LeagueRound and User are expected to be saved (if are not saved, save them).
    /// Usually added to next league round as user leaving (== sent down) - if user leaves (or is sent down to nonexisting) group, then user's leaving to Noone()
    /// </summary>
    public class UserLeavingLeagueRound
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public User User { get; set; }

        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public LeagueRound LeagueRound { get; set; }
    }
}
