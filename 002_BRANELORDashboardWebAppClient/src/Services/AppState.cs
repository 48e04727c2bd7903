/*
 * Holds dashboard state that client components share: layout flags worked out from the browser
 * width, the filter selections (technologies, installation types, countries, regions, local
 * authorities, date range and uptake filter) and the menu check-box state behind them. Components
 * write only through the Update and Populate methods. Each of these stores the new value and
 * raises StateChanged with the writing component and a key naming what changed, so subscribers can
 * re-render. The technology, installation type and region menus are null until their Populate
 * method runs, so the matching menu update must come after it. GetFilterSettings gathers the
 * current filter values into one object.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using BRANELOR.Dashboard.WebApp.Shared;
using System.Linq;
using System.Threading.Tasks;
using BRANELOR.Dashboard.WebApp.Client.Models;

namespace BRANELOR.Dashboard.WebApp.Client.Services
{
    public class AppState
    {
        public bool ShowStackedLoginButtons { get; set; } = false;
        public bool ShowNonExpandedStackedTotalCountsComponent { get; set; } = false;
        public bool ShowMidFooterComponent { get; set; } = false;
        public bool ShowCondensedFooterComponent { get; set; } = false;
        public bool ShowMobileCreateAccountView { get; set; } = false;

        /// <summary>
        /// Replaces the stored size, then recomputes the width-driven layout flags from the
        /// thresholds below. It raises a single notification keyed BrowserDimension only after the
        /// flags are set, so handlers see them already updated. Height is stored, but no flag reads
        /// it.
        /// </summary>
        public void UpdateBrowserDimensions(ComponentBase Source, int Width, int Height) {
            BrowserDimension = new BrowserDimension { Width = Width, Height = Height };

            #region Window size and shrinking width dependant screen options

            #region show or hide filters if width width is low for filter bar component
            // The filter bar hides at 800 pixels and below, and a width of 801 shows it. The full
            // date slider below uses the same 800 cut-off.
            if (BrowserDimension.Width <= MinWidthForFilterBarToShow) {
                ShouldFilterBarShow = false;
            }
            else {
                ShouldFilterBarShow = true;
            }
            #endregion

            #region show or hide filters if width width is low for full date slider
            if (BrowserDimension.Width <= MinWidthForFullDateSliderToShow) {
                ShouldFullDateSliderShow = false;
            }
            else {
                ShouldFullDateSliderShow = true;
            }

            #endregion

            #region show or hide burger menu if width width is low for nav bar component
            // The burger icon shows at 1120 and below, which runs the opposite way to the flags
            // above: wider screens hide it.
            if (BrowserDimension.Width > MaxWidthForNavBurgerMenuIconToShow) {
                ShowNavBurgerMenuIcon = false;
            }
            else {
                ShowNavBurgerMenuIcon = true;
            }
            #endregion

            #region show or hide login buttons in nav bar if width width is low for nav bar component
            // Stacked login buttons show only below 1000, while the mobile create-account view
            // below shows at 1000 and under. At exactly 1000 the account view is therefore mobile
            // but the login buttons are not stacked.
            if (BrowserDimension.Width >= MaxWidthForStackedLoginButtonsToShow) {
                ShowStackedLoginButtons = false;
            }
            else {
                ShowStackedLoginButtons = true;
            }
            #endregion

            #region show mobile version of create account page if screen size is too small
            if(BrowserDimension.Width > MaxWidthForMobileCreateAccountViewToShow)
            {
                ShowMobileCreateAccountView = false;
            }
            else
            {
                ShowMobileCreateAccountView = true;
            }
            #endregion


            #region show expanded vs non expanded component in total counts component
            if (BrowserDimension.Width <= MinWidthForExpandedTotalCountsComponentToShow) {
                ShowExpandedTotalCountsComponent = false;
            }
            else {
                ShowExpandedTotalCountsComponent = true;
            }
            #endregion

            #region show stacked non expanded view in total counts component
            // Two width bands turn the stacked compact view on: 801 to 850 inclusive, and 570 or
            // less. For example, 820 and 500 give true, while 700 and 900 give false.
            if (BrowserDimension.Width <= RangeMaxWidthForStackedNonExpandedTotalCountsComponentToShow &&
                BrowserDimension.Width > RangeMinWidthForStackedNonExpandedTotalCountsComponentToShow) {
                ShowNonExpandedStackedTotalCountsComponent = true;
            }
            else if (BrowserDimension.Width <= AbsoluteMinWidthForStackedNonExpandedTotalCountsComponentToShow) {
                ShowNonExpandedStackedTotalCountsComponent = true;
            }
            else {
                ShowNonExpandedStackedTotalCountsComponent = false;
            }
            #endregion


            #region show three installation ranking tables per row
            if (BrowserDimension.Width <= MinWidthForThreeInstallationRankingTablesOnSingleRowToShow) {
                ShowThreeInstallationRankingTablesOnSingleRow = false;
            }
            else {
                ShowThreeInstallationRankingTablesOnSingleRow = true;
            }
            #endregion

            #region show three home grown energy area ranking tables per row
            if (BrowserDimension.Width <= MinWidthForHomeGrownEnergyAreaRankingTablesOnSingleRowToShow) {
                ShowHomeGrownEnergyAreaRankingTablesOnSingleRow = false;
            }
            else {
                ShowHomeGrownEnergyAreaRankingTablesOnSingleRow = true;
            }
            #endregion

            #region show uptake components chart and map on single row
            if (BrowserDimension.Width <= MinWidthForUptakeComponentsOnSingleRowToShow) {
                ShowUptakeComponentsOnSingleRow = false;
            }
            else {
                ShowUptakeComponentsOnSingleRow = true;
            }
            #endregion

            #region show expanded uptake filters vs non expanded
            if (BrowserDimension.Width <= MinWidthForExpandedUptakeFiltersToShow) {
                ShowExpandedUptakeFilters = false;
            }
            else {
                ShowExpandedUptakeFilters = true;
            }
            #endregion

            #region show average costs top buttons
            if (BrowserDimension.Width <= MinWidthForAverageCostsTopButtonsToShow) {
                ShowAverageCostsTopButtons = false;
            }
            else {
                ShowAverageCostsTopButtons = true;
            }

            #endregion

            #region show property and ownership top buttons
            if (BrowserDimension.Width <= MinWidthForPropertyAndOwnershipTopButtonsToShow) {
                ShowPropertyAndOwnershipTopButtons = false;
            }
            else {
                ShowPropertyAndOwnershipTopButtons = true;
            }

            #endregion

            #region show common manufacturers table and technology breakdown chart on single row
            if (BrowserDimension.Width <= MinWidthForManufacturersTableAndTechnologyBreakdownChartOnSingleRowToShow) {
                ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow = false;
            }
            else {
                ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow = true;
            }
            #endregion

            #region expanded footer or not
            // Picks exactly one of three footers. A width of 1400 or more gives expanded, 1200 to
            // 1399 gives mid, and anything below 1200 gives condensed. For 1300 the first test
            // fails, the second branch runs, and 1300 >= 1200 selects mid.
            if (BrowserDimension.Width >= MinWidthForExpandedFooterComponentToShow) {
                ShowExpandedFooterComponent = true;
                ShowMidFooterComponent = false;
                ShowCondensedFooterComponent = false;
            }
            else if (BrowserDimension.Width <= MinWidthForExpandedFooterComponentToShow) {
                ShowExpandedFooterComponent = false;
                if (BrowserDimension.Width >= MinWidthForMidFooterComponentToShow) {
                    ShowMidFooterComponent = true;
                    ShowCondensedFooterComponent = false;
                }
                else {
                    ShowMidFooterComponent = false;
                    ShowCondensedFooterComponent = true;
                }
            }
            #endregion
            #endregion

            NotifyStateChanged(Source, nameof(BrowserDimension));
        }
        /// <summary>
        /// Counts the updates that replace filter values, that is, the Filtered, Populate, date and
        /// uptake updates. Menu check-box, select-all and default-location updates do not raise it.
        /// </summary>
        public int FilterChangeCount { get; set; } = 0;

        /// <summary>
        /// Maps technology names to check-box state and includes an "All" key. It stays null until
        /// PopulatePossibleTechnologies runs with a non-empty list, so calling
        /// UpdateMenuSelectedTechnologies before then throws NullReferenceException.
        /// </summary>
        public Dictionary<string, bool> MenuSelectedTechnologies { get; set; }
        public bool IsAllTechnologiesSelected { get; set; }
        public List<Technology> FilteredTechnologies { get; private set; } = new List<Technology>();
        public List<Technology> PossibleTechnologies { get; private set; }

        /// <summary>
        /// Stores the caller's list reference, so later changes the caller makes to that list show
        /// up here and in GetFilterSettings.
        /// </summary>
        public void UpdateFilteredTechnologies(ComponentBase Source, List<Technology> Technologies) {
            FilteredTechnologies = Technologies;
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredTechnologies));
        }
        /// <summary>
        /// Rebuilds the technology lists and menu from the allowed list. A null or empty list
        /// leaves every existing value untouched and raises no notification. The only await is on a
        /// completed task, so the whole method runs synchronously.
        /// </summary>
        public async Task PopulatePossibleTechnologies(ComponentBase Source, List<Technology> allowedTechnologies) {
            if (allowedTechnologies != null && allowedTechnologies.Count > 0) {
                PossibleTechnologies = new List<Technology>();
                FilteredTechnologies = new List<Technology>();
                // The menu starts with All checked and each real technology unchecked, which
                // matches IsAllTechnologiesSelected being set to true below.
                MenuSelectedTechnologies = new Dictionary<string, bool> {
                    {"All", true}
                };
                foreach (var technologyItem in allowedTechnologies) {
                    // An incoming All entry is skipped so that the lists hold only real
                    // technologies; the menu's own All key already stands for it.
                    if(technologyItem.Name == "All") {
                        continue;
                    }

                    // Renames two technologies in place on the incoming objects, so the caller's
                    // items carry the new names as well. The new name also becomes the menu key.
                    if(technologyItem.Name == "Wind Turbine") {
                        technologyItem.Name = "Small Wind Turbine";
                    }else if(technologyItem.Name == "Other Heat Pump") {
                        technologyItem.Name = "Other Heat Pump Types";
                    }

                    // The same object goes into both lists, so at first every possible technology
                    // is also filtered. A repeated name adds two list entries, but the dictionary
                    // indexer keeps one menu key and does not throw.
                    PossibleTechnologies.Add(technologyItem);
                    FilteredTechnologies.Add(technologyItem);
                    MenuSelectedTechnologies[technologyItem.Name] = false;
                }
                IsAllTechnologiesSelected = true;
                FilterChangeCount++;
                // Two notifications follow, first for the filtered list and then for the menu.
                NotifyStateChanged(Source, nameof(FilteredTechnologies));
                NotifyStateChanged(Source, nameof(MenuSelectedTechnologies));
            }
            await Task.CompletedTask;
        }

        public Dictionary<string, bool> MenuSelectedInstallationTypes { get; set; }
        public bool IsAllInstallationTypesSelected { get; set; }
        public List<InstallationType> FilteredInstallationTypes { get; private set; } = new List<InstallationType>();
        public List<InstallationType> PossibleInstallationTypes { get; private set; }

        public void UpdateFilteredInstallationTypes(ComponentBase Source, List<InstallationType> InstallationTypes) {
            FilteredInstallationTypes = InstallationTypes;
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredInstallationTypes));
        }

        /// <summary>
        /// Follows the technology pattern, but without a guard and without renaming. A null list
        /// throws at the foreach after the three collections have already been reset. An empty list
        /// still resets everything and notifies.
        /// </summary>
        public async Task PopulatePossibleInstallationTypes(ComponentBase Source, List<InstallationType> allowedInstallationTypes) {
            PossibleInstallationTypes = new List<InstallationType>();
            FilteredInstallationTypes = new List<InstallationType>();
            // The select-all key here is upper-case ALL, not the All used in the technology menu,
            // so callers that toggle it must use this spelling.
            MenuSelectedInstallationTypes = new Dictionary<string, bool>() {
                {"ALL",true}
            };
            foreach (var installationTypeItem in allowedInstallationTypes) {
                if (installationTypeItem.Name == "All") {
                    continue;
                }
                PossibleInstallationTypes.Add(installationTypeItem);
                FilteredInstallationTypes.Add(installationTypeItem);
                MenuSelectedInstallationTypes[installationTypeItem.Name] = false;
            }
            IsAllInstallationTypesSelected = true;
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredInstallationTypes));
            NotifyStateChanged(Source, nameof(MenuSelectedInstallationTypes));
            await Task.CompletedTask;
        }

        public bool isDefaultLocationFilterActive { get; private set; } = true;

        /// <summary>
        /// Notifies under the FilteredLocalAuthorities key, so handlers watching that key react to
        /// this flag. It does not count as a filter change.
        /// </summary>
        public void updateDefaultLocationFilterActive(ComponentBase Source, bool IsActive) {
            isDefaultLocationFilterActive = IsActive;
            NotifyStateChanged(Source, nameof(FilteredLocalAuthorities));
        }

        public List<Country> FilteredCountries { get; private set; } = new List<Country>();
        /// <summary>
        /// A fixed menu of country names, all unchecked. UK.Name can be used here because the
        /// static UK field is initialised before any instance field initialiser runs.
        /// </summary>
        public Dictionary<string, bool> MenuSelectedCountries { get; private set; } = new Dictionary<string, bool>() {
            {UK.Name,false},
            {"England", false },
            {"Isle of Man", false },
            {"Northern Ireland", false },
            {"Scotland", false },
            {"Wales", false}
        };

        public void UpdateFilteredCountries(ComponentBase Source, List<Country> Countries) {
            FilteredCountries = Countries;
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredCountries));
        }
        /// <summary>
        /// Writing a name that is not in the dictionary adds a new entry rather than failing.
        /// </summary>
        public void UpdateMenuSelectedCountries(ComponentBase Source, string Country, bool IsSelected) {
            MenuSelectedCountries[Country] = IsSelected;
            NotifyStateChanged(Source, nameof(MenuSelectedCountries));
        }

        public List<Region> FilteredRegions { get; private set; } = new List<Region>();
        /// <summary>
        /// Null until PopulatePossibleRegions runs, so calling UpdateMenuSelectedRegions before
        /// then throws NullReferenceException.
        /// </summary>
        public Dictionary<string, bool> MenuSelectedRegions { get; private set; }
        public List<Region> PossibleRegions { get; private set; }

        public void UpdateFilteredRegions(ComponentBase Source, List<Region> Regions) {
            FilteredRegions = Regions;
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredRegions));
        }
        public void UpdateMenuSelectedRegions(ComponentBase Source, string Region, bool IsSelected) {
            MenuSelectedRegions[Region] = IsSelected;
            NotifyStateChanged(Source, nameof(MenuSelectedRegions));
        }
        /// <summary>
        /// Unlike the technology and local authority versions, this leaves FilteredRegions empty
        /// instead of filling it with every region. A null list throws at the foreach.
        /// </summary>
        public async Task PopulatePossibleRegions(ComponentBase Source, List<Region> allowedRegions) {
            PossibleRegions = new List<Region>();
            FilteredRegions = new List<Region>();
            MenuSelectedRegions = new Dictionary<string, bool>();

            foreach (var region in allowedRegions) {
                PossibleRegions.Add(region);
            }

            // Replaces the empty dictionary built above with one keyed by region name. Each value
            // is true only for a region whose name equals the string FALSE, so other names start
            // unchecked. ToDictionary throws if two regions share a name or a name is null;
            // MenuSelectedRegions then stays empty and no notification is raised.
            MenuSelectedRegions = PossibleRegions.ToDictionary(x => x.Name, x => x.Name == "FALSE");
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredRegions));
            NotifyStateChanged(Source, nameof(MenuSelectedRegions));
            await Task.CompletedTask;
        }


        public List<LocalAuthority> FilteredLocalAuthorities { get; private set; } = new List<LocalAuthority>();
        /// <summary>
        /// Holds the IDs of selected local authorities rather than a name-to-bool map. It is null
        /// until PopulatePossibleLocalAuthorities sets it to an empty array.
        /// </summary>
        public IEnumerable<int> MenuSelectedLocalAuthorities { get; private set; }
        public List<LocalAuthority> PossibleLocalAuthorities { get; private set; }
        public void UpdateFilteredLocalAuthorities(ComponentBase Source, List<LocalAuthority> LocalAuthorities) {
            FilteredLocalAuthorities = LocalAuthorities;
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredLocalAuthorities));
        }
        /// <summary>
        /// Keeps the given array reference as it is.
        /// </summary>
        public void UpdateMenuSelectedLocalAuthorities(ComponentBase Source, int[] MenuSelectedLocalAuthorities) {
            this.MenuSelectedLocalAuthorities = MenuSelectedLocalAuthorities;
            NotifyStateChanged(Source, nameof(MenuSelectedLocalAuthorities));
        }

        public async Task PopulatePossibleLocalAuthorities(ComponentBase Source, List<LocalAuthority> allowedLocalAuthorities) {
            PossibleLocalAuthorities = new List<LocalAuthority>();
            FilteredLocalAuthorities = new List<LocalAuthority>();
            // Starts with no IDs selected, even though every allowed authority goes into the
            // filtered list. A null list throws at the foreach.
            MenuSelectedLocalAuthorities = new int[0];

            foreach (var la in allowedLocalAuthorities) {
                PossibleLocalAuthorities.Add(la);
                FilteredLocalAuthorities.Add(la);
            }
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(FilteredLocalAuthorities));
            NotifyStateChanged(Source, nameof(MenuSelectedLocalAuthorities));
            await Task.CompletedTask;
        }

        public int UptakeFilter { get; private set; }

        public int FilterThrottleTime { get; set; } = 1000;
        /// <summary>
        /// A static month table shared by all instances, with IDs 1 to 12. StartMonth and EndMonth
        /// are looked up from it by ID.
        /// </summary>
        public static List<MonthModel> Months = new List<MonthModel> { 
            new MonthModel { ID = 1, Name = "January" },
            new MonthModel { ID = 2, Name = "February" },
            new MonthModel { ID = 3, Name = "March" },
            new MonthModel { ID = 4, Name = "April" },
            new MonthModel { ID = 5, Name = "May" },
            new MonthModel { ID = 6, Name = "June" },
            new MonthModel { ID = 7, Name = "July" },
            new MonthModel { ID = 8, Name = "August" },
            new MonthModel { ID = 9, Name = "September" },
            new MonthModel { ID = 10, Name = "October" },
            new MonthModel { ID = 11, Name = "November" },
            new MonthModel { ID = 12, Name = "December" }
        };

        public int StartYear { get; private set; } = 2009;
        /// <summary>
        /// EndYear and EndMonth read the clock when the instance is created, so they keep that
        /// month and year until an update changes them.
        /// </summary>
        public int EndYear { get; private set; } = DateTime.Now.Year;

        public MonthModel StartMonth { get; private set; } = Months.FirstOrDefault(item => item.ID == 1); //set month tojanuary
        /// <summary>
        /// Always finds a match, because DateTime.Now.Month lies between 1 and 12.
        /// </summary>
        public MonthModel EndMonth { get; private set; } = Months.FirstOrDefault(item => item.ID == DateTime.Now.Month); //set to current month

        /// <summary>
        /// Month changes reuse the year keys FilterDateStartYear and FilterDateEndYear, so a
        /// handler for a year key also runs on the matching month change.
        /// </summary>
        public void UpdateStartMonth(ComponentBase Source, MonthModel startMonth) {
            StartMonth = startMonth;
            FilterChangeCount++;
            NotifyStateChanged(Source, "FilterDateStartYear");
        }
        public void UpdateEndMonth(ComponentBase Source, MonthModel endMonth) {
            EndMonth = endMonth;
            FilterChangeCount++;
            NotifyStateChanged(Source, "FilterDateEndYear");
        }
        public void UpdateStartYear(ComponentBase Source, int startYear) {
            StartYear = startYear;
            FilterChangeCount++;
            NotifyStateChanged(Source, "FilterDateStartYear");
        }
        public void UpdateEndYear(ComponentBase Source, int endYear) {
            EndYear = endYear;
            FilterChangeCount++;
            NotifyStateChanged(Source, "FilterDateEndYear");
        }
        /// <summary>
        /// Sets both ends of the range at once, with one count increment and one FilterDate
        /// notification instead of the four that the separate updates would give.
        /// </summary>
        public void UpdateDateFilter(ComponentBase Source, MonthModel startMonth, int startYear, MonthModel endMonth, int endYear) {
            StartMonth = startMonth;
            StartYear = startYear;
            EndMonth = endMonth;
            EndYear = endYear;
            FilterChangeCount++;
            NotifyStateChanged(Source, "FilterDate");
        }

        /// <summary>
        /// Select-all toggles change only the flag and notify. They neither touch the menu
        /// dictionary nor count as a filter change.
        /// </summary>
        public void UpdateIsAllTechnologiesSelected(ComponentBase Source, bool IsSelected) {
            IsAllTechnologiesSelected = IsSelected;
            NotifyStateChanged(Source, nameof(IsAllTechnologiesSelected));
        }

        /// <summary>
        /// Needs the menu built by PopulatePossibleTechnologies; an unknown name adds a new key.
        /// </summary>
        public void UpdateMenuSelectedTechnologies(ComponentBase Source, string Technology, bool IsSelected) {
            MenuSelectedTechnologies[Technology] = IsSelected;
            NotifyStateChanged(Source, nameof(MenuSelectedTechnologies));
        }

        public void UpdateIsAllInstallationTypesSelected(ComponentBase Source, bool IsSelected) {
            IsAllInstallationTypesSelected = IsSelected;
            NotifyStateChanged(Source, nameof(IsAllInstallationTypesSelected));
        }

        public void UpdateMenuSelectedInstallationTypes(ComponentBase Source, string InstallationType, bool IsSelected) {
            MenuSelectedInstallationTypes[InstallationType] = IsSelected;
            NotifyStateChanged(Source, nameof(MenuSelectedInstallationTypes));
        }

        /// <summary>
        /// The parameter has the same name as the property, so this. is needed to assign the
        /// property.
        /// </summary>
        public void UpdateUptakeFilter(ComponentBase Source, int UptakeFilter) {
            this.UptakeFilter = UptakeFilter;
            FilterChangeCount++;
            NotifyStateChanged(Source, nameof(UptakeFilter));
        }

        /// <summary>
        /// A single instance that every GetFilterSettings call reuses.
        /// </summary>
        private FilterSettings FilterSettings = new FilterSettings();

        /// <summary>
        /// Copies the current values into the shared FilterSettings and returns it. Every call
        /// returns the same object, so a caller holding an earlier result sees its fields change.
        /// The list fields are the live lists held here, not copies.
        /// </summary>
        public FilterSettings GetFilterSettings() {
            FilterSettings.StartYear = StartYear;
            FilterSettings.EndYear = EndYear;
            FilterSettings.StartMonth = StartMonth;
            FilterSettings.EndMonth = EndMonth;
            FilterSettings.InstallationTypes = FilteredInstallationTypes;
            FilterSettings.Technologies = FilteredTechnologies;
            FilterSettings.Countries = FilteredCountries;
            FilterSettings.Regions = FilteredRegions;
            FilterSettings.LocalAuthorities = FilteredLocalAuthorities;
            FilterSettings.UptakeFilter = UptakeFilter;
            return FilterSettings;
        }

        /// <summary>
        /// A fixed country record for the whole UK, shared by all instances; its Name supplies the
        /// first key of MenuSelectedCountries.
        /// </summary>
        public static readonly Country UK = new Country() {
            ID = 0,
            Name = "UK",
            ONSCode = "K02000001"
        };

        /// <summary>
        /// Handlers receive the component that made the change and a key string. The key is usually
        /// a nameof property name, but the date updates use their own keys: FilterDateStartYear,
        /// FilterDateEndYear and FilterDate.
        /// </summary>
        public event Action<ComponentBase, string> StateChanged;

        /// <summary>
        /// The null-conditional call makes an update with no subscribers do nothing instead of
        /// throwing. Handlers run synchronously before the update method returns.
        /// </summary>
        private void NotifyStateChanged(ComponentBase Source, string Property) {
            StateChanged?.Invoke(Source, Property);
        }

        /// <summary>
        /// Starts at 1300 by 800 until the first UpdateBrowserDimensions call. Until then the Show
        /// flags keep their own initial values instead of being worked out from this size.
        /// </summary>
        public BrowserDimension BrowserDimension { get; private set; } = new BrowserDimension() { Height = 800, Width = 1300 };
        /// <summary>
        /// Each threshold is in CSS pixels and is compared with the width in
        /// UpdateBrowserDimensions. Whether a bound is inclusive depends on the operator used
        /// there, not on the Min or Max in its name.
        /// </summary>
        private int MaxWidthForStackedLoginButtonsToShow { get; set; } = 1000;
        private int MaxWidthForMobileCreateAccountViewToShow { get; set; } = 1000;
        private int MinWidthForFilterBarToShow { get; set; } = 800;
        private int MinWidthForFullDateSliderToShow { get; set; } = 800;
        private int MaxWidthForNavBurgerMenuIconToShow { get; set; } = 1120;
        /// <summary>
        /// Several expanded and single-row layouts share the value 1300, so they all switch
        /// together when the width crosses it.
        /// </summary>
        private int MinWidthForExpandedTotalCountsComponentToShow { get; set; } = 1300;
        /// <summary>
        /// Together with the absolute minimum below, these define the stacked total counts bands of
        /// 801 to 850 and 570 and under.
        /// </summary>
        private int RangeMaxWidthForStackedNonExpandedTotalCountsComponentToShow { get; set; } = 850;
        private int RangeMinWidthForStackedNonExpandedTotalCountsComponentToShow { get; set; } = 800;
        private int AbsoluteMinWidthForStackedNonExpandedTotalCountsComponentToShow { get; set; } = 570;
        private int MinWidthForThreeInstallationRankingTablesOnSingleRowToShow { get; set; } = 1300;
        private int MinWidthForHomeGrownEnergyAreaRankingTablesOnSingleRowToShow { get; set; } = 1068;
        private int MinWidthForUptakeComponentsOnSingleRowToShow { get; set; } = 1300;
        private int MinWidthForExpandedUptakeFiltersToShow { get; set; } = 1300;
        private int MinWidthForAverageCostsTopButtonsToShow { get; set; } = 1160;
        private int MinWidthForPropertyAndOwnershipTopButtonsToShow { get; set; } = 1160;
        private int MinWidthForManufacturersTableAndTechnologyBreakdownChartOnSingleRowToShow { get; set; } = 1300;
        /// <summary>
        /// The expanded footer cut-off must stay above the mid one, or the mid band (here 1200 to
        /// 1399) would be empty.
        /// </summary>
        private int MinWidthForExpandedFooterComponentToShow { get; set; } = 1400;
        private int MinWidthForMidFooterComponentToShow { get; set; } = 1200;

        public bool ShouldFilterBarShow { get; private set; } = true;
        public bool ShouldFullDateSliderShow { get; set; } = true;
        public bool ShouldFullDateSelectorShow { get; set; } = true;
        public bool ShowNavBurgerMenuIcon { get; set; } = true;
        public bool ShowExpandedTotalCountsComponent { get; set; } = true;
        public bool ShowExpandedFooterComponent { get; set; } = true;
        public bool ShowThreeInstallationRankingTablesOnSingleRow { get; set; } = true;
        public bool ShowHomeGrownEnergyAreaRankingTablesOnSingleRow { get; set; } = true;
        public bool ShowUptakeComponentsOnSingleRow { get; set; } = true;
        public bool ShowExpandedUptakeFilters { get; set; } = true;
        public bool ShowAverageCostsTopButtons { get; set; } = true;
        public bool ShowPropertyAndOwnershipTopButtons { get; set; } = true;
        public bool ShowCommonManufacturersTableAndTechnologyBreakdownChartOnSingleRow { get; set; } = true;
        /// <summary>
        /// Eight keys, a Lower and a Higher for each of four measures, all starting false.
        /// </summary>
        public Dictionary<string, bool> SelectedUptakeFilterDictionary { get; set; } = new Dictionary<string, bool> {
            { "LowerGDHI", false },
            { "HigherGDHI", false },
            { "LowerFuelPoverty", false },
            { "HigherFuelPoverty", false },
            { "LowerOffGasGrid", false },
            { "HigherOffGasGrid", false },
            { "LowerRuralHouseholds", false },
            { "HigherRuralHouseholds", false },
        };
    }
}
