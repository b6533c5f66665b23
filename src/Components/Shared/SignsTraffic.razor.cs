/*
 * Loads one category's signs from the SQLite service once, at initialization, choosing the query
 * by signtype. It renders one button per sign, with the sign's SVG inlined as a base64 data URL
 * and its number as the caption. A click reports the sign through ClickedSign, with Checked set to
 * the opposite of its shown state. The parent owns the selection: a button's colour follows
 * IdsToKeep on the next render, not the click itself.
 */
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ParkingGIS.Models;
using ParkingGIS.Services;

namespace ParkingGIS.Components.Shared
{
    /// <summary>
    /// The signs of one category as buttons. A sign whose Id is in IdsToKeep shows checked;
    /// clicking it sends it with an empty Diagram_SVG, which the stand takes as "clear the slot".
    /// </summary>
    public class SignsTraffic : ComponentBase
    {
        [Inject] private ISqliteDatabaseService sqlLiteService { get; set; } = default!;

        [Parameter] public EventCallback<SignButtonsInfo> ClickedSign { get; set; }
        [Parameter] public List<string> IdsToKeep { get; set; } = new();
        /// <summary>
        /// Read only in OnInitializedAsync, so changing it afterwards does not reload the list.
        /// </summary>
        [Parameter] public SignTypes signtype { get; set; }
        /// <summary>
        /// Optional. The close button appears only when the parent binds a handler, and it always
        /// reports true.
        /// </summary>
        [Parameter] public EventCallback<bool> CloseSigns { get; set; }

        private List<CommonSignsModel> Signs { get; set; } = new();

        protected override async Task OnInitializedAsync()
        {
            // Any value other than the four named categories falls through to the warning signs
            // query.
            Signs = signtype switch
            {
                SignTypes.Common => await sqlLiteService.GetAllCommonSignsAsync(),
                SignTypes.Mandatory => await sqlLiteService.GetMandatorySignsAsync(),
                SignTypes.Prohibitory => await sqlLiteService.GetProhibitorySignsAsync(),
                SignTypes.Priority => await sqlLiteService.GetPrioritySignsAsync(),
                _ => await sqlLiteService.GetWarningSignsAsync()
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "signs-traffic d-flex flex-wrap justify-content-center p-2");
            if (CloseSigns.HasDelegate)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "w-100 text-end");
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "class", "btn btn-close btn-close-white m-2");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseSigns.InvokeAsync(true)));
                builder.CloseElement();
                builder.CloseElement();
            }
            foreach (var sign in Signs)
            {
                // A null IdsToKeep counts as no sign checked.
                bool isChecked = IdsToKeep?.Contains(sign.Id) ?? false;
                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "class", "btn sign-button m-1 " + (isChecked ? "btn-success" : "btn-outline-light"));
                builder.AddAttribute(9, "title", sign.Number);
                // isChecked is captured for each sign at render time, so a click acts on the state
                // that was shown.
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SignClicked(sign, isChecked)));
                builder.OpenElement(11, "img");
                // The SVG text is UTF-8 encoded, then base64 encoded, so its markup needs no
                // escaping inside the src attribute. A null diagram gives an empty image.
                builder.AddAttribute(12, "src", "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(sign.Diagram_SVG ?? string.Empty)));
                builder.AddAttribute(13, "alt", sign.Number);
                builder.CloseElement();
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "small");
                builder.AddContent(16, sign.Number);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private Task SignClicked(CommonSignsModel sign, bool isChecked)
        {
            // Clicking a checked sign sends Checked false with an empty Diagram_SVG. Clicking an
            // unchecked sign sends Checked true with its own SVG.
            return ClickedSign.InvokeAsync(new SignButtonsInfo
            {
                Id = sign.Id,
                Number = sign.Number,
                Common = sign.Common,
                Diagram_SVG = isChecked ? string.Empty : sign.Diagram_SVG,
                Checked = !isChecked
            });
        }
    }
}
