using System.Web;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CyteTor.VALROVAN.LORRILIA.Localizations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    /// <summary>Třída reprezentující systém zápasů.</summary>
    public class MatchSystem
    {
        /// <summary>Identifikační číslo systému zápasů.</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>Název systému zápasů.</summary>
        [Required(ErrorMessageResourceType = typeof(LocStrRes), ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage")]
        [Display(ResourceType = typeof(LocStrRes), Name ="GameModelsMatchSystemNameDisplayName")]
        public string Name { get; set; }
    }


    /// <summary>Třída reprezentující výsledek zápasu.</summary>
    public class MatchOutcome
    {
        /// <summary>Identifikační číslo výsledku zápasu.</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>Systém zápasů v rámci něhož byl zápas odehrán.</summary>
        public MatchSystem MatchSystem { get; set; }

        /// <summary>Textový popis výsledku zápasu.</summary>
        [Display(ResourceType = typeof(LocStrRes), Name ="GameModelsMatchOutcomeOutcomeDisplayName")]
        [Required(ErrorMessageResourceType = typeof(LocStrRes), ErrorMessageResourceName = "GeneralRequiredAttributeErrorMessage")]
        public string Outcome { get; set; }

        /// <summary>Booleovská hodnota, která udává, zda je zápas nerozhodný (= hráč i soupeř mají nulu bodů).</summary>
        public bool Scratch { get; set; }

        /// <summary>Odkaz na výsledek zápasu (MatchOutcome) s opačným významem.</summary>
        public MatchOutcome OppositeOutcome { get; set; }

        /// <summary>Kladné číslo = získané body, záporné číslo = ztracené body.</summary>
        public int ByPlayerWonGames { get; set; }

        /// <summary>Booleovská hodnota, která udává, zda hráč vyhrál (true) nebo prohrál (false).</summary>
        public bool PlayerWon { get; set; }
    }

    /// <summary>Existující zápas, kdy oba dva protihráči měli možnost na zápas reagovat.</summary>
    public class Match   
    {
        /// <summary>Identifikační číslo zápasu.</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>Pokud je hodnota null, tak se jedná o turnajový zápas.</summary>
        public LeagueGroup Group { get; set; }

        /// <summary>Uživatel 1.</summary>
        public User User1 { get; set; }

        /// <summary>Uživatel 2.</summary>
        public User User2 { get; set; }

        /// <summary>Výsledek zápasu.</summary>
        public MatchOutcome MatchOutcome { get; set; }
    }

    /// <summary>Nepotvrzený zápas, kdy hráč 2 vzene či nevzal zápas na vědomí.</summary>
    public class UnconfirmedMatch
    {
        /// <summary>Identifikační číslo nepotvrzeného zápasu.</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>Turnajová skupina (pokud je hodnota null, tak se jedná o turnajový zápas)</summary>
        public LeagueGroup Group { get; set; }

        /// <summary>Hráč č. 1 (= zadal zprávu o zápase).</summary>
        public User Player { get; set; }

        /// <summary>Hráč č. 2 (= soupeř)</summary>
        public User Opponent { get; set; }

        /// <summary>Výsledek zápasu.</summary>
        public MatchOutcome MatchOutcome { get; set; }
    }

    /// <summary>Třída, která archivuje záznam o kompletně revertovaném zápasu.</summary>
    public class RevertedMatch
    {
        /// <summary>Identifikační číslo revertovaného zápasu (turnajové kolo ligy obsahující tentýž zápas byl rovněž v daný čas zrušeno).</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>Identifikační číslo turnajového kola ligy obsahující předmětený zápas v daný čas..</summary>
        public LeagueRound LeagueRound { get; set; }

        /// <summary>Booleovská hodnota, která určuje, zda uživatel zápas v jeho čas potvrdil.</summary>
        public bool Confirmed { get; set; }

        /// <summary>Uživatel 1.</summary>
        public User User1 { get; set; }

        /// <summary>Uživatel 2.</summary>
        public User User2 { get; set; }

        /// <summary>Výsledek zápasu.</summary>
        public MatchOutcome MatchOutcome { get; set; }
    }
}
