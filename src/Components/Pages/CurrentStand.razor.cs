/*
 * Builds a page, with a hand-written render tree, for putting together a sign pole of up to six
 * sign slots, either new or loaded for editing. Each slot's state is spread over parallel per-slot
 * properties (highlight class, background data URI, raw SVG, condition class), one row of
 * SignsList and one entry of currentStand. On first render the component highlights slot 1. It
 * then either replays a stored pole through SignsChecked or opens the picker on slot 1.
 * OnClickCurrent picks the target slot via CurrButton, SignsTraffic reports picks to SignsChecked,
 * and condition buttons open a chooser in MessageBox. PlaceSign then sends the stand to the pole
 * service when editing, or to the page's map script when new, and navigates back to the map.
 */
using ParkingGIS.Models;
using ParkingGIS.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Models;
using ParkingGIS.Components.Shared;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Text;
using Microsoft.AspNetCore.Authorization;

namespace ParkingGIS.Components.Pages
{
    /// <summary>
    /// The page answers at two routes. Without an Id it assembles a new pole; with one it loads
    /// that pole for editing.
    /// </summary>
    [Route("/CurrentStand")]
    [Route("/CurrentStand/{Id}")]
    public class CurrentStand : ComponentBase
    {
        /// <summary>
        /// These inline SVG constants are raw markup inserted with AddMarkupContent. The four small
        /// ones are prefixed to category button labels, and the two 32px ones fill the place and
        /// delete buttons.
        /// </summary>
        private const string MandatoryIcon = "<span class=\"mx-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-left-circle\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M1 8a7 7 0 1 0 14 0A7 7 0 0 0 1 8m15 0A8 8 0 1 1 0 8a8 8 0 0 1 16 0m-4.5-.5a.5.5 0 0 1 0 1H5.707l2.147 2.146a.5.5 0 0 1-.708.708l-3-3a.5.5 0 0 1 0-.708l3-3a.5.5 0 1 1 .708.708L5.707 7.5z\"></path></svg></span>";

        private const string ProhibitoryIcon = "<span class=\"mx-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-dash-circle\" viewBox=\"0 0 16 16\"><path d=\"M8 15A7 7 0 1 1 8 1a7 7 0 0 1 0 14m0 1A8 8 0 1 0 8 0a8 8 0 0 0 0 16\"></path><path d=\"M4 8a.5.5 0 0 1 .5-.5h7a.5.5 0 0 1 0 1h-7A.5.5 0 0 1 4 8\"></path></svg></span>";

        private const string PriorityIcon = "<span class=\"mx-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-sign-stop\" viewBox=\"0 0 16 16\"><path d=\"M3.16 10.08c-.931 0-1.447-.493-1.494-1.132h.653c.065.346.396.583.891.583.524 0 .83-.246.83-.62 0-.303-.203-.467-.637-.572l-.656-.164c-.61-.147-.978-.51-.978-1.078 0-.706.597-1.184 1.444-1.184.853 0 1.386.475 1.436 1.087h-.645c-.064-.32-.352-.542-.797-.542-.472 0-.77.246-.77.6 0 .261.196.437.553.522l.654.161c.673.164 1.06.487 1.06 1.11 0 .736-.574 1.228-1.544 1.228Zm3.427-3.51V10h-.665V6.57H4.753V6h3.006v.568H6.587Z\"></path><path fill-rule=\"evenodd\" d=\"M11.045 7.73v.544c0 1.131-.636 1.805-1.661 1.805-1.026 0-1.664-.674-1.664-1.805V7.73c0-1.136.638-1.807 1.664-1.807s1.66.674 1.66 1.807Zm-.674.547v-.553c0-.827-.422-1.234-.987-1.234-.572 0-.99.407-.99 1.234v.553c0 .83.418 1.237.99 1.237.565 0 .987-.408.987-1.237m1.15-2.276h1.535c.82 0 1.316.55 1.316 1.292 0 .747-.501 1.289-1.321 1.289h-.865V10h-.665zm1.436 2.036c.463 0 .735-.272.735-.744s-.272-.741-.735-.741h-.774v1.485z\"></path><path fill-rule=\"evenodd\" d=\"M4.893 0a.5.5 0 0 0-.353.146L.146 4.54A.5.5 0 0 0 0 4.893v6.214a.5.5 0 0 0 .146.353l4.394 4.394a.5.5 0 0 0 .353.146h6.214a.5.5 0 0 0 .353-.146l4.394-4.394a.5.5 0 0 0 .146-.353V4.893a.5.5 0 0 0-.146-.353L11.46.146A.5.5 0 0 0 11.107 0zM1 5.1 5.1 1h5.8L15 5.1v5.8L10.9 15H5.1L1 10.9z\"></path></svg></span>";

        private const string WarningIcon = "<span class=\"mx-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-exclamation-triangle\" viewBox=\"0 0 16 16\"><path d=\"M7.938 2.016A.13.13 0 0 1 8.002 2a.13.13 0 0 1 .063.016.15.15 0 0 1 .054.057l6.857 11.667c.036.06.035.124.002.183a.2.2 0 0 1-.054.06.1.1 0 0 1-.066.017H1.146a.1.1 0 0 1-.066-.017.2.2 0 0 1-.054-.06.18.18 0 0 1 .002-.183L7.884 2.073a.15.15 0 0 1 .054-.057m1.044-.45a1.13 1.13 0 0 0-1.96 0L.165 13.233c-.457.778.091 1.767.98 1.767h13.713c.889 0 1.438-.99.98-1.767z\"></path><path d=\"M7.002 12a1 1 0 1 1 2 0 1 1 0 0 1-2 0M7.1 5.995a.905.905 0 1 1 1.8 0l-.35 3.507a.552.552 0 0 1-1.1 0z\"></path></svg></span>";

