using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>
    /// User is part of current league round if there is (possibly many) object UserEnteringLeagueRound in db.
    /// Only LeagueRound and User are expected to be saved (if are not saved, save them).
    /// Usually added when new league round is created as user entering (== sending up) or when user wants to apply for next league round.
    /// </summary>
	public class UserEnteringLeagueRound
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public User User { get; set; }

        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public LeagueRound LeagueRound { get; set; }

        /// <summary>
        /// The group number (in LRG <-> LeagueGroup order number) the user is applying for. This is saved only if user's applying to next league round.
        /// It's possible to apply for: first group (group_nr == 1), last group (group_nr = group_count) or for the group the user is probably advancing to (group_nr = user_gn - u_send_up).
        /// If the user is applying to the next league round, then group_nr has to be set. Otherwise 0.
        /// </summary>
        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public int ToGroup { get; set; }

        /// <summary>
        /// If user is applying for next round, this determines wild card status for next round.
        /// </summary>
        [Required(ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage", ErrorMessageResourceType = typeof(LocStrRes))]
        public bool IsWildCard { get; set; }
    }
}
