/*
 * Blazor component, built in code, that lets the user pick a start and an end month and year and
 * pushes each change into the shared AppState. BuildRenderTree draws either one wide row or a
 * compact two-row From/To layout with a Filters link, chosen by ShowFullDateSelector. Each
 * dropdown sends its Change event to one of four handlers. A handler updates the selected values,
 * moves the other end of the range so the start does not fall after the end, trims months past the
 * current one, then calls AppState.UpdateDateFilter with this component as the source. Starting
 * values are copied from AppState in OnInitializedAsync, and StateChanged events from other
 * sources re-render the component until Dispose unsubscribes.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using OneOf;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRANELOR.Dashboard.WebApp.Shared;
using BRANELOR.Dashboard.WebApp.Client.Services;

namespace BRANELOR.Dashboard.WebApp.Client.Shared
{
    public class DateSelector : ComponentBase, IDisposable
    {
        #region Injections

        [Inject]
        AppState AppState { get; set; }
        [Inject]
        NavigationManager _navManager { get; set; }

        [Inject]
        private IJSRuntime iJSRuntime { get; set; }

        #endregion Injections

        /// <summary>
        /// Raised by OnOpenBRANELORFilters with the URI that was current when the Filters link was
        /// clicked.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnBRANELORFiltersOpenHandler { get; set; }

        #region Variables

        /// <summary>
        /// True picks the single wide row; false picks the compact layout with the Filters link. It
        /// is set from AppState.ShouldFilterBarShow on init and again on each "BrowserDimension"
        /// change.
        /// </summary>
        private bool ShowFullDateSelector = false;
        private List<int> Years;
        /// <summary>
        /// The month options for the end dropdown: all of Months, or only months up to the current
        /// one when EndYear is the current year. StartMonths follows the same rule for StartYear.
        /// </summary>
        private List<MonthModel> Months;
        private List<MonthModel> EndMonths;
        private List<MonthModel> StartMonths;

        private MonthModel StartMonth;
        private MonthModel EndMonth;
        private int StartYear;
        private int EndYear;
        /// <summary>
        /// The four Selected fields are the values shown by the dropdowns. The handlers keep them
        /// equal to StartYear, EndYear, StartMonth.ID and EndMonth.ID.
        /// </summary>
        private int SelectedStartYear = 0;
        private int SelectedEndYear = 0;
        private int SelectedStartMonthID =  0;
        private int SelectedEndMonthID = 0;

        /// <summary>
        /// Static, so it is read once when the type is first used. Years holds every year from
        /// minYear to maxYear inclusive, which is maxYear - 2009 + 1 entries.
        /// </summary>
        private static int maxYear = DateTime.Now.Year;
        private static int minYear = 2009;
        /// <summary>
        /// Link target for the Filters item while the URI contains "mcsfilters". It stays empty
        /// until OnOpenBRANELORFilters runs on this instance.
        /// </summary>
        public string previousPage = "";

        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate instance that OnInitialized
        /// added.
        /// </summary>
        private Action<ComponentBase, string> stateChangedHandler;
        #endregion Variables

        #region Layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ShowFullDateSelector)
            {
                // The two layouts use different sequence numbers (0/1 here, 2/3 below), so the
                // renderer's diff treats a switch between them as new content.
                builder.OpenComponent<Row>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    AddColumn(rowBuilder, 0, 5);
                    AddColumn(rowBuilder, 1, 3, DropDown(SelectedStartMonthID, StartMonths, true, args => OnStartMonthChange(args, "Start Month Selector")));
                    rowBuilder.AddMarkupContent(2, "<div style=\"width: 16px;\"></div>");
                    AddColumn(rowBuilder, 3, 3, DropDown(SelectedStartYear, Years, false, args => OnStartYearChange(args, "Start Year Selector")));
                    AddColumn(rowBuilder, 4, 2, Heading(":", 24));
                    AddColumn(rowBuilder, 5, 3, DropDown(SelectedEndMonthID, EndMonths, true, args => OnEndMonthChange(args, "End Month Selector")));
                    rowBuilder.AddMarkupContent(6, "<div style=\"width: 16px;\"></div>");
                    AddColumn(rowBuilder, 7, 3, DropDown(SelectedEndYear, Years, false, args => OnEndYearChange(args, "End Year Selector")));
                    AddColumn(rowBuilder, 8, 5);
                }));
                builder.CloseComponent();
                return;
            }

            // Compact layout: a 4-span Filters column beside a 20-span column that holds a From
            // row and a To row.
            builder.OpenComponent<Row>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                AddColumn(rowBuilder, 0, 4, FiltersNav);
                AddColumn(rowBuilder, 1, 20, periodBuilder =>
                {
                    periodBuilder.OpenComponent<Row>(0);
                    periodBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(startBuilder =>
                    {
                        AddColumn(startBuilder, 0, 1);
                        AddColumn(startBuilder, 1, 4, Heading("From: ", 18));
                        AddColumn(startBuilder, 2, 8, DropDown(SelectedStartMonthID, StartMonths, true, args => OnStartMonthChange(args, "Start Month")));
                        startBuilder.AddMarkupContent(3, "<div style=\"width: 16px;\"></div>");
                        AddColumn(startBuilder, 4, 8, DropDown(SelectedStartYear, Years, false, args => OnStartYearChange(args, "Start Year")));
                        AddColumn(startBuilder, 5, 1);
                    }));
                    periodBuilder.CloseComponent();

                    periodBuilder.OpenComponent<Row>(2);
                    periodBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(endBuilder =>
                    {
                        AddColumn(endBuilder, 0, 1);
                        AddColumn(endBuilder, 1, 4, Heading("To: ", 18));
                        AddColumn(endBuilder, 2, 8, DropDown(SelectedEndMonthID, EndMonths, true, args => OnEndMonthChange(args, "End Month")));
                        endBuilder.AddMarkupContent(3, "<div style=\"width: 16px;\"></div>");
                        AddColumn(endBuilder, 4, 8, DropDown(SelectedEndYear, Years, false, args => OnEndYearChange(args, "End Year")));
                        AddColumn(endBuilder, 5, 1);
                    }));
                    periodBuilder.CloseComponent();
                });
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows one "Filters" list item. On the filters page its href points back to previousPage
        /// and it carries the mimic-active-state classes; elsewhere it links to "mcsfilters".
        /// </summary>
        private RenderFragment FiltersNav => navBuilder =>
        {
            navBuilder.OpenElement(0, "ul");
            navBuilder.AddAttribute(1, "class", "navbar-nav ml-auto");
            // A plain substring test, so any URI that contains "mcsfilters" anywhere counts as the
            // filters page.
            if (!_navManager.Uri.Contains("mcsfilters"))
            {
                navBuilder.OpenElement(2, "li");
                navBuilder.AddAttribute(3, "class", "nav-item-filters");
                navBuilder.OpenComponent<NavLink>(4);
                navBuilder.AddAttribute(5, "class", "nav-link nav-link-branelor");
                navBuilder.AddAttribute(6, "href", "mcsfilters");
                // NavLink passes unknown attributes to its anchor, so one click both navigates and
                // runs OnOpenBRANELORFilters.
                navBuilder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenBRANELORFilters));
                navBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(0, "Filters")));
                navBuilder.CloseComponent();
                navBuilder.CloseElement();
            }
            else
            {
                navBuilder.OpenElement(9, "li");
                navBuilder.AddAttribute(10, "class", "nav-item-filters mimic-active-state");
                navBuilder.OpenComponent<NavLink>(11);
                navBuilder.AddAttribute(12, "class", "nav-link nav-link-branelor mimic-active-state");
                navBuilder.AddAttribute(13, "href", previousPage);
                navBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(0, "Filters")));
                navBuilder.CloseComponent();
                navBuilder.CloseElement();
            }
            navBuilder.CloseElement();
        };

        /// <summary>
        /// Each column sits in its own region, so the sequence numbers inside start again at 0 and
        /// the caller's sequence only has to be unique among siblings. With a null content argument
        /// the column is an empty spacer of the given span.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, int sequence, int span, RenderFragment content = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Col>(0);
            builder.AddAttribute(1, "Span", (OneOf<string, int>)span);
            if (content != null)
            {
                builder.AddAttribute(2, "ChildContent", content);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a RadzenDropDown&lt;int&gt; whose Change callback passes the raw selected value
        /// to onChange.
        /// </summary>
        private RenderFragment DropDown(object value, IEnumerable data, bool showMonths, Func<object, Task> onChange) => dropDownBuilder =>
        {
            dropDownBuilder.OpenComponent<RadzenDropDown<int>>(0);
            dropDownBuilder.AddAttribute(1, "class", "date-selector");
            dropDownBuilder.AddAttribute(2, "Value", value);
            dropDownBuilder.AddAttribute(3, "Data", data);
            // Month lists hold MonthModel items, so the text comes from Name and the int value
            // from ID. Year lists are plain ints and need neither setting.
            if (showMonths)
            {
                dropDownBuilder.AddAttribute(4, "TextProperty", "Name");
                dropDownBuilder.AddAttribute(5, "ValueProperty", "ID");
            }
            dropDownBuilder.AddAttribute(6, "Change", EventCallback.Factory.Create<object>(this, onChange));
            dropDownBuilder.AddAttribute(7, "Style", "width:100%");
            dropDownBuilder.CloseComponent();
        };

        /// <summary>
        /// Text and size go straight into the markup string, so the text is written as HTML, not
        /// encoded.
        /// </summary>
        private static RenderFragment Heading(string text, int fontSize) => headingBuilder =>
            headingBuilder.AddMarkupContent(0, $"<div style=\"text-align: center;\"><h1 style=\"color:white; font-size: {fontSize}px; font-weight:bolder\">{text}</h1></div>");

        #endregion Layout

        #region Constructor

        /// <summary>
        /// Runs before injection, so it only fills fields that do not need the injected services.
        /// Months is the full list that the option lists are copied from.
        /// </summary>
        public DateSelector()
        {
            Years = new();
            for (int i = minYear; i <= maxYear; i++)
            {
                Years.Add(i);
            }
            Months = AppState.Months;
            StartMonths = new();
            EndMonths = new();
        }

        /// <summary>
        /// Blazor calls this after OnInitialized, so the StateChanged subscription already exists
        /// when the values are copied.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            StartMonth = AppState.StartMonth;
            EndMonth = AppState.EndMonth;

            StartYear = AppState.StartYear;
            EndYear = AppState.EndYear;
           
            SelectedStartMonthID = StartMonth.ID;
            SelectedEndMonthID = EndMonth.ID;
            

            SelectedStartYear = StartYear;
            SelectedEndYear = EndYear;

            StartMonths = new();
            foreach (MonthModel item in Months)
            {
                StartMonths.Add(item);
            }
            // The current month's number cuts the list. For example, when the current month is 5,
            // IDs 6 to 12 are removed for the current year.
            if(StartYear == DateTime.Now.Year)
            {
                StartMonths.RemoveAll(x => x.ID > DateTime.Now.Month);
            }
            
            EndMonths = new();
            foreach (MonthModel item in Months)
            {
                EndMonths.Add(item);
            }
            if(EndYear == DateTime.Now.Year)
            {
                EndMonths.RemoveAll(x => x.ID > DateTime.Now.Month);
            }

            ShowFullDateSelector = AppState.ShouldFilterBarShow;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Months are looked up in Months by the int ID from the dropdown. When start and end share
        /// a year and the new start is later than the end month, the end moves to December. For
        /// example, with end 3 and a chosen start of 5, the end becomes 12. The year fields and
        /// option lists stay as they are, except where the else branch moves the end year.
        /// </summary>
        async Task OnStartMonthChange(object value, string name)
        {
            if (value != null)
            {
                StartMonth = Months.FirstOrDefault(item => item.ID == (int)value);
                SelectedStartMonthID = StartMonth.ID;
                if (SelectedStartYear <= SelectedEndYear)
                {
                    if (SelectedEndYear == SelectedStartYear)
                    {
                        if (SelectedStartMonthID > SelectedEndMonthID)
                        {
                            EndMonth = Months.FirstOrDefault(item => item.ID == 12);
                            SelectedEndMonthID = EndMonth.ID;
                        }
                    }
                }
                else
                {
                    // Start year is after end year: the end moves to December of the start year so
                    // the period is not reversed.
                    EndYear = SelectedStartYear;
                    EndMonth = Months.FirstOrDefault(item => item.ID == 12);
                    SelectedEndMonthID = EndMonth.ID;
                    SelectedEndYear = EndYear;
                }

                AppState.UpdateDateFilter(this, StartMonth, StartYear, EndMonth, EndYear);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Same ordering rule as OnStartMonthChange, then a clamp for the current year. Both option
        /// lists are rebuilt after that, because either year may have changed.
        /// </summary>
        async Task OnStartYearChange(object value, string name)
        {
            if (value != null)
            {
                SelectedStartYear = (int)value;
                StartYear = SelectedStartYear;
                if (SelectedStartYear <= SelectedEndYear)
                {
                    if (SelectedEndYear == SelectedStartYear)
                    {
                        if (SelectedStartMonthID > SelectedEndMonthID)
                        {
                            EndMonth = Months.FirstOrDefault(item => item.ID == 12);
                            SelectedEndMonthID = EndMonth.ID;
                        }
                    }
                }
                else
                {
                    EndYear = SelectedStartYear;
                    EndMonth = Months.FirstOrDefault(item => item.ID == 12);
                    SelectedEndMonthID = EndMonth.ID;
                    SelectedEndYear = EndYear;
                }

                // If the new start year is the current year and the start month is later than the
                // current month, both start and end are set to the current month. For example,
                // with current month 4 and start month 9, both become 4.
                if (SelectedStartYear == DateTime.Now.Year)
                {
                    if (SelectedStartMonthID > DateTime.Now.Month)
                    {
                        StartMonth = Months.FirstOrDefault(x => x.ID == DateTime.Now.Month);
                        SelectedStartMonthID = StartMonth.ID;

                        EndMonth = Months.FirstOrDefault(x => x.ID == DateTime.Now.Month);
                        SelectedEndMonthID = EndMonth.ID;
                    }
                }

                // Rebuilt after the years settle, so each list matches the final StartYear and
                // EndYear.
                StartMonths = new();
                foreach (MonthModel item in Months)
                {
                    StartMonths.Add(item);
                }
                if (StartYear == DateTime.Now.Year)
                {
                    StartMonths.RemoveAll(x => x.ID > DateTime.Now.Month);
                }

                EndMonths = new();
                foreach (MonthModel item in Months)
                {
                    EndMonths.Add(item);
                }
                if (EndYear == DateTime.Now.Year)
                {
                    EndMonths.RemoveAll(x => x.ID > DateTime.Now.Month);
                }

                AppState.UpdateDateFilter(this, StartMonth, StartYear, EndMonth, EndYear);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Mirror of OnStartMonthChange. If the new end month is earlier than the start month in
        /// the same year, the start resets to January. If the start year is later, the start moves
        /// to January of the end year. An end month past the current month of the current year is
        /// then pulled back to the current month.
        /// </summary>
        async Task OnEndMonthChange(object value, string name)
        {
            if (value != null)
            {
                EndMonth = Months.FirstOrDefault(item => item.ID == (int)value);
                SelectedEndMonthID = EndMonth.ID;
                if (SelectedEndYear >= SelectedStartYear)
                {
                    if (SelectedEndYear == SelectedStartYear)
                    {
                        if (SelectedEndMonthID < SelectedStartMonthID)
                        {

                            StartMonth = Months.FirstOrDefault(item => item.ID == 1);
                            SelectedStartMonthID = StartMonth.ID;
                        }
                    }
                }
                else
                {
                    // The start moves to January of the end year, so the range begins no later
                    // than it ends.
                    StartYear = SelectedEndYear;
                    StartMonth = Months.FirstOrDefault(item => item.ID == 1);
                    SelectedStartMonthID = StartMonth.ID;
                    SelectedStartYear = StartYear;
                }

                if (SelectedEndYear == DateTime.Now.Year)
                {
                    if (SelectedEndMonthID > DateTime.Now.Month)
                    {
                        EndMonth = Months.FirstOrDefault(x => x.ID == DateTime.Now.Month);
                        SelectedEndMonthID = EndMonth.ID;
                    }
                }

                AppState.UpdateDateFilter(this, StartMonth, StartYear, EndMonth, EndYear);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// EndMonths is rebuilt here. A start year set through the else branch is a past year, so
        /// StartMonths then gets every month.
        /// </summary>
        async Task OnEndYearChange(object value, string name)
        {
            if (value != null)
            {
                // Same ordering rules as OnEndMonthChange, applied after the end year changes.
                EndYear = (int)value;
                SelectedEndYear = EndYear;
                if (SelectedEndYear >= SelectedStartYear)
                {
                    if (SelectedEndYear == SelectedStartYear)
                    {
                        if (SelectedEndMonthID < SelectedStartMonthID)
                        {
                            StartMonth = Months.FirstOrDefault(item => item.ID == 1);
                            SelectedStartMonthID = StartMonth.ID;
                        }
                    }
                }
               else
                {
                    StartYear = SelectedEndYear;
                    StartMonth = Months.FirstOrDefault(item => item.ID == 1);
                    SelectedStartMonthID = StartMonth.ID;
                    SelectedStartYear = StartYear;
                    StartMonths = new(Months);
                }

                // The clamp comes before the rebuild below, so the kept end month is one the
                // trimmed EndMonths list still contains.
                if (SelectedEndYear == DateTime.Now.Year)
                {
                    if (SelectedEndMonthID > DateTime.Now.Month)
                    {
                        EndMonth = Months.FirstOrDefault(x => x.ID == DateTime.Now.Month);
                        SelectedEndMonthID = EndMonth.ID;
                    }
                }

                EndMonths = new();
                foreach (MonthModel item in Months)
                {
                    EndMonths.Add(item);
                }
                if (EndYear == DateTime.Now.Year)
                {
                    EndMonths.RemoveAll(x => x.ID > DateTime.Now.Month);
                }

                AppState.UpdateDateFilter(this, StartMonth, StartYear, EndMonth, EndYear);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Records the current URI before navigation happens, so the Filters link can point back to
        /// it on the filters page, and hands it to the parent.
        /// </summary>
        public async Task OnOpenBRANELORFilters()
        {
            previousPage = _navManager.Uri;
            await this.OnBRANELORFiltersOpenHandler.InvokeAsync(previousPage);
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Events raised with this component as the source are ignored, since the handlers have
        /// already updated its fields. Only ShowFullDateSelector is re-read from AppState. Other
        /// changes just trigger a re-render, and the date fields keep their values.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                if (Property == "BrowserDimension")
                {
                    ShowFullDateSelector = AppState.ShouldFilterBarShow;
                }

                // The event can come from outside the renderer's context, so the re-render is sent
                // through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            }
        }
        protected override void OnInitialized()
        {
            // This wraps the async handler so it fits the Action<ComponentBase, string> signature
            // of the event.
            stateChangedHandler = async (Source, Property) => await AppState_StateChanged(Source, Property);
            AppState.StateChanged += stateChangedHandler;
        }

        /// <summary>
        /// Blazor calls this when the component is removed. Unsubscribing stops AppState from
        /// keeping a reference to this component and calling into it.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= stateChangedHandler;
        }
        #endregion Methods
    }
}