        private const string PlaceIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"32\" height=\"32\" fill=\"#d3fe73\" class=\"bi bi-geo-alt\" viewBox=\"0 0 16 16\"><path d=\"M12.166 8.94c-.524 1.062-1.234 2.12-1.96 3.07A32 32 0 0 1 8 14.58a32 32 0 0 1-2.206-2.57c-.726-.95-1.436-2.008-1.96-3.07C3.304 7.867 3 6.862 3 6a5 5 0 0 1 10 0c0 .862-.305 1.867-.834 2.94M8 16s6-5.686 6-10A6 6 0 0 0 2 6c0 4.314 6 10 6 10\"></path><path d=\"M8 8a2 2 0 1 1 0-4 2 2 0 0 1 0 4m0 1a3 3 0 1 0 0-6 3 3 0 0 0 0 6\"></path></svg>";

        private const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"32\" height=\"32\" fill=\"#d3fe73\" class=\"bi bi-x-circle\" viewBox=\"0 0 16 16\"><path d=\"M8 15A7 7 0 1 1 8 1a7 7 0 0 1 0 14m0 1A8 8 0 1 0 8 0a8 8 0 0 0 0 16\"></path><path d=\"M4.646 4.646a.5.5 0 0 1 .708 0L8 7.293l2.646-2.647a.5.5 0 0 1 .708.708L8.707 8l2.647 2.646a.5.5 0 0 1-.708.708L8 8.707l-2.646 2.647a.5.5 0 0 1-.708-.708L7.293 8 4.646 5.354a.5.5 0 0 1 0-.708\"></path></svg>";

        [Inject] private NavigationManager navM { get; set; } = default!;
        [Inject] private ApiAuthenticationStateProvider AuthProvider { get; set; } = default!;
        /// <summary>
        /// sqlLiteService resolves a sign code to its SVG when a stored pole is replayed into the
        /// slots.
        /// </summary>
        [Inject] private ISqliteDatabaseService sqlLiteService { get; set; } = default!;
        /// <summary>
        /// poleService fetches a pole by Guid for editing and sends the rebuilt pole in PlaceSign.
        /// </summary>
        [Inject] private IPolesService poleService { get; set; } = default!;
        /// <summary>
        /// JS hands a new stand's six rows to the map script instead of saving it through
        /// poleService.
        /// </summary>
        [Inject]private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// When empty, the page works on a new pole. Otherwise it must parse as a Guid, because
        /// LoadEditPole and PlaceSign both pass it through Guid.Parse or new Guid.
        /// </summary>
        [Parameter]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// The parent is told which slot is highlighted (1–6), or 0 when a second click on the
        /// highlighted slot clears every highlight.
        /// </summary>
        [Parameter]
        public EventCallback<int> OnCurrentChanged { get; set; }

        /// <summary>
        /// Holds every non-empty sign code in currentStand. It is rebuilt after
        /// each pick or clear and passed to SignsTraffic as IdsToKeep.
        /// </summary>
        public List<string> IdsToKeep { get; set; } = new();

        private string MessageBoxTitle { get; set; } = string.Empty;

        private string MessageBoxMessage { get; set; } = string.Empty;

        /// <summary>
        /// Forwarded to MessageBox. It is true only for the condition chooser opened by
        /// ChangeConditionMessage.
        /// </summary>
        private bool Edit { get; set; }

        /// <summary>
        /// Row r holds slot r+1. A fresh array holds nulls until SignsChecked, ConditionChange or a
        /// clear writes a row.
        /// </summary>
        private string[,] SignsList { get; set; } = new string[6, 3]; // 0-: id, 1-: diagram_svg, 2-: condition (int 0,1,2)

        /// <summary>
        /// Extra content for MessageBox. It is null for plain notices and a three-button fragment
        /// for the condition chooser.
        /// </summary>
        private RenderFragment InfoContent { get; set; } = default!;

        private Pole poleToEdit {  get; set; } = new Pole();

        /// <summary>
        /// The sign category shown by SignsTraffic. It is also the render key of both pickers, so
        /// changing it recreates them.
        /// </summary>
        private SignTypes signTypes { get; set; } 

        /// <summary>
        /// Stamped as ModifiedBy on every pole and sign that PlaceSign sends for update.
        /// </summary>
        private string CurrentUser { get; set; } = string.Empty;

        /// <summary>
        /// The CSS class of the pole's own condition bar. Its default matches stickCondition's
        /// default of 0 through ConditionConvertor.
        /// </summary>
        private string StickConditionCss { get; set; } = "standConditionGreen";

        /// <summary>
        /// The CSS class for each slot's condition badge. It is set from ConditionConvertor on pick
        /// or change, and is empty while the slot is clear.
        /// </summary>
        private string StandCondition1 { get; set; } = string.Empty;
        private string StandCondition2 { get; set; } = string.Empty;
        private string StandCondition3 { get; set; } = string.Empty;
        private string StandCondition4 { get; set; } = string.Empty;
        private string StandCondition5 { get; set; } = string.Empty;
        private string StandCondition6 { get; set; } = string.Empty;

        private string SvgString1 { get; set; } = "";
        private string SvgString2 { get; set; } = "";
        private string SvgString3 { get; set; } = "";
        private string SvgString4 { get; set; } = "";
        private string SvgString5 { get; set; } = "";
        private string SvgString6 { get; set; } = "";

        /// <summary>
        /// A background-image data URI per slot, built by StyleStringConvertor. An empty string
        /// renders url('') and shows no image.
        /// </summary>
        private string StyleString1 { get; set; } = "";
        private string StyleString2 { get; set; } = "";
        private string StyleString3 { get; set; } = "";
        private string StyleString4 { get; set; } = "";
        private string StyleString5 { get; set; } = "";
        private string StyleString6 { get; set; } = "";

