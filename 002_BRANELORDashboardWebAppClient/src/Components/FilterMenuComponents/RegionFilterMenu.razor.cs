/*
 * Renders a multi-select region dropdown inside an Ant Design menu item and turns each change of
 * selection into one or more RegionListFilterChangedInstruction events raised through
 * OnSelectedRegionListChanged. The dropdown offers _regions, which OnInitializedAsync narrows from
 * the Regions parameter. OnChange diffs the new selection against whatever RegionsToFilterBy holds
 * when the change arrives. A full selection, a cleared selection and a partial change each produce
 * a different kind of instruction, and the per-region handlers differ only in which flag they set.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Models;
using BRANELOR.Dashboard.WebApp.Shared;
using BRANELOR.Dashboard.WebApp.Client.Services;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    public class RegionFilterMenu : ComponentBase
    {
        /// <summary>
        /// Full region list from the parent, used as the source for _regions and as the reference
        /// for the "all selected" count and the ID lookup in OnChange.
        /// </summary>
        [Parameter]
        public List<Region> Regions { get; set; }

        [Parameter]
        public EventCallback<RegionListFilterChangedInstruction> OnSelectedRegionListChanged { get; set; }

        /// <summary>
        /// IDs shown as selected in the dropdown, bound two-way through Value and ValueChanged, so
        /// the dropdown's edits are written back to this property rather than to the parent.
        /// </summary>
        [Parameter]
        public IEnumerable<int> SelectedRegionFilterList { get; set; } = null!;

        /// <summary>
        /// Regions the parent filters by now; OnChange compares the new selection against this by
        /// ID to find what to add and what to remove.
        /// </summary>
        [Parameter]
        public IEnumerable<Region> RegionsToFilterBy { get; set; } = null!;

        [Inject]
        private ILocationFilterMenuService LocationFilterMenuService { get; set; } = null!;

        /// <summary>
        /// Dropdown data source, set once in OnInitializedAsync and null until then.
        /// </summary>
        private IEnumerable<Region> _regions = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.MenuItem>(0);
            builder.AddAttribute(1, "Key", "15");
            builder.AddAttribute(2, "Style", "height:100px; padding-left:0px");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "filter-menu-dropdown-wrapper");
                content.AddMarkupContent(6, "<p>Regions</p>");
                content.OpenComponent<Radzen.Blazor.RadzenDropDown<IEnumerable<int>>>(7);
                content.AddAttribute(8, "AllowClear", true);
                content.AddAttribute(9, "AllowFiltering", true);
                content.AddAttribute(10, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
                content.AddAttribute(11, "Multiple", true);
                content.AddAttribute(12, "Placeholder", "Select Regions...");
                // Options come from _regions, so the list offered can be narrower than Regions;
                // TextProperty and ValueProperty make each option show Name and yield ID.
                content.AddAttribute(13, "Data", (System.Collections.IEnumerable)_regions);
                content.AddAttribute(14, "TextProperty", "Name");
                content.AddAttribute(15, "ValueProperty", "ID");
                // Change passes the newly selected IDs, or null when the selection is cleared;
                // OnChange does not read the label string passed alongside.
                content.AddAttribute(16, "Change", EventCallback.Factory.Create<object>(this, args => OnChange(args, "Region Filter Selector")));
                content.AddAttribute(17, "SelectAllText", "Select all regions listed.");
                content.AddAttribute(18, "Style", "width:100%");
                content.AddAttribute(19, "MaxSelectedLabels", 2);
                content.AddAttribute(20, "SelectedItemsText", "Regions Selected");
                content.AddAttribute(21, "Value", SelectedRegionFilterList);
                // This only updates the local property; the parent hears about the change through
                // the Change callback and OnChange.
                content.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<IEnumerable<int>>(this, value => { SelectedRegionFilterList = value; }));
                content.AddAttribute(23, "ValueExpression", (Expression<Func<IEnumerable<int>>>)(() => SelectedRegionFilterList));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Keeps only regions whose CountryID equals 1. It runs once per component instance, so
        /// later changes to the Regions parameter do not refresh _regions.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _regions = Regions
                .Where(r => r.CountryID == 1)
                .ToList();

            await Task.CompletedTask;
        }

        private async Task OnChange(object value, string name)
        {
            // A null value takes the else branch and sends a single clear instruction instead of
            // counting elements.
            if (value is not null)
            {
                // Check to see if all regions have been selected
                IEnumerable<int> valueList = (IEnumerable<int>)value;

                // Take the removed elements from the except list and remove them from the selected row list.
                List<Region> selectedRegions;

                // The count is compared with the full Regions list, not _regions; when equal, one
                // AddAllRegions instruction is sent and no per-region ones, e.g. 5 regions with 5
                // IDs chosen gives a single AddAll.
                if (valueList.Count() == Regions.Count())
                {
                    selectedRegions = Regions;
                    await AddAllRegionSelectionToFilterHandler();
                }

                else
                {
                    // Example: RegionsToFilterBy has IDs {1,2} and the new selection is {2,3}, so
                    // removedRegions is {1} and addedRegions is {3}; region 2 is left alone
                    // because IDComparer matches by ID, not by reference.
                    selectedRegions = Regions.FindAll(v => valueList.Contains(v.ID)).ToList();
                    List<Region> removedRegions =
                            RegionsToFilterBy
                            .Except(selectedRegions, new IDComparer())
                            .ToList();

                    List<Region> addedRegions =
                        selectedRegions
                        .Except(RegionsToFilterBy, new IDComparer())
                        .ToList();

                    // Additions are raised before removals, each awaited, so the parent handles
                    // them one at a time in that order.
                    foreach (var region in addedRegions)
                    {
                        await AddRegionSelectionToFilterHandler(region);
                    }

                    foreach (var region in removedRegions)
                    {
                        await RemoveRegionSelectionFromFilterHandler(region);
                    }
                }
            }

            // The check region is empty, so we are clearing the region therefore dont do get the count of elements
            else
            {
                await ClearRegionSelectionFromFilterHandler();
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// This is called whenever a filter value is selected
        /// in this component.
        /// </summary>
        private async Task ClearRegionSelectionFromFilterHandler()
        {
            // The clear instruction carries no region; ClearAllRegions is the only flag set.
            RegionListFilterChangedInstruction regionListFilterChangedInstruction = new()
            {
                Region = null,
                AddRegion = false,
                RemoveRegion = false,
                ClearAllRegions = true,
                AddAllRegions = false
            };
            await OnSelectedRegionListChanged.InvokeAsync(regionListFilterChangedInstruction);

            await Task.CompletedTask;
        }

        /// <summary>
        /// This is called whenever a filter value is selected
        /// in this component.
        /// </summary>
        private async Task RemoveRegionSelectionFromFilterHandler(Region region)
        {
            // Names the single region to drop, with RemoveRegion as the only flag set.
            RegionListFilterChangedInstruction regionListFilterChangedInstruction = new()
            {
                Region = region,
                AddRegion = false,
                RemoveRegion = true,
                ClearAllRegions = false,
                AddAllRegions = false
            };
            await OnSelectedRegionListChanged.InvokeAsync(regionListFilterChangedInstruction);

            await Task.CompletedTask;
        }

        /// <summary>
        /// This is called whenever a filter value is selected
        /// in this component.
        /// </summary>
        private async Task AddRegionSelectionToFilterHandler(Region region)
        {

            // Names the single region to add, with AddRegion as the only flag set.
            RegionListFilterChangedInstruction regionListFilterChangedInstruction = new()
            {
                Region = region,
                AddRegion = true,
                RemoveRegion = false,
                ClearAllRegions = false,
                AddAllRegions = false
            };
            await OnSelectedRegionListChanged.InvokeAsync(regionListFilterChangedInstruction);

            await Task.CompletedTask;
        }

        /// <summary>
        /// This is called whenever a filter value is selected
        /// in this component.
        /// </summary>
        private async Task AddAllRegionSelectionToFilterHandler()
        {
            // Only AddAllRegions is set, and Region stays null because the instruction covers
            // every region.
            RegionListFilterChangedInstruction regionListFilterChangedInstruction = new()
            {
                Region = null,
                AddRegion = false,
                RemoveRegion = false,
                ClearAllRegions = false,
                AddAllRegions = true
            };
            await OnSelectedRegionListChanged.InvokeAsync(regionListFilterChangedInstruction);

            await Task.CompletedTask;
        }

        // Need to create a comparer object that only check the
        // ID associated with the Region object, this way
        // we can do the intersect, except, and union methods in
        // LINQ that check the region list and tell us what needs
        // to be added and removed.
        public class IDComparer : IEqualityComparer<Region>
        {
            /// <summary>
            /// The hash comes from ID alone, so regions with equal IDs land in the same bucket,
            /// matching Equals; a null region hashes to 0.
            /// </summary>
            public int GetHashCode(Region region)
            {
                if (region == null)
                {
                    return 0;
                }
                return region.ID.GetHashCode();
            }

            public bool Equals(Region x1, Region x2)
            {
                // The same reference, including two nulls, is equal and one null is unequal;
                // otherwise only IDs are compared, so two Region objects with the same ID but
                // different names count as equal.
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
    }
}
