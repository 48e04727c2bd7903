/*
 * Shows a checkbox list of technologies plus an "All" box and keeps it in step with the shared
 * AppState. Local checks are written into AppState.MenuSelectedTechnologies, and the chosen list
 * is published through AppState.UpdateFilteredTechnologies. OnInitialized subscribes to
 * AppState.StateChanged before OnInitializedAsync loads the possible technologies, fetching them
 * through DataPopulatorService only if AppState has none, builds the options and copies saved
 * checks onto them. Choosing All, checking every box or unchecking every box all fall back to All,
 * which clears the individual boxes and filters by every technology.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    public class TechnologyFilterMenu_All_Deprecated : ComponentBase, IDisposable
    {
        [Inject]
        private IDataPopulatorService DataPopulatorService { get; set; } = null!;

        [Inject]
        private AppState AppState { get; set; } = null!;

        /// <summary>
        /// Local copy of AppState.PossibleTechnologies, filled in OnInitializedAsync; option values
        /// are matched back to it by Name.
        /// </summary>
        private List<Technology> Technologies = new List<Technology>();
        /// <summary>
        /// Technologies currently chosen; while All is selected it holds every technology even
        /// though no individual box is checked.
        /// </summary>
        public List<Technology> TechnologiesToFilterBy { get; set; } = new List<Technology>();

        /// <summary>
        /// Stays false until options are built from a non-empty list, so BuildRenderTree shows the
        /// loading text until then.
        /// </summary>
        private bool renderTechnologyList = false;
        private bool checkAll = false;

        /// <summary>
        /// Both are recomputed from options on every read; with no options All() is true and Any()
        /// is false, so SelectionChanged would go to CheckAllChanged.
        /// </summary>
        private bool allOptionsChecked => options.All(o => o.Checked);

        private bool checkAny => options.Any(o => o.Checked);

        private CheckboxOption[] options = Array.Empty<CheckboxOption>();

        /// <summary>
        /// The delegate is kept so Dispose can unsubscribe the same instance that was added.
        /// </summary>
        private Action<ComponentBase, string>? stateChangedHandler;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (renderTechnologyList && Technologies != null && Technologies.Count > 0)
            {
                builder.OpenElement(0, "div");
                builder.OpenComponent<Checkbox>(1);
                builder.AddAttribute(2, "Id", "TechnologyTypeAllCheckbox");
                builder.AddAttribute(3, "Checked", checkAll);
                // The new bool is not read; unchecking the All box also calls CheckAllChanged,
                // which does nothing while All is already selected.
                builder.AddAttribute(4, "CheckedChange", EventCallback.Factory.Create<bool>(this, new Func<Task>(CheckAllChanged)));
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(6, "All")));
                builder.CloseComponent();
                builder.AddMarkupContent(7, "<br>");
                builder.OpenComponent<CheckboxGroup>(8);
                builder.AddAttribute(9, "Options", (OneOf<CheckboxOption[], string[]>)options);
                // The checked values array is ignored; SelectionChanged reads the Checked flags
                // held in options instead.
                builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string[]>(this, OnChanged));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(11, "<h1>Loading Data...</h1>");
            }
        }

        private void PopulateCheckboxOptions()
        {
            List<CheckboxOption> checkboxOptionsArray = new();

            foreach (var technology in Technologies)
            {
                // Label and value are both the technology Name, so later lookups by value pick the
                // first technology with that name.
                checkboxOptionsArray.Add(new CheckboxOption() { Label = technology.Name, Value = technology.Name, Checked = false });
            }

            options = checkboxOptionsArray.ToArray();
            UpdateCheckboxValues();
        }

        /// <summary>
        /// Copies saved states from AppState.MenuSelectedTechnologies onto the options by matching
        /// key to option value and adjusts TechnologiesToFilterBy, without writing back to
        /// AppState; a key such as "All" matches nothing unless a technology has that name.
        /// </summary>
        private void UpdateCheckboxValues()
        {
            foreach (string s in AppState.MenuSelectedTechnologies.Keys)
            {
                for (int i = 0; i < options.Count(); i++)
                {
                    if (options[i].Value == s)
                    {
                        options[i].Checked = AppState.MenuSelectedTechnologies[s];
                        PopulateTechnologiesToFilterBy(options[i]);
                    }
                }
            }
        }

        async Task CheckAllChanged()
        {
            // This guard makes the method a no-op while All is already selected.
            if (AppState.IsAllTechnologiesSelected == false)
            {
                options.ForEach(o => o.Checked = false);
                AppState.MenuSelectedTechnologies["All"] = true;
                AppState.IsAllTechnologiesSelected = true;
                checkAll = true;
                TechnologiesToFilterBy = new List<Technology>();

                foreach (Technology t in this.Technologies)
                {
                    TechnologiesToFilterBy.Add(t);
                    // Each technology's own flag is set false, so only the "All" entry records the
                    // selection.
                    AppState.MenuSelectedTechnologies[t.Name] = false;
                }

                // Passing this as the source lets AppState_StateChanged in this component ignore
                // the resulting event.
                AppState.UpdateFilteredTechnologies(this, TechnologiesToFilterBy);
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// This is a little confusing but whenever the individual checkboxes are selected
        /// the parent called is the actual checkbox group that holds them, section is the
        /// only thing passed up here into this method.
        /// </summary>
        /// <param name="checkedValues"></param>
        async Task OnChanged(string[] checkedValues)
        {
            await SelectionChanged();
        }

        async Task SelectionChanged()
        {
            // Example with 3 technologies: 2 checked publishes those 2 with All off; 3 checked or
            // 0 checked both fall back to CheckAllChanged.
            if (checkAny)
            {
                if (allOptionsChecked)
                {
                    // Force Check ALL
                    await CheckAllChanged();
                }

                else
                {
                    AppState.MenuSelectedTechnologies["All"] = false;
                    AppState.IsAllTechnologiesSelected = false;
                    checkAll = false;
                    // Each option is synced into TechnologiesToFilterBy and AppState first, so the
                    // list is published once, already complete; coming from All, unchecked
                    // technologies are removed here.
                    options.ForEach(o => UpdateTechnologiesToFilterBy(o));
                    AppState.UpdateFilteredTechnologies(this, TechnologiesToFilterBy);
                }
            }

            // If all checkboxes were uncheckedm, then force check all
            else
            {
                await CheckAllChanged();
            }
            await Task.CompletedTask;
        }

        private void PopulateTechnologiesToFilterBy(CheckboxOption option)
        {
            Technology t = Technologies.Where(w => w.Name == option.Value).FirstOrDefault();
            bool exists = TechnologiesToFilterBy.Contains(t);

            if (option.Checked == true)
            {
                if (exists == false)
                {
                    TechnologiesToFilterBy.Add(t);
                }
            }

            else
            {
                if (exists == true)
                {
                    TechnologiesToFilterBy.Remove(t);
                }
            }
        }

        /// <summary>
        /// Like PopulateTechnologiesToFilterBy but also records the flag in AppState, and only when
        /// membership actually changes.
        /// </summary>
        private void UpdateTechnologiesToFilterBy(CheckboxOption option)
        {
            Technology t = Technologies.Where(w => w.Name == option.Value).FirstOrDefault();
            bool exists = TechnologiesToFilterBy.Contains(t);

            if (option.Checked == true)
            {
                if (exists == false)
                {
                    TechnologiesToFilterBy.Add(t);
                    AppState.MenuSelectedTechnologies[option.Value] = true;
                }
            }

            else
            {
                if (exists == true)
                {
                    TechnologiesToFilterBy.Remove(t);
                    AppState.MenuSelectedTechnologies[option.Value] = false;
                }
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Loads from the service only when AppState has no list, so later instances reuse the
            // shared one.
            if (AppState.PossibleTechnologies == null)
            {
                List<Technology> allowedTechnologies = await DataPopulatorService.GetAllowedTechnologyTypes();
                await AppState.PopulatePossibleTechnologies(this, allowedTechnologies);
            }

            if (AppState.PossibleTechnologies != null)
            {
                checkAll = AppState.IsAllTechnologiesSelected;

                // An empty list leaves renderTechnologyList false, so the loading text stays.
                if (AppState.PossibleTechnologies.Count > 0)
                {
                    foreach (var technology in AppState.PossibleTechnologies)
                    {
                        Technologies.Add(technology);
                    }

                    // Populate the Checkbox Options to use later
                    PopulateCheckboxOptions();

                    // Toggle the boolean to render
                    renderTechnologyList = true;
                }

                // Hard stop if we didnt get back any rows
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
        /// Blazor runs OnInitialized before OnInitializedAsync, so the subscription exists before
        /// the technologies load.
        /// </summary>
        protected override void OnInitialized()
        {
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Events this component raised are ignored, as are properties other than the two
            // checked; InvokeAsync runs StateHasChanged on the component's dispatcher because the
            // event may arrive from another component's call.
            if (Source != this)
            {
                if (Property == "FilteredTechnologies")
                {
                    await InvokeAsync(StateHasChanged);
                }
                else if (Property == "MenuSelectedTechnologies")
                {
                    UpdateCheckboxValues();
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        void IDisposable.Dispose()
        {
            // Removes the stored delegate so AppState stops calling this component after disposal.
            AppState.StateChanged -= stateChangedHandler;
        }
    }
}
