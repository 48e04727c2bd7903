/*
 * Drives a three-level location filter of countries, regions and local authorities, and keeps its
 * picks in step with a shared AppState. On start it loads the three option lists, restores earlier
 * picks from AppState and renders one child filter menu per level. Each child reports a change
 * through an instruction object. A per-level handler applies it, deselects overlapping picks at
 * the other levels, falls back to UK when nothing at all is selected, and pushes that level's list
 * back to AppState. The component also re-renders when another component raises
 * AppState.StateChanged, and unsubscribes on dispose.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BRANELOR.Dashboard.WebApp.Shared;
using BRANELOR.Dashboard.WebApp.Client.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRANELOR.Dashboard.WebApp.Client.Models;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    /// <summary>
    /// Picks at different levels are kept from overlapping. UK clears everything else. Another
    /// country drops UK and its own regions' or local authorities' picks. A region drops its local
    /// authorities, its country and UK. A local authority drops its region, its country and UK.
    /// </summary>
    public class LocationFilterMenu_v1_0_Deprecated : ComponentBase, IDisposable
    {
        /// <summary>
        /// AppState carries the shared selection, the cached local authority list and the UK
        /// country used as the fallback. The service supplies the option lists.
        /// </summary>
        [Inject] private AppState AppState { get; set; } = null!;
        [Inject] private ILocationFilterMenuService LocationFilterMenuService { get; set; } = null!;

        /// <summary>
        /// Filled once in OnInitializedAsync. While any of the three lists is empty, only the
        /// loading text renders.
        /// </summary>
        private List<Country> countries = new List<Country>();
        private List<Region> regions = new List<Region>();
        private List<LocalAuthority> localAuthorities = new List<LocalAuthority>();

        /// <summary>
        /// Keyed by upper-cased country name, such as "UK" or "ENGLAND", with true meaning checked.
        /// It starts as a copy of AppState.MenuSelectedCountries.
        /// </summary>
        private Dictionary<string, bool> SelectedCountryFilterDictionary { get; set; } = new Dictionary<string, bool>();
        /// <summary>
        /// After initialisation this holds the object returned by AppState.MenuSelectedCountries,
        /// so writes here land on that object.
        /// </summary>
        private Dictionary<string, bool> PreviouslyCheckedCountryStatesDictionary { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// Each flag records whether its level has any pick.
        /// CheckValidLocationFilterSelectionRemains reads all three to decide on the UK fallback.
        /// </summary>
        private bool countriesInFilter = false;
        private bool regionsInFilter = false;
        private bool localAuthoritiesInFilter = false;

        /// <summary>
        /// Every change builds a new array and assigns it rather than editing the old one.
        /// </summary>
        private IEnumerable<int> SelectedRegionFilterList { get; set; } = new int[] { };
        private IEnumerable<int> SelectedLocalAuthorityFilterList { get; set; } = new int[] { };

        /// <summary>
        /// Taken from AppState in OnInitializedAsync, then changed in place by the add, remove and
        /// clear methods, and passed back through the AppState update calls.
        /// </summary>
        private List<Country> CountriesToFilterBy { get; set; }
        private List<Region> RegionsToFilterBy { get; set; }
        private List<LocalAuthority> LocalAuthoritiesToFilterBy { get; set; }

        /// <summary>
        /// Kept in a field so Dispose removes the same delegate instance that OnInitialized added.
        /// </summary>
        private Action<ComponentBase, string>? stateChangedHandler;

        /// <summary>
        /// The render tree is built by hand. Each attribute name string must match a parameter name
        /// on the child component, and the sequence numbers stay fixed per position so diffing
        /// lines up between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // If a service call returns an empty list, the menu stays on this text.
            if (countries.Count == 0 || regions.Count == 0 || localAuthorities.Count == 0)
            {
                builder.AddMarkupContent(0, "<span>Loading Locations...</span>");
                return;
            }

            builder.OpenComponent<CountryFilter>(1);
            // Each callback is bound to this component, so Blazor re-renders it after the
            // handler's task completes.
            builder.AddAttribute(2, "OnSelectedCountryListChanged", EventCallback.Factory.Create<CountryListFilterChangedInstruction>(this, OnSelectedCountryListChangedHandler));
            builder.AddAttribute(3, "Countries", countries);
            builder.AddAttribute(4, "SelectedCountryFilterDictionary", SelectedCountryFilterDictionary);
            builder.AddAttribute(5, "PreviouslyCheckedCountryStatesDictionary", PreviouslyCheckedCountryStatesDictionary);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "                  \r\n    ");

            builder.OpenComponent<RegionFilterMenu>(7);
            builder.AddAttribute(8, "OnSelectedRegionListChanged", EventCallback.Factory.Create<RegionListFilterChangedInstruction>(this, OnSelectedRegionListChangedHandler));
            builder.AddAttribute(9, "Regions", regions);
            builder.AddAttribute(10, "SelectedRegionFilterList", SelectedRegionFilterList);
            // The list is passed under its IEnumerable type, the same type used for the local
            // authority menu below.
            builder.AddAttribute(11, "RegionsToFilterBy", (IEnumerable<Region>)RegionsToFilterBy);
            builder.CloseComponent();
            builder.AddMarkupContent(12, "          \r\n    ");

            builder.OpenComponent<LocalAuthorityFilterMenu>(13);
            builder.AddAttribute(14, "OnSelectedLocalAuthorityListChanged", EventCallback.Factory.Create<LocalAuthorityListFilterChangedInstruction>(this, OnSelectedLocalAuthorityListChangedHandler));
            builder.AddAttribute(15, "LocalAuthorities", localAuthorities);
            builder.AddAttribute(16, "SelectedLocalAuthorityFilterList", SelectedLocalAuthorityFilterList);
            builder.AddAttribute(17, "LocalAuthoritiesToFilterBy", (IEnumerable<LocalAuthority>)LocalAuthoritiesToFilterBy);
            builder.CloseComponent();
        }

        /// <summary>
        /// OnInitialized has already subscribed to StateChanged by the time this runs. The three
        /// lists are loaded one after another before any saved picks are restored.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            countries = await LocationFilterMenuService.GetCountries();
            regions = await LocationFilterMenuService.GetRegions();

            // A null PossibleLocalAuthorities means no component has fetched them yet. This one
            // fetches them and stores them in AppState; later instances reuse the stored list.
            if (AppState.PossibleLocalAuthorities == null)
            {
                localAuthorities = await LocationFilterMenuService.GetLocalAuthorities();
                await AppState.PopulatePossibleLocalAuthorities(this, localAuthorities);
            }
            else
            {
                localAuthorities = AppState.PossibleLocalAuthorities;
            }

            // The countries, regions and local authorities to filter by come straight from
            // AppState, so earlier picks survive the component being recreated.
            CountriesToFilterBy = AppState.FilteredCountries;
            PreviouslyCheckedCountryStatesDictionary = AppState.MenuSelectedCountries;

            RegionsToFilterBy = AppState.FilteredRegions;
            LocalAuthoritiesToFilterBy = AppState.FilteredLocalAuthorities;

            // Copied entry by entry, so this dictionary is a separate object from
            // AppState.MenuSelectedCountries.
            foreach (KeyValuePair<string, bool> pair in AppState.MenuSelectedCountries)
            {
                SelectedCountryFilterDictionary[pair.Key] = pair.Value;
            }

            // The region ID list is restored as empty and regionsInFilter is left false.
            List<int> SelectedRegionFilterListHolder = new List<int>();
            SelectedRegionFilterList = SelectedRegionFilterListHolder.ToArray();

            List<int> SelectedLocalAuthorityFilterListHolder = new List<int>();

            // Local authority IDs are copied from AppState so the child menu shows the saved
            // checks.
            foreach (int selectedLocalAuthority in AppState.MenuSelectedLocalAuthorities)
            {
                SelectedLocalAuthorityFilterListHolder.Add(selectedLocalAuthority);
            }
            SelectedLocalAuthorityFilterList = SelectedLocalAuthorityFilterListHolder.ToArray();

            // The flags follow the restored picks, so the UK fallback sees what is still selected.
            countriesInFilter = SelectedCountryFilterDictionary.ContainsValue(true);
            localAuthoritiesInFilter = SelectedLocalAuthorityFilterList.Any();
        }

        /// <summary>
        /// Runs after every handler. When all three flags are false it selects UK. Example:
        /// removing the only selected region leaves all flags false, so UK is checked and added to
        /// CountriesToFilterBy.
        /// </summary>
        private async Task CheckValidLocationFilterSelectionRemains()
        {
            if (!countriesInFilter && !regionsInFilter && !localAuthoritiesInFilter)
            {
                // The "UK" key is set in the local dictionary, in the AppState menu state and in
                // the previously-checked dictionary, so all three agree.
                SelectedCountryFilterDictionary["UK"] = true;
                AppState.UpdateMenuSelectedCountries(this, "UK", true);
                PreviouslyCheckedCountryStatesDictionary["UK"] = true;

                // AppState.UK is added here without a duplicate check. The all-false guard above
                // means countriesInFilter was false when this runs.
                CountriesToFilterBy.Add(AppState.UK);
                countriesInFilter = true;

                AppState.UpdateFilteredCountries(this, CountriesToFilterBy);
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Only the first true flag is acted on, in the order add, remove, clear. An instruction
        /// with no flag set still runs the fallback check and the AppState push.
        /// </summary>
        protected async Task OnSelectedCountryListChangedHandler(CountryListFilterChangedInstruction instruction)
        {
            if (instruction.AddCountry)
            {
                await AddCountrySelectionToFilterMenu(instruction.Country!);
            }

            else if (instruction.RemoveCountry)
            {
                await RemoveCountrySelectionFromFilterMenu(instruction.Country!);
            }

            else if (instruction.ClearAllCountries)
            {
                await ClearCountrySelectionFromFilterMenu();
            }

            await CheckValidLocationFilterSelectionRemains();
            // Only the country list is pushed here. Changes made at other levels reach AppState
            // only through the menu-state calls inside the helper methods.
            AppState.UpdateFilteredCountries(this, CountriesToFilterBy);
        }

        /// <summary>
        /// Names are compared upper-cased, so "uk" and "UK" both take the UK branch.
        /// </summary>
        private async Task AddCountrySelectionToFilterMenu(Country countryToAdd)
        {
            // Choosing UK unchecks every country first. Choosing any other country removes UK
            // alone.
            if(countryToAdd.Name.ToUpper() == "UK")
            {
                await ClearCountrySelectionFromFilterMenu();
            }

            else
            {
                await RemoveCountrySelectionFromFilterMenu(AppState.UK);
            }

            // Matched by ID, so adding a country that is already selected leaves the list
            // unchanged.
            if (CountriesToFilterBy.Where(c => c.ID == countryToAdd.ID).Any() == false)
            {
                CountriesToFilterBy.Add(countryToAdd);
            }

            SelectedCountryFilterDictionary[countryToAdd.Name.ToUpper()] = true;

            AppState.UpdateMenuSelectedCountries(this, countryToAdd.Name.ToUpper(), true);
            PreviouslyCheckedCountryStatesDictionary[countryToAdd.Name.ToUpper()] = true;
            countriesInFilter = true;

            // The third step deselects lower-level picks that overlap the new country.
            if(countryToAdd.Name.ToUpper() == "UK")
            {
                await ClearRegionSelectionFromFilterMenu();
                await ClearLocalAuthoritySelectionFromFilterMenu();
            }

            else if(countryToAdd.Name.ToUpper() == "ENGLAND")
            {
                // For England every region pick is cleared, not just England's regions. Local
                // authorities are then matched on CountryID.
                await ClearRegionSelectionFromFilterMenu();

                // ToList takes a snapshot, because each removal changes LocalAuthoritiesToFilterBy
                // and changing a List while enumerating it would throw.
                List<LocalAuthority> localAuthoritiesToRemove = LocalAuthoritiesToFilterBy.Where(l => l.CountryID == countryToAdd.ID).ToList();
                foreach (LocalAuthority localauthority in localAuthoritiesToRemove)
                {
                    await RemoveLocalAuthoritySelectionFromFilterMenu(localauthority);
                }
            }

            else
            {
                // For a country other than UK or England, only the first region whose CountryID
                // matches is used, and just the local authorities in that one region are
                // deselected; a country with no region deselects none.
                int? countryRegionID = regions.Where(r => r.CountryID == countryToAdd.ID).FirstOrDefault()?.ID;

                // ID pairs are snapshotted first so the loop below can remove from
                // LocalAuthoritiesToFilterBy safely.
                List<(int localAuthorityID, int regionID)> filteredLocalAuthorityIDs = LocalAuthoritiesToFilterBy.Select(l => 
                    (l.ID, l.RegionID)).ToList();

                foreach(var filteredLocalAuthorityTuple in filteredLocalAuthorityIDs)
                {
                    if(filteredLocalAuthorityTuple.regionID == countryRegionID)
                    {
                        // The object is looked up again by ID from the live list and removed
                        // through the shared helper, which also updates the ID array and AppState.
                        await RemoveLocalAuthoritySelectionFromFilterMenu(LocalAuthoritiesToFilterBy.SingleOrDefault(l => l.ID == filteredLocalAuthorityTuple.localAuthorityID));
                    }
                }
            }
        }
        /// <summary>
        /// A null country, for example a SingleOrDefault that found nothing, changes nothing. A
        /// country that is not in the list still recomputes countriesInFilter from what remains.
        /// </summary>
        private async Task RemoveCountrySelectionFromFilterMenu(Country countryToRemove)
        {
            if (countryToRemove != null)
            {
                if(CountriesToFilterBy.Where(c => c.ID == countryToRemove.ID).Any() == true)
                {
                    // The Any check above guarantees a match, so c is non-null whenever Remove
                    // runs.
                    var c = CountriesToFilterBy.SingleOrDefault(c => c.ID == countryToRemove.ID);

                    CountriesToFilterBy.Remove(c);

                    SelectedCountryFilterDictionary[countryToRemove.Name.ToUpper()] = false;

                    AppState.UpdateMenuSelectedCountries(this, countryToRemove.Name.ToUpper(), false);
                    PreviouslyCheckedCountryStatesDictionary[countryToRemove.Name.ToUpper()] = false;
                }

                // The flag is recomputed from the list, not simply cleared. Removing UK while
                // Scotland is still selected leaves it true.
                if (CountriesToFilterBy.Count > 0)
                {
                    countriesInFilter = true;
                }
                else
                {
                    countriesInFilter = false;
                }
            }

            await Task.CompletedTask;
        }
        /// <summary>
        /// Every known key is set to false, the filter list is emptied and countriesInFilter is
        /// cleared, but the AppState menu entries are left as they are. Callers that go on to pick
        /// a country or remove UK set the flag again.
        /// </summary>
        private async Task ClearCountrySelectionFromFilterMenu()
        {
            // Keys are copied with ToList, so the loop writes to the dictionary while iterating a
            // separate copy. Keys present only in the previously-checked dictionary are left as
            // they are.
            foreach(string countryName in SelectedCountryFilterDictionary.Keys.ToList())
            {
                SelectedCountryFilterDictionary[countryName] = false;
                PreviouslyCheckedCountryStatesDictionary[countryName] = false;
            }

            CountriesToFilterBy.Clear();
            countriesInFilter = false;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Dispatch order is add, remove, clear, add-all. The last two are mutually exclusive with
        /// the first two only through this else-if chain.
        /// </summary>
        protected async Task OnSelectedRegionListChangedHandler(RegionListFilterChangedInstruction instruction)
        {
            if (instruction.AddRegion)
            {
                await AddRegionSelectionToFilterMenu(instruction.Region!);
            }

            else if (instruction.RemoveRegion)
            {
                await RemoveRegionSelectionFromFilterMenu(instruction.Region!);              
            }

            else if(instruction.ClearAllRegions)
            {
                await ClearRegionSelectionFromFilterMenu();
            }

            else if(instruction.AddAllRegions)
            {
                await AddAllRegionSelectionToFilterMenu();
            }

            await CheckValidLocationFilterSelectionRemains();
            AppState.UpdateFilteredRegions(this, RegionsToFilterBy);
        }

        /// <summary>
        /// After selecting every region, it deselects any local authority inside those regions, any
        /// selected country that owns a region, and UK.
        /// </summary>
        private async Task AddAllRegionSelectionToFilterMenu()
        {
            // All regions replace whatever was already in the list and in the selected IDs, so
            // none is held twice.
            RegionsToFilterBy.Clear();
            RegionsToFilterBy.AddRange(regions);

            List<int> SelectedRegionFilterListHolder = new List<int>();
            SelectedRegionFilterListHolder.AddRange(regions.Select(s => s.ID).ToList());

            SelectedRegionFilterList = SelectedRegionFilterListHolder.ToArray();
            regionsInFilter = true;

            foreach(int regionID in SelectedRegionFilterListHolder)
            {
                // Distinct here uses the type's default equality, not LocalAuthorityIDComparer.
                List<LocalAuthority> localAuthorityToRemove = LocalAuthoritiesToFilterBy.Where(l => l.RegionID == regionID).Distinct().ToList();

                foreach (LocalAuthority localAuthority in localAuthorityToRemove)
                {
                    await RemoveLocalAuthoritySelectionFromFilterMenu(localAuthority);
                }
            }

            // Every country owning at least one region is visited. SingleOrDefault yields null for
            // unselected ones, which RemoveCountrySelectionFromFilterMenu ignores.
            List<int> countryIDSToAddTo = regions.Select(s => s.CountryID).Distinct().ToList();

            foreach (int countryID in countryIDSToAddTo)
            {
                Country countryToRemove = CountriesToFilterBy.SingleOrDefault(c => c.ID == countryID);
                await RemoveCountrySelectionFromFilterMenu(countryToRemove);
            }

            // UK is removed separately, since it may not own any region.
            if (CountriesToFilterBy.Where(c => c.ID == AppState.UK.ID).Any() == true)
            {
                await RemoveCountrySelectionFromFilterMenu(AppState.UK);
            }
        }

        /// <summary>
        /// The region is appended without a duplicate check, and its ID goes into a fresh array.
        /// </summary>
        private async Task AddRegionSelectionToFilterMenu(Region regionToAdd)
        {
            RegionsToFilterBy.Add(regionToAdd);

            List<int> SelectedRegionFilterListHolder = SelectedRegionFilterList.ToList();
            SelectedRegionFilterListHolder.Add(regionToAdd.ID);
            SelectedRegionFilterList = SelectedRegionFilterListHolder.ToArray();
            regionsInFilter = true;

            if(LocalAuthoritiesToFilterBy.Count > 0)
            {
                // Local authorities in the new region are deselected, so a region and its children
                // are never both picked.
                List<LocalAuthority> localAuthorityToRemove = LocalAuthoritiesToFilterBy.Where(l => l.RegionID == regionToAdd.ID).ToList();

                foreach(LocalAuthority localAuthority in localAuthorityToRemove)
                 {
                    await RemoveLocalAuthoritySelectionFromFilterMenu(localAuthority);
                }
            }

            // The region's parent country and UK are then deselected, leaving the region as the
            // narrower choice.
            int countryIDToAddTo = regionToAdd.CountryID;

            if(CountriesToFilterBy.Where(c => c.ID == countryIDToAddTo).Any() == true)
            {
                Country countryToRemove = CountriesToFilterBy.SingleOrDefault(c => c.ID == countryIDToAddTo);
                await RemoveCountrySelectionFromFilterMenu(countryToRemove);
            }

            if (CountriesToFilterBy.Where(c => c.ID == AppState.UK.ID).Any() == true)
            {
                await RemoveCountrySelectionFromFilterMenu(AppState.UK);
            }
        }

        /// <summary>
        /// A null region, as when AddLocalAuthoritySelectionToFilterMenu finds no selected parent
        /// region, changes nothing.
        /// </summary>
        private async Task RemoveRegionSelectionFromFilterMenu(Region regionToRemove)
        {
            if (regionToRemove != null)
            {
                if(RegionsToFilterBy.Where(r => r.ID == regionToRemove.ID).Any() == true)
                {
                    var r = RegionsToFilterBy.SingleOrDefault(r => r.ID == regionToRemove.ID);

                    RegionsToFilterBy.Remove(r);

                    List<int> SelectedRegionFilterListHolder = new List<int>(SelectedRegionFilterList);
                    // List.Remove takes out only the first matching ID.
                    SelectedRegionFilterListHolder.Remove(regionToRemove.ID);
                    SelectedRegionFilterList = SelectedRegionFilterListHolder.ToArray();
                }

                // The flag follows whatever regions remain. Removing one of two selected regions
                // keeps it true.
                if(RegionsToFilterBy.Count > 0)
                {
                    regionsInFilter = true;
                }

                else
                {
                    regionsInFilter = false;
                }
            }

            await Task.CompletedTask;
        }
        /// <summary>
        /// Clears only local state. Unlike the local authority clear below, nothing is sent to
        /// AppState here.
        /// </summary>
        private async Task ClearRegionSelectionFromFilterMenu()
        {
            SelectedRegionFilterList = new int[] { };
            RegionsToFilterBy.Clear();
            regionsInFilter = false;

            await Task.CompletedTask;
        }


        /// <summary>
        /// Same pattern as the other handlers: dispatch on the first true flag, run the fallback
        /// check, then push LocalAuthoritiesToFilterBy to AppState.
        /// </summary>
        protected async Task OnSelectedLocalAuthorityListChangedHandler(LocalAuthorityListFilterChangedInstruction instruction)
        {
            if (instruction.AddLocalAuthority)
            {
                await AddLocalAuthoritySelectionToFilterMenu(instruction.LocalAuthority!);
            }

            else if (instruction.RemoveLocalAuthority)
            {
                await RemoveLocalAuthoritySelectionFromFilterMenu(instruction.LocalAuthority!);
            }

            else if(instruction.ClearAllLocalAuthority)
            {
                await ClearLocalAuthoritySelectionFromFilterMenu();
            }

            else if(instruction.AddAllLocalAuthority)
            {
                await AddAllLocalAuthoritySelectionFromFilterMenu();
            }

            await CheckValidLocationFilterSelectionRemains();
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);
        }

        private async Task AddAllLocalAuthoritySelectionFromFilterMenu()
        {
            // All local authorities replace the current picks, and the full ID array is also
            // pushed to AppState.
            LocalAuthoritiesToFilterBy.Clear();
            LocalAuthoritiesToFilterBy.AddRange(localAuthorities);

            List<int> SelectedLocalAuthorityFilterListHolder = new List<int>();
            SelectedLocalAuthorityFilterListHolder.AddRange(localAuthorities.Select(s => s.ID).ToList());

            var localAuthorityFilterArray = SelectedLocalAuthorityFilterListHolder.ToArray();
            SelectedLocalAuthorityFilterList = localAuthorityFilterArray;

            // The same array instance is stored locally and given to AppState.
            AppState.UpdateMenuSelectedLocalAuthorities(this, localAuthorityFilterArray);

            localAuthoritiesInFilter = true;

            // Regions and countries are cleared so that only local authorities remain selected.
            await ClearRegionSelectionFromFilterMenu();
            await ClearCountrySelectionFromFilterMenu();
            await RemoveCountrySelectionFromFilterMenu(AppState.UK);
        }

        /// <summary>
        /// Appends the local authority and its ID, mirrors the IDs to AppState, then deselects its
        /// region, its country and UK.
        /// </summary>
        private async Task AddLocalAuthoritySelectionToFilterMenu(LocalAuthority localAuthorityToAdd)
        {
            LocalAuthoritiesToFilterBy.Add(localAuthorityToAdd);

            List<int> SelectedLocalAuthorityFilterListHolder = SelectedLocalAuthorityFilterList.ToList();
            SelectedLocalAuthorityFilterListHolder.Add(localAuthorityToAdd.ID);
            var localAuthorityFilterArray = SelectedLocalAuthorityFilterListHolder.ToArray();
            SelectedLocalAuthorityFilterList = localAuthorityFilterArray;

            AppState.UpdateMenuSelectedLocalAuthorities(this, localAuthorityFilterArray);

            localAuthoritiesInFilter = true;

            // SingleOrDefault returns null when the parent region is not selected, and the removal
            // helper then does nothing.
            var regionToRemove = RegionsToFilterBy.SingleOrDefault(r => r.ID == localAuthorityToAdd.RegionID);
            await RemoveRegionSelectionFromFilterMenu(regionToRemove);

            // Matched on the local authority's own CountryID, not on its region's country.
            var countryToRemove = CountriesToFilterBy.SingleOrDefault(c => c.ID == localAuthorityToAdd.CountryID);
            await RemoveCountrySelectionFromFilterMenu(countryToRemove);
            await RemoveCountrySelectionFromFilterMenu(AppState.UK);
        }

        /// <summary>
        /// The ID array is rebuilt and sent to AppState even when the object was not in
        /// LocalAuthoritiesToFilterBy, so a stray ID is still dropped.
        /// </summary>
        private async Task RemoveLocalAuthoritySelectionFromFilterMenu(LocalAuthority localAuthorityToRemove)
        {
            if (localAuthorityToRemove != null)
            {
                if(LocalAuthoritiesToFilterBy.Where(l => l.ID == localAuthorityToRemove.ID).Any() == true)
                {
                    // Single is safe here because the Any check just confirmed a match.
                    var l = LocalAuthoritiesToFilterBy.Single(l => l.ID == localAuthorityToRemove.ID);
                    LocalAuthoritiesToFilterBy.Remove(l);
                }

                List<int> SelectedLocalAuthorityFilterListHolder = new List<int>(SelectedLocalAuthorityFilterList);

                SelectedLocalAuthorityFilterListHolder.Remove(localAuthorityToRemove.ID);
                var localAuthorityFilterArray = SelectedLocalAuthorityFilterListHolder.ToArray();
                SelectedLocalAuthorityFilterList = localAuthorityFilterArray;

                // Every removal pushes the full remaining ID array to
                // AppState.MenuSelectedLocalAuthorities.
                AppState.UpdateMenuSelectedLocalAuthorities(this, localAuthorityFilterArray);

                // Example: with two local authorities selected, removing one leaves a count of 1,
                // so the flag stays true.
                if(LocalAuthoritiesToFilterBy.Count > 0)
                {
                    localAuthoritiesInFilter = true;
                }

                else
                {
                    localAuthoritiesInFilter = false;
                }
            }

            await Task.CompletedTask;
        }
        /// <summary>
        /// Besides clearing the local state, this sends an empty ID array to AppState.
        /// </summary>
        private async Task ClearLocalAuthoritySelectionFromFilterMenu()
        {
            SelectedLocalAuthorityFilterList = new int[] { };
            AppState.UpdateMenuSelectedLocalAuthorities(this, new int[] { });
            LocalAuthoritiesToFilterBy.Clear();
            localAuthoritiesInFilter = false;

            await Task.CompletedTask;
        }
        /// <summary>
        /// Events raised by this component are skipped, since it has already re-rendered for its
        /// own changes. InvokeAsync moves the re-render onto the component's dispatcher, whichever
        /// thread raised the event.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// Runs before OnInitializedAsync, so changes raised by other components during loading are
        /// seen.
        /// </summary>
        protected override void OnInitialized()
        {
            // The lambda is stored so that the identical delegate can be unsubscribed in Dispose.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }
        /// <summary>
        /// Without this, AppState would keep a reference to the disposed component and keep calling
        /// it.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (stateChangedHandler != null)
            {
                AppState.StateChanged -= stateChangedHandler;
            }
        }
        /// <summary>
        /// Treats two local authorities as equal when their IDs match, whatever their other fields.
        /// </summary>
        public class LocalAuthorityIDComparer : IEqualityComparer<LocalAuthority>
        {
            /// <summary>
            /// A null item hashes to 0. Otherwise the hash is the ID's hash, which fits Equals
            /// below.
            /// </summary>
            public int GetHashCode(LocalAuthority localAuthority)
            {
                if (localAuthority == null)
                {
                    return 0;
                }
                return localAuthority.ID.GetHashCode();
            }

            /// <summary>
            /// The same reference, including two nulls, is equal. A single null is unequal.
            /// Otherwise only ID is compared.
            /// </summary>
            public bool Equals(LocalAuthority x1, LocalAuthority x2)
            {
                if (ReferenceEquals(x1, x2))
                {
                    return true;
                }
                if (ReferenceEquals(x1, null) || ReferenceEquals(x2, null))
                {
                    return false;
                }
                return x1.ID == x2.ID;
            }
        }
    }
}
