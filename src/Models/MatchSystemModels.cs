/*
 * View models for managing match systems and their match points systems. They cover adding a
 * points system with outcome names and point values, listing points systems or match systems with
 * a preview string, showing a system's outcomes, and editing a system's name and outcomes. They
 * are plain data holders whose text fields are checked and labelled through localized Required and
 * Display attributes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class AddMPSModel
    {        
        public int ID { get; set; }

        public int MatchSystemID { get; set; }

        /// <summary>
        /// Only the name carries validation attributes in this model, so the ID fields and the
        /// arrays receive no annotation-based checks.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage")]
        [Display(ResourceType = typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), Name = "AdministrationsModelsAddMPSModelMatchPointsSystemNameDisplayName")]
        public String MatchPointsSystemName { get; set; }
        public MatchSystem MatchSystem { get; set; }
        public String[] MatchOutcomes { get; set; }
        public int[] Points { get; set; }
        
    }

    public class MPSModel
    {
        public MatchPointsSystem MatchPointsSystem { get; set; }
        public String Preview { get; set; }
    }

    public class AllMPSModel
    {
        public List<MPSModel> MPSModels { get; set; }
        /// <summary>
        /// Choices of match system for a picker shown alongside the listing of points systems.
        /// </summary>
        public SelectList MatchSystemsSL { get; set; }
    }

    public class MSModel
    {
        public MatchSystem MatchSystem { get; set; }
        public String Preview { get; set; }
    }

    public class DetailMSModel
    {
        public MatchSystem MatchSystem { get; set; }
        public MatchOutcome[] MatchOutcomes { get; set; }
    }

    public class EditMSModel
    {
        public int ID { get; set; }

        /// <summary>
        /// The display and error texts come from resource keys, so changing a label means editing
        /// the localized resources.
        /// </summary>
        [Display(ResourceType = typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), Name = "AdministrationsModelsEditMSModelMatchSystemNameDisplayName")]
        [Required(ErrorMessageResourceType = typeof(CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes), ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage")]
        public String MatchSystemName { get; set; }
        public MatchOutcome[] MatchOutcomes { get; set; }
        public int[] OppositeOutcomeIndices { get; set; }
    }
}
