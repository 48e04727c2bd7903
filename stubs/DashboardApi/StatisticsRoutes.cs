// Stand-in for the dashboard's web API server: the installation statistics routes that
// InstallationStatisticsService calls, computed from the data file. Not the real server.

using BRANELOR.Dashboard.WebApp.Shared;

namespace DashboardApi
{
    public static class StatisticsRoutes
    {
        public static void MapStatisticsRoutes(this WebApplication app, StubData data)
        {
            app.MapGet("api/TotalInstallations", () => Total(data, null));
            app.MapPost("api/TotalInstallations", (FilterSettings f) => Total(data, f));
            app.MapGet("api/ActiveInstallers", () => ActiveInstallers(data, null, false));
            app.MapPost("api/ActiveInstallers", (FilterSettings f) => ActiveInstallers(data, f, false));
            app.MapPost("api/ActiveIndividualInstallers", (FilterSettings f) => ActiveInstallers(data, f, true));
            app.MapGet("api/ActiveProducts", () => ActiveProducts(data, null, false));
            app.MapPost("api/ActiveProducts", (FilterSettings f) => ActiveProducts(data, f, false));
            app.MapPost("api/ActiveIndividualProducts", (FilterSettings f) => ActiveProducts(data, f, true));

            app.MapGet("api/InstallationTimeline", () => Timeline(data, null));
            app.MapPost("api/InstallationTimeline/Data", (FilterSettings f) => Timeline(data, f));
            app.MapPost("api/InstallationTimeline/CSV", (FilterSettings f) =>
            {
                var t = Timeline(data, f);
                return new List<CSVFile>
                {
                    StubCsv.File("MonthlyInstallationTimeline.csv", t.MonthlyInstallationTimelineRecords),
                    StubCsv.File("YearlyInstallationTimeline.csv", t.YearlyInstallationTimelineRecords.Select(y => new { Year = y.Key, InstallationCount = y.Value }))
                };
            });

            app.MapGet("api/AverageCostPerKwAverageInstallationCost", () => Costs(data, null));
            app.MapPost("api/AverageCostPerKwAverageInstallationCost/Data", (FilterSettings f) => Costs(data, f));
            app.MapPost("api/AverageCostPerKwAverageInstallationCost/CSV", (FilterSettings f) =>
            {
                var c = Costs(data, f);
                return new List<CSVFile>
                {
                    StubCsv.File("MonthlyAverageCostPerKw.csv", c.MonthlyAverageCostPerKwRecords),
                    StubCsv.File("MonthlyAverageInstallationCost.csv", c.MonthlyInstallationsInstallCostAverageRecords),
                    StubCsv.File("YearlyAverageCosts.csv", c.YearlyInstallationsInstallCostAverageAndAverageCostPerKwRecords.Values)
                };
            });

            app.MapGet("api/InstallationPropertyType", () => PropertyTypes(data, null));
            app.MapPost("api/InstallationPropertyType/Data", (FilterSettings f) => PropertyTypes(data, f));
            app.MapPost("api/InstallationPropertyType/CSV", (FilterSettings f) => new List<CSVFile> { StubCsv.File("InstallationPropertyTypes.csv", PropertyTypes(data, f)) });
            app.MapGet("api/InstallationTenureType", () => TenureTypes(data, null));
            app.MapPost("api/InstallationTenureType/Data", (FilterSettings f) => TenureTypes(data, f));
            app.MapPost("api/InstallationTenureType/CSV", (FilterSettings f) => new List<CSVFile> { StubCsv.File("InstallationTenureTypes.csv", TenureTypes(data, f)) });

            app.MapGet("api/MonthlyLocalAuthorityClimbers", () => Climbers(data, null, 10));
            app.MapGet("api/MonthlyLocalAuthorityClimbers/{count:int}", (int count) => Climbers(data, null, count));
            app.MapPost("api/MonthlyLocalAuthorityClimbers/Data", (FilterSettings f) => Climbers(data, f, 10));
            app.MapPost("api/MonthlyLocalAuthorityClimbers/CSV", (FilterSettings f) => new List<CSVFile> { StubCsv.File("MonthlyLocalAuthorityClimbers.csv", Climbers(data, f, 10)) });

            app.MapPost("api/InstallationUptake/Data", (FilterSettings f) => Uptake(data, f));
            app.MapPost("api/InstallationUptake/CSV", (FilterSettings f) => new List<CSVFile> { StubCsv.File("InstallationUptake.csv", Uptake(data, f)) });

            app.MapPost("api/HomegrownEnergyAreas/Top", (FilterSettings f) => Homegrown(data, f, true));
            app.MapPost("api/HomegrownEnergyAreas/Bottom", (FilterSettings f) => Homegrown(data, f, false));
            app.MapPost("api/HomegrownEnergyAreas/TopCSV", (FilterSettings f) => new List<CSVFile> { StubCsv.File("TopHomegrownEnergyAreas.csv", Homegrown(data, f, true)) });
            app.MapPost("api/HomegrownEnergyAreas/BottomCSV", (FilterSettings f) => new List<CSVFile> { StubCsv.File("BottomHomegrownEnergyAreas.csv", Homegrown(data, f, false)) });
        }

