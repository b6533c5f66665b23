/*
 * Renders a routed Blazor page, built by hand in BuildRenderTree, for creating a map line, editing
 * a stored line's type, colour and property, or lengthening a stored line at either end. The IsNew
 * route value picks the form: "0" is a new line, "1" edits properties, "2" shows the length form.
 * After the first render, an Id that is neither empty nor "0" loads the line through ILineService,
 * copies its fields into the state the selects bind to, and measures its length with the Vincenty
 * formula. Button handlers navigate to the map and then pass ids, properties and points to
 * leafletMap JavaScript functions, computing new endpoints with spherical bearing and destination
 * formulas. Results and failures are reported through a MessageBox child component.
 */
using Common.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ParkingGIS.Services;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text.Json;

namespace ParkingGIS.Components.Shared
{
    /// <summary>
    /// The bare route leaves Id and IsNew at their defaults, giving the new-line form; the second
    /// route fills Id (Blazor matches route parameter names case-insensitively) and IsNew.
    /// </summary>
    [Route("/CurrentLine")]
    [Route("/CurrentLine/{id}/{IsNew}")]
    public class CurrentLine : ComponentBase
    {
        /// <summary>
        /// Read once in OnInitializedAsync to get the user name that UpdateLineProperties stamps as
        /// ModifiedBy.
        /// </summary>
        [Inject] private ApiAuthenticationStateProvider AuthProvider { get; set; } = default!;
        [Inject] private ILineService lineService { get; set; } = default!;
        [Inject] private NavigationManager navM { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Expected to be a GUID string, because UpdateLineProperties and GetTheCurrentLine pass it
        /// to Guid.Parse, which throws on any other text; empty or "0" means no stored line is
        /// loaded.
        /// </summary>
        [Parameter]
        public string Id { get; set; } = string.Empty;
        /// <summary>
        /// Not bound by either route, so it keeps "0" unless a parent supplies it; "1" extends past
        /// the end, "-1" before the start, and any other value leaves the points unchanged in
        /// CreateExtendedLineCalc.
        /// </summary>
        [Parameter]
        public string Direction { get; set; } = "0";
        /// <summary>
        /// String form selector: "0" and "1" render the properties form, "2" the length form, and
        /// any other value renders only the empty containers.
        /// </summary>
        [Parameter]
        public string IsNew { get; set; } = "0";
        /// <summary>
        /// Hex colour bound to the colour select; the default equals the first option's value, so
        /// the select starts on a listed entry.
        /// </summary>
        private string LineColor { get; set; } = "#ff0000";
        /// <summary>
        /// Metres by which the length form extends the line; after loading it holds the stored
        /// line's own length in whole metres, so an extension first uses that length unless the
        /// user edits it.
        /// </summary>
        private double LineLength { get; set; } = 1;

        /// <summary>
        /// Title and body handed to MessageBox; both are set only through ShowMessageModal.
        /// </summary>
        private string MessageTitle { get; set; } = string.Empty;
        private string ErrorMessage { get; set; } = string.Empty;
        private GeoPoint FirstLinePoint { get; set; } = new GeoPoint();
        private GeoPoint SecondLinePoint { get; set; } = new GeoPoint();
        private GeoPoint CurrentLineFirstPoint { get; set; } = new GeoPoint();
        private GeoPoint CurrentLineSecondPoint { get; set; } = new GeoPoint();
        /// <summary>
        /// Stays empty when the authentication state has neither an identity name nor the name
        /// claim.
        /// </summary>
        private string CurrentUserName { get; set; } = string.Empty;
        /// <summary>
        /// Replaced by LoadEditLine; when fetching fails it holds an empty Line whose coordinates
        /// are all zero.
        /// </summary>
        private Common.Models.Line LineToEdit { get; set; } = new Common.Models.Line();


        /// <summary>
        /// Coordinates in decimal degrees; every calculation converts them to radians first.
        /// </summary>
        private class GeoPoint
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }
        /// <summary>
        /// WGS-84 equatorial radius, used both as the sphere radius in the destination formulas and
        /// as the semi-major axis in VincentyDistance.
        /// </summary>
        private const double EarthRadiusMeters = 6378137.0;
        /// <summary>
        /// WGS-84 polar radius and flattening, used only by VincentyDistance.
        /// </summary>
        private const double PolarRadius = 6356752.314245;
        private const double Flattening = 1 / 298.257223563;
        /// <summary>
        /// Numeric codes bound to InputSelect&lt;int&gt;, which parses the chosen option's value
        /// string, so the option values for these fields must stay numeric.
        /// </summary>
        private int LineType {  get; set; }
        private int LineProperty { get; set; }
        private int LineCondition { get; set; }
        /// <summary>
        /// Passed to MessageBox as its InfoContent; every ShowMessageModal call in this class
        /// passes null.
        /// </summary>
        private RenderFragment InfoContent { get; set; } = null!;
        private bool Edit { get; set; }
        /// <summary>
        /// Set by ShowMessageModal and cleared by the HideMessageBox callback the MessageBox
        /// receives.
        /// </summary>
        bool ShowMessageBox { get; set; } = false;

