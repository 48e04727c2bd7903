/*
 * Counts installations for one technology across four tenure columns, from living rent free to
 * social rented.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationTenureTypeRecord
    {
        public string Technology { get; set; }

        public int LivingRentFree { get; set; }

        public int OwnerOccupier { get; set; }

        public int PrivateRented { get; set; }

        public int SocialRented { get; set; }
    }
}
