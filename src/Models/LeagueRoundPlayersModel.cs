/*
 * View models for a league round's player changes. The first carries the round, an edit flag, and
 * lists of entering, leaving and wild-card players. The second carries the form for adding an
 * entering user, and its user field is validated with a localized required-field message.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Web.Security;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LeagueRoundPlayersModel
    {
        public LeagueRound LeagueRound { get; set; }
        public bool CanBeEdited { get; set; }
        public List<UserEnteringLeagueRound> EnteringPlayers { get; set; }
        public List<UserLeavingLeagueRound> LeavingPlayers { get; set; }

        // New entering players who are waiting for replacement
        public List<UserEnteringLeagueRound> WildCardPlayers { get; set; }
    }

    public class AddUserEnteringLRModel
    {
        [Required(ErrorMessageResourceType = typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage")]
        [Display(ResourceType = typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), Name = "AdministrationModelsAddUserEnteringLRModelUserIDDisplayName")]
        public int UserID { get; set; }
        public User User { get; set; }
        /// <summary>
        /// Options for the user picker, whose chosen value is bound back into UserID when the form
        /// posts.
        /// </summary>
        public SelectList UserSelectList { get; set; }
        public int LeagueRoundID { get; set; }
        public LeagueRound LeagueRound { get; set; }

        // Not null means adding this new user to that group
        public int? ToGroup { get; set; }
    }
}
