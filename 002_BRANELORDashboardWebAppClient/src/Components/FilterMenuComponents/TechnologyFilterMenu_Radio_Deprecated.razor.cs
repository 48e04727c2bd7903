/*
 * Renders a menu with an "All" item plus one radio item per technology, and keeps a technology
 * filter in step with the shared AppState. At initialization it subscribes to
 * AppState.StateChanged, loads the allowed technologies into AppState if none are there yet, and
 * copies them into a local list that drives rendering. A click goes through OnClick, which toggles
 * one technology in TechnologiesToFilterBy or clears every check for All. If no check remains, it
 * falls back to selecting everything, then publishes the list through
 * AppState.UpdateFilteredTechnologies. Check states live in AppState.MenuSelectedTechnologies,
 * keyed by "All" and by technology name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents;

public class TechnologyFilterMenu_Radio_Deprecated : ComponentBase, IDisposable
{
    #region Private Members

    /// <summary>
    /// Set true by OnInitializedAsync only when AppState yields at least one technology; until then
    /// BuildRenderTree shows the loading heading.
    /// </summary>
    private bool renderTechnologyList = false;
    /// <summary>
    /// Local copy of AppState.PossibleTechnologies; it supplies both the rendered items and the
    /// name lookups in the click handlers.
    /// </summary>
    private List<Technology> Technologies = new List<Technology>();
    private int keyCounter = 2;
    /// <summary>
    /// Kept in a field so Dispose can unsubscribe the same delegate instance that OnInitialized
    /// added; a new lambda would not match and would stay attached.
    /// </summary>
    private Action<ComponentBase, string> stateChangedHandler;
#endregion Private Members

    #region Injected Services
[Inject]
private IDataPopulatorService DataPopulatorService { get; set; }

[Inject]
private AppState AppState { get; set; }
#endregion Injected Services

    #region Public Properties
    /// <summary>
    /// Current filter selection, mutated in place by the click handlers and handed to AppState
    /// after every click.
    /// </summary>
    public List<Technology> TechnologiesToFilterBy { get; set; } = new List<Technology>();
    #endregion Public Properties

    /// <summary>
    /// The two "Loading Data..." branches cover a list not yet loaded and an empty list, each with
    /// its own sequence number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (renderTechnologyList && Technologies != null)
        {
            if (Technologies.Count > 0)
            {
                builder.OpenComponent<MenuItem>(0);
                builder.AddAttribute(1, "Key", "1");
                builder.AddAttribute(2, "Style", "padding-left:0px");
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick("All")));
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(itemContent =>
                {
                    itemContent.OpenComponent<Radio<bool>>(5);
                    // The checked state is read from AppState each render, so the item reflects
                    // changes made by OnClick or by other components.
                    itemContent.AddAttribute(6, "Checked", AppState.MenuSelectedTechnologies["All"]);
                    itemContent.AddAttribute(7, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
                    {
                        AppState.MenuSelectedTechnologies["All"] = value;
                    }));
                    itemContent.AddAttribute(8, "ChildContent", (RenderFragment)(radioContent => radioContent.AddContent(9, "All")));
                    itemContent.CloseComponent();
                }));
                builder.CloseComponent();

                //one menu item per technology, keyed from "2"
                for (int i = 0; i < Technologies.Count; i++)
                {
                    int index = i;
                    if (index > 0)
                    {
                        // Emits whitespace between successive items, matching what markup-authored
                        // siblings would produce.
                        builder.AddMarkupContent(10, "\r\n        ");
                    }
                    builder.OpenComponent<MenuItem>(11);
                    // Keys run from "2" because "1" belongs to the All item.
                    builder.AddAttribute(12, "Key", (index + 2).ToString());
                    builder.AddAttribute(13, "Style", "padding-left:0px");
                    // The index is copied into a local so each callback reads its own value;
                    // capturing the loop variable directly would share one slot across all the
                    // handlers.
                    builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(Technologies.ElementAt(index).Name)));
                    builder.AddAttribute(15, "ChildContent", (RenderFragment)(itemContent =>
                    {
                        itemContent.OpenComponent<Radio<bool>>(16);
                        itemContent.AddAttribute(17, "Checked", AppState.MenuSelectedTechnologies[Technologies.ElementAt(index).Name]);
                        itemContent.AddAttribute(18, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
                        {
                            AppState.MenuSelectedTechnologies[Technologies.ElementAt(index).Name] = value;
                        }));
                        itemContent.AddAttribute(19, "ChildContent", (RenderFragment)(radioContent => radioContent.AddContent(20, Technologies.ElementAt(index).Name)));
                        itemContent.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                // Returns early so the loading heading below is not also emitted after a populated
                // menu.
                return;
            }
            builder.AddMarkupContent(21, "<h1>Loading Data...</h1>");
            return;
        }
        builder.AddMarkupContent(22, "<h1>Loading Data...</h1>");
    }

    /// <summary>
    /// Blazor runs this after OnInitialized, so the StateChanged subscription already exists when
    /// AppState is populated here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (AppState.PossibleTechnologies == null)
        {
            var allowedTechnologies = await DataPopulatorService.GetAllowedTechnologyTypes();
            // Passing this as the source lets AppState_StateChanged recognise and skip the event
            // raised by this component's own population.
            await AppState.PopulatePossibleTechnologies(this, allowedTechnologies);
        }

        if (AppState.PossibleTechnologies != null)
        {
            if (AppState.PossibleTechnologies.Count > 0)
            {
                foreach (Technology tech in AppState.PossibleTechnologies)
                {
                    Technologies.Add(tech);
                }
                renderTechnologyList = true;
            }
            else
            {
                renderTechnologyList = false;
            }
        }
        else
        {
            renderTechnologyList = false;
        }
    }

    /// <summary>
    /// Example: clicking All sets every key to false, including "All" itself.
    /// CheckValidTechnologyFilterSelection then finds nothing selected, so "All" becomes true again
    /// and TechnologiesToFilterBy is refilled with every technology.
    /// </summary>
    private async Task OnClick(string technologyName)
    {
        if (technologyName == "All")
        {
            foreach (string Key in AppState.MenuSelectedTechnologies.Keys)
            {
                AppState.MenuSelectedTechnologies[Key] = false;
            }
        }
        else
        {
            await TechnologyClickHandler(technologyName);
        }

        //Checks to see if the user has not selected any checkBoxes. If true, then 
        //all boxes will be checked and TechnologiesToFilterBy will be populated.
        await CheckValidTechnologyFilterSelection();
        // Publishes even when nothing changed, so AppState always holds the list this component
        // last built.
        AppState.UpdateFilteredTechnologies(this, TechnologiesToFilterBy);
    }

    /// <summary>
    /// Acts as a toggle. Example: with the filter holding [A], clicking A removes it and unchecks
    /// A's entry; clicking B adds B. The first selection after All clears the All flag and empties
    /// the list, so only the clicked technology remains.
    /// </summary>
    private async Task TechnologyClickHandler(string technologyName)
    {
        if (AppState.IsAllTechnologiesSelected)
        {
            AppState.MenuSelectedTechnologies["All"] = false;
            AppState.IsAllTechnologiesSelected = false;
            TechnologiesToFilterBy.Clear();
        }
        // Matches by name against the local list; if no technology has that name, the result is
        // null.
        Technology technologyToFilterBy = Technologies.Where(w => w.Name == technologyName).FirstOrDefault();
        if (AppState.IsAllTechnologiesSelected == true || TechnologiesToFilterBy.Contains(technologyToFilterBy) == false)
        {
            TechnologiesToFilterBy.Add(technologyToFilterBy);
        }
        else
        {
            TechnologiesToFilterBy.Remove(technologyToFilterBy);
            AppState.MenuSelectedTechnologies[technologyName] = false; //Delesect the check for this particular dict item
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// Guarantees the filter is never empty: when no entry in MenuSelectedTechnologies is true, the
    /// selection reverts to All with every local technology in the list.
    /// </summary>
    private async Task CheckValidTechnologyFilterSelection()
    {
        bool isAtleastOneSelectedToFilter = false;
        foreach (string key in AppState.MenuSelectedTechnologies.Keys)
        {
            if (AppState.MenuSelectedTechnologies[key])
            {
                isAtleastOneSelectedToFilter = true;
                break;
            }
        }

        if (isAtleastOneSelectedToFilter == false)
        {
            AppState.MenuSelectedTechnologies["All"] = true;
            AppState.IsAllTechnologiesSelected = true;
            TechnologiesToFilterBy.Clear();
            foreach (Technology technology in Technologies)
            {
                TechnologiesToFilterBy.Add(technology);
            }
        }
        await Task.CompletedTask;
    }
    /// <summary>
    /// Only the FilteredTechnologies property triggers a re-render; InvokeAsync is used because the
    /// event may be raised from outside this component's render context.
    /// </summary>
    private async Task AppState_StateChanged(ComponentBase Source,string Property)
    {
        if (Source != this) //don't re-render itself on its own invoking of state change
        {
            if (Property == nameof(AppState.FilteredTechnologies))
            {
                await InvokeAsync(StateHasChanged);
            }
        }

    }
    /// <summary>
    /// Subscribes synchronously before any await in OnInitializedAsync, so no state change raised
    /// during loading is missed.
    /// </summary>
    protected override void OnInitialized()
    {
        stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
        AppState.StateChanged += stateChangedHandler;
    }
    /// <summary>
    /// Explicit interface implementation; Blazor calls it when the component is removed, detaching
    /// from the longer-lived AppState so the component is no longer referenced or notified.
    /// </summary>
    void IDisposable.Dispose()
    {
        AppState.StateChanged -= stateChangedHandler;
    }
}
