using System.Web;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>Systém přidělování bodů za zápasy.</summary>
    public class MatchPointsSystem
    {
        /// <summary>Identifikační číslo systému přidělování bodů.</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>Název systému přidělování bodů.</summary>
        [Display(ResourceType = typeof(LocStrRes), Name ="GameModelsMatchPointsSystemNameDisplayName")]
        [Required(ErrorMessageResourceType = typeof(LocStrRes), ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage")]
        public string Name { get; set; }

        /// <summary>Systém zápasů.</summary>
        public MatchSystem MatchSystem { get; set; }
    }

    /// <summary>Body přidělené postupu do dalšího kola pavouka za jeden zápas.</summary>
    public class MatchOutcomePoints
    {
        /// <summary>Identifikační číslo výsledku hry.</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>Název systému přidělování bodů.</summary>
        public MatchPointsSystem MatchPointsSystem { get; set; }

        /// <summary>Popis výsledku hry.</summary>
        public MatchOutcome MatchOutcome { get; set; }

        /// <summary>Počet přidělených bodů.</summary>
        public int Points { get; set; }
    }
}
