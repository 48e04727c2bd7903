// Stand-in for the dashboard's web API server: the data model read from Data/dashboard-data.json,
// the one filter helper every stand-in route uses, and the CSV export helper. Not the real server.

using System.Globalization;
using System.Text.Json;
using BRANELOR.Dashboard.WebApp.Shared;
using CsvHelper;

namespace DashboardApi
{
    public class StubData
    {
        public List<Country> Countries { get; set; }
        public List<Region> Regions { get; set; }
        public List<LocalAuthorityData> LocalAuthorities { get; set; }
        public List<Technology> Technologies { get; set; }
        public List<InstallationType> InstallationTypes { get; set; }
        public List<ContractorData> Contractors { get; set; }
        public List<InstallationData> Installations { get; set; }

        public static StubData Load(string contentRoot)
        {
            var json = File.ReadAllText(Path.Combine(contentRoot, "Data", "dashboard-data.json"));
            return JsonSerializer.Deserialize<StubData>(json);
        }
    }

    public class LocalAuthorityData
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string ONSCode { get; set; }
        /// <summary>0 where the country has no regions.</summary>
        public int RegionID { get; set; }
        public int CountryID { get; set; }
        public int HouseholdCount { get; set; }
        public double GDHI { get; set; }
        public double FuelPovertyPercentage { get; set; }
        public double OffGasGridPercentage { get; set; }
        public double UrbanPercentage { get; set; }
        /// <summary>Urban, Rural or Mixed.</summary>
        public string AreaType { get; set; }
    }

    public class ContractorData
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int HomeLocalAuthorityID { get; set; }
        public DateTime CertifiedFrom { get; set; }
        /// <summary>Null while still certified.</summary>
        public DateTime? CertifiedTo { get; set; }
        public List<int> TechnologyIDs { get; set; }
    }

    public class InstallationData
    {
        public int ID { get; set; }
        public DateTime Date { get; set; }
        public int TechnologyID { get; set; }
        public int InstallationTypeID { get; set; }
        public int LocalAuthorityID { get; set; }
        /// <summary>Detached, Semi-Detached, Terraced, Flat or Apartment, Other.</summary>
        public string PropertyType { get; set; }
        /// <summary>Owner Occupier, Private Rented, Social Rented, Living Rent Free.</summary>
        public string TenureType { get; set; }
        public double Cost { get; set; }
        public double CapacityKw { get; set; }
        public int ContractorID { get; set; }
        public string Manufacturer { get; set; }
        public string Product { get; set; }
    }

    /// <summary>
    /// FilterSettings as REFERENCE.md section 4 reads them. A null filter, null years and empty
    /// lists leave that part open; everything is matched by ID.
    /// </summary>
    public static class StubFilter
    {
        public static IEnumerable<InstallationData> Apply(StubData data, FilterSettings filter, bool ignoreInstallationTypes = false)
        {
            if (filter == null)
                return data.Installations;
            var (from, to) = Range(filter);
            var las = data.LocalAuthorities.ToDictionary(l => l.ID);
            return data.Installations.Where(i =>
                (from == null || i.Date >= from) && (to == null || i.Date < to)
                && InTechnologies(i.TechnologyID, filter)
                && (ignoreInstallationTypes || filter.InstallationTypes == null || filter.InstallationTypes.Count == 0
                    || filter.InstallationTypes.Any(t => t.ID == i.InstallationTypeID))
                && InLocation(las[i.LocalAuthorityID], filter));
        }

        /// <summary>First day of the start month (inclusive) to the day after the end month (exclusive).</summary>
        public static (DateTime? From, DateTime? To) Range(FilterSettings filter)
        {
            DateTime? from = filter?.StartYear == null ? null : new DateTime(filter.StartYear.Value, filter.StartMonth?.ID ?? 1, 1);
            DateTime? to = filter?.EndYear == null ? null : new DateTime(filter.EndYear.Value, filter.EndMonth?.ID ?? 12, 1).AddMonths(1);
            return (from, to);
        }

        public static bool InTechnologies(int technologyId, FilterSettings filter)
        {
            return filter?.Technologies == null || filter.Technologies.Count == 0 || filter.Technologies.Any(t => t.ID == technologyId);
        }

        public static bool InLocation(LocalAuthorityData la, FilterSettings filter)
        {
            var countries = filter?.Countries ?? new List<Country>();
            var regions = filter?.Regions ?? new List<Region>();
            var localAuthorities = filter?.LocalAuthorities ?? new List<LocalAuthority>();
            if (countries.Count == 0 && regions.Count == 0 && localAuthorities.Count == 0)
                return true;
            return countries.Any(c => c.ID == la.CountryID) || regions.Any(r => r.ID == la.RegionID)
                || localAuthorities.Any(l => l.ID == la.ID);
        }
    }

    public static class StubCsv
    {
        /// <summary>One .csv file (header line first) for a list of records.</summary>
        public static CSVFile File<T>(string fileName, IEnumerable<T> records)
        {
            using var writer = new StringWriter();
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csv.Context.TypeConverterOptionsCache.GetOptions<DateTime>().Formats = new[] { "yyyy-MM-dd" };
                csv.WriteRecords(records);
            }
            return new CSVFile { FileName = fileName, FileContent = System.Text.Encoding.UTF8.GetBytes(writer.ToString()) };
        }
    }
}
