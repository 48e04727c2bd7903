/*
 * Renders the site footer as an AntDesign grid whose layout follows the browser size reported by
 * the shared AppState. Three private flags copy AppState's expanded, mid and condensed settings,
 * first in OnInitializedAsync and again whenever another component raises StateChanged for
 * "BrowserDimension". BuildRenderTree checks them in that order of precedence, so the first true
 * flag picks the layout. It builds the rows and columns through small helpers that each take a
 * block of consecutive sequence numbers. The subscription made in OnInitialized is removed in
 * Dispose using the same stored delegate.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BRANELOR.Dashboard.WebApp.Client.Services;
using OneOf;




namespace BRANELOR.Dashboard.WebApp.Client.Shared;
/// <summary>
/// Footer Component.</summary>
/// <remarks>Component that creates footer layout and content.</remarks>
public class Footer: ComponentBase, IDisposable
{
    #region - - - - - - Objects and Properties - - - - - -

    /// <summary>
    /// Shared state that supplies the layout flags and raises StateChanged, and that this component
    /// subscribes to for its lifetime.
    /// </summary>
    [Inject] private AppState AppState { get; set; } = default!;
    private Boolean ShowExpandedFooterComponent { get; set; }
    private Boolean ShowMidFooterComponent { get; set; }
    private Boolean ShowCondensedFooterComponent { get; set; }
    /// <summary>
    /// Kept in a field so that Dispose can remove the exact delegate instance that was added; a
    /// fresh lambda would not match and would leave the subscription in place.
    /// </summary>
    private Action<ComponentBase, String>? StateChangedHandler;

    #endregion - - - - - - Objects and Properties - - - - - -



    #region - - - - - - Markup - - - - - -

    /// <summary>
    /// Whitespace text placed between list items so the output keeps line breaks and indentation;
    /// it carries no content.
    /// </summary>
    private const String MenuIndent = "\r\n                ";
    private const String ColumnIndent = "\r\n            ";

    private const String LogoMarkup =
        "<div Class=\"footer-logo\"><a class=\"navbar-brand navbar-brand-branelor\" href=\"https://scheme.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"70px\"></a></div>";

    private const String AboutItem =
        "<li class=\"footer-menu-link\"><a href=\"https://scheme.example/about-the-branelor-data-dashboard\">ABOUT THE DATA DASHBOARD</a></li>";
    private const String GlossaryItem =
        "<li class=\"footer-menu-link\"><a href=\"https://scheme.example/branelor-data-dashboard-glossary/\">GLOSSARY</a></li>";
    private const String FeedbackItem =
        "<li class=\"footer-menu-link\"><a href=\"https://scheme.example/branelor-data-dashboard-feedback/\">TELL US WHAT YOU THINK</a></li>";
    private const String InstallationsItem =
        "<li class=\"footer-menu-link\"><a href=\"https://certificates.example/\">BRANELOR INSTALLATIONS DATABASE (MID)</a></li>";
    private const String CookieItem =
        "<li class=\"footer-menu-link\"><a href=\"https://scheme.example/cookie-policy1/\">COOKIE POLICY</a></li>";
    private const String PrivacyItem =
        "<li class=\"footer-menu-link\"><a href=\"https://scheme.example/privacy-policy/\">PRIVACY POLICY</a></li>";

    /// <summary>
    /// Built at compile time from the item constants, so the mid and condensed layouts emit the
    /// same four links that the expanded layout adds one by one.
    /// </summary>
    private const String InformationMenu =
        "<ul class=\"footer-menu\">" + AboutItem + MenuIndent + GlossaryItem + MenuIndent + FeedbackItem + MenuIndent + InstallationsItem + "</ul>";
    private const String PolicyMenu =
        "<ul class=\"footer-menu\">" + CookieItem + MenuIndent + PrivacyItem + "</ul>";

    private const String SocialNetworksFirst =
        "<ul class=\"social_networks\"><li><a href=\"https://twitter.com/example_scheme\"><i class=\"fab fa-twitter-square\" aria-hidden=\"true\"></i><span> TWITTER</span></a></li>\r\n                        <li><a href=\"https://www.instagram.com/example_scheme/\"><i class=\"fab fa-instagram\" aria-hidden=\"true\"></i><span> INSTAGRAM</span></a></li></ul>";
    private const String SocialNetworksSecond =
        "<ul class=\"social_networks\"><li><a href=\"https://www.facebook.com/ExampleScheme\"><i class=\"fab fa-facebook-square\" aria-hidden=\"true\"></i><span> FACEBOOK</span></a></li>\r\n                        <li><a href=\"https://www.linkedin.com/company/example-scheme\"><i class=\"fab fa-linkedin\" aria-hidden=\"true\"></i><span> LINKEDIN</span></a></li></ul>";

    private const String CopyrightText =
        "\r\n                BRANELOR is a trading name of Example Scheme Services Ltd. Registered in England. &copy; ";

    #endregion - - - - - - Markup - - - - - -



    #region - - - - - - Rendering Methods - - - - - -

    /// <summary>
    /// Builds the footer layout for the current browser dimension.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers here are fixed literals per call site, as Blazor's diffing expects.
        // Each helper uses a run of numbers starting at the one it is given (AddRow 2, AddColumn
        // 3, AddLoginMenu 4, AddSocialColumns 9), and the literals leave matching gaps.
        builder.AddMarkupContent(0, "<br>\r\n");

        AddRow(builder, 1, row =>
        {
            // The logo column has a fixed flex width of 250px; the other columns share the
            // remaining width by span on AntDesign's 24-part grid.
            AddColumn(row, 3, "Flex", "250px", column => column.AddMarkupContent(6, LogoMarkup));

            if (this.ShowExpandedFooterComponent)
            {
                // In the expanded layout the sign-in details follow the four information links
                // inside the same list. The policy links go to their own column further down.
                AddColumn(row, 7, "Span", 6, column =>
                {
                    column.OpenElement(10, "ul");
                    column.AddAttribute(11, "class", "footer-menu");
                    column.AddMarkupContent(12, AboutItem + MenuIndent);
                    column.AddMarkupContent(13, GlossaryItem + MenuIndent);
                    column.AddMarkupContent(14, FeedbackItem + MenuIndent);
                    column.AddMarkupContent(15, InstallationsItem + MenuIndent + "<br>" + MenuIndent);
                    // LoginDisplay writes li elements, which is why it is opened inside this ul.
                    column.OpenComponent<LoginDisplay>(16);
                    column.CloseComponent();
                    column.AddMarkupContent(17, MenuIndent + "<br>");
                    column.CloseElement();
                });
            }
            else if (this.ShowMidFooterComponent)
            {
                // Span 10 holds the login list and then both menus stacked vertically. The social
                // column beside it takes the remaining width with flex "auto".
                AddColumn(row, 18, "Span", 10, column =>
                {
                    AddLoginMenu(column, 21);
                    column.AddMarkupContent(25, ColumnIndent);
                    column.AddMarkupContent(26, InformationMenu + ColumnIndent);
                    column.AddMarkupContent(27, PolicyMenu);
                });
            }
            else if (this.ShowCondensedFooterComponent)
            {
                // Span 24 fills the whole row, so in the condensed layout each column stacks below
                // the previous one rather than sitting beside it.
                AddColumn(row, 28, "Span", 24, column =>
                {
                    column.AddMarkupContent(31, "<br>" + ColumnIndent);
                    AddLoginMenu(column, 32);
                    column.AddMarkupContent(36, ColumnIndent);
                    column.AddMarkupContent(37, InformationMenu + ColumnIndent);
                    column.AddMarkupContent(38, PolicyMenu);
                });
            }

            if (this.ShowExpandedFooterComponent)
            {
                // The social links go in a nested row split into two Span 12 halves. With start
                // 44, the helper uses 44 to 52, and the next literal is 53.
                AddColumn(row, 39, "Span", 6, column =>
                    AddRow(column, 42, socialRow => AddSocialColumns(socialRow, 44)));
                row.AddMarkupContent(53, "\r\n        ");
                AddColumn(row, 54, "Span", 6, column => column.AddMarkupContent(57, PolicyMenu));
            }
            else if (this.ShowMidFooterComponent)
            {
                AddColumn(row, 58, "Flex", "auto", column =>
                    AddRow(column, 61, socialRow => AddSocialColumns(socialRow, 63)));
            }
            else if (this.ShowCondensedFooterComponent)
            {
                // Condensed layout places the two social lists in separate full-width rows so they
                // stack rather than sit side by side.
                AddColumn(row, 72, "Span", 24, column =>
                {
                    column.AddMarkupContent(75, "<br>" + ColumnIndent);
                    AddRow(column, 76, socialRow =>
                        AddColumn(socialRow, 78, "Span", 24, social => social.AddMarkupContent(81, SocialNetworksFirst)));
                    column.AddMarkupContent(82, ColumnIndent);
                    AddRow(column, 83, socialRow =>
                        AddColumn(socialRow, 85, "Span", 24, social => social.AddMarkupContent(88, SocialNetworksSecond)));
                });
            }
        });

        builder.AddMarkupContent(89, "\r\n<br>\r\n");

        AddRow(builder, 90, row =>
            AddColumn(row, 92, "Span", 24, column =>
            {
                column.OpenElement(95, "div");
                column.AddAttribute(96, "class", "copyright");
                column.OpenElement(97, "p");
                column.AddMarkupContent(98, CopyrightText);
                // The year comes from the local clock of the machine running the component and is
                // rendered as text after the fixed notice.
                column.AddContent(99, DateTime.Now.Year);
                column.CloseElement();
                column.CloseElement();
            }));
    }

    /// <summary>
    /// Wraps a fragment in an AntDesign Row as its ChildContent. It uses sequence and sequence+1.
    /// </summary>
    private static void AddRow(RenderTreeBuilder builder, Int32 sequence, RenderFragment content)
    {
        builder.OpenComponent<Row>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens an AntDesign Col and sets the size parameter named by sizeAttribute ("Flex" or
    /// "Span"). OneOf lets one argument carry either a CSS width string such as "250px" or an
    /// integer span such as 6. It uses sequence to sequence+2, and callers start the content at
    /// sequence+3.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, Int32 sequence, String sizeAttribute, OneOf<String, Int32> size, RenderFragment content)
    {
        builder.OpenComponent<Col>(sequence);
        builder.AddAttribute(sequence + 1, sizeAttribute, size);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits a ul holding LoginDisplay followed by a line break. It uses sequence to sequence+3, so
    /// start 21 uses 21 to 24, and the caller resumes at 25.
    /// </summary>
    private static void AddLoginMenu(RenderTreeBuilder builder, Int32 sequence)
    {
        builder.OpenElement(sequence, "ul");
        builder.AddAttribute(sequence + 1, "class", "footer-menu");
        builder.OpenComponent<LoginDisplay>(sequence + 2);
        builder.CloseComponent();
        builder.AddMarkupContent(sequence + 3, MenuIndent + "<br>");
        builder.CloseElement();
    }

    /// <summary>
    /// Two Span 12 columns, each half the row. Start 44 gives columns at 44 and 49, content at 47
    /// and 52, and spacing at 48. The whole block covers sequence to sequence+8.
    /// </summary>
    private static void AddSocialColumns(RenderTreeBuilder builder, Int32 sequence)
    {
        AddColumn(builder, sequence, "Span", 12, column => column.AddMarkupContent(sequence + 3, SocialNetworksFirst));
        builder.AddMarkupContent(sequence + 4, MenuIndent);
        AddColumn(builder, sequence + 5, "Span", 12, column => column.AddMarkupContent(sequence + 8, SocialNetworksSecond));
    }

    #endregion - - - - - - Rendering Methods - - - - - -



    #region - - - - - - Component Methods - - - - - -

    /// <summary>
    /// Method called to initialize component after page is initialized.</summary>
    protected override async Task OnInitializedAsync()
    {

        // These are read before the first render, so the initial layout matches the browser size
        // AppState already holds.
        this.ShowExpandedFooterComponent = this.AppState.ShowExpandedFooterComponent;
        this.ShowMidFooterComponent = this.AppState.ShowMidFooterComponent;
        this.ShowCondensedFooterComponent = this.AppState.ShowCondensedFooterComponent;


        await Task.CompletedTask;
    }

    private async Task AppState_StateChanged(ComponentBase Source, String Property)
    {
        // Events raised by this component itself are ignored. Any other change still causes a
        // re-render, but the flags are refreshed only for "BrowserDimension".
        if (Source != this)
        {
            if (Property == "BrowserDimension")
            {

                this.ShowExpandedFooterComponent = this.AppState.ShowExpandedFooterComponent;
                this.ShowMidFooterComponent = this.AppState.ShowMidFooterComponent;
                this.ShowCondensedFooterComponent = this.AppState.ShowCondensedFooterComponent;


            }

            // InvokeAsync runs StateHasChanged on the renderer's context, because the event may be
            // raised from outside it.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Method called to initialize component when component is first initialized.</summary>
    protected override void OnInitialized()
    {
        // Runs before OnInitializedAsync, so the subscription exists before the flags are first
        // read.
        this.StateChangedHandler = async (ComponentBase Source, String Property) =>
            await AppState_StateChanged(Source, Property);
        this.AppState.StateChanged += this.StateChangedHandler;
    }

    /// <summary>
    /// Destructor method for component.</summary>
    void IDisposable.Dispose()
    {
        this.AppState.StateChanged -= this.StateChangedHandler;
    }


    #endregion - - - - - - Component Methods - - - - - -
}
