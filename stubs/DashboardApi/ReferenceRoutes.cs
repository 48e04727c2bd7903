// Stand-in for the dashboard's web API server: the filter option lists (technologies, installation
// types, countries, regions, local authorities). Not the real server.

using BRANELOR.Dashboard.WebApp.Shared;

namespace DashboardApi
{
    public static class ReferenceRoutes
    {
        public static void MapReferenceRoutes(this WebApplication app, StubData data)
        {
            app.MapGet("api/Technology", () => data.Technologies);
            app.MapGet("api/InstallationType", () => data.InstallationTypes);
            app.MapGet("api/Country", () => data.Countries);
            app.MapGet("api/Region", () => data.Regions);
            app.MapGet("api/LocalAuthority", () => data.LocalAuthorities.Select(l =>
            {
                var count = data.Installations.Count(i => i.LocalAuthorityID == l.ID);
                return new LocalAuthority
                {
                    ID = l.ID,
                    Name = l.Name,
                    RegionID = l.RegionID,
                    CountryID = l.CountryID,
                    HouseholdCount = l.HouseholdCount,
                    InstallationCount = count,
                    InstalaltionPercentage = l.HouseholdCount == 0 ? 0 : 100.0 * count / l.HouseholdCount
                };
            }).ToList());
        }
    }
}
