/*
 * Renders a location filter menu with three levels: country checkboxes, region checkboxes and a
 * multi-select dropdown of local authorities. On start it loads the country, region and local
 * authority lists, reusing AppState's cached regions and authorities when present, and builds the
 * options in that order because each level reads the checked options of the level above. Every
 * user change updates the country, region and local authority filter lists and pushes them, plus
 * the per-option checked states, to AppState. Each change then runs CheckValidOptionsSelected and
 * CheckIfAnyLocationFiltersAreActive, which recompute visibility and rebuild the lower option
 * lists. AppState.StateChanged is subscribed in OnInitialized and removed in Dispose.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Radzen;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    /// <summary>
    /// The nested IDComparer and every handler below share the same mutable fields, so the order in
    /// which a handler updates options, filter lists and AppState matters.
    /// </summary>
    public class LocationFilterMenu : ComponentBase, IDisposable
    {
        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private ILocationFilterMenuService LocationFilterMenuService { get; set; }

        /// <summary>
        /// Full lookup lists. They stay empty until OnInitializedAsync fills them, and rendering
        /// shows only the loading text while any of the three is empty.
        /// </summary>
        List<Country> countries = new List<Country>();
        List<Region> regions = new List<Region>();
        List<LocalAuthority> localAuthorities = new List<LocalAuthority>();

        /// <summary>
        /// Active filter sets. Handlers add to and remove from them, then send them to AppState
        /// through its Update methods.
        /// </summary>
        private List<Country> CountriesToFilterBy { get; set; }
        private List<Region> RegionsToFilterBy { get; set; }
        private List<LocalAuthority> LocalAuthoritiesToFilterBy { get; set; }

        /// <summary>
        /// Checkbox models for the two checkbox groups. Their Checked flags are what the handlers
        /// read to decide which countries and regions are ticked, not the string arrays passed to
        /// the change callbacks.
        /// </summary>
        private CheckboxOption[] countryOptions;
        private CheckboxOption[] regionOptions;
        /// <summary>
        /// Local authorities currently offered in the dropdown, rebuilt by
        /// PopulateLocalAuthorityCheckboxOptions from the checked countries and regions.
        /// </summary>
        private List<LocalAuthority> localAuthorityOptions;
        /// <summary>
        /// Visibility flags that CheckIfAnyLocationFiltersAreActive resets and recomputes after
        /// every change.
        /// </summary>
        private bool showClearLocationFilterButton;
        private bool showRegions;
        private bool showLocalAuthorities;

        private bool noFiltersUsed = true;

        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate instance it added; a new lambda
        /// there would not match and would leave the handler subscribed.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;
        
        /// <summary>
        /// IDs bound two-way to the dropdown's value. It is refreshed from AppState's stored
        /// selection and reset to an empty array whenever a country or region is ticked.
        /// </summary>
        public IEnumerable<int> SelectedLocalAuthorityFilterList { get; set; }

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers. Each call keeps its number across
        /// renders so Blazor's diff can match the conditional blocks when they appear and
        /// disappear.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {

            //Wait for the possible values to be populated
            if (countries.Count == 0 || regions.Count == 0 || localAuthorities.Count == 0)
            {
                builder.AddMarkupContent(0, "<span>Loading Locations...</span>");
                return;
            }

            // The clear button shows only when some country or region is checked or the dropdown
            // has a selection, as computed in CheckIfAnyLocationFiltersAreActive.
            if (showClearLocationFilterButton)
            {
                builder.OpenComponent<Button>(1);
                builder.AddAttribute(2, "Class", "clear-location-filter-button");
                builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearLocationFilterButtonClicked));
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(5, "Clear Location Filters");
                }
                ));
                builder.CloseComponent();
            }


            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "country-location-filter-group");
            builder.AddMarkupContent(8, "<p>Nation</p>\r\n        <br>\r\n        ");
            builder.OpenElement(9, "div");
            builder.OpenComponent<CheckboxGroup>(10);
            // The cast selects the CheckboxOption[] case of the union type that the Options
            // parameter takes.
            builder.AddAttribute(11, "Options", (OneOf.OneOf<CheckboxOption[], string[]>)countryOptions);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string[]>(this, OnCountrySelectionChanged));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Regions appear only after a country with ID 1 or 6 is checked, since these are the
            // only countries whose regions are kept at load time.
            if (showRegions)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "region-location-filter-group");
                builder.AddMarkupContent(15, "<p>Region</p>\r\n            <br>\r\n            ");
                builder.OpenElement(16, "div");
                builder.OpenComponent<CheckboxGroup>(17);
                builder.AddAttribute(18, "Options", (OneOf.OneOf<CheckboxOption[], string[]>)regionOptions);
                builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string[]>(this, OnRegionSelectionChanged));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The dropdown binds Name as the visible text and ID as the value, so its selection is
            // a sequence of local authority IDs.
            if (showLocalAuthorities)
            {
                builder.OpenComponent<MenuItem>(20);
                builder.AddAttribute(21, "Key", "16");
                builder.AddAttribute(22, "Style", "height:100px; padding-left:0px");
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(menuItemBuilder =>
                {
                    menuItemBuilder.OpenElement(24, "div");
                    menuItemBuilder.AddAttribute(25, "class", "filter-menu-dropdown-wrapper");
                    menuItemBuilder.AddMarkupContent(26, "<p>Local Authority</p>\r\n                ");
                    menuItemBuilder.OpenComponent<Radzen.Blazor.RadzenDropDown<IEnumerable<int>>>(27);
                    menuItemBuilder.AddAttribute(28, "AllowClear", true);
                    menuItemBuilder.AddAttribute(29, "AllowFiltering", true);
                    menuItemBuilder.AddAttribute(30, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
                    menuItemBuilder.AddAttribute(31, "Multiple", true);
                    menuItemBuilder.AddAttribute(32, "Placeholder", "Select Local Authority...");
                    menuItemBuilder.AddAttribute(33, "Data", localAuthorityOptions);
                    menuItemBuilder.AddAttribute(34, "TextProperty", "Name");
                    menuItemBuilder.AddAttribute(35, "ValueProperty", "ID");
                    // Change hands over the raw selection as an object; the handler casts it to
                    // IEnumerable<int> or treats null as a cleared dropdown.
                    menuItemBuilder.AddAttribute(36, "Change", EventCallback.Factory.Create<object>(this, async (object args) =>
                    {
                        await OnLocalAuthoritySelectionChanged(args, "Local Authority Filter Selector");
                    }));
                    menuItemBuilder.AddAttribute(37, "SelectAllText", "Select all local authorities listed");
                    menuItemBuilder.AddAttribute(38, "Style", "width:100%; word-break: break-word;");
                    menuItemBuilder.AddAttribute(39, "MaxSelectedLabels", 2);
                    menuItemBuilder.AddAttribute(40, "SelectedItemsText", "Local Authorities Selected");
                    // Value, ValueChanged and ValueExpression together form the two-way binding
                    // that keeps SelectedLocalAuthorityFilterList in step with the dropdown.
                    menuItemBuilder.AddAttribute(41, "Value", SelectedLocalAuthorityFilterList);
                    menuItemBuilder.AddAttribute(42, "ValueChanged", EventCallback.Factory.CreateInferred<IEnumerable<int>>(this, value => SelectedLocalAuthorityFilterList = value, SelectedLocalAuthorityFilterList));
                    menuItemBuilder.AddAttribute(43, "ValueExpression", (System.Linq.Expressions.Expression<Func<IEnumerable<int>>>)(() => SelectedLocalAuthorityFilterList));
                    menuItemBuilder.CloseComponent();
                    menuItemBuilder.CloseElement();
                }
                ));
                builder.CloseComponent();

            }
        }


        /// <summary>
        /// Recomputes the three visibility flags from scratch and then rebuilds the option lists
        /// for the levels that will be shown. Every handler calls it last, after the filter lists
        /// have been updated.
        /// </summary>
        private void CheckIfAnyLocationFiltersAreActive()
        {
            showClearLocationFilterButton = false;
            showRegions = false;
            showLocalAuthorities = false;

            // Example: ticking only the country with ID 6 sets the button, region and local
            // authority flags. Ticking only a country with any other ID sets just the button and
            // local authority flags.
            for (int i = 0; i < countryOptions.Count(); i++)
            {
                if (countryOptions[i].Checked)
                {
                    showClearLocationFilterButton = true;
                    // The checked option is matched back to its country by name, because the
                    // option value is the country name rather than its ID.
                    if (
                        countries
                        .Where(w => w.Name == countryOptions[i].Value)
                        .FirstOrDefault().ID == 1
                        ||
                        countries
                        .Where(w => w.Name == countryOptions[i].Value)
                        .FirstOrDefault().ID == 6
                    )
                    {
                        showRegions = true;
                        showLocalAuthorities = true;
                    }
                    else
                    {
                        showLocalAuthorities = true;
                    }
                }
            }
            // Any checked region shows the dropdown, even when no country is checked.
            for (int i = 0; i < regionOptions.Count(); i++)
            {
                if (regionOptions[i].Checked)
                {
                    showClearLocationFilterButton = true;
                    showLocalAuthorities = true;
                }
            }

            // A dropdown selection on its own only brings back the clear button; it does not
            // reveal the region or dropdown sections.
            if (SelectedLocalAuthorityFilterList.Count() > 0)
            {
                showClearLocationFilterButton = true;
            }

            // Rebuilding the region options resets them to checked and then re-applies AppState's
            // stored states, so regions with no stored entry come back ticked.
            if (showRegions)
            {
                PopulateRegionCheckboxOptions();
            }
            if (showLocalAuthorities)
            {
                PopulateLocalAuthorityCheckboxOptions();
            }

        }



        /// <summary>
        /// Makes sure some location filter is always active. With no local authority filter, it
        /// re-applies the region filters if any region is checked, otherwise the country filters if
        /// any country is checked. When none of the three holds, it falls back to filtering by
        /// every local authority. A non-empty local authority filter is left as it is.
        /// </summary>
        private async Task CheckValidOptionsSelected()
        {
            //Check if data is valid - if NO filters which both the default County and Region are included - Update Local Authority list

                bool validDataPresent = false;

                // The region check comes before the country check, so checked regions take
                // precedence over checked countries.
                if (LocalAuthoritiesToFilterBy.Count() <= 0)
                {
                    if (regionOptions
                    .Where(r => r.Checked)
                    .Any())
                    {
                        await UpdateRegionFilters();
                        validDataPresent = true;
                    }
                    else if (countryOptions
                        .Where(c => c.Checked)
                        .Any())
                    {
                        // Regions are hidden in this branch because no region is checked.
                        showRegions = false;

                        await UpdateCountryFilters();
                        validDataPresent = true;
                    }
            }
                else
                {
                    validDataPresent = true;
                }

                //Handle - nothing selected at all - if no filters are present
                if (!validDataPresent)
                {
                    //Not one Local Authorities Selected
                    await SetDefaultLocationFilters();
                }
 

            await Task.CompletedTask;
        }

        /// <summary>
        /// Reached only when the local authority filter is empty, so after the loop it holds every
        /// known local authority exactly once. It also flags the default filter as active in
        /// AppState.
        /// </summary>
        private async Task SetDefaultLocationFilters()
        {
            foreach (var la in localAuthorities)
            {
                LocalAuthoritiesToFilterBy.Add(la);
            }
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);
            AppState.updateDefaultLocationFilterActive(this, true);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Compares local authorities by ID only, so the Except calls below match items by ID
        /// rather than by instance.
        /// </summary>
        public class IDComparer : IEqualityComparer<LocalAuthority>
        {
            /// <summary>
            /// Hashes by ID so it agrees with Equals. Null hashes to 0.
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
            /// Two nulls are equal through the reference check, and a null never equals a non-null
            /// value.
            /// </summary>
            public bool Equals(LocalAuthority x1, LocalAuthority x2)
            {
                if (ReferenceEquals(x1, x2))
                {
                    return true;
                }
                if (x1 is null || x2 is null)
                {
                    return false;
                }
                return x1.ID == x2.ID;
            }
        }


        /// <summary>
        /// Creates one option per country, with the name as both label and value, all checked by
        /// default. Stored states from AppState are then laid over them, so only countries with a
        /// stored false start unticked.
        /// </summary>
        private void PopulateCountryCheckboxOptions()
        {
            var checkboxOptionValues = new List<CheckboxOption>();
            foreach(Country c in countries)
            {
                checkboxOptionValues.Add(new CheckboxOption
                {
                    Label = c.Name,
                    Value = c.Name,
                    Checked = true
                });
            }

            countryOptions = checkboxOptionValues.ToArray();

            UpdateCountryCheckboxValues();
        }

        /// <summary>
        /// Offers only the regions whose country is currently checked. It needs countryOptions to
        /// be built first.
        /// </summary>
        private void PopulateRegionCheckboxOptions()
        {
            var checkboxOptionValues = new List<CheckboxOption>();

            // Checked country names are turned back into IDs, because regions refer to their
            // country by ID.
            var countryMenuSelection = countryOptions
                .Where(o => o.Checked)
                .Select(
                s => s.Value)
                .ToList();

            var countryIDs = countries
                .Where(c => countryMenuSelection.Contains(c.Name))
                .Select(t => t.ID)
                .ToList();


            foreach (Region r in regions)
            {
                if(countryIDs.Contains(r.CountryID))
                {
                    checkboxOptionValues.Add(new CheckboxOption
                    {
                        Label = r.Name,
                        Value = r.Name,
                        Checked = true
                    });
                }
            }

            regionOptions = checkboxOptionValues.ToArray();

            UpdateRegionCheckboxValues();
        }

        /// <summary>
        /// Offers every local authority in a checked region. A checked country adds all of its
        /// authorities only when no region is checked. When some region is checked, only countries
        /// other than 1 and 6 add all theirs. Example: country 6 and country 3 checked with region
        /// R of country 6 ticked gives R's authorities plus all of country 3's, but not the rest of
        /// country 6.
        /// </summary>
        private void PopulateLocalAuthorityCheckboxOptions()
        {
            var offeredLocalAuthorities = new List<LocalAuthority>();

            var countryMenuSelection = countryOptions
                .Where(o => o.Checked)
                .Select(
                s => s.Value)
                .ToList();

            var countryIDs = countries
                .Where(c => countryMenuSelection.Contains(c.Name))
                .Select(t => t.ID)
                .ToList();

            var regionMenuSelection = regionOptions
                .Where(w => w.Checked)
                .Select(v => v.Value)
                .ToList();

            var regionIDs = regions
                .Where(r => regionMenuSelection.Contains(r.Name))
                .Select(t => t.ID)
                .ToList();

            foreach (LocalAuthority l in localAuthorities)
            {
                if (regionIDs.Contains(l.RegionID))
                {
                    offeredLocalAuthorities.Add(l);
                }
                if (countryIDs.Contains(l.CountryID))
                {
                    // With regions selected, the countries with ID 1 and 6 contribute only through
                    // their checked regions.
                    if (regionIDs.Count() > 0)
                    {
                        if (l.CountryID != 1 && l.CountryID != 6)
                        {
                            offeredLocalAuthorities.Add(l);
                        }
                    }
                    else
                    {
                        offeredLocalAuthorities.Add(l);
                    }
                }
            }

            localAuthorityOptions = offeredLocalAuthorities;

            // After rebuilding the offered list, it also reloads the selected IDs from AppState so
            // the dropdown keeps the stored selection.
            UpdateLocalAuthorityCheckboxValues();
        }

        /// <summary>
        /// For each stored country name, sets the matching option's Checked to the stored value.
        /// Stored names with no matching option are ignored.
        /// </summary>
        private void UpdateCountryCheckboxValues()
        {
            foreach (string key in AppState.MenuSelectedCountries.Keys)
            {
                for (int i = 0; i < countryOptions.Count(); i++)
                {
                    if (countryOptions[i].Value == key)
                    {
                        countryOptions[i].Checked = AppState.MenuSelectedCountries[key];
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as UpdateCountryCheckboxValues, but matches stored region names to
        /// regionOptions.
        /// </summary>
        private void UpdateRegionCheckboxValues()
        {
            foreach (string key in AppState.MenuSelectedRegions.Keys)
            {
                for (int i = 0; i < regionOptions.Count(); i++)
                {
                    if (regionOptions[i].Value == key)
                    {
                        regionOptions[i].Checked = AppState.MenuSelectedRegions[key];
                    }
                }
            }
        }

        /// <summary>
        /// Copies AppState's stored local authority IDs into a new array, so later reassignments of
        /// the property leave AppState's collection untouched.
        /// </summary>
        private void UpdateLocalAuthorityCheckboxValues()
        {
            var chosenOptions = new List<int>();
            foreach(var v in AppState.MenuSelectedLocalAuthorities)
            {
                chosenOptions.Add(v);
            }

            SelectedLocalAuthorityFilterList = chosenOptions.ToArray();
        }

        /// <summary>
        /// Fills the lookup lists and then builds the options in dependency order: countries,
        /// regions, local authorities. Only after that are the flags derived from them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Countries are fetched on every initialisation, while regions and local authorities
            // are cached in AppState after their first fetch.
            countries = await LocationFilterMenuService.GetCountries();

            //Get regions - only need England and Scotland at the moment - as these are the only ones that use regions
            if (AppState.PossibleRegions == null)
            {
                regions = await LocationFilterMenuService.GetRegions();
                // Regions are narrowed to countries 1 and 6 before caching, so the cached list
                // holds only those regions.
                regions = regions.Where(r => r.CountryID == 1 || r.CountryID == 6).ToList();
                await AppState.PopulatePossibleRegions(this, regions);
            }
            else
            {
                regions = AppState.PossibleRegions;
            }

            if (AppState.PossibleLocalAuthorities == null)
            {
                localAuthorities = await LocationFilterMenuService.GetLocalAuthorities();
                await AppState.PopulatePossibleLocalAuthorities(this, localAuthorities);
            }
            else
            {
                localAuthorities = AppState.PossibleLocalAuthorities;
            }


            // The starting filter sets come from AppState, so a re-created menu carries on from
            // the stored filters.
            CountriesToFilterBy = AppState.FilteredCountries;
            RegionsToFilterBy = AppState.FilteredRegions;
            LocalAuthoritiesToFilterBy = AppState.FilteredLocalAuthorities;

            PopulateCountryCheckboxOptions();
            PopulateRegionCheckboxOptions();
            PopulateLocalAuthorityCheckboxOptions();

            // Recomputes the flags and rebuilds the region and authority options to match the
            // stored checked states.
            CheckIfAnyLocationFiltersAreActive();
        }

        /// <summary>
        /// Re-renders only for changes raised by another component. This component's own updates
        /// pass this as the source and are skipped.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                // InvokeAsync runs StateHasChanged on the component's renderer context, since the
                // event can be raised from another component's call path.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Runs before OnInitializedAsync, so the subscription is in place before any data loads.
        /// </summary>
        protected override void OnInitialized()
        {
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }

        /// <summary>
        /// The checkedValues argument is not read; the change is taken from the Checked flags on
        /// countryOptions.
        /// </summary>
        private async Task OnCountrySelectionChanged(string[] checkedValues)
        {
            await UpdateCountryFilters();
            await CheckValidOptionsSelected();
            CheckIfAnyLocationFiltersAreActive();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Walks every country option and then every region option. Unchecking a country clears its
        /// regions' Checked flags, and the region pass then drops those regions from the region
        /// filter. All three filter lists are then sent to AppState.
        /// </summary>
        private async Task UpdateCountryFilters()
        {
            countryOptions.ForEach(o => UpdateCountriesToFilterBy(o));
            regionOptions.ForEach(o => UpdateRegionsToFilterBy(o));
            AppState.UpdateFilteredCountries(this, CountriesToFilterBy);
            AppState.UpdateFilteredRegions(this, RegionsToFilterBy);
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);

            await Task.CompletedTask;
        }

        /// <summary>
        /// As with countries, the change is taken from the Checked flags on regionOptions rather
        /// than from checkedValues.
        /// </summary>
        private async Task OnRegionSelectionChanged(string[] checkedValues)
        {
            await UpdateRegionFilters();
            await CheckValidOptionsSelected();
            CheckIfAnyLocationFiltersAreActive();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Re-applies every region option and sends the region and local authority filters to
        /// AppState. The country filter is not resent here.
        /// </summary>
        private async Task UpdateRegionFilters()
        {
            regionOptions.ForEach(o => UpdateRegionsToFilterBy(o));
            AppState.UpdateFilteredRegions(this, RegionsToFilterBy);
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);

            await Task.CompletedTask;
        }


        /// <summary>
        /// Handles the dropdown's Change callback. The name argument is not used.
        /// </summary>
        private async Task OnLocalAuthoritySelectionChanged(object value, string name)
        {
            // A null value means the dropdown was cleared, which empties the local authority
            // filter and the offered list.
            if (value != null)
            {
                // Choosing local authorities replaces country and region filtering, so both of
                // those lists are emptied first.
                CountriesToFilterBy.Clear();
                RegionsToFilterBy.Clear();
                var valueList = (IEnumerable<int>)value;

                // The count is compared against every known local authority, not only the offered
                // ones. When they match, the filter becomes the whole offered list.
                if (valueList.Count() == localAuthorities.Count())
                {
                    //If the user has selected every local authority - clear the filters
                    foreach (LocalAuthority localAuthorityOption in localAuthorityOptions)
                    {
                        Country countryToRemove = countries.SingleOrDefault(c => c.ID == localAuthorityOption.CountryID);
                        RemoveCountryToFilterBy(countryToRemove);

                        if (countryToRemove.ID == 1 || countryToRemove.ID == 6)
                        {
                            Region regionToRemove = regions.SingleOrDefault(r => r.ID == localAuthorityOption.RegionID);
                            RemoveRegionToFilterBy(regionToRemove);
                        }
                    }
                    //Add all the local authorties to the list
                    AddAllLocalAuthorityToFilterBy();
                }
                else
                {
                        //The user has not selected every item in the list - get list of selected filters (valueList) and add each local authority found in list to the LocalAuthoritiesToFilterBy list
                        var selectedLocalAuthorities = localAuthorities.FindAll(v => valueList.Contains(v.ID)).ToList();
                        // Diffs by ID. Example: a current filter of IDs {3,5} with a selection of
                        // {5,7} gives 3 to remove and 7 to add.
                        var LocalAuthoritiesToRemove = LocalAuthoritiesToFilterBy.Except(selectedLocalAuthorities, new IDComparer()).ToList();
                        var LocalAuthoritiesAdded = selectedLocalAuthorities.Except(LocalAuthoritiesToFilterBy, new IDComparer()).ToList();

                        // Each newly added authority also takes its country, and for countries 1
                        // and 6 its region, out of the country and region filters.
                        foreach (LocalAuthority localAuthorityAdded in LocalAuthoritiesAdded)
                        {
                            AddLocalAuthorityToFilterBy(localAuthorityAdded);

                            //Update AppState.FilteredCounties and AppState.FilteredRegions list - based on valueList which includes only local authorities selected
                            Country countryToRemove = countries.SingleOrDefault(c => c.ID == localAuthorityAdded.CountryID);
                            RemoveCountryToFilterBy(countryToRemove);

                            if (countryToRemove.ID == 1 || countryToRemove.ID == 6)
                            {
                                Region regionToRemove = regions.SingleOrDefault(r => r.ID == localAuthorityAdded.RegionID);
                                RemoveRegionToFilterBy(regionToRemove);
                            }  
                        }

                        foreach (LocalAuthority localAuthorityRemoved in LocalAuthoritiesToRemove)
                        {
                            RemoveLocalAuthorityToFilterBy(localAuthorityRemoved);
                        }
                }
            }
            else
            {
                await ClearLocalAuthoritiesFilter();
            }

            //Update session storage values for Local Authorities
            AppState.UpdateMenuSelectedLocalAuthorities(this, SelectedLocalAuthorityFilterList.ToList().ToArray());

            // The filter list is pushed after the diff so that AppState receives the final set.
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);

            // If this left the filter empty, CheckValidOptionsSelected falls back to the checked
            // regions, then the checked countries, then every authority.
            await CheckValidOptionsSelected();
            CheckIfAnyLocationFiltersAreActive();

            await Task.CompletedTask;

        }

        /// <summary>
        /// Replaces the filter's contents with the currently offered authorities.
        /// </summary>
        private void AddAllLocalAuthorityToFilterBy()
        {
            LocalAuthoritiesToFilterBy.Clear();
            LocalAuthoritiesToFilterBy.AddRange(localAuthorityOptions);
        }
        private void AddLocalAuthorityToFilterBy(LocalAuthority localAuthority)
        {
            LocalAuthoritiesToFilterBy.Add(localAuthority);
        }

        private void RemoveLocalAuthorityToFilterBy(LocalAuthority localAuthority)
        {
            LocalAuthoritiesToFilterBy.Remove(localAuthority);
        }

        /// <summary>
        /// Unchecks every country and region and empties the dropdown. With nothing selected,
        /// CheckValidOptionsSelected then applies the default of every authority, and the flag
        /// check hides the button, the regions and the dropdown.
        /// </summary>
        private async Task OnClearLocationFilterButtonClicked()
        {
            noFiltersUsed = true;
            //Clear Country and Region Dialogs - the rest of the reset will be controlled by the check method called after
            await ClearCountriesFilter();
            // Regions are cleared after countries, which has already unchecked the regions of
            // countries 1 and 6.
            await ClearRegionsFilter();
            await ClearLocalAuthoritiesFilter();

            await CheckValidOptionsSelected();
            CheckIfAnyLocationFiltersAreActive();

            // Writes the emptied selection and a false state for every option to AppState, so the
            // next PopulateCountryCheckboxOptions run re-applies them as unticked.
            AppState.UpdateMenuSelectedLocalAuthorities(this, SelectedLocalAuthorityFilterList.ToList().ToArray());

            regionOptions.ForEach(r => AppState.UpdateMenuSelectedRegions(this, r.Value, false));
            countryOptions.ForEach(c => AppState.UpdateMenuSelectedCountries(this, c.Value, false));

            await Task.CompletedTask;
        }

        /// <summary>
        /// Unchecks every country and runs each one through UpdateCountriesToFilterBy's unchecked
        /// branch, which removes it from the filter and stores false. The country filter is then
        /// sent to AppState.
        /// </summary>
        private async Task ClearCountriesFilter()
        {
            for (int i = 0; i < countryOptions.Count(); i++)
            {
                countryOptions[i].Checked = false;
            }
            countryOptions.ForEach(o => UpdateCountriesToFilterBy(o));
            AppState.UpdateFilteredCountries(this, CountriesToFilterBy);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Does the same as ClearCountriesFilter, but for regions and the region filter.
        /// </summary>
        private async Task ClearRegionsFilter()
        {
            for (int i = 0; i < regionOptions.Count(); i++)
            {
                regionOptions[i].Checked = false;
            }
            regionOptions.ForEach(o => UpdateRegionsToFilterBy(o));
            AppState.UpdateFilteredRegions(this, RegionsToFilterBy);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Empties the selection, the filter and the offered list. AppState is not updated here;
        /// callers do that.
        /// </summary>
        private async Task ClearLocalAuthoritiesFilter()
        {
            SelectedLocalAuthorityFilterList = new int[] {};
            LocalAuthoritiesToFilterBy.Clear();
            localAuthorityOptions.Clear();

            await Task.CompletedTask;
        }


        /// <summary>
        /// Applies one country option to the filters. The country is found by its name, which is
        /// the option's value.
        /// </summary>
        private void UpdateCountriesToFilterBy(CheckboxOption option)
        {
            var country = countries.Where(w => w.Name == option.Value).FirstOrDefault();

            bool countryAlreadyPresent = CountriesToFilterBy.Contains(country);

            // A checked country resets the local authority filter and selection both here and in
            // AppState. UpdateCountryFilters calls this for every option, so any country change
            // with a country still checked drops the dropdown selection.
            if (option.Checked)
            {
                //Country option has been checked
                //Reset Local Authorities
                LocalAuthoritiesToFilterBy = new List<LocalAuthority>();
                SelectedLocalAuthorityFilterList = new int[] {};

                AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);
                AppState.UpdateMenuSelectedLocalAuthorities(this, SelectedLocalAuthorityFilterList.ToList().ToArray());

                // Only a country not already in the filter is added, so re-processing an already
                // checked option leaves the filter alone.
                if (!countryAlreadyPresent)
                {
                    if (country.ID == 1 || country.ID == 6)
                    {
                        AddCountryToFilterBy(country);
                        showRegions = true;

                        for(int i=0; i < LocalAuthoritiesToFilterBy.Count(); i++)
                        {
                            if (LocalAuthoritiesToFilterBy[i].CountryID == country.ID)
                            {
                                LocalAuthoritiesToFilterBy.RemoveAt(i);
                            }
                        }

                        // For countries 1 and 6 the region filter starts empty again;
                        // UpdateCountryFilters then walks the region options and re-adds those
                        // still checked.
                        RegionsToFilterBy = new List<Region> { };
                    }
                    else
                    {
                        AddCountryToFilterBy(country);
                        showLocalAuthorities = true;
                    }
                }
                // The checked state is stored by country name, which is the key
                // UpdateCountryCheckboxValues matches on.
                AppState.UpdateMenuSelectedCountries(this, country.Name, true);
            }
            else
            {
                //Country option has been unchecked
                RemoveCountryToFilterBy(country);
                // Unchecking country 1 or 6 also unticks every region option of that country, so
                // the following region pass in UpdateCountryFilters drops those regions from the
                // filter.
                if (country.ID == 1 || country.ID == 6)
                {
                    RemoveRegionToFilterBy(regions.Where(w => w.CountryID == country.ID).FirstOrDefault());
                    for (int i = 0; i < regionOptions.Count(); i++)
                    {
                        if (regions.Where(w => w.Name == regionOptions[i].Value).FirstOrDefault().CountryID == country.ID)
                        {
                            regionOptions[i].Checked = false;
                        }
                    }


                    // Regions are hidden once no country remains in the country filter.
                    if (CountriesToFilterBy.Count < 1)
                    {
                        showRegions = false;
                    }
                    
                }

                AppState.UpdateMenuSelectedCountries(this, country.Name, false);
            }
        }

        private void AddCountryToFilterBy(Country country)
        {
            CountriesToFilterBy.Add(country);
        }

        private void RemoveCountryToFilterBy(Country country)
        {
            CountriesToFilterBy.Remove(country);
        }

        /// <summary>
        /// Applies one region option. Ticking a region moves filtering from its whole country to
        /// that region.
        /// </summary>
        private void UpdateRegionsToFilterBy(CheckboxOption option)
        {
            var region = regions.Where(w => w.Name == option.Value).FirstOrDefault();


            bool regionAlreadyPresent = RegionsToFilterBy.Contains(region);

            if (option.Checked)
            {
                // A checked region means the all-authorities default no longer applies, so that
                // flag is turned off in AppState.
                AppState.updateDefaultLocationFilterActive(this, false);

                //Option has been checked
                //Reset Local Authorities
                LocalAuthoritiesToFilterBy = new List<LocalAuthority>();

                SelectedLocalAuthorityFilterList = new int[] { };

                AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);
                AppState.UpdateMenuSelectedLocalAuthorities(this, SelectedLocalAuthorityFilterList.ToList().ToArray());

                if (!regionAlreadyPresent)
                {
                    AddRegionToFilterBy(region);
                    // Example: ticking region R of country 6 adds R to the region filter and
                    // removes country 6 from the country filter.
                    RemoveCountryToFilterBy(countries.Where(w => w.ID == region.CountryID).FirstOrDefault());
                }

                AppState.UpdateMenuSelectedRegions(this, region.Name, true);
            }
            else
            {
                // An unchecked region is removed only if it is present; either way its false state
                // is stored.
                if (regionAlreadyPresent)
                {
                    RemoveRegionToFilterBy(region);
                }

                AppState.UpdateMenuSelectedRegions(this, region.Name, false);
            }
        }

        /// <summary>
        /// Adding a region also turns on the dropdown flag, though
        /// CheckIfAnyLocationFiltersAreActive recomputes all flags later.
        /// </summary>
        private void AddRegionToFilterBy(Region region)
        {
            RegionsToFilterBy.Add(region);
            showLocalAuthorities = true;
        }

        /// <summary>
        /// Removes the region from the region filter list.
        /// </summary>
        private void RemoveRegionToFilterBy(Region region)
        {
            RegionsToFilterBy.Remove(region);
        }
    }
}
