/*
 * Turns the IDs picked in a local authority selector into change instructions that the parent
 * receives through OnSelectedLocalAuthorityListChanged. OnChange compares the new selection with
 * LocalAuthoritiesToFilterBy, the parent's current filter. It then sends either a single clear-all
 * or add-all instruction, or one instruction for each authority added or removed. The four
 * handlers differ only in which flag they set and whether the instruction carries an authority.
 * IDComparer lets the set differences match authorities by ID instead of by object reference.
 */
using BRANELOR.Dashboard.WebApp.Client.Models;
using BRANELOR.Dashboard.WebApp.Client.Services;
using BRANELOR.Dashboard.WebApp.Shared;
using Microsoft.AspNetCore.Components;


namespace BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents
{
    public partial class LocalAuthorityFilterMenu : ComponentBase
    {
        [Inject] private ILocationFilterMenuService LocationFilterMenuService { get; set; }
        [Parameter] public EventCallback<LocalAuthorityListFilterChangedInstruction> OnSelectedLocalAuthorityListChanged { get; set; }

        [Parameter] public List<LocalAuthority> LocalAuthorities { get; set; }
        
        [Parameter] public IEnumerable<int> SelectedLocalAuthorityFilterList { get; set; }

        /// <summary>
        /// The parent's current filter, used as the baseline for the diff in OnChange; it must not
        /// be null when a partial selection arrives, because Except would throw.
        /// </summary>
        [Parameter] public IEnumerable<LocalAuthority> LocalAuthoritiesToFilterBy { get; set; }



        /// <summary>
        /// Set once in OnInitializedAsync to the same list reference as LocalAuthorities, so it
        /// does not follow later parameter updates.
        /// </summary>
        private List<LocalAuthority> _localAuthorities;
       


        /// <summary>
        /// A null value means the selection was emptied; otherwise value is cast to
        /// IEnumerable&lt;int&gt; of selected IDs. The name argument is not read.
        /// </summary>
        private async Task OnChange(object value, string name)
        {
            if (value != null)
            {
                IEnumerable<int> valueList = (IEnumerable<int>)value;

                List<LocalAuthority> selectedLocalAuthorities;
                // The choice rests on count alone: with 5 authorities and 5 selected IDs, one
                // add-all instruction replaces any per-item diff.
                if (valueList.Count() == LocalAuthorities.Count())
                {
                    selectedLocalAuthorities = LocalAuthorities;
                    await AddAllLocalAuthoritySelectionToFilterHandler();
                }
                else
                {
                    // Selected IDs that match no authority in LocalAuthorities are silently
                    // dropped.
                    selectedLocalAuthorities = LocalAuthorities.FindAll(v => valueList.Contains(v.ID)).ToList();

                    // Example: current filter {1,2,3} and new selection {2,3,4} give removed {1}
                    // and added {4}.
                    List<LocalAuthority> removedLocalAuthorities = LocalAuthoritiesToFilterBy.Except(selectedLocalAuthorities, new IDComparer()).ToList();
                    List<LocalAuthority> addedLocalAuthorities = selectedLocalAuthorities.Except(LocalAuthoritiesToFilterBy, new IDComparer()).ToList();

                    // All additions are sent before removals, and each callback is awaited, so the
                    // parent handles them one at a time in this order.
                    foreach (var addedLocalAuthority in addedLocalAuthorities)
                        await AddLocalAuthoritySelectionToFilterHandler(addedLocalAuthority);

                    foreach (var removedLocalAuthority in removedLocalAuthorities)
                        await RemoveLocalAuthoritySelectionFromFilterHandler(removedLocalAuthority);
                }
            }
            else
            {
                await ClearLocalAuthoritySelectionFromFilterHandler();
            }

            await Task.CompletedTask;
        }

        private async Task ClearLocalAuthoritySelectionFromFilterHandler()
        {


            // A clear instruction carries no authority; only the ClearAllLocalAuthority flag tells
            // the parent what to do.
            LocalAuthorityListFilterChangedInstruction localAuthorityListFilterChangedInstruction = new LocalAuthorityListFilterChangedInstruction()
            {
                LocalAuthority = null,
                AddLocalAuthority = false,
                RemoveLocalAuthority = false,
                ClearAllLocalAuthority = true,
                AddAllLocalAuthority = false
            };

            await OnSelectedLocalAuthorityListChanged.InvokeAsync(localAuthorityListFilterChangedInstruction);


            await Task.CompletedTask;
        }

        /// <summary>
        /// Sends one removal instruction carrying the authority to drop; OnChange calls it once for
        /// each authority that left the selection.
        /// </summary>
        private async Task RemoveLocalAuthoritySelectionFromFilterHandler(LocalAuthority localAuthority)
        {
            //changed filter object instruct for removal
            LocalAuthorityListFilterChangedInstruction localAuthorityListFilterChangedInstruction = new LocalAuthorityListFilterChangedInstruction()
            {
                LocalAuthority = localAuthority,
                AddLocalAuthority = false,
                RemoveLocalAuthority = true,
                ClearAllLocalAuthority = false,
                AddAllLocalAuthority = false
            };

            await OnSelectedLocalAuthorityListChanged.InvokeAsync(localAuthorityListFilterChangedInstruction);


            await Task.CompletedTask;
        }

        /// <summary>
        /// Sends one addition instruction carrying the new authority; OnChange calls it once for
        /// each authority that joined the selection.
        /// </summary>
        private async Task AddLocalAuthoritySelectionToFilterHandler(LocalAuthority localAuthority)
        {


            //changed filter object instruct for addition
            LocalAuthorityListFilterChangedInstruction localAuthorityListFilterChangedInstruction = new LocalAuthorityListFilterChangedInstruction()
            {
                LocalAuthority = localAuthority,
                AddLocalAuthority = true,
                RemoveLocalAuthority = false,
                ClearAllLocalAuthority = false,
                AddAllLocalAuthority = false
            };

            //add filter

            await OnSelectedLocalAuthorityListChanged.InvokeAsync(localAuthorityListFilterChangedInstruction);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Like the clear instruction, add-all has a null LocalAuthority and is marked only by its
        /// flag.
        /// </summary>
        private async Task AddAllLocalAuthoritySelectionToFilterHandler()
        {
            //changed filter object instruct for addition
            LocalAuthorityListFilterChangedInstruction localAuthorityListFilterChangedInstruction = new LocalAuthorityListFilterChangedInstruction()
            {
                LocalAuthority = null,
                AddLocalAuthority = false,
                RemoveLocalAuthority = false,
                ClearAllLocalAuthority = false,
                AddAllLocalAuthority = true
            };
            await OnSelectedLocalAuthorityListChanged.InvokeAsync(localAuthorityListFilterChangedInstruction);


            await Task.CompletedTask;
        }



        protected override async Task OnInitializedAsync()
        {
            _localAuthorities = LocalAuthorities;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Except hashes with GetHashCode and then confirms matches with Equals, so both methods
        /// key on ID. A null authority hashes to 0, two nulls are equal through ReferenceEquals,
        /// and a null never equals a non-null authority.
        /// </summary>
        public class IDComparer : IEqualityComparer<LocalAuthority>
            {
                public int GetHashCode(LocalAuthority localAuthority)
                {
                    if (localAuthority == null)
                        return 0;

                    return localAuthority.ID.GetHashCode();
                }

                public bool Equals(LocalAuthority x1, LocalAuthority x2)
                {
                    if (object.ReferenceEquals(x1, x2))
                        return true;

                    if (x1 == null || x2 == null)
                        return false;

                    return x1.ID == x2.ID;
                }
            }
        }
    
}
