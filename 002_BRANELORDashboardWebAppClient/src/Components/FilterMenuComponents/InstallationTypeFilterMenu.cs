/*
 * Binds the tick-box menu to installation types. Each hook reads or writes AppState's
 * installation-type members, with this menu passed as the change source. Loading fetches the
 * allowed types from DataPopulatorService and hands them to AppState.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    public class InstallationTypeFilterMenu : TickBoxFilterMenu<InstallationType>
    {
        /// <summary>
        /// Becomes the prefix of the All box's Id, giving "InstallationTypeAllCheckbox".
        /// </summary>
        protected override string MenuName => "InstallationType";
        protected override List<InstallationType> PossibleItems => AppState.PossibleInstallationTypes;
        protected override Dictionary<string, bool> MenuSelectedItems => AppState.MenuSelectedInstallationTypes;
        protected override bool IsAllSelected => AppState.IsAllInstallationTypesSelected;
        /// <summary>
        /// The name is the tick box's label, its value and its key in
        /// MenuSelectedInstallationTypes.
        /// </summary>
        protected override string ItemName(InstallationType item) => item.Name;

        protected override async Task PopulatePossibleItems() =>
            await AppState.PopulatePossibleInstallationTypes(this, await DataPopulatorService.GetAllowedInstallationTypes());

        protected override void UpdateIsAllSelected(bool isSelected) => AppState.UpdateIsAllInstallationTypesSelected(this, isSelected);
        protected override void UpdateMenuSelectedItem(string name, bool isSelected) => AppState.UpdateMenuSelectedInstallationTypes(this, name, isSelected);
        protected override void UpdateFilteredItems(List<InstallationType> items) => AppState.UpdateFilteredInstallationTypes(this, items);
    }
}