        /// <summary>
        /// The highlight class per slot. OnClickCurrent and DeleteAllSigns keep at most one of the
        /// six non-empty at a time.
        /// </summary>
        private string CurrentCss1 { get; set; } = "";
        private string CurrentCss2 { get; set; } = "";
        private string CurrentCss3 { get; set; } = "";
        private string CurrentCss4 { get; set; } = "";
        private string CurrentCss5 { get; set; } = "";
        private string CurrentCss6 { get; set; } = "";
        private int TypeOfSigns { get; set; }
        /// <summary>
        /// The 1-based slot that the next SignsChecked call writes into. It is set by
        /// OnClickCurrent, by LoadEditPole from each stored position, and reset to 1 by
        /// DeleteAllSigns.
        /// </summary>
        private int CurrButton { get; set; } = 1;
        /// <summary>
        /// Its CurSignStand map, keyed by Position, is the only source that IdsToKeep is rebuilt
        /// from.
        /// </summary>
        private SignStand currentStand { get; set; } = new();

        /// <summary>
        /// While true, BuildRenderTree appends MessageBox with the current title, message, content
        /// and Edit flag.
        /// </summary>
        private bool ShowMessageBox { get; set; }

        /// <summary>
        /// Controls the full-screen category overlay opened by the mobile "categories" button.
        /// </summary>
        private bool ShowCategories {  get; set; }

        /// <summary>
        /// Controls the mobile-only SignsTraffic overlay. OnClickCurrent and ShowSignsClick open
        /// it, and SignsChecked and CloseSignsTab close it.
        /// </summary>
        private bool ShowSigns { get; set; }

        /// <summary>
        /// The pole's own condition (0, 1 or 2). It is sent with updates and with new stands.
        /// </summary>
        private int stickCondition {  get; set; }

