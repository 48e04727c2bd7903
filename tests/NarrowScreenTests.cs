/*
 * Renders navigation and filter components in a plain bUnit context with AntDesign registered, and
 * checks how they change with the current page and browser width. Loose JS interop returns default
 * results for calls that are not set up, while the window-size call returns 1300 by 800. Tests
 * that need an AppState register their own, with dimensions set before rendering.
 */
using AntDesign;
using BRANELOR.Dashboard.WebApp.Client.Pages;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Client.Shared;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BRANELOR.Dashboard.Tests
{
    public class NarrowScreenTests : BunitContext
    {
        public NarrowScreenTests()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddAntDesign();
            // AntDesign's Row reads the window size on its first render.
            JSInterop.Setup<AntDesign.JsInterop.Window>("AntDesign.interop.domInfoHelper.getWindow")
                .SetResult(new AntDesign.JsInterop.Window { InnerWidth = 1300, InnerHeight = 800 });
        }

        [Fact]
        public void BRANELORMenu_MarksTheLinkOfThePageItWasOpenedFrom()
        {
            // The cascading "PreviousPage" value decides which menu link gets the active class.
            var menu = Render<BRANELORMenu>(parameters => parameters.AddCascadingValue("PreviousPage", "SchemeInsights"));

            Assert.Contains("active", menu.Find("a[href=SchemeInsights]").ClassName);
            Assert.DoesNotContain("active", menu.Find("a[href=InstallationInsights]").ClassName);
        }

        [Fact]
        public void NavMenu_ShowsTheCloseIconOnceTheMenuPageIsOpened()
        {
            var appState = new AppState();
            // At a width of 700 the menu shows its link to mcsmenu.
            appState.UpdateBrowserDimensions(null, 700, 800);
            Services.AddSingleton(appState);
            var navigationManager = Services.GetRequiredService<NavigationManager>();

            var navMenu = Render<NavMenu>();
            Assert.Single(navMenu.FindAll("a[href=mcsmenu]"));

            // Opening the menu page replaces that link with the close icon, and the filters link
            // is absent as well.
            navigationManager.NavigateTo("mcsmenu");
            navMenu.WaitForAssertion(() => Assert.Empty(navMenu.FindAll("a[href=mcsmenu]")));
            Assert.Empty(navMenu.FindAll("a[href=mcsfilters]"));
        }

        [Fact]
        public void DateSelector_SwitchesToItsCompactLayoutUnderItsWidthBound()
        {
            var appState = new AppState();
            appState.UpdateBrowserDimensions(null, 700, 800);
            Services.AddSingleton(appState);

            var selector = Render<DateSelector>();
            // At a width of 700 the selector shows a Filters link; widening to 1300 must remove
            // it.
            Assert.Equal("Filters", selector.Find("a[href=mcsfilters]").TextContent);

            appState.UpdateBrowserDimensions(null, 1300, 800);
            selector.WaitForAssertion(() => Assert.Empty(selector.FindAll("a[href=mcsfilters]")));
        }
    }
}
