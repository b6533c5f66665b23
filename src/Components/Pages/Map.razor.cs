/*
 * Runs a Blazor map page that hosts a Leaflet map through JS interop and lets users view, place,
 * edit and remove poles carrying up to six signs, and lines, inside the user's municipality. The
 * route's integer segments choose the starting layer (CurrentMarkers) and the plate and line
 * filters. On first render the page sets up the script bridge, starts the map at a stored or
 * device location, draws the user's area polygon and then loads the chosen layer. After that,
 * control passes back and forth: the script calls the [JSInvokable] methods through dotNetHelper,
 * and those methods call the line and pole services and push results back with leafletMap calls.
 * Dialogs are RenderFragments kept in InfoContent and shown through ShowMessageModal, while
 * ShowWaiting/HideWaiting and ShowResponse give progress and result feedback. Spherical bearing
 * and destination helpers compute the far point when a line is extended.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text.Json;
using Common.Data.Models;
using Common.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices.Sensors;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Converters;
using ParkingGIS.Data;
using ParkingGIS.Services;
using RestSharp;
using SharedModels.Services;

namespace ParkingGIS.Components.Pages
{
    /// <summary>
    /// Only authenticated users reach the page. The bare root route supplies no route values, while
    /// the second template fills all three from integer segments; for example /map/1/-1/2 gives
    /// CurrentMarkers 1, PlatesCondition -1 and LinesCondition 2, and a segment that is not an
    /// integer does not match.
    /// </summary>
    [Authorize]
    [Route("/")]
    [Route("/map/{CurrentMarkers:int}/{PlatesCondition:int}/{LinesCondition:int}")]
    public class Map : ComponentBase, IDisposable
    {
        /// <summary>
        /// Attribute name added with no value to every element this class builds. It lets the
        /// page's scoped stylesheet rules match elements created in code, and it matches the same
        /// name written inside the literal markup strings below.
        /// </summary>
        private const string CssScope = "b-sfc26kfown";

        /// <summary>
        /// Option markup for the line type select. InputSelect turns the chosen value text into the
        /// bound int, so option "2" stores 2 in LineType or in the edit form's captured variable.
        /// </summary>
        private const string LineTypeOptions =
            "<option value=\"0\" b-sfc26kfown>Συνεχώμενη</option>" +
            "<option value=\"1\" b-sfc26kfown>Διακεκωμένη</option>" +
            "<option value=\"2\" b-sfc26kfown>Με Τελείες</option>";

        /// <summary>
        /// Colour options whose values are hex strings stored as-is in LineColor and later sent to
        /// the script and the line service. The first value equals LineColor's default, so a fresh
        /// form starts on a value that exists in the list.
        /// </summary>
        private const string LineColorOptions =
            "<option style=\"background-color: red; color: white;\" value=\"#ff0000\" b-sfc26kfown>Κόκκινο</option>" +
            "<option style=\"background-color: yellow; color: black;\" value=\"#ffff00\" b-sfc26kfown>Κίτρινο</option>" +
            "<option style=\"background-color: green; color: white;\" value=\"#009933\" b-sfc26kfown>Πράσινο</option>" +
            "<option style=\"background-color: blue; color: white;\" value=\"#0000ff\" b-sfc26kfown>Μπλε</option>" +
            "<option style=\"background-color: magenta; color: white;\" value=\"#ff00ff\" b-sfc26kfown>Ροζ</option>" +
            "<option style=\"background-color: brown; color: white;\" value=\"#996633\" b-sfc26kfown>Καφέ</option>" +
            "<option style=\"background-color: gray; color: white;\" value=\"#a6a6a6\" b-sfc26kfown>Γκρι</option>" +
            "<option style=\"background-color: orange; color: white;\" value=\"#ff9900\" b-sfc26kfown>Πορτοκαλί</option>" +
            "<option style=\"background-color: purple; color: white;\" value=\"#6600cc\" b-sfc26kfown>Μωβ</option>" +
            "<option style=\"background-color: teal; color: white;\" value=\"#0099cc\" b-sfc26kfown>Γαλάζιο</option>";

        /// <summary>
        /// Property options with values 0 to 3, parsed into the int LineProperty and sent unchanged
        /// with a new or edited line.
        /// </summary>
        private const string LinePropertyOptions =
            "<option value=\"0\" b-sfc26kfown>Δημόσια</option>" +
            "<option value=\"1\" b-sfc26kfown>Με χρέωση</option>" +
            "<option value=\"2\" b-sfc26kfown>Ανάπηρος</option>" +
            "<option value=\"3\" b-sfc26kfown>Επι πληρωμή</option>";

        /// <summary>
        /// Condition options with values 0 to 2. These are the same codes that GetAllLines filters
        /// on and that AddHistoryGrid colours: 0 success, 1 warning, 2 danger.
        /// </summary>
        private const string LineConditionOptions =
            "<option value=\"0\" b-sfc26kfown>Καλή</option>" +
            "<option value=\"1\" b-sfc26kfown>Μέτρια</option>" +
            "<option value=\"2\" b-sfc26kfown>Χρήζει συντήρησης</option>";

        /// <summary>
        /// Icon markup shared by the edit buttons in the line and pole dialogs, inserted unparsed
        /// through AddMarkupContent.
        /// </summary>
        private const string PenIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-pen\" viewBox=\"0 0 16 16\" b-sfc26kfown><path d=\"m13.498.795.149-.149a1.207 1.207 0 1 1 1.707 1.708l-.149.148a1.5 1.5 0 0 1-.059 2.059L4.854 14.854a.5.5 0 0 1-.233.131l-4 1a.5.5 0 0 1-.606-.606l1-4a.5.5 0 0 1 .131-.232l9.642-9.642a.5.5 0 0 0-.642.056L6.854 4.854a.5.5 0 1 1-.708-.708L9.44.854A1.5 1.5 0 0 1 11.5.796a1.5 1.5 0 0 1 1.998-.001m-.644.766a.5.5 0 0 0-.707 0L1.95 11.756l-.764 3.057 3.057-.764L14.44 3.854a.5.5 0 0 0 0-.708z\" b-sfc26kfown></path></svg>";

        /// <summary>
        /// Icon markup for the delete buttons, which are only rendered inside the admin-only
        /// AuthorizeView blocks.
        /// </summary>
        private const string TrashIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-trash3\" viewBox=\"0 0 16 16\" b-sfc26kfown><path d=\"M6.5 1h3a.5.5 0 0 1 .5.5v1H6v-1a.5.5 0 0 1 .5-.5M11 2.5v-1A1.5 1.5 0 0 0 9.5 0h-3A1.5 1.5 0 0 0 5 1.5v1H1.5a.5.5 0 0 0 0 1h.538l.853 10.66A2 2 0 0 0 4.885 16h6.23a2 2 0 0 0 1.994-1.84l.853-10.66h.538a.5.5 0 0 0 0-1zm1.958 1-.846 10.58a1 1 0 0 1-.997.92h-6.23a1 1 0 0 1-.997-.92L3.042 3.5zm-7.487 1a.5.5 0 0 1 .528.47l.5 8.5a.5.5 0 0 1-.998.06L5 5.03a.5.5 0 0 1 .47-.53Zm5.058 0a.5.5 0 0 1 .47.53l-.5 8.5a.5.5 0 1 1-.998-.06l.5-8.5a.5.5 0 0 1 .528-.47M8 4.5a.5.5 0 0 1 .5.5v8.5a.5.5 0 0 1-1 0V5a.5.5 0 0 1 .5-.5\" b-sfc26kfown></path></svg>";

        [Inject]
        private NavigationManager Nav { get; set; }
        /// <summary>
        /// The plate filter handed to PayloadRowConstructor. Null is treated as -1, which shows
        /// every sign.
        /// </summary>
        [Parameter]
        public int? PlatesCondition { get; set; }
        /// <summary>
        /// Selects the layer and mode. In the code shown, 0, null, -1 and -2 load poles at first
        /// render, and -1 also shows the placement banner and makes GetPoleInformation return
        /// early. A value of 1 loads lines. A value of 2 makes the next later render reload lines
        /// with the new-line form and then switch to 1.
        /// </summary>
        [Parameter]
        public int? CurrentMarkers { get; set; }
        /// <summary>
        /// Line filter: -1 or null draws every line, and any other value draws only lines whose
        /// Condition equals it. It starts at 0 until a route value replaces it.
        /// </summary>
        [Parameter]
        public int? LinesCondition { get; set; } = 0;
        /// <summary>
        /// Text for the waiting overlay; ShowWaiting sets it and HideWaiting clears it.
        /// </summary>
        private string WaitingMessage { get; set; } = string.Empty;
        private string UserDirectionsMessage { get; set; } = string.Empty;
        private string NewVersion { get; set; } = string.Empty;

        [Inject]
        private IGetMunicipalitiesService GetMunicipalitiesService { get; set; }
        [Inject]
        private IKeepUserData keepUserData { get; set; }
        [Inject]
        private ILineService lineService { get; set; }
        [Inject]
        private IPolesService poleService { get; set; }
        [Inject]
        private ISqliteDatabaseService sqlLiteService { get; set; }
        [Inject]
        private ApiAuthenticationStateProvider AuthProvider { get; set; }
        [Inject]
        private Microsoft.Maui.Storage.IPreferences Preferences { get; set; }
        [Inject]
        private ISqliteDatabaseService databaseService { get; set; }
        [Inject]
        private IJSRuntime JS { get; set; }
        /// <summary>
        /// Shows the fixed banner with UserDirectionsMessage while the user must click on the map.
        /// CreateExtendedLine and the -1 start set it, and CreateLines and CreateStand clear it.
        /// </summary>
        private bool UserDirections { get; set; }
        private bool ResetMap { get; set; } = true;

        private bool ShowVersionDownLoad { get; set; }
        private bool ShowResponseBool { get; set; }

        private string ResponseMessage { get; set; } = string.Empty;

        private string MessageTitle { get; set; } = string.Empty;
        private string ErrorMessage { get; set; } = string.Empty;

        private RenderFragment InfoContent { get; set; }
        /// <summary>
        /// Fallback map centre, used only when UserLocation is null at first render. In that case
        /// the zoom comes from the Zoom parameter, not from this object.
        /// </summary>
        private GeolocationResult geolocationPosition { get; set; } = new GeolocationResult()
        {
            Latitude = 38.607216,
            Longitude = 23.833982
        };
        /// <summary>
        /// Reference the script holds so it can call the [JSInvokable] methods. It is created on
        /// first render and released in Dispose.
        /// </summary>
        private Microsoft.JSInterop.DotNetObjectReference<Map> dotNetHelper;
        /// <summary>
        /// Passed to MessageBox as its Edit flag and set by every ShowMessageModal call, defaulting
        /// to false.
        /// </summary>
        private bool Edit { get; set; }
        private bool Waiting { get; set; }
        private bool ShowMessageBox { get; set; }
        private bool ShowOK { get; set; }
        private ClaimsPrincipal User { get; set; }
        private string CurrentUserName { get; set; } = string.Empty;
        private List<Pole> Poles { get; set; } = new List<Pole>();
        private List<Line> Lines { get; set; } = new List<Line>();
        private GeolocationResult UserLocation { get; set; } = new GeolocationResult();

        private GeolocationResult SignLocation { get; set; } = new GeolocationResult();

        /// <summary>
        /// Current choices of the new-line form. They live on the component, so the form reopens
        /// with the last choices, and the three-parameter CreateExtendedLine reads them when the
        /// insert button is clicked.
        /// </summary>
        private int LineType { get; set; }
        private int LineProperty { get; set; }
        private int LineCondition { get; set; }
        /// <summary>
        /// Starts on the first colour in LineColorOptions, so the select shows a listed value
        /// before any change.
        /// </summary>
        private string LineColor { get; set; } = "#ff0000";
        private double LineLength { get; set; } = 1;
        private ApplicationUser CurrentUser { get; set; } = new ApplicationUser();
        private string CurrentUserId { get; set; } = string.Empty;
        /// <summary>
        /// Filled from the stored user area when a stand is created and written into the new pole's
        /// AreaCodeId.
        /// </summary>
        private Guid CurrentUserArea { get; set; } = Guid.Empty;

        // WGS84 ellipsoid radii in meters
        private const double EarthRadiusMeters = 6378137.0;
        /// <summary>
        /// Semi-minor axis b, used only by VincentyDistance. EarthRadiusMeters serves as the
        /// semi-major axis a there and as the sphere radius in CalculateDestinationPoint.
        /// </summary>
        private const double PolarRadius = 6356752.314245;

        // WGS84 flattening
        private const double Flattening = 1 / 298.257223563;

        /// <summary>
        /// Renders the map page with its waiting indicator, message box and response
        /// </summary>
        /// <param name="__builder"></param>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Overlay first, then the message box, then the response banner, then the map. Each
            // frame has a fixed sequence number so the diff can match the same frames across
            // renders while these flags turn on and off.
            if (Waiting)
            {
                __builder.OpenComponent<Shared.Waiting>(0);
                __builder.AddComponentParameter(1, "message", WaitingMessage);
                __builder.CloseComponent();
            }
            // One shared message box whose title, text, content and buttons all come from the
            // fields that ShowMessageModal last set.
            if (ShowMessageBox)
            {
                __builder.OpenComponent<Shared.MessageBox>(2);
                __builder.AddComponentParameter(3, "ShowOk", ShowOK);
                __builder.AddComponentParameter(4, "InfoContent", InfoContent);
                __builder.AddComponentParameter(5, "Edit", Edit);
                __builder.AddComponentParameter(6, "Title", MessageTitle);
                __builder.AddComponentParameter(7, "Message", ErrorMessage);
                // Closing only clears the flag. Because the EventCallback has this component as
                // its receiver, the component re-renders after the callback and the box
                // disappears.
                __builder.AddComponentParameter(8, "HideMessageBox", EventCallback.Factory.Create(this, () => { ShowMessageBox = false; }));
                __builder.CloseComponent();
            }
            // Short-lived result banner; ShowResponse turns it on and its timer turns it off after
            // 3 seconds.
            if (ShowResponseBool)
            {
                __builder.OpenComponent<Shared.Response>(9);
                __builder.AddComponentParameter(10, "Message", ResponseMessage);
                __builder.CloseComponent();
            }
            // Container for the optional banners and the map host; the scope attribute comes right
            // after the class so scoped styles apply to it.
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "mapContainer d-flex justify-content-center");
            __builder.AddAttribute(13, CssScope);
            // Set during OnInitializedAsync when CompareVersions returns 1. The link text is the
            // stored version string that CompareVersions wrote into NewVersion.
            if (ShowVersionDownLoad)
            {
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "bg-danger position-fixed z-1 px-2 d-flex newVersionMessage justify-content-end");
                __builder.AddAttribute(16, CssScope);
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, CssScope);
                __builder.AddMarkupContent(19, "Υπάρχει μία νέα έκδοση.");
                __builder.OpenElement(20, "a");
                __builder.AddAttribute(21, "href", "https://updates.example/downloads/app-Signed.apk");
                __builder.AddAttribute(22, "target", "_blank");
                __builder.AddAttribute(23, CssScope);
                __builder.AddContent(24, NewVersion);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Banner with the current instruction for pole placement or line drawing.
            if (UserDirections)
            {
                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "class", "z-1 position-fixed fullDiv main-Divs");
                __builder.AddAttribute(27, CssScope);
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, CssScope);
                __builder.AddContent(30, UserDirectionsMessage);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The map host is constant markup, so later renders find it unchanged and leave it in
            // place, along with whatever the script draws inside it. Its id is the one passed to
            // leafletMap.init.
            __builder.AddMarkupContent(31, "<div class=\"z-0\" id=\"map\" b-sfc26kfown></div>");
            __builder.CloseElement();
        }

        /// <summary>
        /// Adds a labelled select bound to the given value
        /// </summary>
        private void AddSelectField<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> valueChanged, Expression<Func<T>> valueExpression, string options)
        {
            // OpenRegion takes one sequence number from the caller and lets the inner numbers
            // restart at 0. That way several calls can share this code while the callers' distinct
            // outer numbers keep them apart, for example 38, 52, 73 and 88 in the new-line form.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-start w-100 mb-2");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, $"<label class=\"mb-2\" {CssScope}>{label}</label>");
            // The select component is generic over the bound type, so the same helper serves the
            // int selects and the string colour select.
            builder.OpenComponent<InputSelect<T>>(4);
            builder.AddAttribute(5, "class", "form-select form-select-sm");
            builder.AddComponentParameter(6, "Value", value);
            // ValueChanged runs the caller's setter, which writes the choice into a field or a
            // captured variable. This component stores the choice nowhere else.
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<T>(this, valueChanged));
            // The expression must read the same variable the setter writes, since InputSelect uses
            // it to identify the bound value.
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            // The option markup becomes the select's child content, so its option values are the
            // only choices. InputSelect converts the chosen value text into T, for example
            // "#009933" into a string or "1" into an int.
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(optionsBuilder => optionsBuilder.AddMarkupContent(0, options)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds a grid with the change history entries
        /// </summary>
        private void AddHistoryGrid(RenderTreeBuilder builder, int sequence, List<LinesHistory> history, Func<LinesHistory, string> conditionText)
        {
            // A region again lets the numbers inside restart, so the line history and the sign
            // history can both use this grid under their own outer numbers, 208 and 420.
            builder.OpenRegion(sequence);
            builder.OpenComponent<QuickGrid<LinesHistory>>(0);
            builder.AddComponentParameter(1, "Class", "bg-white text-black table-bordered border-0 rounded-3");
            // QuickGrid takes its rows as an IQueryable, so the in-memory list is wrapped and
            // sorted in memory.
            builder.AddComponentParameter(2, "Items", history.AsQueryable());
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(columnsBuilder =>
            {
                columnsBuilder.OpenComponent<TemplateColumn<LinesHistory>>(4);
                columnsBuilder.AddComponentParameter(5, "Title", "Ημερομηνία");
                columnsBuilder.AddComponentParameter(6, "Sortable", (bool?)true);
                // Each column's cell template receives one history entry as context and writes a
                // single scoped div.
                columnsBuilder.AddComponentParameter(7, "ChildContent", (RenderFragment<LinesHistory>)(context => cellBuilder =>
                {
                    cellBuilder.OpenElement(8, "div");
                    cellBuilder.AddAttribute(9, CssScope);
                    // Every history entry must have ModifiedAt set, because .Value throws on null.
                    // The stored time is UTC and is shown in the device's local zone.
                    cellBuilder.AddContent(10, TimeZoneInfo.ConvertTimeFromUtc(context.ModifiedAt.Value, TimeZoneInfo.Local));
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.OpenComponent<TemplateColumn<LinesHistory>>(11);
                columnsBuilder.AddComponentParameter(12, "Title", "Υπεύθυνος");
                columnsBuilder.AddComponentParameter(13, "Sortable", (bool?)true);
                columnsBuilder.AddComponentParameter(14, "ChildContent", (RenderFragment<LinesHistory>)(context => cellBuilder =>
                {
                    cellBuilder.OpenElement(15, "div");
                    cellBuilder.AddAttribute(16, CssScope);
                    cellBuilder.AddContent(17, context.ModifiedBy);
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.OpenComponent<TemplateColumn<LinesHistory>>(18);
                columnsBuilder.AddComponentParameter(19, "Title", "Κατάσταση");
                columnsBuilder.AddComponentParameter(20, "Sortable", (bool?)true);
                columnsBuilder.AddComponentParameter(21, "ChildContent", (RenderFragment<LinesHistory>)(context => cellBuilder =>
                {
                    cellBuilder.OpenElement(22, "div");
                    // The condition picks the cell colour: 0 success, 1 warning, 2 danger,
                    // anything else secondary. The text comes from the caller's conditionText, so
                    // lines and signs can label the same codes differently.
                    cellBuilder.AddAttribute(23, "class", "px-2 py-2 " + (context.Condition == 0 ? "bg-success" : context.Condition == 1 ? "bg-warning" : context.Condition == 2 ? "bg-danger" : "bg-secondary"));
                    cellBuilder.AddAttribute(24, CssScope);
                    // The label comes from the caller, which keeps the colours in one place and
                    // lets each history type supply its own wording.
                    cellBuilder.AddContent(25, conditionText(context));
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Creates fragment for passing value and condition
        /// </summary>
        /// <param name="isNew"></param>
        /// <param name="oldLineID"></param>
        /// <param name="isFreeLine"></param>
        /// <returns></returns>
        public RenderFragment CreateNewLineFragment(bool isNew, Guid oldLineID, bool isFreeLine) => __builder =>
        {
            // A fresh fragment is built on each call and closes over isNew, oldLineID and
            // isFreeLine, which the insert button passes on unchanged.
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "text-center py-3 my4 py-md-0 overflow-hidden");
            __builder.AddAttribute(34, CssScope);
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "flex-column");
            __builder.AddAttribute(37, CssScope);
            // Each select writes into a component field. The region starts 38, 52, 73 and 88 stay
            // apart from the surrounding 32–37 and 102–112 so no two frames in this fragment share
            // a number.
            AddSelectField(__builder, 38, "Τύπος:", LineType, value => LineType = value, () => LineType, LineTypeOptions);
            AddSelectField(__builder, 52, "Χρώμα:", LineColor, value => LineColor = value, () => LineColor, LineColorOptions);
            AddSelectField(__builder, 73, "Ιδιότητα:", LineProperty, value => LineProperty = value, () => LineProperty, LinePropertyOptions);
            AddSelectField(__builder, 88, "Κατάσταση:", LineCondition, value => LineCondition = value, () => LineCondition, LineConditionOptions);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(102, "div");
            __builder.AddAttribute(103, "class", "row mt-4 d-flex justify-content-around");
            __builder.AddAttribute(104, CssScope);
            __builder.OpenElement(105, "div");
            __builder.AddAttribute(106, "class", "col-3 mx-4  my-4 d-flex justify-content-center");
            __builder.AddAttribute(107, CssScope);
            __builder.OpenElement(108, "button");
            __builder.AddAttribute(109, "class", "btn btn-primary");
            // The click reads the four fields at that moment, so the last selections are what get
            // sent. CreateExtendedLine then closes this box before the drawing starts.
            __builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateExtendedLine(isNew, oldLineID, isFreeLine)));
            __builder.AddAttribute(111, CssScope);
            __builder.AddMarkupContent(112, "Εισαγωγή");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        };
        [Parameter]
        public bool showModal { get; set; }
        [Parameter]
        public EventCallback<MouseEvent> OnMapClick { get; set; }
        /// <summary>
        /// Zoom used only by the fallback map init when no location object is available.
        /// </summary>
        [Parameter]
        public int Zoom { get; set; } = 10;
        private string CurrentLat { get; set; } = string.Empty;
        private string CurrentLng { get; set; } = string.Empty;
        static string MapType { get; set; } = string.Empty;

        /// <summary>
        /// Coordinate pair that serves as the payload type of the OnMapClick callback parameter.
        /// </summary>
        public class MouseEvent
        {
            public double Lat { get; set; }
            public double Lng { get; set; }
        }

        /// <summary>
        /// Setting initial values when the component initializes
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            // The authentication state is read once here. OnAfterRenderAsync reads it again only
            // if no user id was found.
            User = (await AuthProvider.GetAuthenticationStateAsync()).User;

            // The name falls back from the identity name to the Name claim, then to empty. It is
            // written as CreatedBy or ModifiedBy on every create and update below.
            CurrentUserName = User.Identity?.Name
                       ?? User.FindFirst(ClaimTypes.Name)?.Value
                       ?? string.Empty;

            if (string.IsNullOrEmpty(CurrentUserId))
            {
                // The id is taken from NameIdentifier, then "sub", then "id", else empty.
                // CreateUserPolygon parses it with Guid.Parse, so the first claim found must hold
                // a GUID.
                CurrentUserId = User.FindFirst(ClaimTypes.NameIdentifier)?.Value
                                ?? User.FindFirst("sub")?.Value
                                ?? User.FindFirst("id")?.Value
                                ?? "";
            }

            // The version check runs only with internet access. A result of 1, meaning the stored
            // version is newer than the app's, turns the download banner on.
            var res = Microsoft.Maui.Networking.Connectivity.Current;
            if (res.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                var result = await CompareVersions();
                if (result == 1)
                {
                    ShowVersionDownLoad = true;
                }
            }
        }

        /// <summary>
        /// Initialize values here
        /// </summary>
        /// <returns></returns>
        protected override async Task OnParametersSetAsync()
        {
            // Logs the three route values every time parameters are set, including after each
            // NavigateTo within the page.
            Console.WriteLine($"Route params: CurrentMarkers={CurrentMarkers}, PlatesCondition={PlatesCondition}, LinesCondition={LinesCondition}");
            await base.OnParametersSetAsync();
        }
        /// <summary>
        /// Only sets state and does not call StateHasChanged. The overlay appears at the next
        /// render, so first render forces one right after calling this.
        /// </summary>
        private void ShowWaiting(string message = "")
        {
            WaitingMessage = message;
            Waiting = true;
        }
        /// <summary>
        /// Clears both the message and the flag, so a later ShowWaiting() with no argument shows an
        /// overlay without text.
        /// </summary>
        private void HideWaiting()
        {
            WaitingMessage = string.Empty;
            Waiting = false;
        }

        private async Task<Version?> GetTheNewVersion()
        {
            // A failed call or null content gives null. The content is a JSON array of four ints,
            // for example "[1,2,3,4]" becomes version 1.2.3.4.
            var result = await sqlLiteService.GetVersionApp();

            if (result.IsSuccessful && result.Content is not null)
            {
                var dbVersion = result.Content;

                // A literal JSON null deserializes to null and also returns null below.
                var versionArray = JsonSerializer.Deserialize<int[]>(dbVersion);

                if (versionArray is not null)
                {
                    // Fewer than four array entries make the indexing throw, and a negative entry
                    // makes the Version constructor throw.
                    return new Version(versionArray[0], versionArray[1], versionArray[2], versionArray[3]);
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// check if theres is new version
        /// </summary>
        /// <returns></returns>
        private async Task<int> CompareVersions()
        {
            var currentVersion = new Common.Models.AppVersions().AppVersion;
            var newVersion = await GetTheNewVersion();

            if (newVersion != null)
            {
                // The banner text is set whenever a stored version exists, before the comparison
                // and whatever its outcome.
                NewVersion = $"{newVersion.Major}.{newVersion.Minor}.{newVersion.Build}.{newVersion.Revision}";

                if (newVersion == currentVersion)
                {
                    return 0;
                }
                else if (newVersion < currentVersion)
                {
                    return -1;
                }
                else if (newVersion > currentVersion)
                {
                    return 1;
                }
                else
                {
                    return 100000;
                }
            }
            else
            {
                return -100000;
            }
        }
        private async Task SaveNewVersion(Version newVersion)
        {
            var newVersionArray = new int[]
            {
                newVersion.Major,
                newVersion.Minor,
                newVersion.Build,
                newVersion.Revision
            };

            await sqlLiteService.SaveVersionApp(newVersionArray);
        }

        /// <summary>
        /// Setting initial values when the component initializes
        /// </summary>
        /// <param name="firstRender"></param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // All map work waits for the first render, because the #map element only exists in the
            // DOM after it.
            if (firstRender)
            {
                // The forced render shows the overlay while the long setup below runs.
                ShowWaiting();
                this.StateHasChanged();
                try
                {
                    // Map type saved by ChangeMapType, defaulting to "RoadMap" when nothing is
                    // stored yet.
                    var mapType = Preferences.Get("MapType", "RoadMap");
                    // The helper is handed to the script before leafletMap.init, so callbacks
                    // raised during or after init can reach this component.
                    dotNetHelper = DotNetObjectReference.Create(this);

                    await JS.InvokeVoidAsync("leafletMap.setDotNetHelper", dotNetHelper);

                    // Start position priority: a stored location from GetUserDataAsync with both
                    // coordinates non-zero, then the device position when the script reports a
                    // width under 768, otherwise a fixed centre at zoom 7. A stored latitude or
                    // longitude of exactly 0 counts as no stored location.
                    var localStorage = await keepUserData.GetUserDataAsync();
                    if (localStorage.Latitude != 0 && localStorage.Longitude != 0)
                    {
                        UserLocation = localStorage;
                    }
                    else if (await JS.InvokeAsync<Int32>("leafletMap.findScreenSize") < 768)
                    {
                        // FindMyLocation returns null when the device gives no position. That null
                        // is what sends the init below to the fallback branch.
                        var location = await FindMyLocation();
                        UserLocation = location!;
                    }
                    else
                    {
                        // Wide screens without a stored view start on a fixed centre at zoom 7 and
                        // skip the device location request.
                        UserLocation = new GeolocationResult()
                        {
                            Latitude = 38.607216,
                            Longitude = 23.833982,
                            Zoom = 7
                        };
                    }
                    // The stored and device paths both pass UserLocation.Zoom. The device path
                    // never sets Zoom, so it keeps whatever GeolocationResult starts with.
                    if (UserLocation is not null)
                    {
                        await JS.InvokeVoidAsync("leafletMap.init",
                            "map",
                            UserLocation.Latitude,
                            UserLocation.Longitude,
                            UserLocation.Zoom,
                            mapType);
                    }
                    else
                    {
                        // The fallback uses geolocationPosition and the Zoom parameter. The error
                        // text is only stored here; no box is opened for it.
                        await JS.InvokeVoidAsync("leafletMap.init",
                            "map",
                            geolocationPosition.Latitude,
                            geolocationPosition.Longitude,
                            Zoom,
                            mapType);
                        ErrorMessage = "Unable to get location";
                    }

                    // Second attempt at the user id in case none was found during initialization,
                    // since the polygon step below parses it.
                    if (string.IsNullOrEmpty(CurrentUserId))
                    {
                        User = (await AuthProvider.GetAuthenticationStateAsync()).User;
                        CurrentUserId = User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? User.FindFirst("sub")?.Value ?? User.FindFirst("id")?.Value ?? "";
                    }
                    // This has to come before loading markers. It stores the first municipality's
                    // id with SaveUserArea, and GetAllPoles and GetAllLines take their area from
                    // GetUserArea on the same service.
                    await CreateUserPolygon();
                    ShowWaiting("Γινεται έλεγχος για νέα βάση πινακίδων");
                    // Init returns a message string. An empty one means there is nothing to
                    // report; otherwise the text is shown in a notice box.
                    string result = await sqlLiteService.Init();
                    HideWaiting();
                    if (!string.IsNullOrEmpty(result))
                    {
                        ShowMessageModal("Ειδοποίηση", result, null);
                    }


                    // At first render, 0, null, -1 and -2 start on the pole layer, with -1 also
                    // showing the placement banner. A value of 1 starts on lines, and 2 or other
                    // values load nothing here.
                    if (CurrentMarkers == 0 || CurrentMarkers == null || CurrentMarkers == -1 || CurrentMarkers == -2)
                    {
                        if (CurrentMarkers == -1)
                        {
                            UserDirectionsMessage = "Τοποθετήστε τον στήλο σας στο χάρτη.";
                            UserDirections = true;
                        }
                        await GetAllPoles();
                    }
                    else if (CurrentMarkers == 1)
                    {
                        await GetAllLines();
                    }
                    // A second HideWaiting covers the overlays that CreateUserPolygon and the
                    // loaders open and close, and StateHasChanged makes the final state visible.
                    HideWaiting();
                    this.StateHasChanged();
                }
                catch (JSException x)
                {
                    // Only script failures are caught here. The overlay is removed and the message
                    // shown so the page does not stay blocked.
                    Console.Error.WriteLine("Leaflet init failed: " + x.Message);
                    HideWaiting();
                    ShowMessageModal("Πρόβλημα", x.Message, null);
                }
            }
            else
            {
                // On later renders a value of 2 loads lines and opens the new-line form once, then
                // becomes 1 so the next render does not repeat it.
                if (CurrentMarkers == 2)
                {
                    await GetAllLines(true);
                    CurrentMarkers = 1;
                }
                // In line mode every later render navigates to map/1/-1/ plus the line filter, or
                // -1 when it is null; for example LinesCondition 2 gives map/1/-1/2.
                if (CurrentMarkers == 1)
                {
                    Nav.NavigateTo($"map/1/-1/{LinesCondition ?? -1}", false);
                }
            }
        }
        /// <summary>
        /// Entered from the new-line form's insert button. When isNewLine is true the user places
        /// both end points; otherwise the script starts from oldLineID and receives isFreeLine
        /// unchanged.
        /// </summary>
        private async Task CreateExtendedLine(bool isNewLine, Guid oldLineID, bool isFreeLine)
        {
            ShowMessageBox = false;
            if (isNewLine)
            {
                UserDirectionsMessage = "Τοποθετήστε τα δύο σημεία αρχής και τέλους της γραμμής σας";
            }
            else
            {
                UserDirectionsMessage = "Επιλέξτε το σημείο αρχής της νέας σας γραμμής από την υπάρχουσα. Μετά το δεύτερο όπου θέλετε στο χάρτη";
            }
            UserDirections = true;
            // The new line's id is created here, before the line exists on the server, and sent to
            // the script together with the form values.
            Guid lineId = Guid.NewGuid();
            if (isNewLine)
            {
                // After switching the script into line-creation mode, the lines are reloaded so
                // the existing ones are visible while the user draws.
                await JS.InvokeVoidAsync("leafletMap.setCreateLineToTrue", lineId, LineType, LineColor, LineCondition, LineProperty);
                await GetAllLines();
            }
            else
            {
                // For an extension the old line's id and isFreeLine go with the new id, and no
                // reload happens here.
                await JS.InvokeVoidAsync("leafletMap.createExtendedLine", oldLineID, lineId, LineType, LineColor, LineCondition, LineProperty, isFreeLine);
            }
        }
        /// <summary>
        /// Gets all lines
        /// </summary>
        /// <returns></returns>
        private async Task GetAllLines(bool newLine = false)
        {
            // Without internet the method leaves before the overlay or any request and shows a
            // short banner instead.
            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                ShowResponse("Δεν υπάρχει σύνδεση με το internet. Αδυναμία συλλογής διαγραμμήσεων");
                return;
            }
            // The area comes from the stored user area, so lines are fetched only for the
            // municipality saved during CreateUserPolygon.
            var userArea = await keepUserData.GetUserArea();
            ShowWaiting("Αναζήτηση διαγραμμήσεων");
            var response = await lineService.GetAllLines(userArea);
            HideWaiting();
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var lines = JsonSerializer.Deserialize<List<Line>>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    // Lines with Condition -2 are dropped before drawing and are not kept in Lines
                    // either.
                    Lines = lines.FindAll(s => s.Condition != -2) ?? new List<Line>();
                    // Clearing removes every marker, poles included, so the map shows one layer at
                    // a time.
                    await JS.InvokeVoidAsync("leafletMap.clearAllMarkers");
                    // Null or -1 draws every line; any other value needs an exact match, so
                    // LinesCondition 1 draws only lines whose Condition is 1.
                    if (LinesCondition == -1 || LinesCondition == null)
                    {
                        foreach (var line in Lines)
                        {
                            // Each line is sent twice under the same id, once per end point, so
                            // the script receives the start and end separately.
                            await JS.InvokeVoidAsync("leafletMap.createSavedLine", line.Id, line.StartLatitude, line.StartLongitude, line.LineType, line.LineColor, line.Condition);

                            await JS.InvokeVoidAsync("leafletMap.createSavedLine", line.Id, line.EndLatitude, line.EndLongitude, line.LineType, line.LineColor, line.Condition);
                        }
                    }
                    else
                    {
                        foreach (var line in Lines)
                        {
                            if (line.Condition == LinesCondition)
                            {
                                await JS.InvokeVoidAsync("leafletMap.createSavedLine", line.Id, line.StartLatitude, line.StartLongitude, line.LineType, line.LineColor, line.Condition);

                                await JS.InvokeVoidAsync("leafletMap.createSavedLine", line.Id, line.EndLatitude, line.EndLongitude, line.LineType, line.LineColor, line.Condition);
                            }
                        }
                    }
                    // Runs once after all lines are sent, so the scaling sees the whole set.
                    await JS.InvokeVoidAsync("leafletMap.scalePolylines");
                }
                // The form opens whenever newLine is set and the request succeeded, even when the
                // body was empty. It starts a brand-new line: isNew true, no old line, isFreeLine
                // true.
                if (newLine)
                {
                    ShowMessageModal("Δημιουργία Νέας Γραμμής", "", CreateNewLineFragment(newLine, Guid.Empty, true), true, false);
                }
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Αποτυχία συλλογής στήλων: {response.StatusCode} {response.StatusDescription}", null);
            }

        }
        /// <summary>
        /// Create connection with the client side. Used in js for creating new lines
        /// </summary>
        /// <param name="lineId"></param>
        /// <param name="startLat"></param>
        /// <param name="startLng"></param>
        /// <param name="endLat"></param>
        /// <param name="endLng"></param>
        /// <param name="typeOfLine"></param>
        /// <param name="colorOfLine"></param>
        /// <param name="lineProperty"></param>
        /// <param name="lineCondition"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task CreateLines(Guid lineId, double startLat, double startLng, double endLat, double endLng,
                                 int typeOfLine, string colorOfLine, int lineProperty, int lineCondition)
        {
            // Placement mode ends first. The line is then stored with the creator's name, the UTC
            // time and the user's area, and with no modification data.
            UserDirections = false;
            var newLine = new Line()
            {
                Id = lineId,
                StartLatitude = startLat,
                StartLongitude = startLng,
                EndLatitude = endLat,
                EndLongitude = endLng,
                LineType = typeOfLine,
                LineColor = colorOfLine,
                LineProperty = lineProperty,
                Condition = lineCondition,
                CreatedAt = DateTime.UtcNow,
                CreatedBy = CurrentUserName,
                AreaCodeId = await keepUserData.GetUserArea(),
                ModifiedAt = null,
                ModifiedBy = null
            };
            ShowWaiting("Η γραμμή δημιουργείτε");
            var response = await lineService.CreateLine(newLine);
            HideWaiting();
            if (response.IsSuccessful)
            {
                ShowResponse("Η γραμμή δημιουργήθηκε με επιτυχία.");
                await GetAllLines();
                // After the redraw, navigates to the line layer with plate filter -1 and line
                // filter -1, so every line is shown.
                Nav.NavigateTo("map/1/-1/-1", false);
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null);
            }
        }

        /// <summary>
        /// Create connection with the client side. Used in js for computing new line lengths
        /// </summary>
        /// <param name="id"></param>
        /// <param name="startLat"></param>
        /// <param name="startLng"></param>
        /// <param name="endLat"></param>
        /// <param name="endLng"></param>
        /// <param name="secondId"></param>
        /// <param name="secondStartLat"></param>
        /// <param name="secondStartLng"></param>
        /// <param name="secondEndLat"></param>
        /// <param name="secondEndLng"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task UpdateLinesLength(Guid id, double startLat, double startLng, double endLat, double endLng,
                                           Guid? secondId, double? secondStartLat, double? secondStartLng, double? secondEndLat, double? secondEndLng)
        {
            // The script reports one or two lines whose end points moved. Only coordinates and
            // modification data are sent, and the second update runs only when secondId is
            // present, with any missing coordinate taken as 0.
            ShowWaiting("Η γραμμή ανανεώνετε");
            var response = await lineService.UpdateLine(new Line()
            {
                Id = id,
                StartLatitude = startLat,
                StartLongitude = startLng,
                EndLatitude = endLat,
                EndLongitude = endLng,
                ModifiedAt = DateTime.UtcNow,
                ModifiedBy = CurrentUserName
            });
            // Null stands for no second request and counts as success in the check below.
            RestResponse? secondResponse;
            if (secondId != null)
            {
                secondResponse = await lineService.UpdateLine(new Line()
                {
                    Id = secondId ?? Guid.Empty,
                    StartLatitude = secondStartLat ?? 0,
                    StartLongitude = secondStartLng ?? 0,
                    EndLatitude = secondEndLat ?? 0,
                    EndLongitude = secondEndLng ?? 0,
                    ModifiedAt = DateTime.UtcNow,
                    ModifiedBy = CurrentUserName
                });
            }
            else
            {
                secondResponse = null;
            }
            HideWaiting();
            // The first update must succeed, and the second too if it ran; then all lines are
            // redrawn. On failure the message lists both status codes, with 0 printed when there
            // was no second request.
            if (response.IsSuccessful && (secondResponse is null || secondResponse.IsSuccessful))
            {
                await GetAllLines();
                ShowResponse("Η γραμμή ενημερώθηκε με επιτυχία.");
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {secondResponse?.StatusCode ?? 0} {response.StatusDescription}{secondResponse?.StatusDescription ?? string.Empty}", null);
            }
        }

        /// <summary>
        /// Lines deleation
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task LineDeletion(Guid id)
        {
            // Only closes the box and hands the id to the script. The service call that deletes
            // the line is in DeleteLine.
            ShowMessageBox = false;
            await JS.InvokeVoidAsync("leafletMap.askForRemovingPolylines", id);
        }
        /// <summary>
        /// Create connection with the client side. Used in js for deleting lines
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task DeleteLine(Guid id)
        {
            // No redraw follows a successful delete here; only the banner is shown.
            var response = await lineService.DeleteLine(id);
            if (response.IsSuccessful)
            {
                ShowResponse("Η γραμμή διαγράφηκε με επιτυχία.");
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null);
            }
        }

        /// <summary>
        /// Create connection with the client side. Used in js for poping info.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task GetLineInformation(string id)
        {
            // The script sends the id as text, and Guid.Parse throws on text that is not a GUID.
            var response = await lineService.GetLineById(Guid.Parse(id));
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var line = JsonSerializer.Deserialize<Line>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (line is null)
                    {
                        ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε η γραμμή.", null);
                        return;
                    }

                    // The fragment closes over line, so every button acts on this line even when
                    // the dialog renders again later. Creation and modification times are
                    // converted from UTC to local time only when present.
                    InfoContent = __builder =>
                    {
                        __builder.OpenElement(113, "table");
                        __builder.AddAttribute(114, "class", "table text-start");
                        __builder.AddAttribute(115, CssScope);
                        __builder.OpenElement(116, "tr");
                        __builder.AddAttribute(117, CssScope);
                        __builder.OpenElement(118, "td");
                        __builder.AddAttribute(119, "class", "w-50");
                        __builder.AddAttribute(120, CssScope);
                        __builder.AddMarkupContent(121, "Δημιουργήθηκε από:<br b-sfc26kfown>");
                        __builder.OpenElement(122, "div");
                        __builder.AddAttribute(123, "class", "px-2 mt-2 bg-white text-black rounded-2 mx-1 text-center");
                        __builder.AddAttribute(124, CssScope);
                        __builder.AddContent(125, line.CreatedBy);
                        __builder.AddMarkupContent(126, " στις ");
                        if (line.CreatedAt != null)
                        {
                            __builder.AddContent(127, TimeZoneInfo.ConvertTimeFromUtc((DateTime)line.CreatedAt, TimeZoneInfo.Local));
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(129, "td");
                        __builder.AddAttribute(130, "class", "w-50");
                        __builder.AddAttribute(131, CssScope);
                        __builder.AddMarkupContent(132, "Τροποποιήθηκε από:<br b-sfc26kfown>");
                        __builder.OpenElement(133, "div");
                        __builder.AddAttribute(134, "class", "px-2 mt-2 bg-white text-black rounded-2 mx-1 text-center");
                        __builder.AddAttribute(135, CssScope);
                        __builder.AddContent(136, line.ModifiedBy);
                        __builder.AddMarkupContent(137, " στις ");
                        if (line.ModifiedAt != null)
                        {
                            __builder.AddContent(138, TimeZoneInfo.ConvertTimeFromUtc((DateTime)line.ModifiedAt, TimeZoneInfo.Local));
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(140, "div");
                        __builder.AddAttribute(141, "class", "row");
                        __builder.AddAttribute(142, CssScope);

                        __builder.OpenElement(143, "div");
                        __builder.AddAttribute(144, "class", "col-6 col-md");
                        __builder.AddAttribute(145, CssScope);
                        __builder.OpenElement(146, "button");
                        __builder.AddAttribute(147, "title", "Ιστορικό γραμμής");
                        __builder.AddAttribute(148, "class", "btn btn-primary w-100 my-3");
                        // Replaces this dialog with the history grid, which has its own button
                        // back to this view.
                        __builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowLineHistory(line.Id)));
                        __builder.AddAttribute(150, CssScope);
                        __builder.AddMarkupContent(151, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-card-text\" viewBox=\"0 0 16 16\" b-sfc26kfown><path d=\"M14.5 3a.5.5 0 0 1 .5.5v9a.5.5 0 0 1-.5.5h-13a.5.5 0 0 1-.5-.5v-9a.5.5 0 0 1 .5-.5zm-13-1A1.5 1.5 0 0 0 0 3.5v9A1.5 1.5 0 0 0 1.5 14h13a1.5 1.5 0 0 0 1.5-1.5v-9A1.5 1.5 0 0 0 14.5 2z\" b-sfc26kfown></path><path d=\"M3 5.5a.5.5 0 0 1 .5-.5h9a.5.5 0 0 1 0 1h-9a.5.5 0 0 1-.5-.5M3 8a.5.5 0 0 1 .5-.5h9a.5.5 0 0 1 0 1h-9A.5.5 0 0 1 3 8m0 2.5a.5.5 0 0 1 .5-.5h6a.5.5 0 0 1 0 1h-6a.5.5 0 0 1-.5-.5\" b-sfc26kfown></path></svg>");
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(153, "div");
                        __builder.AddAttribute(154, "class", "col-6 col-md");
                        __builder.AddAttribute(155, CssScope);
                        __builder.OpenElement(156, "button");
                        __builder.AddAttribute(157, "title", "Επεξεργασία Στοιχείων");
                        __builder.AddAttribute(158, "class", "btn btn-secondary w-100 my-3");
                        // Passes the current colour, type, property and condition so the edit form
                        // starts from them. The end point is passed so the saved view centres
                        // there.
                        __builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditLine(line.Id, line.LineColor, line.LineType, line.LineProperty, line.Condition, line.EndLatitude, line.EndLongitude)));
                        __builder.AddAttribute(160, CssScope);
                        __builder.AddMarkupContent(161, PenIcon);
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(163, "div");
                        __builder.AddAttribute(164, "class", "col-6 col-md");
                        __builder.AddAttribute(165, CssScope);
                        __builder.OpenElement(166, "button");
                        __builder.AddAttribute(167, "title", "Επεξεργασία Μήκους");
                        __builder.AddAttribute(168, "class", "btn btn-primary w-100 my-3");
                        // The end point becomes the saved view at zoom 21 before the script starts
                        // editing the length.
                        __builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditLengthLine(line.Id, line.EndLatitude, line.EndLongitude)));
                        __builder.AddAttribute(170, CssScope);
                        __builder.AddMarkupContent(171, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-left-right\" viewBox=\"0 0 16 16\" b-sfc26kfown><path fill-rule=\"evenodd\" d=\"M1 11.5a.5.5 0 0 0 .5.5h11.793l-3.147 3.146a.5.5 0 0 0 .708.708l4-4a.5.5 0 0 0 0-.708l-4-4a.5.5 0 0 0-.708.708L13.293 11H1.5a.5.5 0 0 0-.5.5m14-7a.5.5 0 0 1-.5.5H2.707l3.147 3.146a.5.5 0 1 1-.708.708l-4-4a.5.5 0 0 1 0-.708l4-4a.5.5 0 1 1 .708.708L2.707 4H14.5a.5.5 0 0 1 .5.5\" b-sfc26kfown></path></svg>");
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(173, "div");
                        __builder.AddAttribute(174, "class", "col-6 col-md");
                        __builder.AddAttribute(175, CssScope);
                        __builder.OpenElement(176, "button");
                        __builder.AddAttribute(177, "title", "Νέα Γραμμή Στην Ίδια Ευθεία");
                        __builder.AddAttribute(178, "class", "btn btn-secondary w-100 my-3");
                        // Opens the new-line form with isFreeLine false for this line. The
                        // coordinates go to the six-parameter overload, which only opens the form.
                        __builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateExtendedLine(line.Id, line.StartLatitude, line.StartLongitude, line.EndLatitude, line.EndLongitude, false)));
                        __builder.AddAttribute(180, CssScope);
                        __builder.AddMarkupContent(181, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-slash-lg\" viewBox=\"0 0 16 16\" b-sfc26kfown><path fill-rule=\"evenodd\" d=\"M13.854 2.146a.5.5 0 0 1 0 .708l-11 11a.5.5 0 0 1-.708-.708l11-11a.5.5 0 0 1 .708 0\" b-sfc26kfown></path></svg>");
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(183, "div");
                        __builder.AddAttribute(184, "class", "col-6 col-md");
                        __builder.AddAttribute(185, CssScope);
                        __builder.OpenElement(186, "button");
                        __builder.AddAttribute(187, "title", "Νέα Ελεύθερη Γραμμή ");
                        __builder.AddAttribute(188, "class", "btn btn-primary w-100 my-3");
                        // Same as the button before, but with isFreeLine true.
                        __builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateExtendedLine(line.Id, line.StartLatitude, line.StartLongitude, line.EndLatitude, line.EndLongitude, true)));
                        __builder.AddAttribute(190, CssScope);
                        __builder.AddMarkupContent(191, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-bezier\" viewBox=\"0 0 16 16\" b-sfc26kfown><path fill-rule=\"evenodd\" d=\"M0 10.5A1.5 1.5 0 0 1 1.5 9h1A1.5 1.5 0 0 1 4 10.5v1A1.5 1.5 0 0 1 2.5 13h-1A1.5 1.5 0 0 1 0 11.5zm1.5-.5a.5.5 0 0 0-.5.5v1a.5.5 0 0 0 .5.5h1a.5.5 0 0 0 .5-.5v-1a.5.5 0 0 0-.5-.5zm10.5.5A1.5 1.5 0 0 1 13.5 9h1a1.5 1.5 0 0 1 1.5 1.5v1a1.5 1.5 0 0 1-1.5 1.5h-1a1.5 1.5 0 0 1-1.5-1.5zm1.5-.5a.5.5 0 0 0-.5.5v1a.5.5 0 0 0 .5.5h1a.5.5 0 0 0 .5-.5v-1a.5.5 0 0 0-.5-.5zM6 4.5A1.5 1.5 0 0 1 7.5 3h1A1.5 1.5 0 0 1 10 4.5v1A1.5 1.5 0 0 1 8.5 7h-1A1.5 1.5 0 0 1 6 5.5zM7.5 4a.5.5 0 0 0-.5.5v1a.5.5 0 0 0 .5.5h1a.5.5 0 0 0 .5-.5v-1a.5.5 0 0 0-.5-.5z\" b-sfc26kfown></path><path d=\"M6 4.5H1.866a1 1 0 1 0 0 1h2.668A6.52 6.52 0 0 0 1.814 9H2.5q.186 0 .358.043a5.52 5.52 0 0 1 3.185-3.185A1.5 1.5 0 0 1 6 5.5zm3.957 1.358A1.5 1.5 0 0 0 10 5.5v-1h4.134a1 1 0 1 1 0 1h-2.668a6.52 6.52 0 0 1 2.72 3.5H13.5q-.185 0-.358.043a5.52 5.52 0 0 0-3.185-3.185\" b-sfc26kfown></path></svg>");
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(193, "div");
                        __builder.AddAttribute(194, "class", "col");
                        __builder.AddAttribute(195, CssScope);
                        // AuthorizeView renders the delete button only for users in the admin
                        // role; for others the column stays empty.
                        __builder.OpenComponent<AuthorizeView>(196);
                        __builder.AddComponentParameter(197, "Roles", "admin");
                        __builder.AddComponentParameter(198, "Authorized", (RenderFragment<AuthenticationState>)(context => __builder2 =>
                        {
                            __builder2.OpenElement(199, "button");
                            __builder2.AddAttribute(200, "title", "Απαλοιφή Γραμμής");
                            __builder2.AddAttribute(201, "class", "btn btn-secondary w-100 my-3");
                            __builder2.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LineDeletion(line.Id)));
                            __builder2.AddAttribute(203, CssScope);
                            __builder2.AddMarkupContent(204, TrashIcon);
                            __builder2.CloseElement();
                        }));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    };
                    // Shown with Edit and OK both on, using the fragment just built.
                    ShowMessageModal("Πληροφορίες διαγράμμισης", "", InfoContent, true, true);
                }
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null);
            }
        }

        /// <summary>
        /// Give us the full history of a line <br/>
        /// </summary>
        /// <param name="lineId">The id of the line we want the history</param>
        /// <returns></returns>
        private async Task ShowLineHistory(Guid lineId)
        {
            // Fetches this line's change entries from the line service.
            var response = await lineService.GetLinesHistory(lineId);
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    List<LinesHistory> lineHistory = JsonSerializer.Deserialize<List<LinesHistory>>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (lineHistory is null || lineHistory.Count == 0)
                    {
                        ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε ιστορικό για την διαγράμμιση.", null);
                        return;
                    }
                    // The current box is closed before ShowMessageModal reopens it with the grid
                    // as content.
                    ShowMessageBox = false;
                    InfoContent = __builder =>
                    {
                        __builder.OpenElement(205, "div");
                        __builder.AddAttribute(206, "class", "px-1 ");
                        __builder.AddAttribute(207, CssScope);
                        // Line labels for condition codes 0, 1 and 2, with a fallback label for
                        // any other code.
                        AddHistoryGrid(__builder, 208, lineHistory, context => context.Condition == 0 ? "Καλή" : context.Condition == 1 ? "Μέτρια" : context.Condition == 2 ? "Χρήζει συντήρησης" : "Αγνωστη");
                        __builder.OpenElement(237, "div");
                        __builder.AddAttribute(238, "class", "w-100 text-center mt-3");
                        __builder.AddAttribute(239, CssScope);
                        __builder.OpenElement(240, "button");
                        __builder.AddAttribute(241, "class", "btn btn-primary");
                        // Back reloads the line from the server and rebuilds the info dialog
                        // rather than reusing the earlier fragment.
                        __builder.AddAttribute(242, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GetLineInformation(lineId.ToString())));
                        __builder.AddAttribute(243, CssScope);
                        __builder.AddMarkupContent(244, "Πίσω");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    };
                    ShowMessageModal("Ιστορικό διαγράμμισης", "", InfoContent, true, false);
                }
                else
                {
                    ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε ιστορικό για την διαγράμμιση.", null);
                }
            }
            else
            {
                // Unlike most failure messages, this one shows the response body instead of the
                // status description.
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.Content}", null);
            }
        }
        [JSInvokable]
        public async Task GetError(string message)
        {
            // Lets the script show its own warning text in the shared box.
            ShowMessageModal("Προηδοποίηση", message, null);
        }

        /// <summary>
        /// Save user location to local storage
        /// </summary>
        /// <param name="zoom"></param>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task MapInfo(int zoom, double lat, double lng)
        {
            // The saved view is where the next first render starts, as long as neither coordinate
            // is 0.
            keepUserData.SaveUserLocation(new GeolocationResult()
            {
                Latitude = lat,
                Longitude = lng,
                Zoom = zoom
            });
        }

        /// <summary>
        /// Gets the municipality of the user and draws its border polygon on the map.
        /// </summary>
        public async Task CreateUserPolygon()
        {
            // Without internet the method returns before any request or overlay, so the stored
            // user area stays as it was.
            var internet = Microsoft.Maui.Networking.Connectivity.Current;
            if (internet.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                return;
            }

            ShowWaiting("Δημιουργία πολυγώνου περιοχής");
            // Guid.Parse throws FormatException when CurrentUserId is empty or not a GUID.
            var response = await GetMunicipalitiesService.GetMunicipalitiesForUser(Guid.Parse(CurrentUserId));
            HideWaiting();
            if (response.IsSuccessful)
            {
                // Property names match case-insensitively.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                // Register WKT support
                options.Converters.Add(new WktPolygonConverter());

                // The converter registered above is needed for the BorderPoints field of the
                // municipality records.
                var municipalityResult = JsonSerializer.Deserialize<List<Municipality>>(response.Content, options);

                // An empty list or a JSON null gives a warning and no polygon.
                if (municipalityResult is null || municipalityResult.Count == 0)
                {
                    ShowMessageModal("Προηδοποίηση", "Δεν βρέθηκε περιοχή για τον χρήστη.", null);
                    return;
                }
                // Only the first municipality counts. Its id becomes the stored area used by every
                // later pole and line request.
                keepUserData.SaveUserArea(municipalityResult![0].Id);
                // NetTopologySuite coordinates keep X as longitude and Y as latitude, so each
                // point is swapped into a [lat, lng] pair; for example X 23.83, Y 38.60 becomes
                // [38.60, 23.83].
                var ExistingPoly = municipalityResult[0].BorderPoints.Coordinates.Select(p => new double[] { p.Y, p.X }).ToArray();

                // The array is wrapped in object[] so the whole polygon reaches the script as one
                // argument. Passed bare, the double[][] would be taken as the params array itself
                // and each point would become a separate argument.
                await JS.InvokeVoidAsync("leafletMap.createExistingPolygon", new object[] { ExistingPoly });
            }
            else
            {
                ShowMessageModal("Προηδοποίηση", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.Content}", null);
            }
        }

        /// <summary>
        /// Changes markers in the map to show and hide the current or the status.
        /// </summary>
        /// <returns></returns>
        [JSInvokable]
        public async Task ChangeMarkers()
        {
            // Clearing happens before either load, so the map is empty even if the load returns
            // early for lack of internet.
            await JS.InvokeVoidAsync("leafletMap.clearAllMarkers");
            // This toggles between layers: 0, null, -1 and -2 switch to lines (1), and 1 switches
            // to poles (0). The value changes only after the load finishes.
            if (CurrentMarkers == 0 || CurrentMarkers == null || CurrentMarkers == -1 || CurrentMarkers == -2)
            {
                await GetAllLines();
                CurrentMarkers = 1;
            }
            else if (CurrentMarkers == 1)
            {
                await GetAllPoles();
                CurrentMarkers = 0;
            }
        }

        [JSInvokable]
        public async Task ChangeMapType(string mapType)
        {
            // Stored under the same key that first render reads, so the choice applies from the
            // next page load.
            await Task.Run(() => Preferences.Set("MapType", mapType));
        }

        /// <summary>
        /// Gets the user location
        /// </summary>
        /// <returns></returns>
        [JSInvokable]
        public async Task GetCurrentLocation()
        {
            // Centres on the device position at zoom 19; when no position is returned, nothing
            // happens.
            var location = await FindMyLocation();
            if (location is not null)
            {
                await JS.InvokeVoidAsync("leafletMap.setView", location.Latitude, location.Longitude, 19);
            }
        }

        /// <summary>
        /// Gets the user location
        /// </summary>
        /// <returns></returns>
        private async Task<GeolocationResult?> FindMyLocation()
        {
            // High accuracy with a 10 second timeout. The result carries only latitude and
            // longitude, never a zoom.
            var request = new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(10));

            var location = await Geolocation.Default.GetLocationAsync(request);
            if (location != null)
            {
                return new GeolocationResult()
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                };
            }
            else
            {
                return null;
            }
        }
        private async Task TakeThere()
        {
            // Requests a position and discards it.
            var node = await FindMyLocation();
        }

        /// <summary>
        /// Clean the reference when the component is not used anymore.
        /// </summary>
        public void Dispose()
        {
            // After this the script can no longer call into this component through the reference.
            dotNetHelper?.Dispose();
        }
        /// <summary>
        /// Controls the message box visibility.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="info"></param>
        private void ShowMessageModal(string title, string message, RenderFragment? info, bool edit = false, bool showOk = true)
        {
            // Each call replaces the title, text, content and flags of the single shared box, so
            // opening one box replaces whatever was open before.
            Edit = edit;
            // A null fragment is stored as null, so the box shows only the title and message.
            InfoContent = info!;
            MessageTitle = title;
            ErrorMessage = message;
            ShowOK = showOk;
            ShowMessageBox = true;
            // The explicit render is needed because many callers are [JSInvokable] methods, which
            // do not trigger a render by themselves.
            StateHasChanged();
        }

        /// <summary>
        /// Controls the response visibility. removing the message after 3 seconds from appearance.
        /// </summary>
        /// <param name="message"></param>
        private void ShowResponse(string message)
        {
            ResponseMessage = message;
            ShowResponseBool = true;
            StateHasChanged();
            // A fire-and-forget timer. After 3000 ms, InvokeAsync moves the hide back onto the
            // component's dispatcher, where StateHasChanged has to run.
            _ = Task.Run(async () =>
            {
                await Task.Delay(3000);
                await InvokeAsync(() =>
                {
                    ShowResponseBool = false;
                    StateHasChanged();
                });
            });
        }


        /// <summary>
        /// Starts the length editing of a line on the map.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        private async Task EditLengthLine(Guid id, double lat, double lng)
        {
            // The end point is saved as the view at zoom 21, so a later first render starts close
            // to the line.
            keepUserData.SaveUserLocation(new GeolocationResult()
            {
                Latitude = lat,
                Longitude = lng,
                Zoom = 21
            });
            ShowMessageBox = false;
            var response = await lineService.GetLineById(id);
            // A failed request and an empty body both show the same not-found box.
            if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
            {
                ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε η γραμμή.", null);
                return;
            }
            Line? line = JsonSerializer.Deserialize<Line>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (line is null)
            {
                ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε η γραμμή.", null);
                return;
            }

            var distance = VincentyDistance(line.StartLatitude, line.StartLongitude, line.EndLatitude, line.EndLongitude);

            // The script takes over the editing of this line by its id; the new end points come
            // back through UpdateLinesLength.
            await JS.InvokeVoidAsync("leafletMap.editFirstLine", id);
            return;
        }

        /// <summary>
        /// Convert Degrees to Radians
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        private double DegreesToRadians(double degrees)
        {
            // For example 180 degrees gives π, about 3.14159.
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Convert Radians to Degrees
        /// </summary>
        /// <param name="radians"></param>
        /// <returns></returns>
        private double RadiansToDegrees(double radians)
        {
            // For example π/2 gives 90 degrees.
            return radians * 180.0 / Math.PI;
        }


        /// <summary> 
        /// Calculate the distance between two latitude and longitude points using Vincenty's formulae
        /// and round the result to meters
        /// </summary>
        /// <param name="lat1"></param>
        /// <param name="lon1"></param>
        /// <param name="lat2"></param>
        /// <param name="lon2"></param>
        /// <returns></returns>
        [JSInvokable]
        private double VincentyDistance(double lat1, double lon1, double lat2, double lon2)
        {
            // Convert latitude and longitude from degrees to radians
            double phi1 = DegreesToRadians(lat1);
            // Latitudes and longitudes in radians; only the longitude difference is used further
            // on.
            double lambda1 = DegreesToRadians(lon1);
            double phi2 = DegreesToRadians(lat2);
            double lambda2 = DegreesToRadians(lon2);

            // WGS84 ellipsoid parameters
            double a = EarthRadiusMeters; // major radius in meters
            double b = PolarRadius; // minor radius in meters
            double f = Flattening; // flattening

            // Longitude difference on the sphere, which is the first guess for λ below.
            double deltaLambda = lambda2 - lambda1;
            // Reduced latitude: tan U = (1 − f)·tan φ, so a point on the equator (φ = 0) has U =
            // 0.
            double U1 = Math.Atan((1 - f) * Math.Tan(phi1));
            double U2 = Math.Atan((1 - f) * Math.Tan(phi2));
            double sinU1 = Math.Sin(U1);
            double cosU1 = Math.Cos(U1);
            double sinU2 = Math.Sin(U2);
            double cosU2 = Math.Cos(U2);

            // λ starts at the longitude difference and is refined until two successive values
            // differ by at most 1e-12 radians, or until 100 rounds have run.
            double lambda = deltaLambda;
            double lambdaP;
            double sinSigma, cosSigma, sigma, sinAlpha, cosSqAlpha, cos2SigmaM;
            double C;
            int iterLimit = 100;
            do
            {
                double sinLambda = Math.Sin(lambda);
                double cosLambda = Math.Cos(lambda);
                sinSigma = Math.Sqrt((cosU2 * sinLambda) * (cosU2 * sinLambda) +
                                     (cosU1 * sinU2 - sinU1 * cosU2 * cosLambda) * (cosU1 * sinU2 - sinU1 * cosU2 * cosLambda));
                // Coincident points give sinSigma 0 and a distance of 0, which also avoids the
                // division by sinSigma two lines below.
                if (sinSigma == 0)
                {
                    return 0;
                }
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                // Sine of the azimuth where the geodesic crosses the equator; cosSqAlpha and
                // cos2SigmaM are derived from it.
                sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1 - sinAlpha * sinAlpha;
                cos2SigmaM = cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha;

                // C is the correction term that feeds the next λ value.
                C = f / 16 * cosSqAlpha * (4 + f * (4 - 3 * cosSqAlpha));
                lambdaP = lambda;
                lambda = deltaLambda + (1 - C) * f * sinAlpha *
                         (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                iterLimit--;
            } while (Math.Abs(lambda - lambdaP) > 1e-12 && iterLimit > 0);

            // If the loop stopped because of the limit, iterLimit is 0 and the method throws
            // instead of returning an unconverged value, which can happen for nearly antipodal
            // points.
            if (iterLimit == 0)
            {
                throw new Exception("Vincenty formula failed to converge");
            }

            // uSq mixes both axes, and A and B are the series coefficients that turn the angular
            // distance on the auxiliary sphere into meters.
            double uSq = cosSqAlpha * (a * a - b * b) / (b * b);
            double A = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double B = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
            // The result b·A·(σ − Δσ) is then rounded to whole meters using Math.Round's default
            // round-half-to-even rule, so 12.5 m gives 12 and 13.5 m gives 14.
            double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                              - B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));

            // Vincenty formula to calculate distance
            return Math.Round((b * A * (sigma - deltaSigma)), 0);
        }

        /// <summary>
        /// Changes condition on lines
        /// </summary>
        /// <param name="lineToUpdate"></param>
        /// <returns></returns>
        private void ChangeConditionMessageForLines(Line lineToUpdate)
        {
            // Three buttons send conditions 0, 1 and 2 for the captured line. The fragment keeps
            // the line object it was given, so its coordinates are resent unchanged.
            InfoContent = __builder =>
            {
                __builder.OpenElement(245, "div");
                __builder.AddAttribute(246, "class", "flex-md-column align-items-center");
                __builder.AddAttribute(247, CssScope);
                __builder.OpenElement(248, "button");
                __builder.AddAttribute(249, "class", "btn btn-success m-2");
                // Each lambda fixes its own condition value, and ConditionChange closes the box
                // before it sends the update.
                __builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConditionChange(lineToUpdate, 0)));
                __builder.AddAttribute(251, CssScope);
                __builder.AddMarkupContent(252, "Καλή");
                __builder.CloseElement();
                __builder.OpenElement(254, "button");
                __builder.AddAttribute(255, "class", "btn btn-warning m-2");
                __builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConditionChange(lineToUpdate, 1)));
                __builder.AddAttribute(257, CssScope);
                __builder.AddMarkupContent(258, "Μέτρια");
                __builder.CloseElement();
                __builder.OpenElement(260, "button");
                __builder.AddAttribute(261, "class", "btn btn-danger m-2");
                __builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConditionChange(lineToUpdate, 2)));
                __builder.AddAttribute(263, CssScope);
                __builder.AddMarkupContent(264, "Χρήζει συντήρησης");
                __builder.CloseElement();
                __builder.CloseElement();
            };
            ShowMessageModal("Επιλογή κατάστασης", "Επιλέξτε ή αλλάξτε την κατάσταση.", InfoContent, true, true);
        }

        /// <summary>
        /// Changes the condition of a given line
        /// </summary>
        /// <param name="lineToUpdate"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        private async Task ConditionChange(Line lineToUpdate, int condition)
        {
            ShowMessageBox = false;
            // Both end points are sent with the new condition so the update carries the line's
            // geometry along with it.
            var response = await lineService.UpdateLine(new Line()
            {
                Id = lineToUpdate.Id,
                StartLatitude = lineToUpdate.StartLatitude,
                EndLatitude = lineToUpdate.EndLatitude,
                StartLongitude = lineToUpdate.StartLongitude,
                EndLongitude = lineToUpdate.EndLongitude,
                Condition = condition,
                ModifiedAt = DateTime.UtcNow,
                ModifiedBy = CurrentUserName
            });
            if (response.IsSuccessful)
            {
                ShowResponse("Η κατάσταση της γραμμής ενημερώθηκε με επιτυχία.");
                await JS.InvokeVoidAsync("leafletMap.clearAllMarkers");
                // The markers are cleared and all lines reloaded, so the new condition's colour
                // and the current filter take effect.
                await GetAllLines();
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.Content}", null);
            }
        }

        /// <summary>
        /// Gets Line selected
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task<Line> GetTheCurrentLine(string id)
        {
            // Every failure path returns a new empty Line instead of null, and the empty-body and
            // failed-request paths also open a box. Callers recognise the empty result by its
            // values.
            var response = await lineService.GetLineById(Guid.Parse(id));
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    return JsonSerializer.Deserialize<Line>(response.Content,
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new Line();
                }
                else
                {
                    ShowMessageModal("Ειδοποιήση", "Δεν βρέθηκε γραμμή", null);
                    return new Line();
                }
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null);
                return new Line();
            }
        }
        /// <summary>
        /// Create connection with the client side. Used in js for creating extended lines
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lineLength"></param>
        /// <param name="startLatitude"></param>
        /// <param name="startLongitude"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task ExtendLine(string id, double lineLength, double startLatitude, double startLongitude)
        {
            // An empty id does nothing at all.
            if (!string.IsNullOrEmpty(id))
            {
                var line = await GetTheCurrentLine(id);
                // A start latitude of 0 is treated as the empty line that GetTheCurrentLine
                // returns on failure.
                if (line.StartLatitude != 0)
                {
                    string direction = string.Empty;
                    // The direction depends on which end the script reports. An exact match with
                    // the stored start gives "-1" and extends past the start; any other point
                    // gives "1" and extends past the end. The comparison uses exact floating-point
                    // equality.
                    if (line.StartLatitude == startLatitude && line.StartLongitude == startLongitude)
                    {
                        direction = "-1";
                    }
                    else
                    {
                        direction = "1";
                    }

                    // lineLength is taken in meters and used as the extension distance from the
                    // chosen end.
                    var result = await CreateExtendedLineCalc(line.StartLatitude, line.StartLongitude,
                    line.EndLatitude, line.EndLongitude, lineLength, direction);

                    // Only the new far point goes to the script; the near end in the returned pair
                    // is not sent.
                    await JS.InvokeVoidAsync("leafletMap.createLine", result.Item2.Latitude, result.Item2.Longitude);
                }
            }
        }
        /// <summary>
        /// Plain coordinate pair in degrees used by the bearing and destination helpers.
        /// </summary>
        private class GeoPoint
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        /// <summary>
        /// Calculate destination point from given starting point, bearing, and distance
        /// </summary>
        /// <param name="firstLatitude"></param>
        /// <param name="firstLongitude"></param>
        /// <param name="secondLatitude"></param>
        /// <param name="secondLongitude"></param>
        /// <param name="distanceMeters"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        private async Task<(GeoPoint, GeoPoint)> CreateExtendedLineCalc(double firstLatitude, double firstLongitude, double secondLatitude, double secondLongitude, double distanceMeters, string direction)
        {
            var startPoint = new GeoPoint()
            {
                Latitude = firstLatitude,
                Longitude = firstLongitude
            };

            var endPoint = new GeoPoint()
            {
                Latitude = secondLatitude,
                Longitude = secondLongitude
            };

            // Initial bearing from start to end in degrees, between -180 and 180.
            double bearingDegrees = CalculateBearing(startPoint, endPoint);

            // Continues past the end by the requested distance along the same bearing.
            var destinationPointStart = CalculateDestinationPoint(endPoint, bearingDegrees, distanceMeters);

            // Reverse bearing for going past the start. Adding 180 and taking the remainder keeps
            // it in 0 to 360; for example -90 becomes 90 and 30 becomes 210.
            var destinationPointEnd = CalculateDestinationPoint(startPoint, (bearingDegrees + 180.0) % 360.0, distanceMeters);

            // "1" returns the end and the point beyond it, "-1" returns the start and the point
            // beyond it, and any other text returns the original end points.
            if (direction == "1")
            {
                return (endPoint, destinationPointStart);
            }
            else if (direction == "-1")
            {
                return ( startPoint, destinationPointEnd);
            }
            else
            {
                return (startPoint, endPoint);
            }
        }

        /// <summary>
        /// Calculate bearing from Point A to Point B
        /// </summary>
        /// <param name="pointA"></param>
        /// <param name="pointB"></param>
        /// <returns></returns>
        private double CalculateBearing(GeoPoint pointA, GeoPoint pointB)
        {
            double lat1 = DegreesToRadians(pointA.Latitude);
            double lat2 = DegreesToRadians(pointB.Latitude);
            double lon1 = DegreesToRadians(pointA.Longitude);
            double lon2 = DegreesToRadians(pointB.Longitude);

            // For example from (0, 0) to (0, 1): y = sin(1°)·cos 0 > 0 and x = cos 0·sin 0 − 0 =
            // 0, so Atan2 gives 90°, due east.
            double deltaLon = lon2 - lon1;

            double y = Math.Sin(deltaLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(deltaLon);

            // Atan2 returns a value between −π and π, so negative bearings stand for west of
            // north.
            double bearingRadians = Math.Atan2(y, x);

            // Convert bearing to degrees
            double bearingDegrees = RadiansToDegrees(bearingRadians);

            return bearingDegrees;
        }

        /// <summary>
        /// Calculate destination point from given starting point, bearing, and distance
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="bearingDegrees"></param>
        /// <param name="distanceMeters"></param>
        /// <returns></returns>
        private GeoPoint CalculateDestinationPoint(GeoPoint startPoint, double bearingDegrees, double distanceMeters)
        {
            double lat1 = DegreesToRadians(startPoint.Latitude);
            double lon1 = DegreesToRadians(startPoint.Longitude);
            double bearingRadians = DegreesToRadians(bearingDegrees);

            // Spherical model that uses the equatorial radius, so 100 m equals 100 / 6378137 ≈
            // 1.568e-5 radians of arc.
            double distanceRadians = distanceMeters / EarthRadiusMeters;

            // Destination latitude on a great circle from the start latitude, the angular distance
            // and the bearing.
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(distanceRadians) +
                                   Math.Cos(lat1) * Math.Sin(distanceRadians) * Math.Cos(bearingRadians));

            // The longitude offset uses the new latitude, so the latitude has to be computed
            // first.
            double lon2 = lon1 + Math.Atan2(Math.Sin(bearingRadians) * Math.Sin(distanceRadians) * Math.Cos(lat1),
                                            Math.Cos(distanceRadians) - Math.Sin(lat1) * Math.Sin(lat2));

            // Normalize longitude to -180 to +180
            lon2 = (lon2 + 3 * Math.PI) % (2 * Math.PI) - Math.PI;

            // For example lon2 = 3.2 rad gives (3.2 + 3π) mod 2π − π = −3.0832 rad, the same
            // meridian within the −π to π range.
            return new GeoPoint
            {
                Latitude = RadiansToDegrees(lat2),
                Longitude = RadiansToDegrees(lon2)
            };
        }


        /// <summary>
        /// Create extended line function for getting the extended point of a given line
        /// </summary>
        /// <param name="id"></param>
        /// <param name="slat"></param>
        /// <param name="slng"></param>
        /// <param name="elat"></param>
        /// <param name="elng"></param>
        /// <param name="isFreeLine"></param>
        /// <returns></returns>
        private async Task CreateExtendedLine(Guid id, double slat, double slng, double elat, double elng, bool isFreeLine)
        {
            // Only opens the new-line form with isNew false and this line's id. The drawing starts
            // when the form's insert button calls the three-parameter overload.
            ShowMessageModal("Δημιουργία Νέας Γραμμής", "", CreateNewLineFragment(false, id, isFreeLine), true, false);
        }


        /// <summary>
        /// Builds the six sign rows of a stand
        /// </summary>
        /// <param name="signs"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        private async Task<List<PayloadRow>> PayloadRowConstructor(List<Common.Models.Sign> signs, int condition)
        {
            // Six rows filled with empty strings. Row index Position − 1 holds a sign, and rows
            // with no sign stay empty.
            var payloadRows = new List<PayloadRow>
            {
                new PayloadRow { Id = string.Empty, Svg = string.Empty , Condition = string.Empty},
                new PayloadRow { Id = string.Empty, Svg = string.Empty , Condition = string.Empty},
                new PayloadRow { Id = string.Empty, Svg = string.Empty , Condition = string.Empty},
                new PayloadRow { Id = string.Empty, Svg = string.Empty , Condition = string.Empty},
                new PayloadRow { Id = string.Empty, Svg = string.Empty , Condition = string.Empty},
                new PayloadRow { Id = string.Empty, Svg = string.Empty , Condition = string.Empty}
            };
            foreach (var sign in signs)
            {
                // -1 shows all signs
                if (condition == -1)
                {
                    // Position must be between 1 and 6, otherwise the list indexer throws
                    // ArgumentOutOfRangeException. Id and Condition come from the first sign with
                    // the same position, and Svg comes from the local sign store by code.
                    payloadRows[sign.Position - 1] = new PayloadRow
                    {
                        Id = (signs.Where(p => p.Position == sign.Position).Select(p => p.Id).FirstOrDefault()).ToString(),
                        Svg = await sqlLiteService.GetSignByIdAsync(sign.SignCode),
                        Condition = (signs.Where(p => p.Position == sign.Position).Select(p => p.Condition).FirstOrDefault()).ToString()
                    };
                }
                else
                {
                    // With a filter, a sign whose condition differs keeps its id and condition but
                    // gets an empty Svg. For filter 1, a sign with condition 0 at position 3 fills
                    // row index 2 with its id, "0" and no image.
                    if (sign.Condition == condition)
                    {
                        payloadRows[sign.Position - 1] = new PayloadRow
                        {
                            Id = (signs.Where(p => p.Position == sign.Position).Select(p => p.Id).FirstOrDefault()).ToString(),
                            Svg = await sqlLiteService.GetSignByIdAsync(sign.SignCode),
                            Condition = (signs.Where(p => p.Position == sign.Position).Select(p => p.Condition).FirstOrDefault()).ToString()
                        };
                    }
                    else
                    {
                        payloadRows[sign.Position - 1] = new PayloadRow
                        {
                            Id = (signs.Where(p => p.Position == sign.Position).Select(p => p.Id).FirstOrDefault()).ToString(),
                            Svg = string.Empty,
                            Condition = (signs.Where(p => p.Position == sign.Position).Select(p => p.Condition).FirstOrDefault()).ToString()
                        };
                    }
                }
            }
            // Always six rows, whatever the number of signs.
            return payloadRows;
        }

        /// <summary>
        /// Create connection with the client side. Used in js for creating stands
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <param name="currentStand"></param>
        /// <param name="signConditions"></param>
        /// <param name="stickCondition"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task CreateStand(double lat, double lng, string[] currentStand, string[] signConditions, int stickCondition)
        {
            // Null ends placement mode (-1), so clicks on poles open their info again, and the
            // banner is hidden right away.
            CurrentMarkers = null;
            UserDirections = false;
            StateHasChanged();
            // The new pole becomes the saved view at zoom 19.
            keepUserData.SaveUserLocation(new GeolocationResult()
            {
                Latitude = lat,
                Longitude = lng,
                Zoom = 19
            });
            var newID = Guid.NewGuid();

            List<Common.Models.Sign> newSigns = new List<Common.Models.Sign>();
            // The script sends six slots, and slot index 0 becomes position 1. An empty code
            // leaves that position without a sign. Both arrays need at least six entries, and a
            // given condition must be numeric text for Convert.ToInt32.
            for (int counter = 0; counter < 6; counter++)
            {
                if (!string.IsNullOrEmpty(currentStand[counter]))
                {
                    newSigns.Add(new Common.Models.Sign
                    {
                        Id = Guid.NewGuid(),
                        PoleId = newID,
                        SignCode = currentStand[counter],
                        ModifiedAt = DateTime.UtcNow,
                        ModifiedBy = CurrentUserName,
                        Position = counter + 1,
                        Condition = Convert.ToInt32(signConditions[counter])
                    });
                }
            }

            // The pole takes the stored user area, which is also kept in CurrentUserArea.
            CurrentUserArea = await keepUserData.GetUserArea();
            var pole = new Pole()
            {
                Id = newID,
                Latitude = lat,
                Longitude = lng,
                AreaCodeId = CurrentUserArea,
                CreatedAt = DateTime.UtcNow,
                CreatedBy = CurrentUserName,
                Signs = newSigns,
                Condition = stickCondition
            };

            // The signs are sent inside the pole, each carrying the new pole id as PoleId.
            var response = await poleService.CreatePole(pole);
            if (response.IsSuccessful)
            {
                // The rows are built with the plate filter, defaulting to -1 (all).
                await PayloadRowConstructor(newSigns, PlatesCondition ?? -1);
                // Adds only this marker to the map instead of reloading every pole.
                await JS.InvokeVoidAsync("leafletMap.addPole", newID, stickCondition, lat, lng);
                ShowResponse("Ο στήλος δημιουργήθηκε με επιτυχία.");
            }
            else
            {
                ShowMessageModal("Πρόβλημα", "Παρουσιάστηκε πρόβλημα " + response.ErrorMessage, null);
            }
            this.StateHasChanged();
        }

        /// <summary>
        /// Creates all the stands in the map based on the given signs inside the stands.
        /// </summary>
        /// <returns></returns>
        private async Task GetAllPoles()
        {
            // Without internet the method leaves before the overlay or any request and shows a
            // short banner instead.
            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                ShowResponse("Δεν υπάρχει σύνδεση με το ιντερνετ. Αδυναμία συλλογής πινακίδων.");
                return;
            }
            ShowWaiting("Αναζήτηση όλων το στήλων");
            var userArea = await keepUserData.GetUserArea();
            var response = await poleService.GetAllPoles(userArea);
            HideWaiting();
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var poles = JsonSerializer.Deserialize<List<Pole>>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    // Poles with Condition -2 are dropped and not kept in Poles.
                    Poles = poles.FindAll(s => s.Condition != -2);

                    await JS.InvokeVoidAsync("leafletMap.clearAllMarkers");
                    foreach (var pole in Poles)
                    {
                        // Signs with Condition -2 are left out, and the plate filter defaults to
                        // -1, which shows every sign.
                        var signsArray = await PayloadRowConstructor(pole.Signs.FindAll(s => s.Condition != -2), PlatesCondition ?? -1);
                        // Each marker gets its id, condition, position and the six rows built
                        // above.
                        await JS.InvokeVoidAsync("leafletMap.addPoles", pole.Id, pole.Condition, pole.Latitude, pole.Longitude, signsArray);
                    }
                    // Runs once after all poles are added.
                    await JS.InvokeVoidAsync("leafletMap.scaleMarkers");
                }
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Αποτυχία συλλογής στήλων: {response.StatusCode} {response.Content}", null);
            }

        }

        
        /// <summary>
        /// Create connection with the client side. Used in js for deleting poles
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task DeletePole(Guid id)
        {
            // No reload follows a successful delete here, unlike RemovePole.
            var response = await poleService.DeletePole(id);
            if (response.IsSuccessful)
            {
                ShowResponse("Ο στήλος διαγράφηκε με επιτυχία.");
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.Content}", null);
            }
        }

        /// <summary>
        /// Create connection with the client side. Used in js for updating the marker location
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task SetNewMarkerLocation(Guid id, double lat, double lng)
        {
            // The moved pole becomes the saved view at zoom 19, and only the id, coordinates and
            // modification data are sent.
            keepUserData.SaveUserLocation(new GeolocationResult()
            {
                Latitude = lat,
                Longitude = lng,
                Zoom = 19
            });
            var pole = new Pole()
            {
                Id = id,
                Latitude = lat,
                Longitude = lng,
                ModifiedAt = DateTime.UtcNow,
                ModifiedBy = CurrentUserName
            };
            var response = await poleService.UpdatePole(pole);
            if (response.IsSuccessful)
            {
                ShowResponse("Ο στήλος ενημερώθηκε με επιτυχία.");
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.Content}", null);
            }
        }
        /// <summary>
        /// Create connection with the client side. Used in js for asking if user wants to remove the pole
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task RemovePole(Guid id)
        {
            // Same service call as DeletePole, but a successful delete reloads every pole.
            var result = await poleService.DeletePole(id);
            if (result.IsSuccessful)
            {
                ShowResponse("Ο στήλος με διαγράφηκε με επιτυχία.");
                await GetAllPoles();
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {result.StatusCode} {result.Content}", null);
            }
        }
        /// <summary>
        /// Create connection with the client side. Used in js for popping info on clicked pole<br/>
        /// Gets a date returns info including plates history
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [JSInvokable]
        public async Task GetPoleInformation(Guid id)
        {
            // No info dialog opens while CurrentMarkers is -1, where a click places the new pole.
            // Null, 0, -2 and other values go on to load the pole.
            if(CurrentMarkers == -1)
            {
                return;
            }
            // The pole's signs and audit data come from a fresh server request each time the
            // dialog opens.
            var response = await poleService.GetPoleById(id);
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var pole = JsonSerializer.Deserialize<Pole>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (pole is null)
                    {
                        ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε ο στήλος.", null);
                        return;
                    }

                    // Styles are fetched before the fragment is built because a RenderFragment
                    // runs synchronously and cannot await. The dictionary is keyed by sign code,
                    // so a code that appears twice is fetched each time and stored once.
                    var signStyles = new Dictionary<string, string>();
                    foreach (var sign in pole.Signs)
                    {
                        signStyles[sign.SignCode] = await StyleStringConvertor(sign.SignCode) ?? string.Empty;
                    }
                    InfoContent = __builder =>
                    {
                        __builder.OpenElement(265, "table");
                        __builder.AddAttribute(266, "class", "table text-start");
                        __builder.AddAttribute(267, CssScope);
                        __builder.OpenElement(268, "tr");
                        __builder.AddAttribute(269, CssScope);
                        __builder.OpenElement(270, "td");
                        __builder.AddAttribute(271, CssScope);
                        __builder.AddMarkupContent(272, "Δημιουργήθηκε από:<br b-sfc26kfown>");
                        __builder.OpenElement(273, "div");
                        __builder.AddAttribute(274, "class", "px-2 mt-2 bg-white text-black rounded-2 mx-1 text-center");
                        __builder.AddAttribute(275, CssScope);
                        __builder.AddContent(276, pole.CreatedBy);
                        __builder.AddMarkupContent(277, " στις ");
                        if (pole.CreatedAt != null)
                        {
                            __builder.AddContent(278, TimeZoneInfo.ConvertTimeFromUtc((DateTime)pole.CreatedAt, TimeZoneInfo.Local));
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(280, "td");
                        __builder.AddAttribute(281, CssScope);
                        __builder.AddMarkupContent(282, "Τροποποιήθηκε από:<br b-sfc26kfown>");
                        __builder.OpenElement(283, "div");
                        __builder.AddAttribute(284, "class", "px-2 mt-2 bg-white text-black rounded-2 mx-1 text-center");
                        __builder.AddAttribute(285, CssScope);
                        __builder.AddContent(286, pole.ModifiedBy);
                        __builder.AddMarkupContent(287, " στις  ");
                        if (pole.ModifiedAt != null)
                        {
                            __builder.AddContent(288, TimeZoneInfo.ConvertTimeFromUtc((DateTime)pole.ModifiedAt, TimeZoneInfo.Local));
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(290, "<label class=\"w-100 text-start mb-3\" b-sfc26kfown>Ιστορικό Αλλαγών</label>");
                        __builder.OpenElement(291, "div");
                        __builder.AddAttribute(292, "class", "d-inline-flex");
                        __builder.AddAttribute(293, CssScope);
                        foreach (var sign in pole.Signs)
                        {
                            // Signs with Condition -2 get no tile.
                            if (sign.Condition != -2)
                            {
                                __builder.OpenElement(294, "div");
                                __builder.AddAttribute(295, "class", "current_sign_Div_small mx-2");
                                // The tile shows the sign as a background image from its data URL.
                                // An empty style gives url(''), which shows nothing.
                                __builder.AddAttribute(296, "style", "background-image: url('" + signStyles[sign.SignCode] + "')");
                                // Each tile opens that sign's history. A foreach variable is
                                // captured per iteration in C#, so each tile keeps its own sign
                                // id.
                                __builder.AddAttribute(297, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowSignHistory(sign.Id)));
                                // Stops the click from reaching outer elements, so only this
                                // tile's handler runs.
                                __builder.AddEventStopPropagationAttribute(298, "onclick", true);
                                __builder.AddAttribute(299, CssScope);
                                __builder.CloseElement();
                            }
                        }
                        __builder.CloseElement();
                        __builder.OpenElement(301, "div");
                        __builder.AddAttribute(302, "class", "row");
                        __builder.AddAttribute(303, CssScope);
                        __builder.OpenElement(304, "div");
                        __builder.AddAttribute(305, "class", "col");
                        __builder.AddAttribute(306, CssScope);
                        __builder.OpenElement(307, "button");
                        __builder.AddAttribute(308, "class", "btn btn-secondary w-100 my-3");
                        __builder.AddAttribute(309, "title", "Επεξεργασία Στήλου");
                        // Saves the pole's position as the view and opens the stand page for this
                        // pole.
                        __builder.AddAttribute(310, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditPoleSigns(pole.Id, pole.Latitude, pole.Longitude)));
                        __builder.AddAttribute(311, CssScope);
                        __builder.AddMarkupContent(312, PenIcon);
                        __builder.CloseElement();
                        __builder.CloseElement();

                        // Delete and move are rendered only for users in the admin role.
                        __builder.OpenComponent<AuthorizeView>(314);
                        __builder.AddComponentParameter(315, "Roles", "admin");
                        __builder.AddComponentParameter(316, "Authorized", (RenderFragment<AuthenticationState>)(context => __builder2 =>
                        {
                            __builder2.OpenElement(317, "div");
                            __builder2.AddAttribute(318, "class", "col");
                            __builder2.AddAttribute(319, CssScope);
                            __builder2.OpenElement(320, "button");
                            __builder2.AddAttribute(321, "class", "btn btn-primary w-100 my-3");
                            __builder2.AddAttribute(322, "title", "Διαγραφή Στήλου");
                            __builder2.AddAttribute(323, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PoleDeletion(pole.Id)));
                            __builder2.AddAttribute(324, CssScope);
                            __builder2.AddMarkupContent(325, TrashIcon);
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            __builder2.OpenElement(327, "div");
                            __builder2.AddAttribute(328, "class", "col");
                            __builder2.AddAttribute(329, CssScope);
                            __builder2.OpenElement(330, "button");
                            __builder2.AddAttribute(331, "class", "btn btn-secondary w-100 my-3");
                            __builder2.AddAttribute(332, "title", "Μετακίνηση Στήλου");
                            __builder2.AddAttribute(333, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PoleMoving(pole.Id)));
                            __builder2.AddAttribute(334, CssScope);
                            __builder2.AddMarkupContent(335, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrows-move\" viewBox=\"0 0 16 16\" b-sfc26kfown><path fill-rule=\"evenodd\" d=\"M7.646.146a.5.5 0 0 1 .708 0l2 2a.5.5 0 0 1-.708.708L8.5 1.707V5.5a.5.5 0 0 1-1 0V1.707L6.354 2.854a.5.5 0 1 1-.708-.708zM8 10a.5.5 0 0 1 .5.5v3.793l1.146-1.147a.5.5 0 0 1 .708.708l-2 2a.5.5 0 0 1-.708 0l-2-2a.5.5 0 0 1 .708-.708L7.5 14.293V10.5A.5.5 0 0 1 8 10M.146 8.354a.5.5 0 0 1 0-.708l2-2a.5.5 0 1 1 .708.708L1.707 7.5H5.5a.5.5 0 0 1 0 1H1.707l1.147 1.146a.5.5 0 0 1-.708.708zM10 8a.5.5 0 0 1 .5-.5h3.793l-1.147-1.146a.5.5 0 0 1 .708-.708l2 2a.5.5 0 0 1 0 .708l-2 2a.5.5 0 0 1-.708-.708L14.293 8.5H10.5A.5.5 0 0 1 10 8\" b-sfc26kfown></path></svg>");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    };
                    ShowMessageModal("Πληροφορίες στήλου", "", InfoContent, true, true);
                }
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.Content}", null);
            }
        }
        /// <summary>
        /// Plate Deletion
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task PoleDeletion(Guid id)
        {
            // Only closes the box and hands the id to the script. The service call that deletes
            // the pole is in DeletePole or RemovePole.
            ShowMessageBox = false;
            await JS.InvokeVoidAsync("leafletMap.askForRemoving", id);
        }
        /// <summary>
        /// Poles Moving
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task PoleMoving(Guid id)
        {
            // Closes the box and makes the marker draggable; the new position reaches the server
            // through SetNewMarkerLocation.
            ShowMessageBox = false;
            await JS.InvokeVoidAsync("leafletMap.makeMarkerDragable", id);
        }

        /// <summary>
        /// Converts a sign code to a base64 svg data url to display inside of stand
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private async Task<string?> StyleStringConvertor(string code)
        {
            // Looks the SVG up by sign code in the local sign store.
            var svg = await sqlLiteService.GetSignByIdAsync(code);
            if (!string.IsNullOrEmpty(svg))
            {
                // UTF-8 bytes to base64 data URL; for example "<svg/>" becomes
                // data:image/svg+xml;base64,PHN2Zy8+.
                byte[] svgBytes = System.Text.Encoding.UTF8.GetBytes(svg);
                return "data:image/svg+xml;base64," + Convert.ToBase64String(svgBytes);
            }
            // A missing SVG gives an empty string, never null.
            return string.Empty;
        }
        /// <summary>
        /// Calls the stand edit page for editing the stand
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        private async Task EditPoleSigns(Guid id, double lat, double lng)
        {
            // The pole becomes the saved view at zoom 21, so returning to the map starts next to
            // it.
            keepUserData.SaveUserLocation(new GeolocationResult()
            {
                Latitude = lat,
                Longitude = lng,
                Zoom = 21
            });
            ShowMessageBox = false;
            // NavigateTo without forceLoad stays inside the running app.
            Nav.NavigateTo($"CurrentStand/{id}", false);
        }
        /// <summary>
        /// Line Edit box, used to display inputs for editing line
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lineColorToUpdate"></param>
        /// <param name="lineTypeToUpdate"></param>
        /// <param name="linePropertyToUpdate"></param>
        /// <param name="lineConditionToUpdate"></param>
        /// <returns></returns>
        private async Task EditLine(Guid id, string lineColorToUpdate, int lineTypeToUpdate, int linePropertyToUpdate, int lineConditionToUpdate, double lat, double lng)
        {
            // The line's end point becomes the saved view at zoom 21.
            keepUserData.SaveUserLocation(new GeolocationResult()
            {
                Latitude = lat,
                Longitude = lng,
                Zoom = 21
            });
            ShowMessageBox = false;
            // The fragment, its selects and its button all close over this method's parameters,
            // which act as the form's state.
            InfoContent = __builder =>
            {
                __builder.OpenElement(336, "div");
                __builder.AddAttribute(337, "class", "text-center py-3 my4 py-md-0 overflow-hidden");
                __builder.AddAttribute(338, CssScope);
                __builder.OpenElement(339, "div");
                __builder.AddAttribute(340, "class", "flex-column");
                __builder.AddAttribute(341, CssScope);
                // The select setters write into the method's own parameters, which the button
                // shares through the closure. Changing a select updates them, and the click sends
                // their latest values.
                AddSelectField(__builder, 342, "Τύπος:", lineTypeToUpdate, value => lineTypeToUpdate = value, () => lineTypeToUpdate, LineTypeOptions);
                AddSelectField(__builder, 356, "Χρώμα:", lineColorToUpdate, value => lineColorToUpdate = value, () => lineColorToUpdate, LineColorOptions);
                AddSelectField(__builder, 377, "Ιδιότητα:", linePropertyToUpdate, value => linePropertyToUpdate = value, () => linePropertyToUpdate, LinePropertyOptions);
                AddSelectField(__builder, 392, "Κατάσταση:", lineConditionToUpdate, value => lineConditionToUpdate = value, () => lineConditionToUpdate, LineConditionOptions);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(406, "div");
                __builder.AddAttribute(407, "class", "row mt-4 d-flex justify-content-around");
                __builder.AddAttribute(408, CssScope);
                __builder.OpenElement(409, "div");
                __builder.AddAttribute(410, "class", "col-3 mx-4  my-4");
                __builder.AddAttribute(411, CssScope);
                __builder.OpenElement(412, "button");
                __builder.AddAttribute(413, "class", "btn btn-primary");
                // The values are read at click time, so they reflect every select change made
                // since the box opened.
                __builder.AddAttribute(414, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateLineProperties(id, lineColorToUpdate, lineTypeToUpdate, linePropertyToUpdate, lineConditionToUpdate)));
                __builder.AddAttribute(415, CssScope);
                __builder.AddMarkupContent(416, "Επεξεργασία");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            };
            ShowMessageModal("Επεξεργασία Γραμμής", "", InfoContent, true, false);
        }
        /// <summary>
        /// Update line
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lineColorToUpdate"></param>
        /// <param name="lineTypeToUpdate"></param>
        /// <param name="linePropertyToUpdate"></param>
        /// <param name="lineConditionToUpdate"></param>
        /// <returns></returns>
        private async Task UpdateLineProperties(Guid id, string lineColorToUpdate, int lineTypeToUpdate, int linePropertyToUpdate, int lineConditionToUpdate)
        {
            ShowMessageBox = false;
            // Guid.Empty is skipped silently; only the box is closed.
            if (!id.Equals(Guid.Empty))
            {
                // Only type, colour, property, condition and the editor's name are sent.
                var editedLine = new Line()
                {
                    Id = id,
                    LineType = lineTypeToUpdate,
                    LineColor = lineColorToUpdate,
                    LineProperty = linePropertyToUpdate,
                    Condition = lineConditionToUpdate,
                    ModifiedBy = CurrentUserName
                };
                var response = await lineService.UpdateLine(editedLine);
                if (response.IsSuccessful)
                {
                    ShowMessageModal("Επιτυχία", "Η γραμμή ενημερώθηκε επιτυχώς", null);
                    // A success box is shown first, and then all lines are reloaded so the new
                    // style is drawn.
                    await GetAllLines();
                }
                else
                {
                    ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null);
                }
            }
        }

        /// <summary>
        /// Shows the change history of the selected sign
        /// </summary>
        /// <param name="signId"></param>
        /// <returns></returns>
        private async Task ShowSignHistory(Guid signId)
        {
            // Fetches the change entries for one sign.
            var response = await poleService.GetSignsHistory(signId);
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    // Sign history arrives in the same LinesHistory shape, so AddHistoryGrid draws
                    // it without changes.
                    var signHistory = JsonSerializer.Deserialize<List<LinesHistory>>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (signHistory is null || signHistory.Count == 0)
                    {
                        ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε ιστορικό για την πινακίδα.", null);
                        return;
                    }
                    ShowMessageBox = false;
                    InfoContent = __builder =>
                    {
                        __builder.OpenElement(417, "div");
                        __builder.AddAttribute(418, "class", "px-1 ");
                        __builder.AddAttribute(419, CssScope);
                        // Sign labels for codes 0, 1 and 2 differ from the line labels for the
                        // same codes, while the cell colours stay the same.
                        AddHistoryGrid(__builder, 420, signHistory, context => context.Condition == 0 ? "Καλή" : context.Condition == 1 ? "Φθαρμένη" : context.Condition == 2 ? "Αποκαταστάθηκε" : "Αγνωστη");
                        __builder.CloseElement();
                    };
                    // Unlike line history, this box keeps the OK button and has no back button to
                    // the pole dialog.
                    ShowMessageModal("Ιστορικό Πινακίδας", "", InfoContent, true, true);
                }
                else
                {
                    ShowMessageModal("Πρόβλημα", "Δεν βρέθηκε ιστορικό για την πινακίδα.", null);
                }
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.Content}", null);
            }
        }
    }
}
