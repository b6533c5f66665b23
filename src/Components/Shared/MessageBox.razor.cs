/*
 * Draws a modal that is visible for as long as it is rendered, using d-block over a
 * half-transparent black backdrop instead of Bootstrap's script. The parent shows it by rendering
 * it and hides it by dropping it when HideMessageBox fires. The header holds Title and a close
 * button. The body holds the optional Message paragraph followed by any InfoContent. The footer
 * holds an OK button only when ShowOk is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ParkingGIS.Components.Shared
{
    /// <summary>
    /// A Bootstrap modal, shown for as long as it is rendered. Closing it, or OK, calls
    /// HideMessageBox. Edit widens it for forms.
    /// </summary>
    public class MessageBox : ComponentBase
    {
        [Parameter] public string Title { get; set; } = string.Empty;
        [Parameter] public string Message { get; set; } = string.Empty;
        /// <summary>
        /// Free content placed under the message, such as form fields; null renders nothing.
        /// </summary>
        [Parameter] public RenderFragment InfoContent { get; set; }
        [Parameter] public bool Edit { get; set; }
        /// <summary>
        /// False drops the footer, leaving the header's close button as the only control that
        /// raises HideMessageBox.
        /// </summary>
        [Parameter] public bool ShowOk { get; set; } = true;
        /// <summary>
        /// Raised by both the close button and the OK button. The component never hides itself, so
        /// a parent without a handler keeps it on screen.
        /// </summary>
        [Parameter] public EventCallback HideMessageBox { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal d-block bg-black bg-opacity-50");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");
            builder.OpenElement(4, "div");
            // Edit adds modal-lg for a wider dialog, and modal-dialog-scrollable lets long content
            // scroll inside the dialog.
            builder.AddAttribute(5, "class", "modal-dialog modal-dialog-centered modal-dialog-scrollable" + (Edit ? " modal-lg" : string.Empty));
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content");
            builder.AddAttribute(8, "data-bs-theme", "dark");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header");
            builder.OpenElement(11, "h5");
            builder.AddAttribute(12, "class", "modal-title");
            builder.AddContent(13, Title);
            builder.CloseElement();
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "btn-close");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HideMessageBox.InvokeAsync()));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "modal-body text-center");
            // A null or empty Message adds no paragraph, so InfoContent alone fills the body.
            if (!string.IsNullOrEmpty(Message))
            {
                builder.OpenElement(20, "p");
                builder.AddContent(21, Message);
                builder.CloseElement();
            }
            builder.AddContent(22, InfoContent);
            builder.CloseElement();

            if (ShowOk)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "modal-footer");
                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "type", "button");
                builder.AddAttribute(27, "class", "btn btn-primary");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HideMessageBox.InvokeAsync()));
                builder.AddContent(29, "OK");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
