/*
 * Builds the page header: the brand title, links to the two insight pages, a menu icon and, except
 * on the mobile menu page, the date selector. Whether the address contains "mcsmenu" decides
 * between the close icon and the burger icon. The burger shows only when AppState's flag allows
 * it, a flag read at start and again on BrowserDimension changes from other components. Clicking
 * the burger stores the current address and passes it to the parent through
 * OnBRANELORMenuOpenHandler, and on this instance the close icon links back to that address.
 * Subscriptions made in OnInitialized are undone in Dispose.
 */
using BRANELOR.Dashboard.WebApp.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using AntDesign;

namespace BRANELOR.Dashboard.WebApp.Client.Shared
{
    public class NavMenu : ComponentBase, IDisposable
    {

        /// <summary>
        /// Raised with the full current address when the burger is clicked; MainLayout trims it to
        /// the last segment.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnBRANELORMenuOpenHandler { get; set; }

        /// <summary>
        /// Copied from AppState.ShowNavBurgerMenuIcon; when false and off the menu page, no icon is
        /// drawn.
        /// </summary>
        bool ShowNavBurgerMenuIcon { get; set; }

        [Inject]
        private AppState AppState { get; set; }

        /// <summary>
        /// Holds the full absolute address from the burger click, unlike PreviousPage, which holds
        /// only a segment.
        /// </summary>
        public string previousPage = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Read once per render and handed to the fragments so the extras and the content slot
            // agree. Contains matches anywhere, so a query string holding "mcsmenu" also counts.
            bool onMenuPage = _navManager.Uri.Contains("mcsmenu");

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "site-page-header-ghost-wrapper");
            builder.OpenComponent<PageHeader>(2);
            builder.AddAttribute(3, "PageHeaderTitle", (RenderFragment)RenderTitle);
            builder.AddAttribute(4, "PageHeaderExtra", (RenderFragment)(extraBuilder => RenderExtra(extraBuilder, onMenuPage)));
            // The date selector is left out while the mobile menu page is shown. The attribute is
            // always given, as a left-out parameter would keep its earlier value.
            builder.AddAttribute(5, "PageHeaderContent", onMenuPage ? null : (RenderFragment)RenderDateSelector);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"navbar-brand-branelor\"><a href=\"https://certifier.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"70\"></a></div>\r\n");
            builder.AddMarkupContent(1, "<div class=\"app-title\"><h1>The BRANELOR Data Dashboard</h1></div>");
        }

        private void RenderExtra(RenderTreeBuilder builder, bool onMenuPage)
        {
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(rowBuilder => RenderNavigation(rowBuilder, onMenuPage)));
            builder.CloseComponent();
        }

        private void RenderNavigation(RenderTreeBuilder builder, bool onMenuPage)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "branelor-menu-navbar-large");
            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", onMenuPage ? "navbar-nav ml-auto" : "navbar-nav");
            RenderNavItem(builder, "InstallationInsights", "Installation Insights");
            RenderNavItem(builder, "SchemeInsights", "Scheme Insights");
            builder.CloseElement();
            builder.CloseElement();

            // The two branches use separate sequence numbers, 4 to 8 and 9 to 14, so switching
            // icons replaces the frames instead of patching one into the other.
            if (onMenuPage)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "nav-menu-icon");
                builder.OpenComponent<NavLink>(6);
                // previousPage is set only in OnOpenBRANELORMenu on this instance, so a fresh
                // instance links to an empty href.
                builder.AddAttribute(7, "href", previousPage);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(iconBuilder => RenderIcon(iconBuilder, "Close")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (ShowNavBurgerMenuIcon)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "nav-menu-icon");
                builder.OpenComponent<NavLink>(11);
                builder.AddAttribute(12, "href", "mcsmenu");
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenBRANELORMenu));
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(iconBuilder => RenderIcon(iconBuilder, "menu")));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// OpenRegion gives each call its own sequence-number scope, so the numbers inside restart
        /// at 0 and the helper can be called twice in one list without clashing with the caller's
        /// numbers.
        /// </summary>
        private static void RenderNavItem(RenderTreeBuilder builder, string href, string text)
        {
            builder.OpenRegion(0);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item nav-item-branelor page-nav-item");
            builder.OpenComponent<NavLink>(2);
            builder.AddAttribute(3, "class", "nav-link nav-link-branelor");
            builder.AddAttribute(4, "href", href);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderIcon(RenderTreeBuilder builder, string type)
        {
            builder.OpenComponent<Icon>(0);
            builder.AddAttribute(1, "Type", type);
            builder.AddAttribute(2, "Theme", "outline");
            builder.CloseComponent();
        }

        private void RenderDateSelector(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DateSelector>(0);
            // The date selector reports the page it opens filters from through this callback.
            builder.AddAttribute(1, "OnBRANELORFiltersOpenHandler", EventCallback.Factory.Create<string>(this, OnBRANELORFiltersOpenHandler));
            builder.CloseComponent();
        }

        /// <summary>
        /// Reads the burger flag once at start; later values arrive only through BrowserDimension
        /// events from other components.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            ShowNavBurgerMenuIcon = AppState.ShowNavBurgerMenuIcon;
            await Task.CompletedTask;
        }

        public async Task OnOpenBRANELORMenu()
        {

            previousPage = _navManager.Uri;

            await OnBRANELORMenuOpenHandler.InvokeAsync(previousPage);

        }

        public string PreviousPage { get; set; }
        protected async Task OnBRANELORFiltersOpenHandler(string previousPage)
        {
            PreviousPage = previousPage.Split("/").Last();

            await Task.CompletedTask;
        }

        [Inject]
        private NavigationManager _navManager { get; set; }

        /// <summary>
        /// Events raised with this component as the source are ignored altogether. From any other
        /// source, a BrowserDimension change refreshes the burger flag, and every change re-renders
        /// through InvokeAsync, because the event may arrive outside the renderer's context.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            if (Source != this)
            {

                if (Property == "BrowserDimension")
                {
                    ShowNavBurgerMenuIcon = AppState.ShowNavBurgerMenuIcon;

                }
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Void wrapper for attaching the Task-returning handler to StateChanged.
        /// </summary>
        private async void OnAppStateChanged(ComponentBase Source, string Property)
        {
            await AppState_StateChanged(Source, Property);
        }

        protected override void OnInitialized()
        {
            AppState.StateChanged += OnAppStateChanged;
            // The header is redrawn on every page change, as it reads the address.
            _navManager.LocationChanged += OnLocationChanged;
        }

        /// <summary>
        /// Re-rendering recomputes onMenuPage, so the icons and the date selector follow the new
        /// address.
        /// </summary>
        private void OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Both subscriptions are removed so neither AppState nor NavigationManager keeps calling a
        /// disposed header.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= OnAppStateChanged;
            _navManager.LocationChanged -= OnLocationChanged;

        }
    }
}