        static double Share(int count, int households) => households == 0 ? 0 : 100.0 * count / households;

        static TotalInstallationsRecord Total(StubData data, FilterSettings f) =>
            new TotalInstallationsRecord { Count = StubFilter.Apply(data, f).Count() };

        /// <summary>
        /// Contractors certified on the last day of the range (today when it is open), with a home
        /// area in the location filter; plain counts (contractor, technology) pairs.
        /// </summary>
        static ActiveInstallersRecord ActiveInstallers(StubData data, FilterSettings f, bool individual)
        {
            var day = (StubFilter.Range(f).To ?? DateTime.Today.AddDays(1)).AddDays(-1);
            var pairs = data.Contractors
                .Where(c => c.CertifiedFrom <= day && (c.CertifiedTo == null || c.CertifiedTo >= day)
                    && StubFilter.InLocation(data.LocalAuthorities.First(l => l.ID == c.HomeLocalAuthorityID), f))
                .SelectMany(c => c.TechnologyIDs.Where(t => StubFilter.InTechnologies(t, f)).Select(t => (c.ID, t)))
                .ToList();
            return new ActiveInstallersRecord { Count = individual ? pairs.Select(p => p.ID).Distinct().Count() : pairs.Count };
        }

        /// <summary>
        /// Products fitted by the filtered installations; plain counts (product, technology) pairs.
        /// </summary>
        static ActiveProductsRecord ActiveProducts(StubData data, FilterSettings f, bool individual)
        {
            var installations = StubFilter.Apply(data, f);
            return new ActiveProductsRecord
            {
                Count = individual
                    ? installations.Select(i => (i.Manufacturer, i.Product)).Distinct().Count()
                    : installations.Select(i => (i.Manufacturer, i.Product, i.TechnologyID)).Distinct().Count()
            };
        }

        /// <summary>Each month from the range start (or the first installation) to its end (or the last installation).</summary>
        static List<DateTime> Months(StubData data, FilterSettings f, DateTime? earliest = null)
        {
            var (from, to) = StubFilter.Range(f);
            var first = from ?? data.Installations.Min(i => i.Date);
            if (earliest > first)
                first = earliest.Value;
            var end = to?.AddDays(-1) ?? data.Installations.Max(i => i.Date);
            var months = new List<DateTime>();
            for (var m = new DateTime(first.Year, first.Month, 1); m <= end; m = m.AddMonths(1))
                months.Add(m);
            return months;
        }

        static InstallationTimelineRecords Timeline(StubData data, FilterSettings f)
        {
            var byMonth = StubFilter.Apply(data, f).GroupBy(i => new DateTime(i.Date.Year, i.Date.Month, 1)).ToDictionary(g => g.Key, g => g.Count());
            var monthly = Months(data, f).Select(m => new InstallationTimelineRecord { Date = m, InstallationCount = byMonth.GetValueOrDefault(m) }).ToList();
            return new InstallationTimelineRecords
            {
                MonthlyInstallationTimelineRecords = monthly,
                YearlyInstallationTimelineRecords = monthly.GroupBy(m => m.Date.Year).ToDictionary(g => g.Key, g => g.Sum(m => m.InstallationCount))
            };
        }

