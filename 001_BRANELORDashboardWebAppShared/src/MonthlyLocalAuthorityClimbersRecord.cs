/*
 * Holds one local authority's change between two periods: previous and new installation
 * percentage, their increase, and previous and new rank with the rank change. The ID is nullable.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class MonthlyLocalAuthorityClimbersRecord
    {
        public int? LocalAuthorityID { get; set; }

        public string LocalAuthorityName { get; set; }

        public double InstallationPercentage { get; set; }

        public double PreviousInstallationPercentage { get; set; }

        public double PercentageIncrease { get; set; }

        public int PreviousRank { get; set; }

        public int NewRank { get; set; }

        public int RankChange { get; set; }
    }
}
