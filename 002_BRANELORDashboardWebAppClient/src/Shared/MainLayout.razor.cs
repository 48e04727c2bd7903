/*
 * Lays out pages by building the render tree in code. Signed-in users get a fixed header holding
 * NavMenu, an optional fixed filter side panel, the page body and a footer, while others see only
 * the body. The last path segment of the page the menu was opened from is kept in PreviousPage and
 * cascaded under that name to both the header and the body. At start the layout subscribes to
 * AppState's StateChanged event and tells script the body was resized. When the filter bar is
 * hidden, it also fills any lookup lists AppState does not yet hold.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using AntDesign;

namespace BRANELOR.Dashboard.WebApp.Client.Shared
{
    public class MainLayout : LayoutComponentBase, IDisposable
    {

        /// <summary>
        /// Last path segment of the address the mobile menu was opened from; null until the menu
        /// has been opened once.
        /// </summary>
        public string PreviousPage { get; set; }
        /// <summary>
        /// Copied from AppState.ShouldFilterBarShow at start and on each BrowserDimension change;
        /// RenderMain reads it to decide whether the side panel exists at all.
        /// </summary>
        bool ShowFilterBar { get; set; } = false;


        protected async Task OnBRANELORMenuOpenHandler(string previousPage)
        {
            PreviousPage = previousPage.Split("/").Last();

            await Task.CompletedTask;
        }

        [Inject]
        private IDataPopulatorService DataPopulatorService { get; set; }
        [Inject]
        private ILocationFilterMenuService LocationFilterMenuService { get; set; }
        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private IJSRuntime iJSRuntime { get; set; }

        [Inject]
        private NavigationManager _navManager { get; set; }

        /// <summary>
        /// AuthorizeView picks one of the two fragments from the authentication state; both lambdas
        /// ignore that state and render the same content whatever it holds.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorized));
            builder.AddAttribute(2, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderNotAuthorized));
            builder.CloseComponent();
        }

        private void RenderAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Layout>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderPage);
            builder.CloseComponent();
        }

        private void RenderPage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Header>(0);
            // Fixed positioning keeps the header on screen while the page scrolls, and z-index 1
            // keeps it above the content beneath.
            builder.AddAttribute(1, "Style", "position: fixed; z-index: 1; width: 100%; ");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderHeader);
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Layout>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderMain);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            // A named cascade reaches only parameters that ask for "PreviousPage" by that name.
            builder.OpenComponent<CascadingValue<string>>(0);
            builder.AddAttribute(1, "Value", PreviousPage);
            builder.AddAttribute(2, "Name", "PreviousPage");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(navBuilder =>
            {
                navBuilder.OpenComponent<NavMenu>(0);
                navBuilder.AddAttribute(1, "OnBRANELORMenuOpenHandler", EventCallback.Factory.Create<string>(this, OnBRANELORMenuOpenHandler));
                navBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderMain(RenderTreeBuilder builder)
        {
            // The side panel is hidden on the mobile menu and filters pages and whenever the app state says the
            // filter bar should not show.
            if (!_navManager.Uri.Contains("mcsmenu") && !_navManager.Uri.Contains("mcsfilters") && ShowFilterBar)
            {
                // Being fixed 160px from the top, this panel stays put while the page scrolls but
                // takes no room in the layout flow.
                builder.OpenComponent<Sider>(0);
                builder.AddAttribute(1, "Width", 270);
                builder.AddAttribute(2, "Style", "overflow: auto;height: 78vh;position: fixed;left: 0;top:160px;  z-index: 1;");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(siderBuilder =>
                {
                    siderBuilder.OpenComponent<FilterMenu>(0);
                    siderBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                // This empty Sider of the same width stays in the flow and holds the left column
                // open, so Content starts beside the fixed panel instead of under it.
                builder.OpenComponent<Sider>(4);
                builder.AddAttribute(5, "Width", 270);
                builder.AddAttribute(6, "Style", "z-index: 0;");
                builder.CloseComponent();
            }

            builder.OpenComponent<AntDesign.Content>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            // The line breaks push the page down so the fixed header does not cover the top of the
            // content.
            builder.AddMarkupContent(0, "<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n");

            builder.OpenComponent<CascadingValue<string>>(1);
            builder.AddAttribute(2, "Value", PreviousPage);
            builder.AddAttribute(3, "Name", "PreviousPage");
            // Body gets the same named cascade as the header, so pages can read which page the
            // menu was opened from.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(bodyBuilder => bodyBuilder.AddContent(0, Body)));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Footer>(5);
            builder.AddAttribute(6, "class", "bg-branelor-dark-footer");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenComponent<Footer>(0);
                footerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Signed-out users get the bare body with no header, filter panel, footer or PreviousPage
        /// cascade.
        /// </summary>
        private void RenderNotAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Content>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(bodyBuilder => bodyBuilder.AddContent(0, Body)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each list is fetched only while AppState still holds null for it, so later runs skip
        /// lists already present. The whole block is skipped when the filter bar shows.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await iJSRuntime.InvokeVoidAsync("BodyResized");

            ShowFilterBar = AppState.ShouldFilterBarShow;

            if (!ShowFilterBar)
            {
                // Populate the possible Local Authorities

                if (AppState.PossibleLocalAuthorities == null)
                {

                    List<LocalAuthority> PossibleLocalAuthorities = await LocationFilterMenuService.GetLocalAuthorities();

                    // If AppState raises StateChanged with this layout as the source,
                    // AppState_StateChanged skips the extra re-render unless the property is
                    // BrowserDimension.
                    await AppState.PopulatePossibleLocalAuthorities(this, PossibleLocalAuthorities);

                }


                // Populate the possible Technologies
                if (AppState.PossibleTechnologies == null)
                {
                    List<Technology> PossibleTechnologies = await DataPopulatorService.GetAllowedTechnologyTypes();



                    await AppState.PopulatePossibleTechnologies(this, PossibleTechnologies);

                }

                // Populate the possible Installation Types
                if (AppState.PossibleInstallationTypes == null)
                {
                    List<InstallationType> PossibleInstallationTypes = await DataPopulatorService.GetAllowedInstallationTypes();

                    await AppState.PopulatePossibleInstallationTypes(this, PossibleInstallationTypes);

                }

            }



        }

        /// <summary>
        /// A change raised by another component re-renders the layout. A BrowserDimension change
        /// from any source also refreshes ShowFilterBar first, so one event can request two
        /// renders. InvokeAsync moves the work onto the renderer's context, as the event may be
        /// raised outside it.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {
                await InvokeAsync(StateHasChanged);
            }
            if (Property == "BrowserDimension")
            {
                ShowFilterBar = AppState.ShouldFilterBarShow;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Void wrapper so the Task-returning handler can be attached to StateChanged; exceptions
        /// inside it are not seen by the code raising the event.
        /// </summary>
        private async void OnAppStateChanged(ComponentBase Source, string Property)
        {
            await AppState_StateChanged(Source, Property);
        }

        /// <summary>
        /// Blazor runs this before OnInitializedAsync, so changes raised while the lists load
        /// already reach this layout.
        /// </summary>
        protected override void OnInitialized()
        {
            AppState.StateChanged += OnAppStateChanged;
        }
        /// <summary>
        /// Removes the handler so AppState no longer calls or holds a disposed layout.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= OnAppStateChanged;
        }
    }

}
