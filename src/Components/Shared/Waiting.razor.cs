/*
 * Covers the whole viewport with a half-transparent black layer that holds a Bootstrap spinner and
 * the message text below it. It stays until the parent stops rendering it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ParkingGIS.Components.Shared
{
    /// <summary>
    /// A full-page overlay with a spinner and a message.
    /// </summary>
    public class Waiting : ComponentBase
    {
        [Parameter]
        public string message { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "waiting position-fixed top-0 start-0 w-100 h-100 d-flex flex-column justify-content-center align-items-center bg-black bg-opacity-50");
            builder.AddMarkupContent(2, "<div class=\"spinner-border text-light\" role=\"status\"></div>");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "text-white mt-3");
            builder.AddContent(5, message);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
