/*
 * Renders a three-level location filter menu: country checkboxes, region checkboxes and a
 * multi-select local authority dropdown. Initialization loads countries from the service. Regions
 * and local authorities come from the service the first time and from AppState's cached lists
 * afterwards. Initialization then takes the current filter lists from AppState and builds the
 * options, restoring stored tick states. Each change handler edits the filter lists, pushes them
 * to AppState, then calls CheckIfAnyLocationFiltersAreActive to decide which sections and whether
 * the Clear button render. It re-renders on AppState.StateChanged events raised by other
 * components and unsubscribes on dispose.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    /// <summary>
    /// The markup is built by hand in BuildRenderTree. The three *ToFilterBy lists are assigned
    /// from AppState properties in OnInitializedAsync and are edited in place by the Add/Remove
    /// helpers below.
    /// </summary>
    public class LocationFilterMenu_v2_0_Deprecated : ComponentBase, IDisposable
    {
        [Inject]
        private AppState AppState { get; set; }
        [Inject]
        private ILocationFilterMenuService LocationFilterMenuService { get; set; }

        /// <summary>
        /// The full lists of countries, regions and local authorities. They start empty so that
        /// BuildRenderTree shows the loading text until OnInitializedAsync has filled all three.
        /// </summary>
        List<Country> countries = new List<Country>();
        List<Region> regions = new List<Region>();
        List<LocalAuthority> localAuthorities = new List<LocalAuthority>();

        /// <summary>
        /// One option per country, with Label and Value both set to the country name. The name is
        /// the key used to find the Country again and to store its tick state in AppState.
        /// </summary>
        private CheckboxOption[] countryOptions;
        private List<Country> CountriesToFilterBy { get; set; }

        private CheckboxOption[] regionOptions;
        private List<Region> RegionsToFilterBy { get; set; }

        /// <summary>
        /// The subset of local authorities offered in the dropdown, rebuilt from the selected
        /// countries and regions. It is the dropdown's Data list.
        /// </summary>
        private List<LocalAuthority> localAuthorityOptions;
        private List<LocalAuthority> LocalAuthoritiesToFilterBy { get; set; }
        /// <summary>
        /// The IDs bound to the dropdown's Value. The ValueChanged callback in BuildRenderTree
        /// writes the user's selection back here.
        /// </summary>
        public IEnumerable<int> SelectedLocalAuthorityFilterList { get; set; }

        private bool noFiltersUsed = true;
        private bool showClearLocationFilterButton = false;

        private bool showRegions = false;
        private bool showLocalAuthorities = false;

        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the same delegate instance; a new lambda
        /// there would not match and would not be removed.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;

        private void CheckIfAnyLocationFiltersAreActive()
        {
            // Every flag is reset first, so after this method they reflect only the boxes ticked
            // now, not earlier state.
            showClearLocationFilterButton = false;

            showRegions = false;
            showLocalAuthorities = false;

            for (int i = 0; i < countryOptions.Count(); i++)
            {
                if (countryOptions[i].Checked)
                {
                    showClearLocationFilterButton = true;
                    // Ticking the country whose ID is 1 opens both the region and local authority
                    // sections; ticking any other country opens only the local authority section.
                    if (countries.Where(w => w.Name == countryOptions[i].Value).FirstOrDefault().ID == 1)
                    {
                        /// This controls whether or not to display the country
                        /// and region filter bar on the left hand side of the tab.
                        showRegions = true;
                        showLocalAuthorities = true;
                    }
                    else
                        showLocalAuthorities = true;
                }
            }

            // Any ticked region shows the Clear button and the local authority section.
            for (int i = 0; i < regionOptions.Count(); i++)
            {
                if (regionOptions[i].Checked)
                {
                    showClearLocationFilterButton = true;
                    showLocalAuthorities = true;
                }
            }

            // A non-empty dropdown selection alone keeps the Clear button visible, even when no
            // checkbox is ticked.
            if (SelectedLocalAuthorityFilterList.Count() > 0)
                showClearLocationFilterButton = true;

            // Local authority options are rebuilt whenever the section is shown, so they follow
            // later changes to countries or regions.
            if (showLocalAuthorities)
                PopulateLocalAuthorityCheckboxOptions();
        }

        /// <summary>
        /// Every option starts ticked. UpdateCountryCheckboxValues then overrides the ticks with
        /// the stored menu state, so countries with no stored entry stay ticked.
        /// </summary>
        private void PopulateCountryCheckboxOptions()
        {
            var options = new List<CheckboxOption>();

            foreach (var country in countries)
            {
                var option = new CheckboxOption { Label = country.Name, Value = country.Name, Checked = true };
                options.Add(option);
            }

            countryOptions = options.ToArray();

            /// Update the checkbox states to reflect their state prior to
            /// navigating away from the dashboard.
            UpdateCountryCheckboxValues();
        }

        /// <summary>
        /// Same pattern as the country options: every region starts ticked and the stored state
        /// overrides it by name.
        /// </summary>
        private void PopulateRegionCheckboxOptions()
        {
            var options = new List<CheckboxOption>();

            foreach (var region in regions)
            {
                var option = new CheckboxOption { Label = region.Name, Value = region.Name, Checked = true };
                options.Add(option);
            }

            regionOptions = options.ToArray();

            /// Update the checkbox states to reflect their state prior to
            /// navigating away from the dashboard.
            UpdateRegionCheckboxValues();
        }

        /// <summary>
        /// An authority qualifies through its region being in RegionsToFilterBy or its country
        /// being in CountriesToFilterBy. Example: regions {R5} and countries {1, 2}. An authority
        /// in R5 is added by the region test. An authority of country 2 is added by the country
        /// test. An authority of country 1 in region R6 is skipped. With no regions selected, every
        /// authority of country 1 is added.
        /// </summary>
        private void PopulateLocalAuthorityCheckboxOptions()
        {
            List<LocalAuthority> options = new List<LocalAuthority>();

            List<int> countryIDs = CountriesToFilterBy.Select(s => s.ID).ToList();
            List<int> regionIDs = RegionsToFilterBy.Select(s => s.ID).ToList();

            foreach (var localAuthority in localAuthorities)
            {
                if (regionIDs.Contains(localAuthority.RegionID))
                    options.Add(localAuthority);

                if (countryIDs.Contains(localAuthority.CountryID))
                {
                    /// This conditional is to prevent duplicates.
                    if (regionIDs.Count() > 0)
                    {
                        // While regions are selected, authorities of country 1 come in only
                        // through their region test above, so an R5 authority is not added a
                        // second time here.
                        if (localAuthority.CountryID != 1)
                            options.Add(localAuthority);
                    }
                    else
                        options.Add(localAuthority);
                }
            }

            localAuthorityOptions = options;

            /// Update the checkbox states to reflect their state prior to
            /// navigating away from the dashboard.
            UpdateLocalAuthorityCheckboxValues();
        }

        /// <summary>
        /// Matches stored keys to options by name. Keys with no matching option are ignored, and
        /// options with no stored key keep their current tick.
        /// </summary>
        private void UpdateCountryCheckboxValues()
        {
            foreach (var key in AppState.MenuSelectedCountries.Keys)
            {
                for (int i = 0; i < countryOptions.Count(); i++)
                {
                    if (countryOptions[i].Value == key)
                        countryOptions[i].Checked = AppState.MenuSelectedCountries[key];
                }
            }
        }

        private void UpdateRegionCheckboxValues()
        {
            foreach (var key in AppState.MenuSelectedRegions.Keys)
            {
                for (int i = 0; i < regionOptions.Count(); i++)
                {
                    if (regionOptions[i].Value == key)
                        regionOptions[i].Checked = AppState.MenuSelectedRegions[key];
                }
            }
        }

        /// <summary>
        /// Copies the stored IDs into a new array that becomes the dropdown's bound value.
        /// </summary>
        private void UpdateLocalAuthorityCheckboxValues()
        {
            List<int> selectedLocalAuthorityIDs = new List<int>();

            foreach (var option in AppState.MenuSelectedLocalAuthorities)
                selectedLocalAuthorityIDs.Add(option);

            SelectedLocalAuthorityFilterList = selectedLocalAuthorityIDs.ToArray();
        }

        /// <summary>
        /// Event for when the Country checkboxes get changed.
        /// </summary>
        private async Task OnCountrySelectionChanged(string[] checkedValues)
        {
            // Works from the Checked flag of every option rather than the checkedValues argument,
            // so each country is reconciled against the filter list and its menu state is stored.
            countryOptions.ForEach(o =>
            {
                UpdateCountriesToFilterBy(o);
            });

            // Regions and local authorities are pushed as well because UpdateCountriesToFilterBy
            // replaces RegionsToFilterBy and LocalAuthoritiesToFilterBy with new empty lists when
            // the country with ID 1 is newly ticked.
            AppState.UpdateFilteredCountries(this, CountriesToFilterBy);
            AppState.UpdateFilteredRegions(this, RegionsToFilterBy);
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);

            CheckIfAnyLocationFiltersAreActive();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Event for when the Region checkboxes get changed.
        /// </summary>
        private async Task OnRegionSelectionChanged(string[] checkedValues)
        {
            // Reconciles every region option against RegionsToFilterBy, then pushes regions and
            // local authorities to AppState.
            regionOptions.ForEach(o =>
            {
                UpdateRegionsToFilterBy(o);
            });

            AppState.UpdateFilteredRegions(this, RegionsToFilterBy);
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);

            CheckIfAnyLocationFiltersAreActive();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Event for when the Local Authority Radzen dropdown changes.
        /// </summary>
        private async Task OnLocalAuthoritySelectionChanged(object value, string name)
        {
            // A null value is treated as a full clear of the local authority selection.
            if (value != null)
            {
                /// Get currently checked Local Authorities (Radzen).
                IEnumerable<int> valueList = (IEnumerable<int>)value;

                /// Determines if all Local Authorities are selected. If true
                /// then assume all is to be disabled
                if (valueList.Count() == localAuthorities.Count())
                {
                    foreach (LocalAuthority localAuthority in localAuthorityOptions)
                    {
                        // When no filtered country matches, SingleOrDefault gives null and the
                        // Remove call simply returns false.
                        Country country = CountriesToFilterBy.SingleOrDefault(c => c.ID == localAuthority.CountryID);
                        RemoveCountryToFilterBy(country);

                        if (localAuthority.CountryID == 1)
                        {
                            Region region = RegionsToFilterBy.SingleOrDefault(r => r.ID == localAuthority.RegionID);
                            RemoveRegionToFilterBy(region);
                        }
                    }

                    AddAllLocalAuthorityToFilterBy();
                }
                else
                {
                    /// Get list of LocalAuthorities which are currently checked
                    /// (include newly checked).
                    List<LocalAuthority> currentlyCheckedLocalAuthorities =
                    localAuthorities
                            .FindAll(v => valueList.Contains(v.ID))
                            .ToList();

                    /// Get the localAuthority which have been un checked, convert to list.
                    List<LocalAuthority> uncheckedLocalAuthorities =
                    LocalAuthoritiesToFilterBy
                            .Except(currentlyCheckedLocalAuthorities, new IDComparer()).ToList();

                    /// Get newly checked local authority, convert to list.
                    List<LocalAuthority> checkedLocalAuthorities =
                    currentlyCheckedLocalAuthorities
                            .Except(LocalAuthoritiesToFilterBy, new IDComparer()).ToList();

                    // Selecting an authority narrows the filter: its country, and for country 1
                    // also its region, leave the broader filters so the authority-level selection
                    // replaces them.
                    foreach (LocalAuthority localAuthority in checkedLocalAuthorities)
                    {
                        AddLocalAuthorityToFilterBy(localAuthority);

                        Country country = CountriesToFilterBy.SingleOrDefault(c => c.ID == localAuthority.CountryID);
                        RemoveCountryToFilterBy(country);

                        if (localAuthority.CountryID == 1)
                        {
                            Region region = RegionsToFilterBy.SingleOrDefault(r => r.ID == localAuthority.RegionID);
                            RemoveRegionToFilterBy(region);
                        }
                    }

                    foreach (LocalAuthority localAuthority in uncheckedLocalAuthorities)
                        RemoveLocalAuthorityToFilterBy(localAuthority);
                }
            }
            else
            {
                await ClearLocalAuthoritiesFilter();
            }

            // Stores the dropdown's current IDs as a new array, then pushes the authority filter,
            // before recomputing the visibility flags.
            AppState.UpdateMenuSelectedLocalAuthorities(this, SelectedLocalAuthorityFilterList.ToList().ToArray());
            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);

            CheckIfAnyLocationFiltersAreActive();

            await Task.CompletedTask;
        }

        /// <summary>
        /// Checks off and adds all local authorities to the filter.
        /// </summary>
        private void AddAllLocalAuthorityToFilterBy()
        {
            // Cleared first so that AddRange leaves exactly the current options, with no
            // duplicates.
            LocalAuthoritiesToFilterBy.Clear();
            LocalAuthoritiesToFilterBy.AddRange(localAuthorityOptions);
        }

        /// <summary>
        /// Adds the Local Authority to the filter.
        /// </summary>
        private void AddLocalAuthorityToFilterBy(LocalAuthority localAuthority)
        {
            LocalAuthoritiesToFilterBy.Add(localAuthority);
        }

        /// <summary>
        /// Removes the Local Authority from the filter.
        /// </summary>
        private void RemoveLocalAuthorityToFilterBy(LocalAuthority localAuthority)
        {
            LocalAuthoritiesToFilterBy.Remove(localAuthority);
        }

        /// <summary>
        /// Effectively resets the location filters and showcases the whole state.
        /// </summary>
        private async Task OnClearLocationFilterButtonClicked()
        {
            // Order matters: the three clears untick everything and empty the selection. The
            // recompute then hides the Clear button, regions and local authorities. Finally the
            // authority filter is refilled with every authority, so the data is unfiltered while
            // the dropdown shows no selection.
            noFiltersUsed = true;

            await ClearCountriesFilter();
            await ClearRegionsFilter();
            await ClearLocalAuthoritiesFilter();

            CheckIfAnyLocationFiltersAreActive();

            /// Repopulate local authority filter.
            /// Radzen does not build on re-render.
            foreach (LocalAuthority localAuthority in localAuthorities)
            {
                LocalAuthoritiesToFilterBy.Add(localAuthority);
            }

            AppState.UpdateFilteredLocalAuthorities(this, LocalAuthoritiesToFilterBy);

            await Task.CompletedTask;
        }

        private async Task ClearCountriesFilter()
        {
            // Each box is unticked, then passed through UpdateCountriesToFilterBy so each country
            // leaves the filter list and its stored menu state is set to false.
            for (int i = 0; i < countryOptions.Count(); i++)
            {
                countryOptions[i].Checked = false;
            }

            /// Reset the Checkbox filter.
            countryOptions.ForEach(o =>
            {
                UpdateCountriesToFilterBy(o);
            });

            AppState.UpdateFilteredCountries(this, CountriesToFilterBy);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Mirrors ClearCountriesFilter for regions: untick every box, reconcile each against
        /// RegionsToFilterBy, then push the regions.
        /// </summary>
        private async Task ClearRegionsFilter()
        {
            for (int i = 0; i < regionOptions.Count(); i++)
            {
                regionOptions[i].Checked = false;
            }

            /// Reset the Checkbox filter.
            regionOptions.ForEach(o =>
            {
                UpdateRegionsToFilterBy(o);
            });

            AppState.UpdateFilteredRegions(this, RegionsToFilterBy);

            await Task.CompletedTask;
        }

        private async Task ClearLocalAuthoritiesFilter()
        {
            /// Reset the Local Authority filter.
            SelectedLocalAuthorityFilterList = new int[] { };
            LocalAuthoritiesToFilterBy.Clear();
            // Clears the options list in place. That list is the dropdown's Data, so the dropdown
            // offers nothing until PopulateLocalAuthorityCheckboxOptions builds a new list.
            localAuthorityOptions.Clear();
            AppState.UpdateMenuSelectedLocalAuthorities(this, new int[] { });

            await Task.CompletedTask;
        }

        private void UpdateCountriesToFilterBy(CheckboxOption option)
        {
            // Finds the country by its option's name.
            var country = countries.Where(w => w.Name == option.Value).FirstOrDefault();

            var isInList = CountriesToFilterBy.Contains(country);

            /// Check if the checkbox was ticked. If it was and the
            /// country isn't in the list add it.
            /// If it's not ticked and it's in the list remove it.
            if (option.Checked)
            {
                if (!isInList)
                {
                    // Newly ticking the country with ID 1 swaps in new empty region and local
                    // authority lists. They no longer refer to the objects taken from AppState,
                    // which is why the caller pushes them back.
                    AddCountryToFilterBy(country);

                    if (country.ID == 1)
                    {
                        showRegions = true;

                        /// Refresh filters based off what checkboxes were checked.
                        LocalAuthoritiesToFilterBy = new List<LocalAuthority>();
                        RegionsToFilterBy = new List<Region>();
                    }

                    else
                        showLocalAuthorities = true;
                }
            }
            else if (isInList)
            {
                // Unticking only removes the country. Regions and authorities already chosen under
                // it stay in their lists.
                RemoveCountryToFilterBy(country);

                if (country.ID == 1)
                {
                    showRegions = false;
                }
            }

            // The stored menu state for this country follows the tick state of the box.
            AppState.UpdateMenuSelectedCountries(this, country.Name, option.Checked);
        }
        private void AddCountryToFilterBy(Country country)
        {
            CountriesToFilterBy.Add(country);
        }
        private void RemoveCountryToFilterBy(Country country)
        {
            CountriesToFilterBy.Remove(country);
        }

        private void UpdateRegionsToFilterBy(CheckboxOption option)
        {
            // Finds the region by its option's name.
            var region = regions.Where(w => w.Name == option.Value).FirstOrDefault();

            var isInList = RegionsToFilterBy.Contains(region);

            /// Check if the checkbox was ticked. If it was and the
            /// region isn't in the list add it.
            /// If it's not ticked and it's in the list remove it.
            if (option.Checked)
            {
                if (!isInList)
                {
                    AddRegionToFilterBy(region);

                    // Selecting a region drops its parent country from the country filter, so the
                    // region-level filter replaces the country-wide one. Unticking the region
                    // later does not add the country back.
                    RemoveCountryToFilterBy(countries.Where(w => w.ID == region.CountryID).FirstOrDefault());
                }
            }
            else if (isInList)
            {
                RemoveRegionToFilterBy(region);
            }

            // As with countries, the stored menu state follows whether the box is ticked.
            AppState.UpdateMenuSelectedRegions(this, region.Name, option.Checked);
        }
        private void AddRegionToFilterBy(Region region)
        {
            RegionsToFilterBy.Add(region);
            // Also opens the local authority section, although CheckIfAnyLocationFiltersAreActive
            // recomputes this flag after each change handler.
            showLocalAuthorities = true;
        }
        private void RemoveRegionToFilterBy(Region region)
        {
            RegionsToFilterBy.Remove(region);
        }

        /// <summary>
        /// Sequence numbers are fixed literals, with a separate range for each conditional block,
        /// so Blazor's diff can match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            /// Guard shows loading until fully initialized.
            if (countries.Count() == 0 || regions.Count() == 0 || localAuthorities.Count() == 0)
            {
                // An empty result for any of the three lists keeps the loading text in place
                // instead of the menu.
                builder.AddMarkupContent(0, "<span>Loading Locations...</span>");
            }
            else
            {
                if (showClearLocationFilterButton)
                {
                    builder.OpenComponent<Button>(1);
                    builder.AddAttribute(2, "Class", "property-and-ownership-charts-button");
                    builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearLocationFilterButtonClicked));
                    builder.AddAttribute(4, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.AddContent(5, "Clear");
                    }
                    ));
                    builder.CloseComponent();
                }

                builder.OpenElement(6, "div");
                builder.AddMarkupContent(7, @"<p>Countries/Nations</p>
        <br>
        ");
                builder.OpenElement(8, "div");
                builder.OpenComponent<CheckboxGroup>(9);
                // The cast converts the array to the OneOf type of CheckboxGroup's Options
                // parameter.
                builder.AddAttribute(10, "Options", (OneOf.OneOf<CheckboxOption[], string[]>)countryOptions);
                builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string[]>(this, OnCountrySelectionChanged));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                if (showRegions)
                {
                    builder.OpenElement(12, "div");
                    builder.AddMarkupContent(13, @"<p>Regions</p>
            <br>
            ");
                    builder.OpenElement(14, "div");
                    builder.OpenComponent<CheckboxGroup>(15);
                    builder.AddAttribute(16, "Options", (OneOf.OneOf<CheckboxOption[], string[]>)regionOptions);
                    builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string[]>(this, OnRegionSelectionChanged));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (showLocalAuthorities)
                {
                    /// Menu item exists to ensure position setting with troublesome UI.
                    builder.OpenComponent<MenuItem>(18);
                    builder.AddAttribute(19, "Key", "16");
                    builder.AddAttribute(20, "Style", "height:100px; padding-left:0px");
                    builder.AddAttribute(21, "ChildContent", (RenderFragment)(menuItemBuilder =>
                    {
                        menuItemBuilder.OpenElement(22, "div");
                        menuItemBuilder.AddAttribute(23, "class", "filter-menu-dropdown-wrapper");

                        menuItemBuilder.AddMarkupContent(24, @"<p>Local Authorities</p>
                ");
                        menuItemBuilder.OpenComponent<Radzen.Blazor.RadzenDropDown<IEnumerable<int>>>(25);
                        menuItemBuilder.AddAttribute(26, "AllowClear", true);
                        menuItemBuilder.AddAttribute(27, "AllowFiltering", true);
                        menuItemBuilder.AddAttribute(28, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
                        menuItemBuilder.AddAttribute(29, "Multiple", true);
                        menuItemBuilder.AddAttribute(30, "Placeholder", "Select Local Authorities...");
                        menuItemBuilder.AddAttribute(31, "Data", localAuthorityOptions);
                        menuItemBuilder.AddAttribute(32, "TextProperty", "Name");
                        menuItemBuilder.AddAttribute(33, "ValueProperty", "ID");
                        // Routes the dropdown's Change event to OnLocalAuthoritySelectionChanged.
                        // The value passed is the current selection, or null when it has been
                        // cleared.
                        menuItemBuilder.AddAttribute(34, "Change", EventCallback.Factory.Create<object>(this, (args) => OnLocalAuthoritySelectionChanged(args, "Local Authority Filter Selector")));
                        menuItemBuilder.AddAttribute(35, "SelectAllText", "Select all local authorities listed");
                        menuItemBuilder.AddAttribute(36, "Style", "width:100%; word-break: break-word;");
                        menuItemBuilder.AddAttribute(37, "MaxSelectedLabels", 2);
                        menuItemBuilder.AddAttribute(38, "SelectedItemsText", "Local Authorities Selected");
                        menuItemBuilder.AddAttribute(39, "Value", SelectedLocalAuthorityFilterList);
                        // Value, ValueChanged and ValueExpression together act as a two-way
                        // binding of SelectedLocalAuthorityFilterList written by hand.
                        menuItemBuilder.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<IEnumerable<int>>(this, (EventCallback.Factory.CreateInferred(this, value => SelectedLocalAuthorityFilterList = value, SelectedLocalAuthorityFilterList))));
                        menuItemBuilder.AddAttribute(41, "ValueExpression", (System.Linq.Expressions.Expression<Func<IEnumerable<int>>>)(() => SelectedLocalAuthorityFilterList));
                        menuItemBuilder.CloseComponent();
                        menuItemBuilder.CloseElement();
                    }
                    ));
                    builder.CloseComponent();
                }
            }
        }

        /// <summary>
        /// Compares data in fields for LocalAuthority model
        /// </summary>
        public class IDComparer : IEqualityComparer<LocalAuthority>
        {
            /// <summary>
            /// Gets the Hash code of the local authority ID
            /// </summary>
            public int GetHashCode(LocalAuthority localAuthority)
            {
                // Null hashes to 0, consistent with Equals treating two nulls as equal through
                // ReferenceEquals.
                if (localAuthority == null)
                {
                    return 0;
                }

                return localAuthority.ID.GetHashCode();
            }

            /// <summary>
            /// Checks if local authority IDs are equal
            /// </summary>
            public bool Equals(LocalAuthority x1, LocalAuthority x2)
            {
                // The same reference, including both being null, is equal. Otherwise a single null
                // is unequal, and two objects are equal when their IDs match.
                if (object.ReferenceEquals(x1, x2))
                {
                    return true;
                }

                if (x1 == null || x2 == null)
                {
                    return false;
                }

                return x1.ID == x2.ID;
            }
        }

        /// <summary>
        /// Populate the filter menu.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Countries are fetched on every initialization. Regions and local authorities are
            // fetched only while AppState has no cached lists, and they are cached after the
            // fetch.
            countries = await LocationFilterMenuService.GetCountries();

            if (AppState.PossibleRegions == null)
            {
                regions = await LocationFilterMenuService.GetRegions();
                // Only regions with CountryID 1 are kept, and this filtered list is the one cached
                // in AppState.
                regions = regions.Where(r => r.CountryID == 1).ToList();

                await AppState.PopulatePossibleRegions(this, regions);
            }
            else
                regions = AppState.PossibleRegions;

            if (AppState.PossibleLocalAuthorities == null)
            {
                localAuthorities = await LocationFilterMenuService.GetLocalAuthorities();

                await AppState.PopulatePossibleLocalAuthorities(this, localAuthorities);
            }
            else
                localAuthorities = AppState.PossibleLocalAuthorities;

            // These must be set before the populate calls, because
            // PopulateLocalAuthorityCheckboxOptions reads CountriesToFilterBy and
            // RegionsToFilterBy.
            CountriesToFilterBy = AppState.FilteredCountries;
            RegionsToFilterBy = AppState.FilteredRegions;
            LocalAuthoritiesToFilterBy = AppState.FilteredLocalAuthorities;

            PopulateCountryCheckboxOptions();
            PopulateRegionCheckboxOptions();
            PopulateLocalAuthorityCheckboxOptions();
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Events raised by this component are skipped, since its own handlers already cause a
            // render. InvokeAsync runs StateHasChanged on the renderer's context when another
            // component raises the event.
            if (Source != this) await InvokeAsync(StateHasChanged);
        }
        protected override void OnInitialized()
        {
            // Blazor runs OnInitialized before OnInitializedAsync, so the subscription is in place
            // before the data is loaded.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }
        void IDisposable.Dispose()
        {
            // Unsubscribes so AppState no longer holds or calls a handler of a disposed component.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