        /// <summary>
        /// Sequence numbers here are literal and fixed per call site, so Blazor's diff can match
        /// elements between renders. Conditional blocks keep their numbers whether or not they
        /// render. Helpers wrap their output in regions so that they can reuse small numbers
        /// inside.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid flex-grow-1");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "mt-4 currentDiv col-12 col-sm-5 col-lg-4 col- col-xxl-3");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "px-1 py-3 d-flex justify-content-start");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "d-md-none mx-3");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "btn btn-close btn-close-white");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToMap));
            builder.CloseElement();
            builder.CloseElement();
            // The header text differs between a new pole (empty Id) and an edit. After
            // DeleteAllSigns empties Id, the header switches to the new-pole text.
            if (string.IsNullOrEmpty(Id))
            {
                builder.AddMarkupContent(13, "<span class=\"text-white fs-5\">Εισαγωγή νέου στήλου</span>");
            }
            else
            {
                builder.AddMarkupContent(14, "<span class=\"text-white fs-5\">Επεξεργασία στήλου</span>");
            }
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mt-lg-0 row mx-1 main-Divs justify-content-around");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-6 flex-column justify-content-center");
            // Slots 1–3 fill the left column and 4–6 the right. Only the middle slot of each
            // column gets the "my-4 " spacing prefix.
            AddSignSlot(builder, 19, 1, "", CurrentCss1, StyleString1, StandCondition1);
            AddSignSlot(builder, 20, 2, "my-4 ", CurrentCss2, StyleString2, StandCondition2);
            AddSignSlot(builder, 21, 3, "", CurrentCss3, StyleString3, StandCondition3);
            builder.CloseElement();
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "col-6 flex-column justify-content-center");
            AddSignSlot(builder, 24, 4, "", CurrentCss4, StyleString4, StandCondition4);
            AddSignSlot(builder, 25, 5, "my-4 ", CurrentCss5, StyleString5, StandCondition5);
            AddSignSlot(builder, 26, 6, "", CurrentCss6, StyleString6, StandCondition6);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(27, "<label class=\"mt-2\">Κατάσταση στήλου</label>");
            builder.OpenElement(28, "div");
            // StickConditionCss is appended to the class, so a value of 0, 1 or 2 colours the bar.
            // Place -1 tells ConditionChange the click is for the pole itself rather than a slot.
            builder.AddAttribute(29, "class", "mx-1 my-2 row  main-Divs-Condition " + StickConditionCss);
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeConditionMessage(-1)));
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "main-Divs mt-3 d-flex justify-content-around");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "btn rounded-circle bg-secondary p-2");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PlaceSign));
            builder.AddAttribute(36, "title", "Τοποθέτηση");
            builder.AddMarkupContent(37, PlaceIcon);
            builder.CloseElement();
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "class", "btn rounded-circle bg-secondary p-2");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAllSigns));
            builder.AddAttribute(41, "title", "Διαγραφή όλων των πινακίδων");
            builder.AddMarkupContent(42, DeleteIcon);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "d-flex justify-content-center d-md-none main-Divs mt-3 ");
            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "class", "btn btn-primary");
            // This button only shows below the md breakpoint. It opens the category overlay, whose
            // buttons then open the mobile sign picker.
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowButtonsClick));
            builder.AddMarkupContent(48, "Κατηγορίες");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "text-center d-none d-md-block col-sm-7 col-lg-8 col-xxl-9 overflow-auto scollByHeight");
            // This is the desktop picker, hidden below the md breakpoint by CSS. SetKey(signTypes)
            // makes Blazor build a new SignsTraffic instance whenever the category changes instead
            // of reusing the old one. IdsToKeep tells it which sign codes are placed.
            builder.OpenComponent<SignsTraffic>(51);
            builder.AddComponentParameter(52, "ClickedSign", EventCallback.Factory.Create<SignButtonsInfo>(this, SignsChecked));
            builder.AddComponentParameter(53, "IdsToKeep", IdsToKeep);
            builder.AddComponentParameter(54, "signtype", signTypes);
            builder.SetKey(signTypes);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "container-fluid");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "main-Divs d-none d-md-block mt-3");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "d-flex justify-content-around");
            // Desktop category buttons only change signTypes. Because the desktop SignsTraffic is
            // keyed on it, a new instance for that category replaces the old one.
            AddCategoryButton(builder, 61, "btn btn-primary mb-1", "Χρήσιμες", () => TypeOfSignsChange(SignTypes.Common));
            AddCategoryButton(builder, 62, "btn btn-secondary mb-1", MandatoryIcon + "Υποχρεωτικές", () => TypeOfSignsChange(SignTypes.Mandatory));
            AddCategoryButton(builder, 63, "btn btn-secondary mb-1", ProhibitoryIcon + "Απαγορευτικές", () => TypeOfSignsChange(SignTypes.Prohibitory));
            AddCategoryButton(builder, 64, "btn btn-secondary mb-1", PriorityIcon + "Προτεραιότητας", () => TypeOfSignsChange(SignTypes.Priority));
            AddCategoryButton(builder, 65, "btn btn-secondary mb-1", WarningIcon + "Προειδοποίησης", () => TypeOfSignsChange(SignTypes.Warning));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Each button here calls ShowSignsClick, which sets the category and raises the
            // ShowSigns overlay rendered below.
            if (ShowCategories)
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "modal bg-black bg-opacity-75");
                builder.AddAttribute(68, "tabindex", "-1");
                builder.AddAttribute(69, "style", "display:block");
                builder.AddAttribute(70, "role", "dialog");
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "d-flex justify-content-center pt-5 mt-5");
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "d-grid gap-4 d-block mx-auto position-absolute top-0 mt-5 ");
                AddCategoryButton(builder, 75, "btn btn-primary p-2", "Χρήσιμες", () => ShowSignsClick(SignTypes.Common));
                AddCategoryButton(builder, 76, "btn btn-secondary text-start p-2 my-3", MandatoryIcon + "Υποχρεωτικές", () => ShowSignsClick(SignTypes.Mandatory));
                AddCategoryButton(builder, 77, "btn btn-secondary text-start p-2 my-3", ProhibitoryIcon + "Απαγορευτικές", () => ShowSignsClick(SignTypes.Prohibitory));
                AddCategoryButton(builder, 78, "btn btn-secondary text-start p-2 my-3", PriorityIcon + "Προτεραιότητας", () => ShowSignsClick(SignTypes.Priority));
                AddCategoryButton(builder, 79, "btn btn-secondary text-start p-2 my-3", WarningIcon + "Προειδοποιητικές", () => ShowSignsClick(SignTypes.Warning));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The d-md-none class hides this overlay on wider screens even when ShowSigns is true.
            // On desktop, only the always-present picker above is visible.
            if (ShowSigns)
            {
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "modal bg-black d-block d-md-none bg-opacity-75");
                builder.AddAttribute(82, "tabindex", "-1");
                builder.AddAttribute(83, "style", "display:block");
                builder.AddAttribute(84, "role", "dialog");
                builder.OpenComponent<SignsTraffic>(85);
                builder.AddComponentParameter(86, "ClickedSign", EventCallback.Factory.Create<SignButtonsInfo>(this, SignsChecked));
                builder.AddComponentParameter(87, "IdsToKeep", IdsToKeep);
                builder.AddComponentParameter(88, "signtype", signTypes);
                // Only the mobile picker gets CloseSigns, which routes to CloseSignsTab and hides
                // this overlay.
                builder.AddComponentParameter(89, "CloseSigns", EventCallback.Factory.Create<bool>(this, CloseSignsTab));
                builder.SetKey(signTypes);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (ShowMessageBox)
            {
                builder.OpenComponent<MessageBox>(90);
                // The parameter values are read at render time. ShowMessageModal must therefore
                // set them before it flips ShowMessageBox and requests a render.
                builder.AddComponentParameter(91, "Edit", Edit);
                builder.AddComponentParameter(92, "Title", MessageBoxTitle);
                builder.AddComponentParameter(93, "InfoContent", InfoContent);
                builder.AddComponentParameter(94, "HideMessageBox", EventCallback.Factory.Create(this, HideMessageBox));
                builder.AddComponentParameter(95, "Message", MessageBoxMessage);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Renders one slot as a region, so its inner sequence numbers 0–8 do not clash with the
        /// caller's numbers. The slot argument is 1-based.
        /// </summary>
        private void AddSignSlot(RenderTreeBuilder builder, int sequence, int slot, string extraCss, string currentCss, string styleString, string standCondition)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "current_sign_Div " + extraCss + currentCss);
            builder.AddAttribute(2, "style", "background-image: url('" + styleString + "')");
            // Clicking the slot body selects or deselects it via OnClickCurrent, which also opens
            // the mobile picker.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickCurrent(slot)));
            builder.AddEventStopPropagationAttribute(4, "onclick", true);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "standCondition " + standCondition);
            // The badge converts the slot to a 0-based place for ConditionChange, so slot 4
            // arrives there as place 3, SignsList row 3.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeConditionMessage(slot - 1)));
            // Stopping propagation here keeps a badge click from also reaching the slot body's
            // handler, which would toggle the slot's selection.
            builder.AddEventStopPropagationAttribute(8, "onclick", true);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one category button in its own region. The content is inserted as raw markup, so
        /// icon SVG strings can be prefixed to the label.
        /// </summary>
        private void AddCategoryButton(RenderTreeBuilder builder, int sequence, string cssClass, string content, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(3, content);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The name is looked up once per component instance. It is then reused for every
        /// ModifiedBy value that PlaceSign sends.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthProvider.GetAuthenticationStateAsync();
            // Falls back from Identity.Name to the standard name claim type URI, then to an empty
            // string, so CurrentUser is never null.
            CurrentUser = authState.User.Identity?.Name ?? authState.User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value ?? string.Empty;
        }

        /// <summary>
        /// Replays a stored pole into the slots by feeding each stored sign through SignsChecked,
        /// exactly as a user pick would. It returns silently for an empty Id, an empty response
        /// body or a pole with no signs.
        /// </summary>
        private async Task LoadEditPole()
        {
            if(!string.IsNullOrEmpty(Id))
            {
                // Guid.Parse throws on an Id that is not a Guid string, so the route value must be
                // one.
                var res = await poleService.GetPoleById(Guid.Parse(Id));
                if (res.IsSuccessful)
                {
                    if (!string.IsNullOrEmpty(res.Content))
                    {
                        // Deserialization is case-insensitive, so property casing in the response
                        // body does not have to match the Pole class.
                        poleToEdit = JsonSerializer.Deserialize<Pole>(res.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        // The pole's condition is only copied when the pole has at least one sign.
                        // Otherwise the bar keeps its current class and stickCondition keeps its
                        // current value.
                        if (poleToEdit != null && poleToEdit.Signs.Count() != 0)
                        {
                            StickConditionCss = ConditionConvertor(poleToEdit.Condition);
                            stickCondition = poleToEdit.Condition;
                            foreach (var item in poleToEdit.Signs)
                            {
                                // Signs with an empty code are skipped, so their stored position
                                // stays empty.
                                if (!string.IsNullOrEmpty(item.SignCode))
                                {
                                    // The SVG comes from the local lookup, not from the server
                                    // response. If the lookup returns an empty string,
                                    // SignsChecked takes its clearing branch for that position.
                                    SignButtonsInfo button = new SignButtonsInfo { Id = item.SignCode, Diagram_SVG = await sqlLiteService.GetSignByIdAsync(item.SignCode), Condition = item.Condition };
                                    // Setting CurrButton before SignsChecked puts the sign at its
                                    // stored position. Example: positions 2 and 5 fill slots 2 and
                                    // 5, and SignsChecked advances the highlight to 3 and then 6.
                                    // A position outside 1–6 matches no branch and fills nothing.
                                    CurrButton = item.Position;
                                    await SignsChecked(button);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // On a failed fetch, the status code and description are shown and the slots
                    // stay empty.
                    ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {res.StatusCode} {res.StatusDescription}", null, false);
                }
            }
        }

        /// <summary>
        /// Initial selection runs here rather than in OnInitializedAsync. Both the edit replay and
        /// the new-pole path call OnCurrentChanged and may open a message box.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Slot 1 is highlighted and the parent is told 1 before any loading, so an edit
                // that loads no signs still starts on slot 1.
                CurrentCss1 = "current_sign_Div_Clicked"; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                await OnCurrentChanged.InvokeAsync(1);
                if (!string.IsNullOrEmpty(Id))
                {
                    await LoadEditPole();
                }
                else
                {
                    // OnClickCurrent toggles, so slot 1 is cleared first for it to stay highlighted.
                    CurrentCss1 = "";
                    OnClickCurrent(1);
                }
                // State set inside OnAfterRenderAsync does not trigger a render by itself, so this
                // call makes the loaded slots and highlight appear.
                StateHasChanged();
            }
        }

        /// <summary>
        /// If Id is empty, add new pole to db, if not, edit depen on id
        /// </summary>
        /// <returns></returns>
        private async Task PlaceSign()
        {
            // Placement is only allowed when at least one slot has non-blank SVG in column 1. A
            // fresh array of nulls counts as blank, so it shows the three-second notice instead.
            if (!Enumerable.Range(0, 6).All(row => string.IsNullOrWhiteSpace(SignsList[row, 1])))
            {
                if (!string.IsNullOrEmpty(Id))
                {
                    List<Sign> signs = new();
                    // Only rows with a non-empty code in column 0 become Sign entries, with
                    // 1-based positions. Example: codes in rows 0 and 3 give signs at positions 1
                    // and 4.
                    for (int i = 0; i < 6; i++)
                    {
                        if (!string.IsNullOrEmpty(SignsList[i, 0]))
                        {
                            // Column 2 holds the condition text, and SignsChecked writes it
                            // together with the code, so rows that reach here carry "0", "1" or
                            // "2". Convert.ToInt32 would throw on an empty string.
                            signs.Add(new Sign
                            {
                                PoleId = new Guid(Id),
                                SignCode = SignsList[i, 0],
                                ModifiedBy = CurrentUser,
                                ModifiedAt = DateTime.UtcNow,
                                Position = i + 1,
                                Condition = Convert.ToInt32(SignsList[i,2])
                            });
                        }
                    }
                    // The update carries the pole's Id, user, condition and the rebuilt sign list.
                    // Slots left empty are simply absent from the list.
                    Pole pole = new Pole { Id = Guid.Parse(Id), ModifiedBy = CurrentUser, Signs = signs, Condition = stickCondition };
                    var res = await poleService.UpdatePole(pole);
                    if (res.IsSuccessful)
                    {
                        ShowMessageModal("Επιτυχία", "Ο στήλος με id " + Id + " ανανεώθηκε με επιτυχία.", null, false);
                    }
                    else
                    {
                        // A failed update stays on the edit, so its message is seen and the edit kept.
                        ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {res.StatusCode} {res.Content}", null, false);
                        return;
                    }
                }
                else
                {
                    // All six rows are sent, empty slots included, so the map script receives
                    // slots by index. Id and Svg can still be null for rows never written, but
                    // Condition is coerced to an empty string.
                    List<PayloadRow> rows = new()
                    {
                        new PayloadRow { Id = SignsList[0, 0], Svg = SignsList[0, 1], Condition = SignsList[0,2] ?? string.Empty},
                        new PayloadRow { Id = SignsList[1, 0], Svg = SignsList[1, 1], Condition = SignsList[1,2] ?? string.Empty},
                        new PayloadRow { Id = SignsList[2, 0], Svg = SignsList[2, 1], Condition = SignsList[2,2] ?? string.Empty},
                        new PayloadRow { Id = SignsList[3, 0], Svg = SignsList[3, 1], Condition = SignsList[3,2] ?? string.Empty},
                        new PayloadRow { Id = SignsList[4, 0], Svg = SignsList[4, 1], Condition = SignsList[4,2] ?? string.Empty},
                        new PayloadRow { Id = SignsList[5, 0], Svg = SignsList[5, 1], Condition = SignsList[5,2] ?? string.Empty}
                    };

                    // The new stand is not saved here. The rows and the pole condition are handed
                    // to the map script function of that name, and the navigation below then
                    // returns to the map.
                    await JS.InvokeVoidAsync("leafletMap.setCreateSignToTrue", rows, stickCondition);
                }
                // New posts and saved edits return to the map with different route values.
                if(string.IsNullOrEmpty(Id))
                {
                    navM.NavigateTo("map/-1/-1/-1");
                }
                else
                {
                    navM.NavigateTo("map/-2/-1/-1");
                }
            }
            else 
            {
                // The notice is shown without ShowMessageModal, so Edit and InfoContent keep
                // whatever they last held.
                MessageBoxTitle = "Ειδοποίηση";
                MessageBoxMessage = "Πρέπει να επιλέξετε τουλάχιστον μία πινακίδα για να τοποθετήσετε στήλη.";
                ShowMessageBox = true;
                // Blazor renders an async handler at its first await and again when it completes.
                // The notice therefore appears for the three-second delay and disappears once
                // ShowMessageBox is reset.
                await Task.Delay(3000);
                ShowMessageBox = false;
            }
        }

        /// <summary>
        /// Called back from MessageBox. InvokeAsync schedules the render on the component's
        /// dispatcher.
        /// </summary>
        private async Task HideMessageBox()
        {
            ShowMessageBox = false;
            // Renders on the component's dispatcher so that the hidden message box is reflected at
            // once.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Maps conditions 0, 1 and 2 to green, yellow and red classes. Any other value yields an
        /// empty string, so no condition class is applied.
        /// </summary>
        private string ConditionConvertor(int condition)
        {
            return condition switch
            {
                0 => "standConditionGreen",
                1 => "standConditionYellow",
                2 => "standConditionRed",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Invoked by the mobile picker's CloseSigns callback. It only hides the overlay and leaves
        /// every slot as it is.
        /// </summary>
        private async Task CloseSignsTab(bool close)
        {
            ShowSigns = false;
        }

        /// <summary>
        /// Writes or clears the slot numbered CurrButton from a picked sign. A non-empty SVG fills
        /// that slot and moves the highlight to the next one; an empty SVG clears it in place.
        /// Either way IdsToKeep is rebuilt and the mobile picker is closed.
        /// </summary>
        private async Task SignsChecked(SignButtonsInfo curr)
        {
            // An empty Diagram_SVG is treated as a request to clear the current slot, not as a
            // sign to place.
            if (!string.IsNullOrEmpty(curr.Diagram_SVG))
            {
                // The data URI is computed once and used as the background for whichever slot is
                // being filled.
                string sty = StyleStringConvertor(curr.Diagram_SVG);

                if (CurrButton == 1)
                {
                    currentStand.CurSignStand[Position.First] = curr.Id ?? string.Empty;
                    StyleString1 = sty;
                    SvgString1 = curr.Diagram_SVG;
                    SignsList[0, 0] = curr.Id ?? string.Empty;
                    SignsList[0, 1] = curr.Diagram_SVG;
                    SignsList[0, 2] = curr.Condition.ToString();
                    StandCondition1 = ConditionConvertor(curr.Condition);
                    // Only one slot is highlighted at a time, and the next slot is a different
                    // one, so OnClickCurrent always highlights it rather than toggling it off.
                    // CurrButton then points there for the next pick.
                    OnClickCurrent(2);
                }
                else if (CurrButton == 2)
                {
                    currentStand.CurSignStand[Position.Second] = curr.Id ?? string.Empty;
                    StyleString2 = sty;
                    SvgString2 = curr.Diagram_SVG;
                    SignsList[1, 0] = curr.Id ?? string.Empty;
                    SignsList[1, 1] = curr.Diagram_SVG;
                    SignsList[1, 2] = curr.Condition.ToString();
                    StandCondition2 = ConditionConvertor(curr.Condition);
                    OnClickCurrent(3);
                }
                else if (CurrButton == 3)
                {
                    currentStand.CurSignStand[Position.Third] = curr.Id ?? string.Empty;
                    StyleString3 = sty;
                    SvgString3 = curr.Diagram_SVG;
                    SignsList[2, 0] = curr.Id ?? string.Empty;
                    SignsList[2, 1] = curr.Diagram_SVG;
                    SignsList[2, 2] = curr.Condition.ToString();
                    StandCondition3 = ConditionConvertor(curr.Condition);
                    OnClickCurrent(4);
                }
                else if (CurrButton == 4)
                {
                    currentStand.CurSignStand[Position.Fourth] = curr.Id ?? string.Empty;
                    StyleString4 = sty;
                    SvgString4 = curr.Diagram_SVG;
                    SignsList[3, 0] = curr.Id ?? string.Empty;
                    SignsList[3, 1] = curr.Diagram_SVG;
                    SignsList[3, 2] = curr.Condition.ToString();
                    StandCondition4 = ConditionConvertor(curr.Condition);
                    OnClickCurrent(5);
                }
                else if (CurrButton == 5)
                {
                    currentStand.CurSignStand[Position.Fifth] = curr.Id ?? string.Empty;
                    StyleString5 = sty;
                    SvgString5 = curr.Diagram_SVG;
                    SignsList[4, 0] = curr.Id ?? string.Empty;
                    SignsList[4, 1] = curr.Diagram_SVG;
                    SignsList[4, 2] = curr.Condition.ToString();
                    StandCondition5 = ConditionConvertor(curr.Condition);
                    OnClickCurrent(6);
                }
                else if (CurrButton == 6)
                {
                    currentStand.CurSignStand[Position.Sixth] = curr.Id ?? string.Empty;
                    StyleString6 = sty;
                    SvgString6 = curr.Diagram_SVG;
                    SignsList[5, 0] = curr.Id ?? string.Empty;
                    SignsList[5, 1] = curr.Diagram_SVG;
                    SignsList[5, 2] = curr.Condition.ToString();
                    StandCondition6 = ConditionConvertor(curr.Condition);
                    // The last slot wraps around: filling slot 6 moves selection back to slot 1.
                    OnClickCurrent(1);
                }
            }
            else
            {
                // Clearing does not call OnClickCurrent, so the same slot stays selected and
                // highlighted for a replacement pick.
                if (CurrButton == 1)
                {
                    currentStand.CurSignStand[Position.First] = string.Empty;
                    StyleString1 = string.Empty;
                    SvgString1 = string.Empty;
                    SignsList[0, 0] = string.Empty;
                    SignsList[0, 1] = string.Empty;
                    SignsList[0, 2] = string.Empty;
                    StandCondition1 = string.Empty;
                }
                else if (CurrButton == 2)
                {
                    currentStand.CurSignStand[Position.Second] = string.Empty;
                    StyleString2 = string.Empty;
                    SvgString2 = string.Empty;
                    SignsList[1, 0] = string.Empty;
                    SignsList[1, 1] = string.Empty;
                    SignsList[1, 2] = string.Empty;
                    StandCondition2 = string.Empty;
                }
                else if (CurrButton == 3)
                {
                    currentStand.CurSignStand[Position.Third] = string.Empty;
                    StyleString3 = string.Empty;
                    SvgString3 = string.Empty;
                    SignsList[2, 0] = string.Empty;
                    SignsList[2, 1] = string.Empty;
                    SignsList[2, 2] = string.Empty;
                    StandCondition3 = string.Empty;
                }
                else if (CurrButton == 4)
                {
                    currentStand.CurSignStand[Position.Fourth] = string.Empty;
                    StyleString4 = string.Empty;
                    SvgString4 = string.Empty;
                    SignsList[3, 0] = string.Empty;
                    SignsList[3, 1] = string.Empty;
                    SignsList[3, 2] = string.Empty;
                    StandCondition4 = string.Empty;
                }
                else if (CurrButton == 5)
                {
                    currentStand.CurSignStand[Position.Fifth] = string.Empty;
                    StyleString5 = string.Empty;
                    SvgString5 = string.Empty;
                    SignsList[4, 0] = string.Empty;
                    SignsList[4, 1] = string.Empty;
                    SignsList[4, 2] = string.Empty;
                    StandCondition5 = string.Empty;
                }
                else if (CurrButton == 6)
                {
                    currentStand.CurSignStand[Position.Sixth] = string.Empty;
                    StyleString6 = string.Empty;
                    SvgString6 = string.Empty;
                    SignsList[5, 0] = string.Empty;
                    SignsList[5, 1] = string.Empty;
                    SignsList[5, 2] = string.Empty;
                    StandCondition6 = string.Empty;
                }
            }
            // Rebuilt from currentStand rather than SignsList, so both must be written together
            // for IdsToKeep to match the slots.
            IdsToKeep = currentStand.CurSignStand.Values.Where(id => id != string.Empty).ToList();
            // Closing the overlay here means each mobile pick returns to the stand view, and the
            // next slot is already selected.
            ShowSigns = false;
        }

        /// <summary>
        /// Turns SVG text into a base64 data URI, so markup containing quotes can sit inside
        /// url('...') in the style attribute. Example: "&lt;svg/&gt;" becomes
        /// "data:image/svg+xml;base64,PHN2Zy8+".
        /// </summary>
        private string StyleStringConvertor(string svg)
        {
            byte[] svgBytes = Encoding.UTF8.GetBytes(svg);
            string base64Svg = Convert.ToBase64String(svgBytes);
            return "data:image/svg+xml;base64," + base64Svg;
        }
        /// <summary>
        /// Selects slot cur (1–6) as the pick target and toggles its highlight, telling the parent
        /// the highlighted slot or 0. It also opens the mobile picker every time, even when the
        /// click deselects.
        /// </summary>
        private void OnClickCurrent(int cur)
        {
            ShowSigns = true;
            // CurrButton is set before the toggle check, so it keeps pointing at the slot after a
            // deselect, and a later pick still lands there. Example: slot 3 highlighted, click 3 →
            // no highlight, parent gets 0, CurrButton stays 3.
            if (cur == 1)
            {
                CurrButton = 1;
                if (CurrentCss1 == "")
                {
                    CurrentCss1 = "current_sign_Div_Clicked"; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    // The callback task is discarded, so this method stays synchronous and does
                    // not wait for the parent.
                    _ = OnCurrentChanged.InvokeAsync(1);
                }
                else
                {
                    // A second click on the highlighted slot clears all six highlights rather than
                    // only this one.
                    CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(0);
                }
            }
            else if (cur == 2)
            {
                CurrButton = 2;
                if (CurrentCss2 == "")
                {
                    CurrentCss2 = "current_sign_Div_Clicked"; CurrentCss1 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(2);
                }
                else
                {
                    CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(0);
                }
            }
            else if (cur == 3)
            {
                CurrButton = 3;
                if (CurrentCss3 == "")
                {
                    CurrentCss3 = "current_sign_Div_Clicked"; CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(3);
                }
                else
                {
                    CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(0);
                }
            }
            else if (cur == 4)
            {
                CurrButton = 4;
                if (CurrentCss4 == "")
                {
                    CurrentCss4 = "current_sign_Div_Clicked"; CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(4);
                }
                else
                {
                    CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(0);
                }
            }
            else if (cur == 5)
            {
                CurrButton = 5;
                if (CurrentCss5 == "")
                {
                    CurrentCss5 = "current_sign_Div_Clicked"; CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss4 = ""; CurrentCss3 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(5);
                }
                else
                {
                    CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(0);
                }
            }
            else if (cur == 6)
            {
                CurrButton = 6;
                if (CurrentCss6 == "")
                {
                    CurrentCss6 = "current_sign_Div_Clicked"; CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss3 = "";
                    _ = OnCurrentChanged.InvokeAsync(6);
                }
                else
                {
                    CurrentCss1 = ""; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
                    _ = OnCurrentChanged.InvokeAsync(0);
                }
            }
        }

        private void CloseButtons()
        {
            ShowCategories = false;
        }
        private void ShowButtonsClick()
        {
            ShowCategories = true;
        }

        /// <summary>
        /// Empties every slot in memory and returns selection to slot 1. Emptying Id also makes
        /// later placement use the new-pole path and the "-1" map route. The pole's own condition
        /// is left unchanged.
        /// </summary>
        private async Task DeleteAllSigns()
        {
            CurrButton = 1;
            currentStand.CurSignStand[Position.First] = string.Empty;
            currentStand.CurSignStand[Position.Second] = string.Empty;
            currentStand.CurSignStand[Position.Third] = string.Empty;
            currentStand.CurSignStand[Position.Fourth] = string.Empty;
            currentStand.CurSignStand[Position.Fifth] = string.Empty;
            currentStand.CurSignStand[Position.Sixth] = string.Empty;
            StandCondition1 = string.Empty;
            StandCondition2 = string.Empty;
            StandCondition3 = string.Empty;
            StandCondition4 = string.Empty;
            StandCondition5 = string.Empty;
            StandCondition6 = string.Empty;
            StyleString1 = string.Empty;
            StyleString2 = string.Empty;
            StyleString3 = string.Empty;
            StyleString4 = string.Empty;
            StyleString5 = string.Empty;
            StyleString6 = string.Empty;
            SvgString1 = string.Empty;
            SvgString2 = string.Empty;
            SvgString3 = string.Empty;
            SvgString4 = string.Empty;
            SvgString5 = string.Empty;
            SvgString6 = string.Empty;
            // A new array resets every cell to null. Null and empty both read as blank in
            // PlaceSign's check.
            SignsList = new string[6, 3];
            CurrentCss1 = "current_sign_Div_Clicked"; CurrentCss2 = ""; CurrentCss3 = ""; CurrentCss4 = ""; CurrentCss5 = ""; CurrentCss6 = "";
            IdsToKeep = currentStand.CurSignStand.Values.Where(id => id != string.Empty).ToList();
            // This changes only the component's own copy of the parameter. The header and
            // PlaceSign then treat the stand as new until the parent supplies Id again.
            Id = string.Empty;
            // Unlike OnClickCurrent, the parent's callback is awaited here. The parent is told
            // slot 1 to match the highlight just set.
            await OnCurrentChanged.InvokeAsync(1);
        }

        /// <summary>
        /// Used by the mobile category overlay. It sets the category that keys the picker, then
        /// raises the ShowSigns overlay.
        /// </summary>
        private void ShowSignsClick(SignTypes typesOfSigns)
        {
            signTypes = typesOfSigns;
            ShowSigns = true;
        }

        /// <summary>
        /// Desktop path: the new category re-keys the always-present SignsTraffic, so Blazor
        /// replaces it instead of reusing the previous instance.
        /// </summary>
        private void TypeOfSignsChange(SignTypes typeOfSigns)
        {
            signTypes = typeOfSigns;
            StateHasChanged();
        }

        private void CloseSignsClick()
        {
            ShowSigns = false;
        }

        /// <summary>
        /// Shows MessageBox with the given content and Edit flag. The explicit render lets it
        /// appear when called from lifecycle code such as LoadEditPole, not only from event
        /// handlers.
        /// </summary>
        private void ShowMessageModal(string title, string message, RenderFragment info,bool edit)
        {
            Edit = edit;
            InfoContent = info;
            MessageBoxTitle = title;
            MessageBoxMessage = message;
            ShowMessageBox = true;
            StateHasChanged();
        }

        /// <summary>
        /// Opens a chooser whose three buttons pass condition 0, 1 or 2 together with place to
        /// ConditionChange. Place is -1 for the pole bar, or 0–5 for a slot badge.
        /// </summary>
        private void ChangeConditionMessage(int place)
        {
            // The lambda captures place, so each button reports the slot that opened the chooser
            // even if the user clicks another slot later.
            InfoContent = builder =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "flex-md-column align-items-center");

                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", "btn btn-success m-2");
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, async () => { await ConditionChange(0, place); }));
                builder.AddContent(5, "Καλή");
                builder.CloseElement();

                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "class", "btn btn-warning m-2");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create(this, async () => { await ConditionChange(1, place); }));
                builder.AddContent(9, "Μέτρια");
                builder.CloseElement();

                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "class", "btn btn-danger m-2");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create(this, async () => { await ConditionChange(2, place); }));
                builder.AddContent(13, "Χρήζει συντήρησης");
                builder.CloseElement();

                builder.CloseElement();
            };
            ShowMessageModal("Επιλογή κατάστασης", "Επιλέξτε ή αλλάξτε την κατάσταση.",InfoContent, true);
        }

        /// <summary>
        /// Applies a chosen condition: place -1 updates the pole bar and stickCondition; 0–5 update
        /// that slot's badge and its SignsList column 2. Callers only pass -1 or a slot-minus-one
        /// index, because SignsList has rows 0–5.
        /// </summary>
        private async Task ConditionChange(int condition, int place)
        {
            if(place == -1)
            {
                StickConditionCss = ConditionConvertor(condition);
                stickCondition = condition;
            }
            else
            {
                if (place == 0)
                {
                    StandCondition1 = ConditionConvertor(condition);
                }
                else if (place == 1)
                {
                    StandCondition2 = ConditionConvertor(condition);
                }
                else if (place == 2)
                {
                    StandCondition3 = ConditionConvertor(condition);
                }
                else if (place == 3)
                {
                    StandCondition4 = ConditionConvertor(condition);
                }
                else if (place == 4)
                {
                    StandCondition5 = ConditionConvertor(condition);
                }
                else if (place == 5)
                {
                    StandCondition6 = ConditionConvertor(condition);
                }
                // The condition text is stored even when the slot is empty. Such a row is still
                // skipped on update because its code is empty. Example: place 3 with condition 1
                // stores "1" in SignsList[3,2].
                SignsList[place, 2] = condition.ToString();

            }
            // Setting the flag is enough to close the chooser. This method runs as a MessageBox
            // button callback, and that callback's completion triggers the render.
            ShowMessageBox = false;
        }

        private async Task StickConditionChange(int condition)
        {
            stickCondition = condition;
            ShowMessageBox = false;
        }

        /// <summary>
        /// Leaves the page with the "0" route value and discards unsaved slot changes.
        /// </summary>
        private async Task BackToMap()
        {
            navM.NavigateTo("map/0/-1/-1");
        }
    }
}
