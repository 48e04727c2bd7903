/*
 * Static builders shared by the account pages, each writing one block of markup and components
 * into the caller's builder. Every part except AddRequestScreen wraps its output in OpenRegion, so
 * the numbers inside it restart at zero and cannot clash with the page's own. The page passes one
 * outer number per part, and that number must stay the same across renders so the diff lines up.
 * Event callbacks are made against the receiver the page passes, so that component re-renders
 * after a click or submit.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BRANELOR.Dashboard.WebApp.Client.Pages;

/// <summary>
/// The heading, request screen, message card, error lines, form card, labelled text boxes and submit and cancel
/// buttons of the account pages, drawn as the
/// ForgotPassword page draws its own. Each part sits in a region of its own, so a page gives it
/// one sequence number.
/// </summary>
public static class AccountFormParts
{
    /// <summary>
    /// The screen shown instead of the page while a request runs.
    /// </summary>
    public static void AddRequestScreen(RenderTreeBuilder builder, int sequence, string message)
    {
        // No region is needed: the whole screen is a single markup node at the caller's sequence
        // number.
        builder.AddMarkupContent(sequence, "<div id=\"app\"><div class=\"loading-screen-centered \"><div style=\"padding-left:25px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n            <br>\r\n            <div class=\"lds-roller lds-roller-light\" style=\"padding-left:50px\"><div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div>\r\n                <div></div></div>\r\n            <div><br>\r\n                <p style=\"color: #FFFFFF; width: 200px\">" + message + "</p></div></div></div>");
    }

    /// <summary>
    /// The logo and the page's title, inside its login-wrapper.
    /// </summary>
    public static void AddHeading(RenderTreeBuilder builder, int sequence, string title)
    {
        // Inside the region the two markup nodes take 0 and 1, whatever numbers the page uses.
        builder.OpenRegion(sequence);
        builder.AddMarkupContent(0, "<div style=\"padding-left:0px\"><a href=\"https://home.example/\"><img class=\"branelor-logo-img welcome-centered\" src=\"images/BRANELOR_logo_WHITE_RGB.svg\" width=\"120\"></a></div>\r\n        <br>\r\n        ");
        builder.AddMarkupContent(1, $"<h1 class=\"welcome-centered welcome-message-text\">{title}</h1>");
        builder.CloseRegion();
    }

    /// <summary>
    /// A card with a centred message and one button under it.
    /// </summary>
    public static void AddMessageCard(RenderTreeBuilder builder, object receiver, int sequence, string message, string buttonText, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");
        builder.AddMarkupContent(4, $"<p style=\"text-align: center\">{message}</p>\r\n                    <br>\r\n                    ");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "login-button-group");
        builder.OpenComponent<AntDesign.Button>(9);
        builder.AddAttribute(10, "Class", "login-button");
        // With the receiver as target, Blazor re-renders that component once onClick's task
        // finishes. The mouse event arguments are dropped.
        builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(receiver, onClick));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, buttonText)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
    /// <summary>
    /// Draws a labelled InputText bound by hand: value is what the box shows, setValue stores each
    /// edit, and field names the model property for validation.
    /// </summary>
    public static void AddTextInput(RenderTreeBuilder form, object receiver, int sequence, string id, string label, string type, string value, Action<string> setValue, Expression<Func<string>> field)
    {
        form.OpenRegion(sequence);
        form.OpenElement(0, "div");
        form.AddAttribute(1, "class", "form-group login-text-inputs");
        form.AddMarkupContent(2, $"<label for=\"{id}\">{label}</label>\r\n                            <br>\r\n                            ");
        form.OpenComponent<InputText>(3);
        form.AddAttribute(4, "Id", id);
        form.AddAttribute(5, "type", type);
        form.AddAttribute(6, "class", "form-control login-input-box");
        // Value, ValueChanged and ValueExpression are together what @bind-Value expands to.
        // InputText needs the expression to find its field in the EditContext.
        form.AddAttribute(7, "Value", value);
        form.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(receiver, setValue));
        form.AddAttribute(9, "ValueExpression", field);
        form.CloseComponent();
        form.OpenComponent<ValidationMessage<string>>(10);
        // Given the same expression, this message shows only that property's errors, such as its
        // Required or Compare text.
        form.AddAttribute(11, "For", field);
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(12, "<br>");
        form.CloseRegion();
    }

    /// <summary>
    /// The submit button stays a plain submit button in both layouts, so EditForm's validation
    /// runs first.
    /// </summary>
    public static void AddSubmitAndCancelButtons(RenderTreeBuilder form, object receiver, int sequence, string submitText, bool stacked, Func<Task> onCancel)
    {
        form.OpenRegion(sequence);
        form.OpenElement(0, "div");
        form.AddAttribute(1, "class");
        // Stacked: submit sits in its own group with a line break, and Cancel follows alone in the
        // next group.
        if (stacked)
        {
            form.AddMarkupContent(2, $"<div class=\"login-button-group\"><button type=\"submit\" class=\"login-button\">{submitText}</button></div>\r\n                                <br>\r\n                                ");
        }
        form.OpenElement(3, "div");
        form.AddAttribute(4, "class", "login-button-group");
        // Side by side: submit and Cancel share one group. The two submit buttons use different
        // numbers, 2 and 5, so a layout change is diffed as removing one and inserting the other.
        if (!stacked)
        {
            form.AddMarkupContent(5, $"<button type=\"submit\" class=\"login-button\">{submitText}</button>\r\n                                    ");
        }
        // Cancel is always the last button; it runs onCancel against the receiver, and its text is
        // fixed.
        form.OpenComponent<AntDesign.Button>(6);
        form.AddAttribute(7, "Class", "login-button");
        form.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(receiver, onCancel));
        form.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, "Cancel")));
        form.CloseComponent();
        form.CloseElement();
        form.CloseElement();
        form.CloseRegion();
    }

    /// <summary>
    /// The service's error lines above a form.
    /// </summary>
    public static void AddErrors(RenderTreeBuilder builder, int sequence, IEnumerable<string> errors)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert alert-danger");
        builder.AddAttribute(2, "role", "alert");
        // Each line reuses sequences 3 to 5, so the diff matches lines by position. An empty list
        // leaves only the empty alert box.
        foreach (var error in errors)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "login-error-text");
            // AddContent writes the string as text, so any markup in an error shows literally.
            builder.AddContent(5, error);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The card holding a page's EditForm over the model.
    /// </summary>
    public static void AddFormCard(RenderTreeBuilder builder, object receiver, int sequence, object model, Func<Task> onValidSubmit, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");
        builder.OpenComponent<EditForm>(4);
        // The inputs' field expressions must point into this same object for their messages and
        // validation to match.
        builder.AddAttribute(5, "Model", model);
        // EditForm calls onValidSubmit only after the model passes validation; invalid input keeps
        // the form on screen with its messages.
        builder.AddAttribute(6, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(receiver, onValidSubmit));
        // The EditContext is ignored and the same fragment is returned, so the content reaches the
        // form only through the model it closes over. The content must hold its own
        // DataAnnotationsValidator for the annotations to be checked.
        builder.AddAttribute(7, "ChildContent", (RenderFragment<EditContext>)(context => content));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