        /// <summary>
        /// Added as an attribute to every rendered element so that rules produced by Blazor CSS
        /// isolation for this component match them.
        /// </summary>
        private const string ScopeId = "b-cnp9xh3mhh";

        /// <summary>
        /// Inserted as raw markup by RenderButton; the embedded scope attribute lets the isolated
        /// styles reach the icon elements too.
        /// </summary>
        private const string ArrowLeftIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-left\" viewBox=\"0 0 16 16\" b-cnp9xh3mhh><path fill-rule=\"evenodd\" d=\"M15 8a.5.5 0 0 0-.5-.5H2.707l3.147-3.146a.5.5 0 1 0-.708-.708l-4 4a.5.5 0 0 0 0 .708l4 4a.5.5 0 0 0 .708-.708L2.707 8.5H14.5A.5.5 0 0 0 15 8\" b-cnp9xh3mhh></path></svg>";

        private const string ArrowRightIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-arrow-right\" viewBox=\"0 0 16 16\" b-cnp9xh3mhh><path fill-rule=\"evenodd\" d=\"M1 8a.5.5 0 0 1 .5-.5h11.793l-3.147-3.146a.5.5 0 0 1 .708-.708l4 4a.5.5 0 0 1 0 .708l-4 4a.5.5 0 0 1-.708-.708L13.293 8.5H1.5A.5.5 0 0 1 1 8\" b-cnp9xh3mhh></path></svg>";

        /// <summary>
        /// Builds two wrapper divs, fills them with the form IsNew selects, and renders the
        /// MessageBox as a sibling after them only while ShowMessageBox is true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-4 mt-md-0 p-md-4");
            builder.AddAttribute(2, ScopeId);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col px-0 text-center text-md-center m-3 mt-md-0");
            builder.AddAttribute(5, ScopeId);
            // By this point OnParametersSet has turned a null IsNew into "0", so the bare route
            // reaches the properties form.
            if (IsNew == "0" || IsNew == "1")
            {
                RenderPropertiesForm(builder);
            }
            else if (IsNew == "2")
            {
                RenderLengthForm(builder);
            }
            builder.CloseElement();
            builder.CloseElement();

