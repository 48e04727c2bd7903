/*
 * Counts installations for one technology, split into detached, semi-detached, terraced, flat or
 * apartment, and other columns.
 */
namespace BRANELOR.Dashboard.WebApp.Shared
{
    public class InstallationPropertyTypeRecord
    {
        public string Technology { get; set; }

        public int Detached { get; set; }

        public int SemiDetached { get; set; }

        public int Terraced { get; set; }

        public int FlatOrApartment { get; set; }

        public int Other { get; set; }
    }
}
