/*
 * Draws a titled list of tick boxes, one per country, with each box's state read from
 * SelectedCountryFilterDictionary by country name. A name missing from the dictionary, or mapped
 * to false, shows unticked. The component keeps no selection of its own: a click only raises
 * OnSelectedCountryListChanged, and the parent acts on it.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Models;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    /// <summary>
    /// One tick box per country; each change is sent to the parent as an add or remove
    /// instruction.
    /// </summary>
    public class CountryFilter : ComponentBase
    {
        [Parameter]
        public EventCallback<CountryListFilterChangedInstruction> OnSelectedCountryListChanged { get; set; }

        [Parameter]
        public List<Country> Countries { get; set; }

        [Parameter]
        public Dictionary<string, bool> SelectedCountryFilterDictionary { get; set; }

        [Parameter]
        public Dictionary<string, bool> PreviouslyCheckedCountryStatesDictionary { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "filter-menu-dropdown-wrapper");
            builder.AddMarkupContent(2, "<p>Countries</p>");
            foreach (var country in Countries)
            {
                // Every box reuses the same sequence numbers, so the key is what tells the diff
                // which country is which. The names must therefore be distinct within Countries.
                builder.OpenComponent<Checkbox>(3);
                builder.SetKey(country.Name);
                builder.AddAttribute(4, "Checked", SelectedCountryFilterDictionary.TryGetValue(country.Name, out bool isChecked) && isChecked);
                // The foreach variable is new on each pass, so each callback keeps its own
                // country.
                builder.AddAttribute(5, "CheckedChange", EventCallback.Factory.Create<bool>(this, value => CountryChanged(country, value)));
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, country.Name)));
                builder.CloseComponent();
                builder.AddMarkupContent(8, "<br>");
            }
            builder.CloseElement();
        }

        private async Task CountryChanged(Country country, bool isChecked)
        {
            // ClearAllCountries stays false, and exactly one of Add and Remove is true. For
            // example, ticking a box sends Add true and Remove false, and unticking it sends the
            // reverse.
            await OnSelectedCountryListChanged.InvokeAsync(new CountryListFilterChangedInstruction
            {
                Country = country,
                AddCountry = isChecked,
                RemoveCountry = !isChecked
            });
        }
    }
}
