using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Shared;

public class FilterMenu : ComponentBase
{
    [Parameter]
    public string WidthStyle { get; set; } = "width: 250px;";

    [Parameter]
    public string LessBottomPadding { get; set; } = "padding-bottom: 12px;";

    /// <summary>
    /// Sequence numbers must stay fixed for each source position, because the diff matches frames
    /// by them. Renumbering or reusing one within a fragment makes Blazor rebuild subtrees instead
    /// of patching them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntDesign.Menu>(0);
        builder.AddAttribute(1, "Style", WidthStyle);
        // These keys must equal the SubMenu Key values below, or that section starts collapsed.
        // All three sections open by default.
        builder.AddAttribute(2, "DefaultOpenKeys", (IEnumerable<string>)new[] { "technologies", "locations", "installationTypes" });
        builder.AddAttribute(3, "Mode", MenuMode.Inline);
        // Each ChildContent lambda gets its own builder with its own frame sequence. Numbering
        // keeps counting up here only for readability; it does not need to be unique across
        // fragments.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(builder2 => {
            builder2.OpenComponent<AntDesign.SubMenu>(5);
            builder2.AddAttribute(6, "Key", "technologies");
            builder2.AddAttribute(7, "TitleTemplate", technologiesTitle);
            builder2.AddAttribute(8, "ChildContent", (RenderFragment)(builder3 => {
                builder3.OpenComponent<AntDesign.MenuDivider>(9);
                builder3.CloseComponent();
                // The whitespace markup reproduces the spacing between elements in the source
                // markup. Removing it can shift inline spacing slightly.
                builder3.AddMarkupContent(10, "\r\n        ");
                builder3.OpenComponent<TechnologyFilterMenu>(11);
                builder3.CloseComponent();
            }));
            builder2.CloseComponent();
            // The two line breaks separate the technology and location sections visually.
            builder2.AddMarkupContent(12, "\r\n    <br>\r\n    <br>\r\n    ");

            builder2.OpenComponent<AntDesign.SubMenu>(13);
            // Only the locations section takes the reduced bottom padding. The parent can override
            // this through the LessBottomPadding parameter.
            builder2.AddAttribute(14, "Style", LessBottomPadding);
            builder2.AddAttribute(15, "Key", "locations");
            builder2.AddAttribute(16, "TitleTemplate", locationsTitle);
            builder2.AddAttribute(17, "ChildContent", (RenderFragment)(builder3 => {
                builder3.OpenComponent<AntDesign.MenuDivider>(18);
                builder3.CloseComponent();
                builder3.AddMarkupContent(19, "\r\n        ");
                builder3.OpenComponent<LocationFilterMenu>(20);
                builder3.CloseComponent();
            }));
            builder2.CloseComponent();
            builder2.AddMarkupContent(21, "\r\n    <br>\r\n    <br>\r\n    ");

