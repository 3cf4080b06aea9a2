/*
 * Form and view models for league season administration. They cover changing a group's match
 * points system or points, editing how a round's users are drawn into groups, adding a user to a
 * group, and reverting a round's drawing. They only hold data: the drawing model nests per-group
 * user lists and an add-user form, and the revert model carries flags about keeping existing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class LGChangeMPSModel
    {
        public Int32 GroupID { get; set; }
        public Int32 MpsID { get; set; }
        /// <summary>
        /// Choices for the match points system picker, whose selected value binds to MpsID.
        /// </summary>
        public SelectList MpsSel { get; set; }
    }

    public class LGChangePointsModel
    {
        public Int32 GroupID { get; set; }
        public Int32 Points { get; set; }
    }

    public class EditDrawingModel
    {
        public LeagueRound LeagueRound { get; set; }
        /// <summary>
        /// One entry per group, each pairing the group with the users drawn into it.
        /// </summary>
        public List<EditDrawingGroupUsersModel> Drawing { get; set; }
        public HashSet<Int32> WildCards { get; set; }     // WildCard players' id will be found in the HashSet
        public EditDrawingAddUserModel EditDrawingAddUserModel { get; set; }
    }

    public class EditDrawingGroupUsersModel
    {
        public LeagueGroup Group { get; set; }
        public List<User> Users { get; set; }
    }

    public class EditDrawingAddUserModel
    {
        [Display(ResourceType = typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), Name = "AdministrationModelsAddUserEnteringLRModelUserIDDisplayName")]
        [Required(ErrorMessageResourceType=typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), ErrorMessageResourceName="GeneralRequiredAttributeErrorMessage")]
        public Int32 UserID { get; set; }
        public SelectList UserSelectList { get; set; }
        public Int32 LeagueGroupID { get; set; }
    }

    public class RevertDrawingModel
    {
        public Int32 LeagueSeasonID { get; set; }
        public LeagueRound LeagueRoundToRevert { get; set; }

        [Display(ResourceType=typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), Name="AdministrationModelsRevertDrawingModelSaveMatchesDisplayName")]
        public Boolean SaveMatches { get; set; }
        public Boolean HasMatchesToSave { get; set; }
    }
}