            if (ShowMessageBox)
            {
                builder.OpenComponent<MessageBox>(6);
                builder.AddComponentParameter(7, "InfoContent", InfoContent);
                builder.AddComponentParameter(8, "Edit", Edit);
                builder.AddComponentParameter(9, "Title", MessageTitle);
                builder.AddComponentParameter(10, "Message", ErrorMessage);
                // Creating the callback with this as receiver makes Blazor re-render the component
                // after the flag is cleared, which removes the box.
                builder.AddComponentParameter(11, "HideMessageBox", EventCallback.Factory.Create(this, () => ShowMessageBox = false));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Lays out a title, two rows of selects and a button row; the title text depends on
        /// whether IsNew is "1", and the primary button is added only for IsNew "0" or "1".
        /// </summary>
        private void RenderPropertiesForm(RenderTreeBuilder builder)
        {
            RenderTitle(builder, IsNew == "1" ? "Επεξεργασία Γραμμής" : "Εισαγωγή νέας γραμμής", "text-white fs-4");

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "text-center py-3 my4 py-md-0 overflow-hidden");
            builder.AddAttribute(102, ScopeId);

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "row mb-4");
            builder.AddAttribute(105, ScopeId);
            // LineType, LineProperty and LineCondition travel together to the map script and the
            // service; LineCondition has no select here, so it keeps either zero or the value
            // loaded from the stored line.
            RenderSelect(builder, "Τύπος:", LineType, value => LineType = value, () => LineType,
                Options(("0", "Συνεχώμενη"), ("1", "Διακεκωμένη"), ("2", "Με Τελείες")));
            RenderSelect(builder, "Χρώμα:", LineColor, value => LineColor = value, () => LineColor,
                Options(("#ff0000", "Κόκκινο"), ("#ffff00", "Κίτρινο"), ("#009933", "Πράσινο"), ("#0000ff", "Μπλε"),
                        ("#ff00ff", "Ροζ"), ("#996633", "Καφέ"), ("#a6a6a6", "Γκρι"), ("#ff9900", "Πορτοκαλί"),
                        ("#6600cc", "Μωβ"), ("#0099cc", "Γαλάζιο")));
            builder.CloseElement();

            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "row");
            builder.AddAttribute(108, ScopeId);
            // An empty column ahead of the property select, so that select takes half of the row
            // rather than all of it.
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "col text-start");
            builder.AddAttribute(111, ScopeId);
            builder.CloseElement();
            RenderSelect(builder, "Ιδιότητα:", LineProperty, value => LineProperty = value, () => LineProperty,
                Options(("0", "Δημόσια"), ("1", "Με χρέωση"), ("2", "Ανάπηρος"), ("3", "Επι πληρωμή")));
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "row mt-4 d-flex justify-content-around");
            builder.AddAttribute(114, ScopeId);

            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "col-3 mx-4  my-4");
            builder.AddAttribute(117, ScopeId);
            // IsNew "0" wires the primary button to CreateExtendedLine, and "1" wires it to
            // UpdateLineProperties.
            if (IsNew == "0")
            {
                RenderButton(builder, "btn btn-primary", CreateExtendedLine, "Εισαγωγή");
            }
            else if (IsNew == "1")
            {
                RenderButton(builder, "btn btn-primary", UpdateLineProperties, "Επεξεργασία");
            }
            builder.CloseElement();

            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "col-3 mx-4 my-4");
            builder.AddAttribute(120, ScopeId);
            RenderButton(builder, "btn btn-secondary", Cancel, "Ακύρωση");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The left arrow calls GrowBack and the right arrow GrowFront; both use the LineLength
        /// typed into the number field between them.
        /// </summary>
        private void RenderLengthForm(RenderTreeBuilder builder)
        {
            RenderTitle(builder, "Επεξεργασία Μήκους Γραμμής", "text-white mb-4 fs-4");

            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "row");
            builder.AddAttribute(202, ScopeId);

            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "col-2");
            builder.AddAttribute(205, ScopeId);
            RenderButton(builder, "btn px-4 btn-primary", GrowBack, ArrowLeftIcon);
            builder.CloseElement();

            builder.OpenElement(206, "div");
            builder.AddAttribute(207, "class", "col-8");
            builder.AddAttribute(208, ScopeId);
            // InputNumber writes parsed numbers back through ValueChanged, so LineLength is
            // updated only when the typed text parses as a double.
            builder.OpenComponent<InputNumber<double>>(209);
            builder.AddAttribute(210, "class", "form-control fs-5 form-control-sm");
            builder.AddComponentParameter(211, "Value", LineLength);
            builder.AddComponentParameter(212, "ValueChanged", EventCallback.Factory.Create<double>(this, value => LineLength = value));
            // InputBase components require ValueExpression to identify the bound field; without it
            // the component throws when rendered.
            builder.AddComponentParameter(213, "ValueExpression", (Expression<Func<double>>)(() => LineLength));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(214, "div");
            builder.AddAttribute(215, "class", "col-2");
            builder.AddAttribute(216, ScopeId);
            RenderButton(builder, "btn px-4 btn-primary", GrowFront, ArrowRightIcon);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "d-flex justify-content-center  my-4");
            builder.AddAttribute(219, ScopeId);
            RenderButton(builder, "btn btn-primary", Cancel, "Ακύρωση");
            builder.CloseElement();
        }

        /// <summary>
        /// Static because it uses no instance state; it wraps the title in a centred div and a span
        /// whose class the caller chooses.
        /// </summary>
        private static void RenderTitle(RenderTreeBuilder builder, string title, string spanClass)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "my-4 d-flex justify-content-center");
            builder.AddAttribute(2, ScopeId);
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", spanClass);
            builder.AddAttribute(5, ScopeId);
            builder.AddContent(6, title);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps a label and an InputSelect in one column; setValue becomes an EventCallback on
        /// this component, so each selection writes the field and triggers a re-render that shows
        /// the new value.
        /// </summary>
        private void RenderSelect<TValue>(RenderTreeBuilder builder, string label, TValue value, Action<TValue> setValue,
                                          Expression<Func<TValue>> valueExpression, RenderFragment options)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col text-start");
            builder.AddAttribute(2, ScopeId);
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "mb-2");
            builder.AddAttribute(5, ScopeId);
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.OpenComponent<InputSelect<TValue>>(7);
            builder.AddAttribute(8, "class", "form-select form-select-sm");
            builder.AddComponentParameter(9, "Value", value);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddComponentParameter(11, "ValueExpression", valueExpression);
            builder.AddComponentParameter(12, "ChildContent", options);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Returns a fragment that writes one option element per tuple; each Value string must
        /// parse into the TValue of the InputSelect that renders it.
        /// </summary>
        private static RenderFragment Options(params (string Value, string Text)[] options) => builder =>
        {
            foreach (var option in options)
            {
                builder.OpenElement(0, "option");
                builder.AddAttribute(1, "value", option.Value);
                builder.AddAttribute(2, ScopeId);
                builder.AddContent(3, option.Text);
                builder.CloseElement();
            }
        };

        /// <summary>
        /// Content is added as markup, not text, so callers can pass either a plain label or the
        /// SVG icon strings; the click handler runs as an EventCallback and re-renders the
        /// component when its task finishes.
        /// </summary>
        private void RenderButton(RenderTreeBuilder builder, string cssClass, Func<Task> onClick, string content)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(3, ScopeId);
            builder.AddMarkupContent(4, content);
            builder.CloseElement();
        }

        /// <summary>
        /// On /CurrentLine the router sets IsNew, a value of the other route, to null: that is the
        /// new-line form.
        /// </summary>
        protected override void OnParametersSet() => IsNew ??= "0";

        /// <summary>
        /// Takes the identity name first, then the name claim, then an empty string.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var state = await AuthProvider.GetAuthenticationStateAsync();
            var user = state.User;
            CurrentUserName = user.Identity?.Name ??
                              user.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value
                              ?? string.Empty;
        }

        /// <summary>
        /// Loading only on the first render means the first paint shows the defaults; LoadEditLine
        /// then calls StateHasChanged so the loaded values are shown.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (!string.IsNullOrEmpty(Id) && Id != "0")
                {
                    await LoadEditLine();
                }
            }
            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// Client-side navigation to the map route with no forced reload and no history
        /// replacement.
        /// </summary>
        private async Task Cancel()
        {
            navM?.NavigateTo($"map/1/-1/-1", false, false);
        }
         /// <summary>
         /// Copies the stored line's properties into the bound fields and sets LineLength to its
         /// ellipsoidal length; when fetching fails, the empty Line returned has zero start and end
         /// points, and VincentyDistance returns 0 for them.
         /// </summary>
         private async Task LoadEditLine()
        {
            LineToEdit = await GetTheCurrentLine();
            if (LineToEdit != null)
            {
                LineType = LineToEdit.LineType;
                LineColor = LineToEdit.LineColor;
                LineProperty = LineToEdit.LineProperty;
                LineCondition = LineToEdit.Condition;
                LineLength = VincentyDistance(LineToEdit.StartLatitude, LineToEdit.StartLongitude, LineToEdit.EndLatitude, LineToEdit.EndLongitude);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Sends only the Id, the three property codes, the colour, LineCondition and ModifiedBy;
        /// nothing is sent when Id is empty.
        /// </summary>
        private async Task UpdateLineProperties()
        {
            if (!string.IsNullOrEmpty(Id))
            {
                Common.Models.Line UpdatedLine = new Common.Models.Line
                {
                    Id = Guid.Parse(Id),
                    LineType = LineType,
                    LineColor = LineColor,
                    LineProperty = LineProperty,
                    Condition = LineCondition,
                    ModifiedBy = CurrentUserName,
                };
                var response = await lineService.UpdateLine(UpdatedLine);
                if (response.IsSuccessful)
                {
                    // Success shows a message and then navigates to the map; failure stays on this
                    // page and shows the HTTP status code and description.
                    ShowMessageModal("Επιτυχία", "Η γραμμή ενημερώθηκε επιτυχώς", null!, false);
                    navM?.NavigateTo("map/1/-1/-1", false, false);
                }
                else
                {
                    ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null!, false);
                }
            }
        }

        /// <summary>
        /// Navigates to the map, then computes the extended endpoints of the loaded line for the
        /// current Direction and LineLength.
        /// </summary>
        private async Task EditLine()
        {
            navM?.NavigateTo($"map/1/-1/-1", false, false);
            var result = await CreateExtendedLineCalc(LineToEdit.StartLatitude, LineToEdit.StartLongitude, LineToEdit.EndLatitude, LineToEdit.EndLongitude, LineLength, Direction);
        }

        /// <summary>
        /// Navigates to the map first, then acts on the IsNew and Direction combination with a
        /// freshly generated id; any other combination performs only the navigation.
        /// </summary>
        private async Task CreateExtendedLine()
        {
            navM?.NavigateTo($"map/1/-1/-1", false, false);
            var newID = Guid.NewGuid();
            if (IsNew == "0" && Direction == "0")
            {
                // New line with no direction: hands the id and the chosen properties to the map
                // script.
                await JS.InvokeVoidAsync("leafletMap.setCreateLineToTrue", newID, LineType, LineColor, LineCondition, LineProperty);
            }
            else if(IsNew == "1" && Direction != "0")
            {
                // Editing with a direction: computes the extended segment of the loaded line,
                // sends the properties, then sends the two endpoints one at a time, first point
                // before second.
                var result = await CreateExtendedLineCalc(LineToEdit.StartLatitude, LineToEdit.StartLongitude, LineToEdit.EndLatitude, LineToEdit.EndLongitude, LineLength, Direction);
                await JS.InvokeVoidAsync("leafletMap.createExtendedLine", newID, LineType, LineColor, LineCondition, LineProperty);
                await JS.InvokeVoidAsync("leafletMap.createLine", result.first.Latitude, result.first.Longitude);
                await JS.InvokeVoidAsync("leafletMap.createLine", result.second.Latitude, result.second.Longitude);
            }
        }
        /// <summary>
        /// Initial great-circle bearing from A to B; Atan2 yields -180..180 degrees, and adding 360
        /// modulo 360 maps it to 0..360, so -90 becomes 270. Example: A (0,0), B (0,1) gives x = 0
        /// and y &gt; 0, so the bearing is 90 (due east).
        /// </summary>
        private double CalculateBearing(GeoPoint pointA, GeoPoint pointB)
        {

            double lat1Rad = DegreesToRadians(pointA.Latitude);
            double lat2Rad = DegreesToRadians(pointB.Latitude);
            double deltaLng = DegreesToRadians(pointB.Longitude) - DegreesToRadians(pointA.Longitude);

            double y = Math.Sin(deltaLng) * Math.Cos(lat2Rad);
            double x = Math.Cos(lat1Rad) * Math.Sin(lat2Rad) -
                       Math.Sin(lat1Rad) * Math.Cos(lat2Rad) * Math.Cos(deltaLng);

            double bearingRad = Math.Atan2(y, x);

            double bearingDeg = RadiansToDegrees(bearingRad);
            return (bearingDeg + 360) % 360;
        }
        /// <summary>
        /// Spherical destination formula on a sphere of radius EarthRadiusMeters. Example: 100 m is
        /// an angular distance of 100 / 6378137, about 1.568e-5 rad, roughly 0.0009 degrees of arc.
        /// </summary>
        private GeoPoint CalculateDestinationPoint(GeoPoint startPoint, double bearingDegrees, double distanceMeters)
        {
            double lat = DegreesToRadians(startPoint.Latitude);
            double lng = DegreesToRadians(startPoint.Longitude);
            double bearing = DegreesToRadians(bearingDegrees);
            double angularDistance = distanceMeters / EarthRadiusMeters;

            double endLat = Math.Asin(Math.Sin(lat) * Math.Cos(angularDistance) +
                                       Math.Cos(lat) * Math.Sin(angularDistance) * Math.Cos(bearing));
            double endLng = lng + Math.Atan2(Math.Sin(bearing) * Math.Sin(angularDistance) * Math.Cos(lat),
                                               Math.Cos(angularDistance) - Math.Sin(lat) * Math.Sin(endLat));
            // Wraps the longitude into -π..π; for example, 3.2 rad becomes (3.2 + 3π) % 2π - π,
            // about -3.083, which equals 3.2 - 2π.
            endLng = (endLng + 3 * Math.PI) % (2 * Math.PI) - Math.PI;

            return new GeoPoint
            {
                Latitude = RadiansToDegrees(endLat),
                Longitude = RadiansToDegrees(endLng)
            };
        }
        /// <summary>
        /// Vincenty inverse formula on the WGS-84 ellipsoid: it iterates the longitude on the
        /// auxiliary sphere until two passes differ by at most 1e-12 rad or 100 passes have run,
        /// then applies the series terms and returns the distance rounded to whole metres.
        /// </summary>
        private double VincentyDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double phi1 = DegreesToRadians(lat1);
            double lambda1 = DegreesToRadians(lon1);
            double phi2 = DegreesToRadians(lat2);
            double lambda2 = DegreesToRadians(lon2);

            double a = EarthRadiusMeters;
            double b = PolarRadius;
            double f = Flattening;

            double L = lambda2 - lambda1;

            // Reduced latitudes on the auxiliary sphere, derived from the flattening.
            double U1 = Math.Atan((1 - f) * Math.Tan(phi1));
            double U2 = Math.Atan((1 - f) * Math.Tan(phi2));

            double sinU1 = Math.Sin(U1), cosU1 = Math.Cos(U1);
            double sinU2 = Math.Sin(U2), cosU2 = Math.Cos(U2);

            double lambda = L;
            double prevLambda;

            double sinSigma, cosSigma, sigma, cos2SigmaM;
            double sinAlpha, cosSqAlpha, C;
            int iterLimit = 100;
            do
            {
                double sinLambda = Math.Sin(lambda);
                double cosLambda = Math.Cos(lambda);
                sinSigma = Math.Sqrt((cosU2 * sinLambda) * (cosU2 * sinLambda) +
                                     (cosU1 * sinU2 - sinU1 * cosU2 * cosLambda) * (cosU1 * sinU2 - sinU1 * cosU2 * cosLambda));
                // Zero means the two points coincide; returning early also avoids the division by
                // sinSigma a few lines below.
                if (sinSigma == 0)
                    return 0;

                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1 - sinAlpha * sinAlpha;
                cos2SigmaM = cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha;
                C = f / 16 * cosSqAlpha * (4 + f * (4 - 3 * cosSqAlpha));
                prevLambda = lambda;
                lambda = L + (1 - C) * f * sinAlpha * (sigma + C * sinSigma * (cos2SigmaM + C * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                iterLimit--;
            } while (Math.Abs(lambda - prevLambda) > 1e-12 && iterLimit > 0);
            // Throws a plain Exception when the counter has run out, which propagates to whichever
            // caller requested the length.
            if (iterLimit == 0)
                throw new Exception("Vincenty formula failed to converge");

            // The A and B series coefficients depend on uSq, which is derived from the converged
            // cosSqAlpha and the two radii.
            double uSq = cosSqAlpha * (a * a - b * b) / (b * b);
            double A = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double B = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));

            double deltaSigma = B * sinSigma * (cos2SigmaM + B / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM) -
                                                                       B / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) *
                                                                       (-3 + 4 * cos2SigmaM * cos2SigmaM)));

            double s = b * A * (sigma - deltaSigma);

            // Math.Round without a mode rounds halves to the even neighbour, so 12.5 gives 12 and
            // 13.5 gives 14.
            return Math.Round(s, 0);

        }
        /// <summary>
        /// Same bearing formula as CalculateBearing, but it takes raw degrees and returns an
        /// already completed Task.
        /// </summary>
        private Task<double> calculatebearing(double lata, double lnga, double latb, double lngb)
        {

            double lat1 = DegreesToRadians(lata);
            double lat2 = DegreesToRadians(latb);
            double lng = DegreesToRadians(lngb - lnga);
            double y = Math.Sin(lng) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lng);

            double bear = Math.Atan2(y, x);

            double bearDeg = RadiansToDegrees(bear);
            double finalBear = (bearDeg + 360) % 360;
            return Task.FromResult(finalBear);
        }


        /// <summary>
        /// Same destination formula as CalculateDestinationPoint but without the longitude wrap, so
        /// results near the antimeridian can fall outside -180..180.
        /// </summary>
        private Task<(double lat, double lng)> CalculateDestination(double lat, double lng, double bearing, double meters)
        {
            double latRad = DegreesToRadians(lat);
            double lngRad = DegreesToRadians(lng);
            double brngRad = DegreesToRadians(bearing);
            double d = meters / EarthRadiusMeters;

            double newLat = Math.Asin(Math.Sin(latRad) * Math.Cos(d) +
                                       Math.Cos(latRad) * Math.Sin(d) * Math.Cos(brngRad));
            double newLng = lngRad + Math.Atan2(Math.Sin(brngRad) * Math.Sin(d) * Math.Cos(latRad),
                                                 Math.Cos(d) - Math.Sin(latRad) * Math.Sin(newLat));
            return Task.FromResult((RadiansToDegrees(newLat), RadiansToDegrees(newLng)));
        }
        //------------ASSISTING METHODS---------
        private double DegreesToRadians(double degrees) => degrees * Math.PI / 180;
        private double RadiansToDegrees(double radians) => radians * 180 / Math.PI;

        /// <summary>
        /// Computes the bearing from the first point to the second, a point distanceMeters past the
        /// second point, and a point distanceMeters before the first point; direction then chooses
        /// the segment returned. Example: (0,0) to (0,0.001) has bearing 90, and with "1" and 100 m
        /// it returns roughly (0,0.001) and (0,0.0019).
        /// </summary>
        private async Task<(GeoPoint first, GeoPoint second)> CreateExtendedLineCalc(double firstLatitude, double firstLongitude,
                                                                                            double secondLatitude, double secondLongitude,
                                                                                            double distanceMeters, string direction)
        {
            GeoPoint point1 = new GeoPoint { Latitude = firstLatitude, Longitude = firstLongitude };
            GeoPoint point2 = new GeoPoint { Latitude = secondLatitude, Longitude = secondLongitude };
            double bearing = CalculateBearing(point1, point2);
            GeoPoint newPoint = CalculateDestinationPoint(point2, bearing, distanceMeters);
            // Reverse bearing, so the new point lies behind the first point; 270 becomes 90 and 10
            // becomes 190.
            GeoPoint newPoint2 = CalculateDestinationPoint(point1, (bearing + 180) % 360, distanceMeters);
            if (direction == "1")
            {
                return (point2, newPoint);
            }
            else if (direction == "-1")
            {
                return (newPoint2, point1);
            }
            return (point1, point2);
        }
        /// <summary>
        /// Calls StateHasChanged because it is also reached from code outside UI event handlers,
        /// such as the after-render load, where no re-render would otherwise follow.
        /// </summary>
        private void ShowMessageModal(string title, string message, RenderFragment info, bool edit)
        {
            Edit = edit;
            InfoContent = info;
            MessageTitle = title;
            ErrorMessage = message;
            ShowMessageBox = true;
            StateHasChanged();
        }

        /// <summary>
        /// Guid.Parse throws on a non-GUID Id; every other failure returns an empty Line rather
        /// than null. Empty content shows a not-found message, a failed response shows its status,
        /// and content that deserializes to null returns an empty Line with no message.
        /// </summary>
        private async Task<Common.Models.Line> GetTheCurrentLine()
        {
            var response = await lineService.GetLineById(Guid.Parse(Id));
            if (response.IsSuccessful)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var foundLine = JsonSerializer.Deserialize<Common.Models.Line>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (foundLine != null)
                    {
                        return foundLine;
                    }
                    else
                    {
                        return new Common.Models.Line();
                    }
                }
                else
                {
                    ShowMessageModal("Ειδοποιήση", "Δεν βρέθηκε γραμμή", null!, false);
                    return new Common.Models.Line();
                }
            }
            else
            {
                ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null!, false);
                return new Common.Models.Line();
            }
        }

        /// <summary>
        /// Navigates to the map, then reads the line fresh from the service rather than using
        /// LineToEdit; a StartLatitude of 0 is treated as not loaded, so a line starting exactly on
        /// the equator is skipped.
        /// </summary>
        private async Task GrowFront()
        {
            navM?.NavigateTo($"map/1/-1/-1", false, false);
            if (!string.IsNullOrEmpty(Id))
            {
                var currentLine = await GetTheCurrentLine();
                if (currentLine.StartLatitude != 0)
                {
                    // Looks for a line at the current line's end point; the "1" argument is passed
                    // through as it stands.
                    var response = await lineService.GetLineByLatLng(currentLine.EndLatitude, currentLine.EndLongitude, "1");
                    if (response.IsSuccessful)
                    {
                        if (!string.IsNullOrEmpty(response.Content))
                        {
                            var foundLine = JsonSerializer.Deserialize<Common.Models.Line>(response.Content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                            if (foundLine != null)
                            {
                                // A line found at the end point is extended forward, and both of
                                // its new endpoints are sent to the map script under the current
                                // Id, first point before second.
                                var result = await CreateExtendedLineCalc(foundLine.StartLatitude, foundLine.StartLongitude, foundLine.EndLatitude, foundLine.EndLongitude, LineLength, "1");
                                await JS.InvokeVoidAsync("leafletMap.EditLine", Id, result.first.Latitude, result.first.Longitude);
                                await JS.InvokeVoidAsync("leafletMap.EditLine", Id, result.second.Latitude, result.second.Longitude);
                            }

                        }
                        else
                        {
                            // With no line at the end point, the current line is extended forward,
                            // and the new end is sent together with the old end it replaces.
                            var result = await CreateExtendedLineCalc(currentLine.StartLatitude, currentLine.StartLongitude, currentLine.EndLatitude, currentLine.EndLongitude, LineLength, "1");
                            await JS.InvokeVoidAsync("leafletMap.EditLine", Id, result.second.Latitude, result.second.Longitude, currentLine.EndLatitude, currentLine.EndLongitude);
                        }
                    }
                    else
                    {
                        ShowMessageModal("Πρόβλημα", $"Παρουσιάστηκε πρόβλημα {response.StatusCode} {response.StatusDescription}", null!, false);
                    }
                }
            }
        }

        /// <summary>
        /// Lengthens the line at its start by LineLength metres, back along its own bearing.
        /// </summary>
        private async Task GrowBack()
        {
            // Same navigation and zero-latitude check as GrowFront; direction "-1" makes the first
            // returned point the new start, which is sent with the old start it replaces.
            navM?.NavigateTo($"map/1/-1/-1", false, false);
            if (!string.IsNullOrEmpty(Id))
            {
                var currentLine = await GetTheCurrentLine();
                if (currentLine.StartLatitude != 0)
                {
                    var result = await CreateExtendedLineCalc(currentLine.StartLatitude, currentLine.StartLongitude, currentLine.EndLatitude, currentLine.EndLongitude, LineLength, "-1");
                    await JS.InvokeVoidAsync("leafletMap.EditLine", Id, result.first.Latitude, result.first.Longitude, currentLine.StartLatitude, currentLine.StartLongitude);
                }
            }
        }
    }
}