            builder2.OpenComponent<AntDesign.SubMenu>(22);
            builder2.AddAttribute(23, "Key", "installationTypes");
            builder2.AddAttribute(24, "TitleTemplate", installationTypesTitle);
            builder2.AddAttribute(25, "ChildContent", (RenderFragment)(builder3 => {
                builder3.OpenComponent<AntDesign.MenuDivider>(26);
                builder3.CloseComponent();
                builder3.AddMarkupContent(27, "\r\n        ");
                builder3.OpenComponent<InstallationTypeFilterMenu>(28);
                builder3.CloseComponent();
            }));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Title templates are static lambdas held in fields, so they capture no instance state. Each
    /// call renders the same title, information button and help text.
    /// </summary>
    private RenderFragment technologiesTitle = builder =>
    {
        // The technology title uses a div wrapper, while the other two use span, so its block
        // layout differs from theirs.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "filter-menu-title");
        builder.OpenComponent<AntDesign.Row>(2);
        builder.AddAttribute(3, "Class", "download-interaction-buttons no-background-download-buttons");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(builder2 => {
            builder2.OpenComponent<AntDesign.Col>(5);
            // Span 24 fills the whole row in AntDesign's 24-column grid. OneOf's T1 selects the
            // int form over the string form.
            builder2.AddAttribute(6, "Span", OneOf<string, int>.FromT1(24));
            builder2.AddAttribute(7, "ChildContent", (RenderFragment)(builder3 => {
                // AddMarkupContent inserts raw HTML without encoding. Text placed here must
                // already be valid markup.
                builder3.AddMarkupContent(8, "<span>Technology Type</span>\r\n                ");
                // This div groups the information button with its help list. The popover classes
                // on it control how the list appears beside the button.
                builder3.OpenElement(9, "div");
                builder3.AddAttribute(10, "class", "popover-dark-small popover-information-dark-small");
                builder3.OpenComponent<AntDesign.Button>(11);
                builder3.AddAttribute(12, "Class", "information-button-dark-small");
                builder3.AddAttribute(13, "ChildContent", (RenderFragment)(builder4 => {
                    builder4.AddMarkupContent(14, "<h1>i</h1>");
                }));
                builder3.CloseComponent();
                builder3.AddMarkupContent(15, "\r\n                    ");
                // The help text sits in the same container as the button, so editing it changes
                // only the popover content.
                builder3.AddMarkupContent(16, "<ul><li>\r\n                            Select one or multiple technology types to filter each of the charts.\r\n                        </li></ul>");
                builder3.CloseElement();
            }));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    private RenderFragment locationsTitle = builder =>
    {
        // The numbers continue from the previous template but start a new frame sequence, because
        // each fragment is independent.
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "filter-menu-title");
        builder.OpenComponent<AntDesign.Row>(19);
        builder.AddAttribute(20, "Class", "download-interaction-buttons no-background-download-buttons");
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(builder2 => {
            builder2.OpenComponent<AntDesign.Col>(22);
            builder2.AddAttribute(23, "Span", OneOf<string, int>.FromT1(24));
            builder2.AddAttribute(24, "ChildContent", (RenderFragment)(builder3 => {
                builder3.AddMarkupContent(25, "<span>Location</span>\r\n                ");
                builder3.OpenElement(26, "div");
                builder3.AddAttribute(27, "class", "popover-dark-small popover-information-dark-small");
                builder3.OpenComponent<AntDesign.Button>(28);
                builder3.AddAttribute(29, "Class", "information-button-dark-small");
                builder3.AddAttribute(30, "ChildContent", (RenderFragment)(builder4 => {
                    builder4.AddMarkupContent(31, "<h1>i</h1>");
                }));
                builder3.CloseComponent();
                builder3.AddMarkupContent(32, "\r\n                    ");
                // The help text describes drilling down by region for England only, or by local
                // authority for every nation. Keep it in step with what LocationFilterMenu
                // actually offers.
                builder3.AddMarkupContent(33, "<ul><li>\r\n                            Select one or more UK nations to refine these charts. The filter will then enable you to drill down further on a regional level (for England only) or a local authority level (for all UK nations). After selecting a location in the filter, the contents will be narrowed down.\r\n                        </li></ul>");
                builder3.CloseElement();
            }));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    private RenderFragment installationTypesTitle = builder =>
    {
        // This template has the same structure as the locations title. Keep the two in step when
        // changing the layout.
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "filter-menu-title");
        builder.OpenComponent<AntDesign.Row>(36);
        builder.AddAttribute(37, "Class", "download-interaction-buttons no-background-download-buttons");
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(builder2 => {
            builder2.OpenComponent<AntDesign.Col>(39);
            builder2.AddAttribute(40, "Span", OneOf<string, int>.FromT1(24));
            builder2.AddAttribute(41, "ChildContent", (RenderFragment)(builder3 => {
                builder3.AddMarkupContent(42, "<span>Installation Type</span>\r\n                ");
                builder3.OpenElement(43, "div");
                builder3.AddAttribute(44, "class", "popover-dark-small popover-information-dark-small");
                builder3.OpenComponent<AntDesign.Button>(45);
                builder3.AddAttribute(46, "Class", "information-button-dark-small");
                builder3.AddAttribute(47, "ChildContent", (RenderFragment)(builder4 => {
                    builder4.AddMarkupContent(48, "<h1>i</h1>");
                }));
                builder3.CloseComponent();
                builder3.AddMarkupContent(49, "\r\n                    ");
                builder3.AddMarkupContent(50, "<ul><li>\r\n                            Select one or more installation types to filter these charts.\r\n                        </li></ul>");
                builder3.CloseElement();
            }));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };
}
