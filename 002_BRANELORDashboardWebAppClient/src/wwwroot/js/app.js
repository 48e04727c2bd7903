// Page scripts for the BRANELOR Data Dashboard client: window size reporting, SVG charts and tile
// maps, CSV and image downloads. Plain JavaScript; every function the C# calls is global (window.X).
(function ()
{
    "use strict";

    var ASSEMBLY = "BRANELOR.Dashboard.WebApp.Client";
    var resizeListening = false, resizeTimer = null;

    function reportDimensions()
    {
        if (window.DotNet && DotNet.invokeMethodAsync)
        {
            DotNet.invokeMethodAsync(ASSEMBLY, "UpdateBrowserDimensions", window.innerWidth, window.innerHeight)
                .catch(function (e) { console.warn("UpdateBrowserDimensions failed", e); });
        }
    }

    // Reports the window size now and after every resize (debounced); the listener is added once.
    window.BodyResized = function ()
    {
        reportDimensions();
        if (resizeListening) { return; }
        resizeListening = true;
        window.addEventListener("resize", function ()
        {
            clearTimeout(resizeTimer);
            resizeTimer = setTimeout(reportDimensions, 150);
        });
    };
})();
