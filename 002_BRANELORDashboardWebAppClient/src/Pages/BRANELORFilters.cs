using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Pages
{
    /// <summary>
    /// The filters at full width for narrow windows, opened by the compact date selector's
    /// "Filters" link; that link leads back to the page it was opened from.
    /// </summary>
    [Route("/mcsfilters")]
    public class BRANELORFilters : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Row>(0);
            builder.AddAttribute(1, "Class", "branelor-menu-list");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<Col>(3);
                rowBuilder.AddAttribute(4, "Span", OneOf<string, int>.FromT1(24));
                rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(colBuilder =>
                {
                    colBuilder.OpenComponent<FilterMenu>(6);
                    colBuilder.AddAttribute(7, "WidthStyle", "width: 100%;");
                    colBuilder.AddAttribute(8, "LessBottomPadding", "padding-bottom: 0px;");
                    colBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