        /// <summary>
        /// From 2019 on; months and years without installations have no average and are left out.
        /// Cost per kW is the total cost over the total capacity.
        /// </summary>
        static InstallationsInstallCostAverageAndAverageCostPerKwRecords Costs(StubData data, FilterSettings f)
        {
            var from2019 = new DateTime(2019, 1, 1);
            var installations = StubFilter.Apply(data, f).Where(i => i.Date >= from2019).ToList();
            var months = Months(data, f, from2019)
                .Select(m => (Date: m, List: installations.Where(i => i.Date.Year == m.Year && i.Date.Month == m.Month).ToList()))
                .Where(m => m.List.Count > 0).ToList();
            return new InstallationsInstallCostAverageAndAverageCostPerKwRecords
            {
                MonthlyAverageCostPerKwRecords = months.Select(m => new InstallationsAverageCostPerKWRecord { Date = m.Date, AverageCostPerKw = CostPerKw(m.List) }).ToList(),
                MonthlyInstallationsInstallCostAverageRecords = months.Select(m => new InstallationsInstallCostAverageRecord { Date = m.Date, AverageInstallationCost = m.List.Average(i => i.Cost) }).ToList(),
                YearlyInstallationsInstallCostAverageAndAverageCostPerKwRecords = installations.GroupBy(i => i.Date.Year).OrderBy(g => g.Key).ToDictionary(g => g.Key, g =>
                    new InstallationsInstallCostAverageAndAverageCostPerKwRecord { Date = new DateTime(g.Key, 1, 1), AverageCostPerKw = CostPerKw(g.ToList()), AverageInstallationCost = g.Average(i => i.Cost) })
            };
        }

        static double CostPerKw(List<InstallationData> list)
        {
            var kw = list.Sum(i => i.CapacityKw);
            return kw == 0 ? 0 : list.Sum(i => i.Cost) / kw;
        }

        /// <summary>One record per technology in the filter, in ID order.</summary>
        static List<InstallationPropertyTypeRecord> PropertyTypes(StubData data, FilterSettings f)
        {
            var installations = StubFilter.Apply(data, f).ToList();
            return data.Technologies.Where(t => StubFilter.InTechnologies(t.ID, f)).Select(t =>
            {
                var list = installations.Where(i => i.TechnologyID == t.ID).ToList();
                return new InstallationPropertyTypeRecord
                {
                    Technology = t.Name,
                    Detached = list.Count(i => i.PropertyType == "Detached"),
                    SemiDetached = list.Count(i => i.PropertyType == "Semi-Detached"),
                    Terraced = list.Count(i => i.PropertyType == "Terraced"),
                    FlatOrApartment = list.Count(i => i.PropertyType == "Flat or Apartment"),
                    Other = list.Count(i => i.PropertyType is not ("Detached" or "Semi-Detached" or "Terraced" or "Flat or Apartment"))
                };
            }).ToList();
        }

        static List<InstallationTenureTypeRecord> TenureTypes(StubData data, FilterSettings f)
        {
            var installations = StubFilter.Apply(data, f).ToList();
            return data.Technologies.Where(t => StubFilter.InTechnologies(t.ID, f)).Select(t =>
            {
                var list = installations.Where(i => i.TechnologyID == t.ID).ToList();
                return new InstallationTenureTypeRecord
                {
                    Technology = t.Name,
                    LivingRentFree = list.Count(i => i.TenureType == "Living Rent Free"),
                    OwnerOccupier = list.Count(i => i.TenureType == "Owner Occupier"),
                    PrivateRented = list.Count(i => i.TenureType == "Private Rented"),
                    SocialRented = list.Count(i => i.TenureType == "Social Rented")
                };
            }).ToList();
        }

