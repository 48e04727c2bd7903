/*
 * Base for tick-box filter menus: a subclass maps the abstract hooks onto one kind of item in
 * AppState, and this class draws the boxes and turns clicks into AppState updates. On start it
 * subscribes to AppState.StateChanged, loads the possible items if AppState has none, and copies
 * them into the options array the CheckboxGroup shows. A click on All or a change in the group
 * writes each item's ticked state, the All flag and the filtered list back through the hooks.
 * Dispose removes the handler that was added.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    /// <summary>
    /// An "All" tick box and one per item, kept in step with AppState's menu state. "All", or no
    /// item ticked, filters by every item; otherwise the ticked items are the filter.
    /// </summary>
    public abstract class TickBoxFilterMenu<TItem> : ComponentBase, IDisposable
    {
        [Inject]
        protected IDataPopulatorService DataPopulatorService { get; set; } = null!;

        [Inject]
        protected AppState AppState { get; set; } = null!;

        /// <summary>
        /// Starts empty so the group has no boxes before ReadOptions runs. Only ReadOptions
        /// replaces it, taking each Checked value from MenuSelectedItems.
        /// </summary>
        private CheckboxOption[] options = new CheckboxOption[0];

        /// <summary>
        /// Kept so that Dispose removes the very delegate that was added; a new lambda would not
        /// match.
        /// </summary>
        private Action<ComponentBase, string>? stateChangedHandler;

        protected abstract string MenuName { get; }
        protected abstract List<TItem> PossibleItems { get; }
        protected abstract Dictionary<string, bool> MenuSelectedItems { get; }
        protected abstract bool IsAllSelected { get; }
        protected abstract string ItemName(TItem item);
        protected abstract Task PopulatePossibleItems();
        protected abstract void UpdateIsAllSelected(bool isSelected);
        protected abstract void UpdateMenuSelectedItem(string name, bool isSelected);
        protected abstract void UpdateFilteredItems(List<TItem> items);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The placeholder shows while the list is still null, for example in the render that
            // happens during the await in OnInitializedAsync, and whenever the list is empty.
            if (PossibleItems == null || PossibleItems.Count == 0)
            {
                builder.AddMarkupContent(0, "<h1>Loading Data...</h1>");
                return;
            }
            builder.OpenElement(1, "div");
            builder.OpenComponent<Checkbox>(2);
            builder.AddAttribute(3, "Id", MenuName + "AllCheckbox");
            // Bound to AppState's flag rather than to the clicked value.
            builder.AddAttribute(4, "Checked", IsAllSelected);
            builder.AddAttribute(5, "CheckedChange", EventCallback.Factory.Create<bool>(this, SelectAll));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(7, "All")));
            builder.CloseComponent();
            builder.AddMarkupContent(8, "<br>");
            builder.OpenComponent<CheckboxGroup>(9);
            // The same array is passed on each render. SelectAll clears its Checked flags in
            // place, and ReadOptions swaps in a new one.
            builder.AddAttribute(10, "Options", (OneOf<CheckboxOption[], string[]>)options);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string[]>(this, SelectionChanged));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void ReadOptions()
        {
            // Label and Value are both the item name, so names serve as keys into
            // MenuSelectedItems and in the group's checkedValues.
            options = PossibleItems.Select(item => new CheckboxOption
            {
                Label = ItemName(item),
                Value = ItemName(item),
                Checked = MenuSelectedItems.TryGetValue(ItemName(item), out bool isChecked) && isChecked
            }).ToArray();
        }

        /// <summary>
        /// The bool from CheckedChange is dropped, so both ticking and unticking All reset the menu
        /// to the full item list.
        /// </summary>
        private void SelectAll()
        {
            // Unticking "All" leaves it ticked: the filter is never empty.
            foreach (var option in options)
            {
                option.Checked = false;
                UpdateMenuSelectedItem(option.Value, false);
            }
            UpdateIsAllSelected(true);
            UpdateFilteredItems(PossibleItems.ToList());
        }

        private void SelectionChanged(string[] checkedValues)
        {
            // Nothing ticked and everything ticked give the same filter. With items A, B and C,
            // either [] or [A, B, C] goes to SelectAll, which clears the three boxes and ticks
            // All. [A] sets A true and B and C false, clears All, and filters to A alone.
            if (checkedValues.Length == 0 || checkedValues.Length == options.Length)
            {
                SelectAll();
                return;
            }
            foreach (var option in options)
            {
                UpdateMenuSelectedItem(option.Value, checkedValues.Contains(option.Value));
            }
            UpdateIsAllSelected(false);
            UpdateFilteredItems(PossibleItems.Where(item => checkedValues.Contains(ItemName(item))).ToList());
        }

        protected override async Task OnInitializedAsync()
        {
            // Subscribes before loading, so changes made by other menus during the await are still
            // heard.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
            // Loads only when AppState has no list yet; a later instance reuses what AppState
            // holds.
            if (PossibleItems == null)
            {
                await PopulatePossibleItems();
            }
            // Checked again, since the list can still be null after loading.
            if (PossibleItems != null)
            {
                ReadOptions();
            }
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Another menu on the page changed the same state, so the boxes are read again.
            if (Source != this && PossibleItems != null && Property.StartsWith("MenuSelected"))
            {
                ReadOptions();
                // InvokeAsync runs the re-render on the renderer's context, since the event is
                // raised from another component's handler.
                await InvokeAsync(StateHasChanged);
            }
        }

        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
