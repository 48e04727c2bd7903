/*
 * Renders the installation uptake map's filter panel and download menu, and keeps a single uptake
 * filter choice in step with the shared AppState. Eight choices, lower or higher than average for
 * four measures, map to codes 1 to 8 in UptakeFilterSelection, with 0 for none. Each click handler
 * rewrites the flags in AppState.SelectedUptakeFilterDictionary, restyles the category buttons and
 * reports the code through AppState.UpdateUptakeFilter. BuildRenderTree draws either four expanded
 * cards or four collapsible panels, chosen by a flag copied from AppState. StateChanged is
 * subscribed on initialization, unsubscribed on dispose, and triggers re-renders.
 */
using AntDesign;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using OneOf;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace BRANELOR.Dashboard.WebApp.Client.Components.InstallationStatisticsComponents
{
    /// <summary>
    /// Built with a hand-written BuildRenderTree rather than markup, so every element's sequence
    /// number is chosen in this class. IDisposable is implemented so the AppState event
    /// subscription can be dropped when the component is removed.
    /// </summary>
    public class InstallationUptakeFilters : ComponentBase, IDisposable
    {
        /// <summary>
        /// The injected services below are filled in by Blazor before initialization and are used
        /// without null checks.
        /// </summary>
        [Inject]
        private IInstallationStatisticsService InstallationStatisticsService { get; set; }

        [Inject]
        private IDataExportService DataExportService { get; set; }

        [Inject]
        private IJSRuntime iJSRuntime { get; set; }

        /// <summary>
        /// Shared state holding the selected filter flags, the layout flag and the filter settings
        /// used by downloads. This component both writes to it and listens to its StateChanged
        /// event.
        /// </summary>
        [Inject]
        private AppState AppState { get; set; }

        /// <summary>
        /// Open or closed flag for each collapsed panel, keyed by the same names passed as Panel
        /// keys in the collapsed layout. The toggle handlers index it with fixed strings, so
        /// renaming a key here without changing them throws KeyNotFoundException on the next click.
        /// </summary>
        private Dictionary<string, bool> CollapsedFiltersOpen = new Dictionary<string, bool>() {
            {"GDHI", false}, 
            {"FUEL POVERTY", false},
            {"GAS NETWORK", false},
            {"RURAL HOUSEHOLDS", false}
        };

        /// <summary>
        /// Base name for downloads; each handler adds a suffix, e.g. the data download becomes
        /// "BRANELOR_installation_uptake_map_data.zip".
        /// </summary>
        private string fileName = "BRANELOR_installation_uptake_map";

        /// <summary>
        /// Element id handed to the PDF and image export scripts together with the file name.
        /// </summary>
        private string visualisationID = "installation_uptake_area";
        private string titleID = "installation_uptake_area_title_holder";
        private string filterListID = "installation_uptake_area_filter_list_holder";
        /// <summary>
        /// Passed unchanged to both export scripts; nothing in this class sets it, so every export
        /// call sends false.
        /// </summary>
        private bool isLightTheme = false;

        /// <summary>
        /// Ids of the zoom buttons and their symbols, sent with every PDF and image export call.
        /// </summary>
        private List<string> decorationIDs = new List<string>() { "zoom-in-btn", "zoom-out-btn", "zoom-in-btn-symbol", "zoom-out-btn-symbol" };

        /// <summary>
        /// Category button classes. Every assignment of the active class also sets the other three
        /// buttons to the standard class, so at most one category button looks active at any time.
        /// </summary>
        private static string UptakeFilterButtonActiveStyle = "installation-uptake-filter-button-active";
        private static string UptakeFilterButtonStandardStyle = "installation-uptake-filter-button";

        private string GDHIFilterButtonStyle { get; set; } = UptakeFilterButtonStandardStyle;
        private string FuelPovertyFilterButtonStyle { get; set; } = UptakeFilterButtonStandardStyle;
        private string GasNetworkFilterButtonStyle { get; set; } = UptakeFilterButtonStandardStyle;
        private string RuralHouseholdsFilterButtonStyle { get; set; } = UptakeFilterButtonStandardStyle;

        /// <summary>
        /// Collapsed panel styles. Each active value keeps the standard class and adds an active
        /// modifier, so switching between them only adds or removes that modifier.
        /// </summary>
        private static string UptakeFilterCollapsedButtonActiveStyle = "uptake-filter-collapse-button uptake-filter-collapse-button-active";
        private static string UptakeFilterCollapsedButtonStandardStyle = "uptake-filter-collapse-button";
        private static string UptakeFilterCollapsedHeaderFontActiveStyle = "uptake-filter-collapse-headder-font uptake-filter-collapse-headder-font-active";
        private static string UptakeFilterCollapsedHeaderFontStandardStyle = "uptake-filter-collapse-headder-font";

        /// <summary>
        /// Per-panel button and header classes, swapped by the matching collapse toggle handler and
        /// read when the collapsed layout is rendered.
        /// </summary>
        private string UptakeFilterGDHICollapsedButtonStyle { get; set; } = UptakeFilterCollapsedButtonStandardStyle;
        private string UptakeFilterGDHICollapsedHeaderFontStyle { get; set; } = UptakeFilterCollapsedHeaderFontStandardStyle;

        private string UptakeFilterFuelPovertyCollapsedButtonStyle { get; set; } = UptakeFilterCollapsedButtonStandardStyle;
        private string UptakeFilterFuelPovertyCollapsedHeaderFontStyle { get; set; } = UptakeFilterCollapsedHeaderFontStandardStyle;

        private string UptakeFilterGasNetworkCollapsedButtonStyle { get; set; } = UptakeFilterCollapsedButtonStandardStyle;
        private string UptakeFilterGasNetworkCollapsedHeaderFontStyle { get; set; } = UptakeFilterCollapsedHeaderFontStandardStyle;

        private string UptakeFilterRuralHouseholdsCollapsedButtonStyle { get; set; } = UptakeFilterCollapsedButtonStandardStyle;
        private string UptakeFilterRuralHouseholdsCollapsedHeaderFontStyle { get; set; } = UptakeFilterCollapsedHeaderFontStandardStyle;

        /// <summary>
        /// Fixed HTML shown in the download card's information popover. It is emitted as raw
        /// markup, so it must stay well-formed HTML.
        /// </summary>
        private const string InformationMarkup = "<ul><li>The toggle menu allows you to select different criteria to compare against the area averages. When you make a selection (e.g., lower than average household income), any locations that meet the criteria will be highlighted on the map. The information displayed will depend on the location type you select (e.g., national, local authority, region, etc.) Please see the ‘About the BRANELOR Data Dashboard’ webpage for data sources.</li></ul>";

        /// <summary>
        /// Flips the GDHI panel's open flag and swaps its button and header classes to match. The
        /// keys argument from Collapse.OnChange is ignored: the flag simply alternates on every
        /// change event. It starts false, so the first change sets it true with active styles and
        /// the second sets it back.
        /// </summary>
        private void OnCollapsedGDHIClick(string[] keys)
        {
            if (CollapsedFiltersOpen["GDHI"])
            {
                UptakeFilterGDHICollapsedButtonStyle = UptakeFilterCollapsedButtonStandardStyle;
                UptakeFilterGDHICollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontStandardStyle;
                CollapsedFiltersOpen["GDHI"] = false;
            }
            else
            {
                UptakeFilterGDHICollapsedButtonStyle = UptakeFilterCollapsedButtonActiveStyle;
                UptakeFilterGDHICollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontActiveStyle;
                CollapsedFiltersOpen["GDHI"] = true;
            }
        }

        /// <summary>
        /// Same toggle as the GDHI panel, applied to the fuel poverty flag and styles.
        /// </summary>
        private void OnCollapsedFuelPovertyClick(string[] keys)
        {
            if (CollapsedFiltersOpen["FUEL POVERTY"])
            {
                UptakeFilterFuelPovertyCollapsedButtonStyle = UptakeFilterCollapsedButtonStandardStyle;
                UptakeFilterFuelPovertyCollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontStandardStyle;
                CollapsedFiltersOpen["FUEL POVERTY"] = false;
            }
            else
            {
                UptakeFilterFuelPovertyCollapsedButtonStyle = UptakeFilterCollapsedButtonActiveStyle;
                UptakeFilterFuelPovertyCollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontActiveStyle;
                CollapsedFiltersOpen["FUEL POVERTY"] = true;
            }
        }

        /// <summary>
        /// Same toggle, applied to the gas network flag and styles.
        /// </summary>
        private void OnCollapsedGasNetworkClick(string[] keys)
        {
            if (CollapsedFiltersOpen["GAS NETWORK"])
            {
                UptakeFilterGasNetworkCollapsedButtonStyle = UptakeFilterCollapsedButtonStandardStyle;
                UptakeFilterGasNetworkCollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontStandardStyle;
                CollapsedFiltersOpen["GAS NETWORK"] = false;
            }
            else
            {
                UptakeFilterGasNetworkCollapsedButtonStyle = UptakeFilterCollapsedButtonActiveStyle;
                UptakeFilterGasNetworkCollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontActiveStyle;
                CollapsedFiltersOpen["GAS NETWORK"] = true;
            }
        }

        /// <summary>
        /// Same toggle, applied to the rural households flag and styles.
        /// </summary>
        private void OnCollapsedRuralHouseholdsClick(string[] keys)
        {
            if (CollapsedFiltersOpen["RURAL HOUSEHOLDS"])
            {
                UptakeFilterRuralHouseholdsCollapsedButtonStyle = UptakeFilterCollapsedButtonStandardStyle;
                UptakeFilterRuralHouseholdsCollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontStandardStyle;
                CollapsedFiltersOpen["RURAL HOUSEHOLDS"] = false;
            }
            else
            {
                UptakeFilterRuralHouseholdsCollapsedButtonStyle = UptakeFilterCollapsedButtonActiveStyle;
                UptakeFilterRuralHouseholdsCollapsedHeaderFontStyle = UptakeFilterCollapsedHeaderFontActiveStyle;
                CollapsedFiltersOpen["RURAL HOUSEHOLDS"] = true;
            }
        }

        /// <summary>
        /// Chooses between the expanded card layout (true) and the collapsed panel layout (false)
        /// in BuildRenderTree. It is copied from AppState at start-up and again on BrowserDimension
        /// changes.
        /// </summary>
        private bool ShowExpandedUptakeFilters { get; set; }

        /// <summary>
        /// Copies the layout flag once the component starts. Blazor runs OnInitialized before this,
        /// so the StateChanged subscription already exists when the copy is made.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            ShowExpandedUptakeFilters = AppState.ShowExpandedUptakeFilters;

            await Task.CompletedTask;
        }

        /// <summary>
        /// Asks the page's DownloadPDFFile script to export the visualisation element as a file
        /// named with the _pdf suffix.
        /// </summary>
        private async Task installationUptakeMapDownloadPDFButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("DownloadPDFFile", fileName + "_pdf", visualisationID, decorationIDs, isLightTheme);
        }

        /// <summary>
        /// Fetches the CSV files for the current AppState filter settings and zips them through
        /// DataExportService.SaveZip. The result goes to the DownloadCSVFile script with a zip MIME
        /// type. Nothing here catches an exception from the fetch, so one thrown there ends the
        /// handler before the script is called.
        /// </summary>
        private async Task installationUptakeMapDownloadCSVButtonOnClick(MouseEventArgs args)
        {
            List<CSVFile> csvFiles = await InstallationStatisticsService.GetInstallationUptakeCSVFiles(AppState.GetFilterSettings());

            string mimeType = "application/zip;charset=utf-8;";
            await iJSRuntime.InvokeVoidAsync("DownloadCSVFile", fileName + "_data.zip", mimeType, DataExportService.SaveZip(csvFiles));
        }

        /// <summary>
        /// Sends the current filter settings to ConvertVisualisation, together with the element id,
        /// the zoom control ids and the theme flag. The file name uses the _image suffix.
        /// </summary>
        private async Task installationUptakeMapDownloadImageButtonOnClick(MouseEventArgs args)
        {
            await iJSRuntime.InvokeVoidAsync("ConvertVisualisation", fileName + "_image", visualisationID, decorationIDs, isLightTheme, AppState.GetFilterSettings());
        }

        /// <summary>
        /// Current choice: 0 means none, 1 and 2 are lower and higher GDHI, 3 and 4 fuel poverty, 5
        /// and 6 off gas grid, 7 and 8 rural households. Odd codes are always the lower option.
        /// Every category button and radio handler tests and sets this value, then passes it to
        /// AppState.UpdateUptakeFilter.
        /// </summary>
        private int UptakeFilterSelection = 0;

        /// <summary>
        /// Category button for GDHI. If either GDHI choice (1 or 2) is active, it clears both and
        /// returns to 0; otherwise it clears every flag and picks the lower option. For example,
        /// with code 3 active a click gives code 1 with only LowerGDHI true. With code 2 active, a
        /// click gives 0 and no active button.
        /// </summary>
        private async Task OnGDHIFilterButtonClicked()
        {
            // Styles are set for the select case first; the deselect branch below resets the GDHI
            // button again.
            GDHIFilterButtonStyle = UptakeFilterButtonActiveStyle;
            FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
            GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
            RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;

            // If already selected then deselect
            if(UptakeFilterSelection == 1 || UptakeFilterSelection == 2)
            {
                UptakeFilterSelection = 0;

                AppState.SelectedUptakeFilterDictionary["LowerGDHI"] = false;
                AppState.SelectedUptakeFilterDictionary["HigherGDHI"] = false;

                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }
            // Else select first option
            else
            {
                // Clearing every flag first keeps at most one flag true when switching from
                // another category.
                foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
                {
                    AppState.SelectedUptakeFilterDictionary[key] = false;
                }

                UptakeFilterSelection = 1;
                AppState.SelectedUptakeFilterDictionary["LowerGDHI"] = true;
            }
            
            // Both branches report the new code with this component as source. StateChanged events
            // carrying this component as source are skipped in AppState_StateChanged.
            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Same select-or-deselect rule as the GDHI button, for codes 3 and 4. For example, a click
        /// with code 6 active clears everything and selects 3 (LowerFuelPoverty).
        /// </summary>
        private async Task OnFuelPovertyFilterButtonClicked()
        {
            FuelPovertyFilterButtonStyle = UptakeFilterButtonActiveStyle;
            GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
            GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
            RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;

            // If already selected then deselect
            if (UptakeFilterSelection == 3 || UptakeFilterSelection == 4)
            {
                UptakeFilterSelection = 0;

                AppState.SelectedUptakeFilterDictionary["LowerFuelPoverty"] = false;
                AppState.SelectedUptakeFilterDictionary["HigherFuelPoverty"] = false;

                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }
            // Else select first option
            else
            {
                foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
                {
                    AppState.SelectedUptakeFilterDictionary[key] = false;
                }

                UptakeFilterSelection = 3;
                AppState.SelectedUptakeFilterDictionary["LowerFuelPoverty"] = true;
            }
            
            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Same rule for the gas network pair, codes 5 and 6, selecting LowerOffGasGrid when
        /// nothing in the pair is active.
        /// </summary>
        private async Task OnGasNetworkFilterButtonClicked()
        {
            GasNetworkFilterButtonStyle = UptakeFilterButtonActiveStyle;
            FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
            GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
            RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;

            // If already selected then deselect
            if (UptakeFilterSelection == 5 || UptakeFilterSelection == 6)
            {
                UptakeFilterSelection = 0;

                AppState.SelectedUptakeFilterDictionary["LowerOffGasGrid"] = false;
                AppState.SelectedUptakeFilterDictionary["HigherOffGasGrid"] = false;

                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }
            // Else select first option
            else
            {
                foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
                {
                    AppState.SelectedUptakeFilterDictionary[key] = false;
                }

                UptakeFilterSelection = 5;
                AppState.SelectedUptakeFilterDictionary["LowerOffGasGrid"] = true;
            }
            
            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Same rule for rural households, codes 7 and 8, selecting LowerRuralHouseholds when
        /// nothing in the pair is active.
        /// </summary>
        private async Task OnRuralHouseholdsFilterButtonClicked()
        {
            RuralHouseholdsFilterButtonStyle = UptakeFilterButtonActiveStyle;
            GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
            FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
            GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;

            // If already selected then deselect
            if (UptakeFilterSelection == 7 || UptakeFilterSelection == 8)
            {
                UptakeFilterSelection = 0;

                AppState.SelectedUptakeFilterDictionary["LowerRuralHouseholds"] = false;
                AppState.SelectedUptakeFilterDictionary["HigherRuralHouseholds"] = false;

                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }
            // Else select first option
            else
            {
                foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
                {
                    AppState.SelectedUptakeFilterDictionary[key] = false;
                }

                UptakeFilterSelection = 7;
                AppState.SelectedUptakeFilterDictionary["LowerRuralHouseholds"] = true;
            }
            
            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Radio handler for lower GDHI. It always clears every flag first. If code 1 is already
        /// active it deselects; otherwise it sets LowerGDHI, code 1 and the GDHI button style.
        /// Clicking it while code 2 is active therefore switches straight to 1 rather than
        /// deselecting.
        /// </summary>
        private async Task uptakeFilterLowerGDHIRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 1)
            {
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select
            else
            {
                AppState.SelectedUptakeFilterDictionary["LowerGDHI"] = true;

                UptakeFilterSelection = 1;
                GDHIFilterButtonStyle = UptakeFilterButtonActiveStyle;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Mirror of the lower GDHI radio for code 2 and HigherGDHI. Clicking it with code 1 active
        /// moves straight to 2.
        /// </summary>
        private async Task uptakeFilterHigherGDHIRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 2)
            {
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select
            else
            {
                AppState.SelectedUptakeFilterDictionary["HigherGDHI"] = true;

                UptakeFilterSelection = 2;
                GDHIFilterButtonStyle = UptakeFilterButtonActiveStyle;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Lower fuel poverty radio, code 3. It uses the same clear-then-toggle steps as the GDHI
        /// radios, so it switches away from any other code, including 4.
        /// </summary>
        private async Task uptakeFilterLowerFuelPovertyRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 3)
            {
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select first option
            else
            {
                AppState.SelectedUptakeFilterDictionary["LowerFuelPoverty"] = true;

                UptakeFilterSelection = 3;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonActiveStyle;
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Higher fuel poverty radio, code 4, following the same clear-then-toggle steps.
        /// </summary>
        private async Task uptakeFilterHigherFuelPovertyRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 4)
            {
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select
            else
            {
                AppState.SelectedUptakeFilterDictionary["HigherFuelPoverty"] = true;

                UptakeFilterSelection = 4;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonActiveStyle;
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Lower off-gas-grid radio, code 5. It restyles the gas network button and sets
        /// LowerOffGasGrid.
        /// </summary>
        private async Task uptakeFilterLowerOffGasGridRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 5)
            {
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select first option
            else
            {
                AppState.SelectedUptakeFilterDictionary["LowerOffGasGrid"] = true;

                UptakeFilterSelection = 5;
                GasNetworkFilterButtonStyle = UptakeFilterButtonActiveStyle;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Higher off-gas-grid radio, code 6. Clicking it again while 6 is active returns the
        /// selection to 0 with every flag false.
        /// </summary>
        private async Task uptakeFilterHigherOffGasGridRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 6)
            {
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select
            else
            {
                AppState.SelectedUptakeFilterDictionary["HigherOffGasGrid"] = true;

                UptakeFilterSelection = 6;
                GasNetworkFilterButtonStyle = UptakeFilterButtonActiveStyle;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Lower rural households radio, code 7, following the same clear-then-toggle steps.
        /// </summary>
        private async Task uptakeFilterLowerRuralHouseholdsRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 7)
            {
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select first option
            else
            {
                AppState.SelectedUptakeFilterDictionary["LowerRuralHouseholds"] = true;

                UptakeFilterSelection = 7;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonActiveStyle;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Higher rural households radio, code 8. Like every radio handler, it ends by reporting
        /// the code to AppState.
        /// </summary>
        private async Task uptakeFilterHigherRuralHouseholdsRadioButtonOnClick(MouseEventArgs args)
        {
            foreach (string key in AppState.SelectedUptakeFilterDictionary.Keys)
            {
                AppState.SelectedUptakeFilterDictionary[key] = false;
            }

            // If already selected then deselect
            if (UptakeFilterSelection == 8)
            {
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonStandardStyle;
                UptakeFilterSelection = 0;
            }
            // Else select
            else
            {
                AppState.SelectedUptakeFilterDictionary["HigherRuralHouseholds"] = true;

                UptakeFilterSelection = 8;
                RuralHouseholdsFilterButtonStyle = UptakeFilterButtonActiveStyle;
                FuelPovertyFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GasNetworkFilterButtonStyle = UptakeFilterButtonStandardStyle;
                GDHIFilterButtonStyle = UptakeFilterButtonStandardStyle;
            }

            AppState.UpdateUptakeFilter(this, UptakeFilterSelection);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Handles AppState change notifications raised by other components. Only a
        /// BrowserDimension change refreshes the layout flag, but every event from another source
        /// triggers a re-render, so the radios re-read the shared flag dictionary.
        /// </summary>
        private async Task AppState_StateChanged(ComponentBase Source, string Property)
        {
            // Do not update anything if the change came from this component
            if (Source == this)
                return;

            if (Property == "BrowserDimension")
            {
                ShowExpandedUptakeFilters = AppState.ShowExpandedUptakeFilters;
            }

            // The event can arrive outside the renderer's synchronization context, so
            // StateHasChanged is dispatched through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Adapts the void event signature to the Task-returning handler. Because it is async void,
        /// the raiser of the event does not wait for it and cannot observe exceptions from it.
        /// </summary>
        private async void OnAppStateChanged(ComponentBase Source, string Property)
        {
            await AppState_StateChanged(Source, Property);
        }

        /// <summary>
        /// Subscribes once per component instance. Dispose removes the same delegate, so the
        /// subscribe and unsubscribe calls must stay matched.
        /// </summary>
        protected override void OnInitialized()
        {
            AppState.StateChanged += OnAppStateChanged;
        }

        /// <summary>
        /// This explicit interface implementation is still called by Blazor when the component
        /// leaves the render tree. Unsubscribing stops AppState from calling into a removed
        /// instance.
        /// </summary>
        void IDisposable.Dispose()
        {
            AppState.StateChanged -= OnAppStateChanged;
        }

        /// <summary>
        /// Builds one of two layouts. Sequence numbers 0 to 4 belong to the expanded branch and 5
        /// to 17 to the collapsed one, so the diff never pairs elements across layouts. Each helper
        /// opens a region, which lets its own numbers restart at 0 on every call.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ShowExpandedUptakeFilters)
            {
                // Expanded layout: one card per category with its button and two radios, then the
                // download card. The early return keeps the collapsed layout from rendering as
                // well.
                RenderExpandedFilterCard(builder, 0, "Household Income", GDHIFilterButtonStyle, OnGDHIFilterButtonClicked,
                    "LowerGDHI", "Lower household income than average for area type", uptakeFilterLowerGDHIRadioButtonOnClick,
                    "HigherGDHI", "Higher household income average for area type", uptakeFilterHigherGDHIRadioButtonOnClick);
                RenderExpandedFilterCard(builder, 1, "Fuel Poverty", FuelPovertyFilterButtonStyle, OnFuelPovertyFilterButtonClicked,
                    "LowerFuelPoverty", "Lower fuel poverty than average for area type", uptakeFilterLowerFuelPovertyRadioButtonOnClick,
                    "HigherFuelPoverty", "Higher fuel poverty than average for area type", uptakeFilterHigherFuelPovertyRadioButtonOnClick);
                RenderExpandedFilterCard(builder, 2, "Gas Network", GasNetworkFilterButtonStyle, OnGasNetworkFilterButtonClicked,
                    "LowerOffGasGrid", "Lower percentage of homes off the gas grid than average for area type", uptakeFilterLowerOffGasGridRadioButtonOnClick,
                    "HigherOffGasGrid", "Higher percentage of homes off the gas grid than average for area type", uptakeFilterHigherOffGasGridRadioButtonOnClick);
                RenderExpandedFilterCard(builder, 3, "Rural Households", RuralHouseholdsFilterButtonStyle, OnRuralHouseholdsFilterButtonClicked,
                    "LowerRuralHouseholds", "Lower rural household percentage than average for area type", uptakeFilterLowerRuralHouseholdsRadioButtonOnClick,
                    "HigherRuralHouseholds", "Higher rural household percentage than average for area type", uptakeFilterHigherRuralHouseholdsRadioButtonOnClick);
                RenderDownloadCard(builder, 4, "installation-statistics-card uptake-filter-card");
                return;
            }

            // Collapsed layout: a single card holding two rows of two foldable columns, followed
            // by the download card with the extra collapsed class.
            builder.OpenComponent<Card>(5);
            builder.AddAttribute(6, "Bordered", false);
            builder.AddAttribute(7, "Class", "installation-statistics-card uptake-filter-card uptake-filter-collapsed-card");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<Row>(9);
                card.AddAttribute(10, "ChildContent", (RenderFragment)(firstRow =>
                {
                    // The first row holds income and fuel poverty; side only picks the left or
                    // right CSS class for each column.
                    RenderCollapsedFilter(firstRow, 11, "left", "GDHI", "Household Income",
                        UptakeFilterGDHICollapsedButtonStyle, UptakeFilterGDHICollapsedHeaderFontStyle, OnCollapsedGDHIClick,
                        "LowerGDHI", "Lower household income than average for area type", uptakeFilterLowerGDHIRadioButtonOnClick,
                        "HigherGDHI", "Higher household income than average for area type", uptakeFilterHigherGDHIRadioButtonOnClick);
                    RenderCollapsedFilter(firstRow, 12, "right", "FUEL POVERTY", "Fuel Poverty",
                        UptakeFilterFuelPovertyCollapsedButtonStyle, UptakeFilterFuelPovertyCollapsedHeaderFontStyle, OnCollapsedFuelPovertyClick,
                        "LowerFuelPoverty", "Lower fuel poverty than average for area type", uptakeFilterLowerFuelPovertyRadioButtonOnClick,
                        "HigherFuelPoverty", "Higher fuel poverty than average for area type", uptakeFilterHigherFuelPovertyRadioButtonOnClick);
                }));
                card.CloseComponent();

                card.OpenComponent<Row>(13);
                card.AddAttribute(14, "ChildContent", (RenderFragment)(secondRow =>
                {
                    RenderCollapsedFilter(secondRow, 15, "left", "GAS NETWORK", "Gas Network",
                        UptakeFilterGasNetworkCollapsedButtonStyle, UptakeFilterGasNetworkCollapsedHeaderFontStyle, OnCollapsedGasNetworkClick,
                        "LowerOffGasGrid", "Lower percentage of homes off the gas grid than average for area type", uptakeFilterLowerOffGasGridRadioButtonOnClick,
                        "HigherOffGasGrid", "Higher percentage of homes off the gas grid than average for area type", uptakeFilterHigherOffGasGridRadioButtonOnClick);
                    RenderCollapsedFilter(secondRow, 16, "right", "RURAL HOUSEHOLDS", "Rural Households",
                        UptakeFilterRuralHouseholdsCollapsedButtonStyle, UptakeFilterRuralHouseholdsCollapsedHeaderFontStyle, OnCollapsedRuralHouseholdsClick,
                        "LowerRuralHouseholds", "Lower rural household percentage than average for area type", uptakeFilterLowerRuralHouseholdsRadioButtonOnClick,
                        "HigherRuralHouseholds", "Higher rural household percentage than average for area type", uptakeFilterHigherRuralHouseholdsRadioButtonOnClick);
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();

            RenderDownloadCard(builder, 17, "installation-statistics-card uptake-filter-card uptake-filter-collapsed-card");
        }

        /// <summary>
        /// Renders one expanded category card inside its own region, with the category button wired
        /// to onButtonClick and the two radios below it. The lambdas capture buttonStyle as passed
        /// in. A click changes the style field, and the next render passes the new value.
        /// </summary>
        private void RenderExpandedFilterCard(RenderTreeBuilder builder, int sequence, string title, string buttonStyle, Func<Task> onButtonClick,
            string lowerKey, string lowerLabel, Func<MouseEventArgs, Task> onLowerClick,
            string higherKey, string higherLabel, Func<MouseEventArgs, Task> onHigherClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Card>(0);
            builder.AddAttribute(1, "Bordered", false);
            builder.AddAttribute(2, "Class", "installation-statistics-card uptake-filter-card");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "installation-uptake-filters-button-group");

                content.OpenComponent<Button>(6);
                content.AddAttribute(7, "Class", buttonStyle);
                // The callback is created with this as receiver, so Blazor re-renders this
                // component after the handler finishes.
                content.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onButtonClick));
                content.AddAttribute(9, "ChildContent", (RenderFragment)(buttonContent => buttonContent.AddContent(10, title)));
                content.CloseComponent();

                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "uptake-filter-radio-group");
                RenderFilterRadio(content, 13, lowerKey, lowerLabel, onLowerClick, false);
                RenderFilterRadio(content, 14, higherKey, higherLabel, onHigherClick, false);
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one half-width column (Span 12 of Ant Design's 24-column grid) with a Collapse
        /// holding a single Panel keyed by panelKey. Collapse.OnChange goes to onCollapseChange,
        /// which only flips the open flag and styles. The radios inside call the same handlers as
        /// the expanded layout, so both layouts share one selection state.
        /// </summary>
        private void RenderCollapsedFilter(RenderTreeBuilder builder, int sequence, string side, string panelKey, string title,
            string collapseStyle, string headerFontStyle, Action<string[]> onCollapseChange,
            string lowerKey, string lowerLabel, Func<MouseEventArgs, Task> onLowerClick,
            string higherKey, string higherLabel, Func<MouseEventArgs, Task> onHigherClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Col>(0);
            builder.AddAttribute(1, "Span", (OneOf<string, int>)12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenElement(3, "div");
                column.AddAttribute(4, "class", "uptake-filter-collapse uptake-filter-collapse-" + side);

                column.OpenComponent<Collapse>(5);
                column.AddAttribute(6, "class", collapseStyle);
                column.AddAttribute(7, "OnChange", EventCallback.Factory.Create<string[]>(this, onCollapseChange));
                column.AddAttribute(8, "ChildContent", (RenderFragment)(collapse =>
                {
                    collapse.OpenComponent<Panel>(9);
                    // The panel's own arrow is turned off; the header draws a down icon next to
                    // the title instead.
                    collapse.AddAttribute(10, "ShowArrow", false);
                    collapse.AddAttribute(11, "Key", panelKey);
                    collapse.AddAttribute(12, "HeaderTemplate", (RenderFragment)(header =>
                    {
                        header.OpenElement(13, "h1");
                        header.AddAttribute(14, "class", headerFontStyle);
                        header.OpenElement(15, "span");
                        header.AddAttribute(16, "class", "uptake-filter-collapse-headder");
                        header.AddContent(17, title);
                        header.CloseElement();
                        header.OpenComponent<Icon>(18);
                        header.AddAttribute(19, "Type", "down");
                        header.AddAttribute(20, "Theme", "outline");
                        header.CloseComponent();
                        header.CloseElement();
                    }));
                    collapse.AddAttribute(21, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenElement(22, "div");
                        panel.AddAttribute(23, "class", "uptake-filter-radio-group-collapsed");
                        RenderFilterRadio(panel, 24, lowerKey, lowerLabel, onLowerClick, true);
                        RenderFilterRadio(panel, 25, higherKey, higherLabel, onHigherClick, true);
                        panel.CloseElement();
                    }));
                    collapse.CloseComponent();
                }));
                column.CloseComponent();

                column.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a clickable div around a bool Radio. The div's onclick runs the selection
        /// handler, while Checked is read from AppState.SelectedUptakeFilterDictionary by key on
        /// each render, so every key passed here must be present in that dictionary. CheckedChanged
        /// writes the radio's reported value back to the same entry. The collapsed flag only adds
        /// the collapsed CSS classes.
        /// </summary>
        private void RenderFilterRadio(RenderTreeBuilder builder, int sequence, string key, string label, Func<MouseEventArgs, Task> onClick, bool collapsed)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));

            builder.OpenComponent<Radio<bool>>(2);
            builder.AddAttribute(3, "Class", collapsed ? "upkeep-filter-radio uptake-filter-radio-collapsed" : "upkeep-filter-radio");
            builder.AddAttribute(4, "Checked", AppState.SelectedUptakeFilterDictionary[key]);
            builder.AddAttribute(5, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => AppState.SelectedUptakeFilterDictionary[key] = value));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(radioContent =>
            {
                radioContent.OpenElement(7, "div");
                radioContent.AddAttribute(8, "class", collapsed ? "uptake-filter-label uptake-filter-label-collapsed" : "uptake-filter-label");
                radioContent.AddContent(9, label);
                radioContent.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a card with an information popover and a download menu in two half-width
        /// columns. The menu links call the image and data download handlers.
        /// </summary>
        private void RenderDownloadCard(RenderTreeBuilder builder, int sequence, string cardClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Card>(0);
            builder.AddAttribute(1, "Bordered", false);
            builder.AddAttribute(2, "Class", cardClass);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<Row>(4);
                card.AddAttribute(5, "Class", "download-interaction-buttons");
                card.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<Col>(7);
                    row.AddAttribute(8, "Span", (OneOf<string, int>)12);
                    row.AddAttribute(9, "ChildContent", (RenderFragment)(informationColumn =>
                    {
                        informationColumn.OpenElement(10, "div");
                        informationColumn.AddAttribute(11, "class", "popover-dark popover-information-dark");
                        informationColumn.OpenComponent<Button>(12);
                        informationColumn.AddAttribute(13, "Class", "information-button-dark");
                        informationColumn.AddAttribute(14, "ChildContent", (RenderFragment)(informationButton => informationButton.AddMarkupContent(15, "<h1>i</h1>")));
                        informationColumn.CloseComponent();
                        informationColumn.AddMarkupContent(16, InformationMarkup);
                        informationColumn.CloseElement();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<Col>(17);
                    row.AddAttribute(18, "Span", (OneOf<string, int>)12);
                    row.AddAttribute(19, "ChildContent", (RenderFragment)(downloadColumn =>
                    {
                        downloadColumn.OpenElement(20, "div");
                        downloadColumn.AddAttribute(21, "class", "popover-dark popover-download-dark");
                        downloadColumn.OpenComponent<Button>(22);
                        downloadColumn.AddAttribute(23, "Class", "download-button-dark");
                        downloadColumn.AddAttribute(24, "ChildContent", (RenderFragment)(downloadButton => downloadButton.AddMarkupContent(25, "<img width=\"30\" src=\"images/download-icon.png\">")));
                        downloadColumn.CloseComponent();

                        downloadColumn.OpenElement(26, "ul");
                        downloadColumn.OpenElement(27, "li");
                        downloadColumn.OpenElement(28, "a");
                        // These callbacks also use this as receiver, so the component re-renders
                        // once each download call completes.
                        downloadColumn.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationUptakeMapDownloadImageButtonOnClick));
                        downloadColumn.AddContent(30, "Download Image");
                        downloadColumn.CloseElement();
                        downloadColumn.CloseElement();
                        downloadColumn.OpenElement(31, "li");
                        downloadColumn.OpenElement(32, "a");
                        downloadColumn.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installationUptakeMapDownloadCSVButtonOnClick));
                        downloadColumn.AddContent(34, "Download Data");
                        downloadColumn.CloseElement();
                        downloadColumn.CloseElement();
                        downloadColumn.CloseElement();

                        downloadColumn.CloseElement();
                    }));
                    row.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