        /// <summary>Local authorities in the location filter with their filtered installation counts.</summary>
        static List<(LocalAuthorityData La, List<InstallationData> Installations)> ByArea(StubData data, FilterSettings f)
        {
            var installations = StubFilter.Apply(data, f).ToList();
            return data.LocalAuthorities.Where(l => StubFilter.InLocation(l, f))
                .Select(l => (l, installations.Where(i => i.LocalAuthorityID == l.ID).ToList())).ToList();
        }

        /// <summary>
        /// The latest month is the range's last month (the current month when open); shares count
        /// the filtered installations up to its end and up to the end of the month before. Rank 1
        /// is the highest share; RankChange is positive for a move up. Ties keep ID order.
        /// </summary>
        static List<MonthlyLocalAuthorityClimbersRecord> Climbers(StubData data, FilterSettings f, int count)
        {
            var latestEnd = StubFilter.Range(f).To ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
            var previousEnd = latestEnd.AddMonths(-1);
            var areas = ByArea(data, f).Select(a => new
            {
                a.La,
                Now = Share(a.Installations.Count(i => i.Date < latestEnd), a.La.HouseholdCount),
                Before = Share(a.Installations.Count(i => i.Date < previousEnd), a.La.HouseholdCount)
            }).ToList();
            var newRanks = areas.OrderByDescending(a => a.Now).Select((a, n) => (a.La.ID, n + 1)).ToDictionary(x => x.ID, x => x.Item2);
            var previousRanks = areas.OrderByDescending(a => a.Before).Select((a, n) => (a.La.ID, n + 1)).ToDictionary(x => x.ID, x => x.Item2);
            return areas.Select(a => new MonthlyLocalAuthorityClimbersRecord
            {
                LocalAuthorityID = a.La.ID,
                LocalAuthorityName = a.La.Name,
                InstallationPercentage = a.Now,
                PreviousInstallationPercentage = a.Before,
                PercentageIncrease = a.Now - a.Before,
                PreviousRank = previousRanks[a.La.ID],
                NewRank = newRanks[a.La.ID],
                RankChange = previousRanks[a.La.ID] - newRanks[a.La.ID]
            }).OrderByDescending(r => r.PercentageIncrease).Take(count).ToList();
        }

        /// <summary>Context measures beside their average over all local authorities of the same area type.</summary>
        static List<InstallationUptakeRecord> Uptake(StubData data, FilterSettings f)
        {
            return ByArea(data, f).Select(a =>
            {
                var sameType = data.LocalAuthorities.Where(l => l.AreaType == a.La.AreaType).ToList();
                return new InstallationUptakeRecord
                {
                    AreaONSCode = a.La.ONSCode,
                    AreaName = a.La.Name,
                    InstallationCount = a.Installations.Count,
                    InstallationPercentage = Share(a.Installations.Count, a.La.HouseholdCount),
                    OffGasGridPercentage = a.La.OffGasGridPercentage,
                    AreaTypeAverageOffGasGridPercentage = sameType.Average(l => l.OffGasGridPercentage),
                    FuelPovertyPercentage = a.La.FuelPovertyPercentage,
                    AreaTypeAverageFuelPovertyPercentage = sameType.Average(l => l.FuelPovertyPercentage),
                    UrbanPercentage = a.La.UrbanPercentage,
                    AreaTypeAverageUrbanPercentage = sameType.Average(l => l.UrbanPercentage),
                    GDHI = a.La.GDHI,
                    AreaTypeAverageGDHI = sameType.Average(l => l.GDHI)
                };
            }).ToList();
        }

        /// <summary>Top or bottom ten local authorities by share of households with a filtered installation.</summary>
        static List<HomegrownEnergyAreasRecord> Homegrown(StubData data, FilterSettings f, bool top)
        {
            var records = ByArea(data, f).Select(a => new HomegrownEnergyAreasRecord
            {
                LocalAuthorityName = a.La.Name,
                InstallationCount = a.Installations.Count,
                InstallationPercentage = Share(a.Installations.Count, a.La.HouseholdCount)
            });
            return (top ? records.OrderByDescending(r => r.InstallationPercentage) : records.OrderBy(r => r.InstallationPercentage)).Take(10).ToList();
        }
    }
}
