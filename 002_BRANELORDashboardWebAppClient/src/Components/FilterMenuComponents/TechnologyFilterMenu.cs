/*
 * Binds the tick-box menu to technologies. Each hook reads or writes AppState's technology
 * members, with this menu as the change source. Loading asks DataPopulatorService for the allowed
 * technology types and stores them in AppState.
 */
using BRANELOR.Dashboard.WebApp.Shared;

namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    public class TechnologyFilterMenu : TickBoxFilterMenu<Technology>
    {
        /// <summary>
        /// Prefix of the All box's Id, giving "TechnologyTypeAllCheckbox".
        /// </summary>
        protected override string MenuName => "TechnologyType";
        protected override List<Technology> PossibleItems => AppState.PossibleTechnologies;
        protected override Dictionary<string, bool> MenuSelectedItems => AppState.MenuSelectedTechnologies;
        protected override bool IsAllSelected => AppState.IsAllTechnologiesSelected;
        /// <summary>
        /// Used as the label, the value and the MenuSelectedTechnologies key.
        /// </summary>
        protected override string ItemName(Technology item) => item.Name;

        protected override async Task PopulatePossibleItems() =>
            await AppState.PopulatePossibleTechnologies(this, await DataPopulatorService.GetAllowedTechnologyTypes());

        protected override void UpdateIsAllSelected(bool isSelected) => AppState.UpdateIsAllTechnologiesSelected(this, isSelected);
        protected override void UpdateMenuSelectedItem(string name, bool isSelected) => AppState.UpdateMenuSelectedTechnologies(this, name, isSelected);
        protected override void UpdateFilteredItems(List<Technology> items) => AppState.UpdateFilteredTechnologies(this, items);
    }
}
