/*
 * Builds the dashboard's filter sidebar as a hand-written render tree: an AntDesign inline Menu
 * holding three collapsible submenus, for technology type, location and installation type, each
 * wrapping its own filter component under a divider. Width and the location panel's bottom padding
 * arrive as raw CSS strings through parameters. Each submenu header comes from a separate
 * RenderFragment field that lays out a full-width label with an information button and help text.
 * The class itself holds no state and wires no event handlers.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BRANELOR.Dashboard.WebApp.Client.Components.FilterMenuComponents;
using OneOf;

namespace BRANELOR.Dashboard.WebApp.Client.Shared;

public class FilterMenu : ComponentBase
{
    /// <summary>
    /// Passed unchanged to the Menu's Style, so callers must give a full CSS declaration such as
    /// "width: 300px;", not a bare length.
    /// </summary>
    [Parameter]
    public string WidthStyle { get; set; } = "width: 250px;";

    /// <summary>
    /// Applied only to the locations submenu.
    /// </summary>
    [Parameter]
    public string LessBottomPadding { get; set; } = "padding-bottom: 12px;";

    /// <summary>
    /// Sequence numbers are literal constants that Blazor's diff uses to match frames between
    /// renders, so they must stay fixed per call site and increase within a builder when calls are
    /// added or moved.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntDesign.Menu>(0);
        builder.AddAttribute(1, "Style", WidthStyle);
        // These keys must equal the Key values of the three submenus below; a submenu left out of
        // this list starts collapsed.
        builder.AddAttribute(2, "DefaultOpenKeys", (IEnumerable<string>)new[] { "technologies", "locations", "installationTypes" });
        // Inline mode expands each submenu in place inside the sidebar rather than as a pop-out.
        builder.AddAttribute(3, "Mode", MenuMode.Inline);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(menuBuilder => {
            menuBuilder.OpenComponent<AntDesign.SubMenu>(5);
            menuBuilder.AddAttribute(6, "Key", "technologies");
            menuBuilder.AddAttribute(7, "TitleTemplate", technologiesTitle);
            menuBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(subMenuBuilder => {
                subMenuBuilder.OpenComponent<AntDesign.MenuDivider>(9);
                subMenuBuilder.CloseComponent();
                subMenuBuilder.AddMarkupContent(10, "\r\n        ");
                subMenuBuilder.OpenComponent<TechnologyFilterMenu>(11);
                subMenuBuilder.CloseComponent();
            }));
            menuBuilder.CloseComponent();
            // Two line breaks space the technologies and locations panels; the same spacer follows
            // locations, but none follows the last panel.
            menuBuilder.AddMarkupContent(12, "\r\n    <br>\r\n    <br>\r\n    ");

            menuBuilder.OpenComponent<AntDesign.SubMenu>(13);
            menuBuilder.AddAttribute(14, "Style", LessBottomPadding);
            menuBuilder.AddAttribute(15, "Key", "locations");
            menuBuilder.AddAttribute(16, "TitleTemplate", locationsTitle);
            menuBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(subMenuBuilder => {
                subMenuBuilder.OpenComponent<AntDesign.MenuDivider>(18);
                subMenuBuilder.CloseComponent();
                subMenuBuilder.AddMarkupContent(19, "\r\n        ");
                subMenuBuilder.OpenComponent<LocationFilterMenu>(20);
                subMenuBuilder.CloseComponent();
            }));
            menuBuilder.CloseComponent();
            menuBuilder.AddMarkupContent(21, "\r\n    <br>\r\n    <br>\r\n    ");

            menuBuilder.OpenComponent<AntDesign.SubMenu>(22);
            menuBuilder.AddAttribute(23, "Key", "installationTypes");
            menuBuilder.AddAttribute(24, "TitleTemplate", installationTypesTitle);
            menuBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(subMenuBuilder => {
                subMenuBuilder.OpenComponent<AntDesign.MenuDivider>(26);
                subMenuBuilder.CloseComponent();
                subMenuBuilder.AddMarkupContent(27, "\r\n        ");
                subMenuBuilder.OpenComponent<InstallationTypeFilterMenu>(28);
                subMenuBuilder.CloseComponent();
            }));
            menuBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Header for the technologies panel, kept as a field so it can be passed as TitleTemplate; it
    /// reads no instance state, so it renders identically each time, and unlike the other two
    /// headers its root element is a div.
    /// </summary>
    private RenderFragment technologiesTitle = builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "filter-menu-title");
        builder.OpenComponent<AntDesign.Row>(2);
        builder.AddAttribute(3, "Class", "download-interaction-buttons no-background-download-buttons");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(rowBuilder => {
            rowBuilder.OpenComponent<AntDesign.Col>(5);
            // Span takes a string or an int; FromT1 picks the int case, and 24 fills a whole row
            // of AntDesign's 24-column grid.
            rowBuilder.AddAttribute(6, "Span", OneOf<string, int>.FromT1(24));
            rowBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(colBuilder => {
                // Label and trailing whitespace are inserted as one raw markup block, not encoded
                // text.
                colBuilder.AddMarkupContent(8, "<span>Technology Type</span>\r\n                ");
                colBuilder.OpenElement(9, "div");
                colBuilder.AddAttribute(10, "class", "popover-dark-small popover-information-dark-small");
                // The button only carries an "i" glyph and gets no click handler; the help list
                // sits beside it inside the same popover div.
                colBuilder.OpenComponent<AntDesign.Button>(11);
                colBuilder.AddAttribute(12, "Class", "information-button-dark-small");
                colBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(buttonBuilder => {
                    buttonBuilder.AddMarkupContent(14, "<h1>i</h1>");
                }));
                colBuilder.CloseComponent();
                colBuilder.AddMarkupContent(15, "\r\n                    ");
                // Help text is static markup, so it is in the DOM whenever the header renders.
                colBuilder.AddMarkupContent(16, "<ul><li>\r\n                            Select one or multiple technology types to filter each of the charts.\r\n                        </li></ul>");
                colBuilder.CloseElement();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// Location header, built like the technologies header but with a span root and sequence
    /// numbers continuing from 17.
    /// </summary>
    private RenderFragment locationsTitle = builder =>
    {
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "filter-menu-title");
        builder.OpenComponent<AntDesign.Row>(19);
        builder.AddAttribute(20, "Class", "download-interaction-buttons no-background-download-buttons");
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(rowBuilder => {
            rowBuilder.OpenComponent<AntDesign.Col>(22);
            rowBuilder.AddAttribute(23, "Span", OneOf<string, int>.FromT1(24));
            rowBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(colBuilder => {
                colBuilder.AddMarkupContent(25, "<span>Location</span>\r\n                ");
                colBuilder.OpenElement(26, "div");
                colBuilder.AddAttribute(27, "class", "popover-dark-small popover-information-dark-small");
                colBuilder.OpenComponent<AntDesign.Button>(28);
                colBuilder.AddAttribute(29, "Class", "information-button-dark-small");
                colBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(buttonBuilder => {
                    buttonBuilder.AddMarkupContent(31, "<h1>i</h1>");
                }));
                colBuilder.CloseComponent();
                colBuilder.AddMarkupContent(32, "\r\n                    ");
                // This help string is raw HTML inserted unencoded, so any wording edit must keep
                // its tags intact and write a literal < or & as an entity.
                colBuilder.AddMarkupContent(33, "<ul><li>\r\n                            Select one or more UK nations to refine these charts. The filter will then enable you to drill down further on a regional level (for England only) or a local authority level (for all UK nations). After selecting a location in the filter, the contents will be narrowed down.\r\n                        </li></ul>");
                colBuilder.CloseElement();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// Installation type header, the same shape as the location header with sequence numbers
    /// starting at 34.
    /// </summary>
    private RenderFragment installationTypesTitle = builder =>
    {
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "filter-menu-title");
        builder.OpenComponent<AntDesign.Row>(36);
        builder.AddAttribute(37, "Class", "download-interaction-buttons no-background-download-buttons");
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(rowBuilder => {
            rowBuilder.OpenComponent<AntDesign.Col>(39);
            rowBuilder.AddAttribute(40, "Span", OneOf<string, int>.FromT1(24));
            rowBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(colBuilder => {
                colBuilder.AddMarkupContent(42, "<span>Installation Type</span>\r\n                ");
                colBuilder.OpenElement(43, "div");
                colBuilder.AddAttribute(44, "class", "popover-dark-small popover-information-dark-small");
                colBuilder.OpenComponent<AntDesign.Button>(45);
                colBuilder.AddAttribute(46, "Class", "information-button-dark-small");
                colBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(buttonBuilder => {
                    buttonBuilder.AddMarkupContent(48, "<h1>i</h1>");
                }));
                colBuilder.CloseComponent();
                colBuilder.AddMarkupContent(49, "\r\n                    ");
                colBuilder.AddMarkupContent(50, "<ul><li>\r\n                            Select one or more installation types to filter these charts.\r\n                        </li></ul>");
                colBuilder.CloseElement();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };
}
