/*
 * Bundles a user, a list of league groups, boolean display switches, a calculation strategy and
 * MPSModel entries keyed by integer into one object with no behaviour of its own.
 */
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using CyteTor.VALROVAN.LORRILIA.Localizations;
using CyteTor.VALROVAN.LORRILIA.Services;


namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class EditMatchOutcomeModel
    {
        public User User { get; set; }

        /// <summary>
        /// No constructor sets this list or the dictionary below, so both stay null until a caller
        /// assigns them.
        /// </summary>
        public List<LeagueGroup> Groups { get; set; }


        public bool ShowPoints { get; set; }

        public bool ShowScratches { get; set; }

        public bool ShowGamesRatio { get; set; }

        public bool ShowMatchesRatio { get; set; }

        public bool ShowUserGroupRank { get; set; }

        public bool HighligthCurrentUser { get; set; }

        public bool AnonymousSeeConfirmedOnly { get; set; }

        public CalculateDataStrategy CalculateDataStrategy { get; set; }

        public Dictionary<int, MPSModel> Mpss { get; set; }
    }
}
