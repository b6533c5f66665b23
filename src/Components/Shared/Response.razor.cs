/*
 * Shows Message in a dark rounded box fixed at the bottom centre of the viewport. It stays for as
 * long as the parent renders it and has no close control of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ParkingGIS.Components.Shared
{
    /// <summary>
    /// A small notice fixed at the bottom of the page.
    /// </summary>
    public class Response : ComponentBase
    {
        [Parameter]
        public string Message { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "response position-fixed bottom-0 start-50 translate-middle-x mb-4 px-3 py-2 rounded bg-dark text-white border");
            builder.AddContent(2, Message);
            builder.CloseElement();
        }
    }
}
