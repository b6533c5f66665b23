/*
 * Renders a username and password form and signs the user in through the injected auth service.
 * BuildRenderTree wraps an EditForm whose child content comes from BuildFormContent, and both the
 * submit button's click and the form's valid submit run HandleLogin. HandleLogin keeps its
 * progress in the component's fields (Message, MessageColor, DisabledButton, IsDisabled,
 * IsLoading), which BuildFormContent reads on every render, so each change shows up on the next
 * render. A successful login does a full page load to the map route; any other outcome leaves the
 * user on the form with a message.
 */
using System.Linq.Expressions;
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ParkingGIS.Services;

namespace ParkingGIS.Components.Account
{
    [Route("/login")]
    public class Login : ComponentBase
    {
        /// <summary>
        /// Added with no value to every element rendered here, so that scoped CSS rules selecting
        /// the same attribute apply to them.
        /// </summary>
        private const string CssScope = "b-olxxs13f89";

        [Inject] private IAuthService AuthService { get; set; }
        [Inject] private ApiAuthenticationStateProvider AuthStateProvider { get; set; }
        [Inject] private  NavigationManager Navigation { get; set; }
        [Inject] private HttpClient Http { get; set; }

        /// <summary>
        /// Bound two-way to both inputs and given to EditForm as its model; the same instance is
        /// passed to LoginAsync, so what the user typed is what gets submitted.
        /// </summary>
        private LoginModel loginModel = new LoginModel();
        private string Message { get; set; }
        private string DisabledButton { get; set; } = string.Empty;
        private bool IsLoading { get; set; }
        private bool IsDisabled { get; set; }
        private string MessageColor { get; set; } = "text-danger";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literals and unique within this method so the renderer can diff
            // consecutive renders by position; keep them constant when editing rather than
            // computing them.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-center align-items-center mt-5");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "login-min-div mt-5");
            builder.AddAttribute(5, CssScope);
            builder.OpenComponent<EditForm>(6);
            builder.AddAttribute(7, "Model", loginModel);
            builder.AddAttribute(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleLogin));
            // The EditContext argument is ignored and BuildFormContent is returned as the
            // fragment; its sequence numbers restart at 0 because a fragment has its own sequence
            // space.
            builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-4");
            builder.AddAttribute(4, CssScope);
            builder.AddMarkupContent(5, $"<label for=\"user\" class=\"form-label  text-light label-fonts\" {CssScope}>Όνομα Χρήστη</label>");
            builder.OpenComponent<InputText>(6);
            builder.AddAttribute(7, "class", "form-control");
            // Locks the field while a login is in flight; HandleLogin sets IsDisabled before
            // awaiting the service and clears it afterwards.
            builder.AddAttribute(8, "disabled", IsDisabled);
            builder.AddAttribute(9, "id", "user");
            builder.AddAttribute(10, "placeholder", "Username");
            builder.AddAttribute(11, "Value", loginModel.Username);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => loginModel.Username = value));
            builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => loginModel.Username));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "mb-4");
            builder.AddAttribute(16, CssScope);
            builder.AddMarkupContent(17, $"<label for=\"pass\" class=\"form-label  text-light label-fonts\" {CssScope}>Κωδικός</label>");
            builder.OpenComponent<InputText>(18);
            builder.AddAttribute(19, "class", "form-control");
            builder.AddAttribute(20, "id", "pass");
            builder.AddAttribute(21, "disabled", IsDisabled);
            builder.AddAttribute(22, "type", "password");
            builder.AddAttribute(23, "placeholder", "Password");
            builder.AddAttribute(24, "Value", loginModel.Password);
            builder.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => loginModel.Password = value));
            builder.AddAttribute(26, "ValueExpression", (Expression<Func<string>>)(() => loginModel.Password));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            // MessageColor switches this line between red text for errors and white text for the
            // waiting notice.
            builder.AddAttribute(28, "class", "mb-4 " + MessageColor + " text-center");
            builder.AddAttribute(29, CssScope);
            builder.OpenElement(30, "label");
            builder.AddAttribute(31, CssScope);
            builder.AddContent(32, Message);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "text-center");
            builder.AddAttribute(35, CssScope);
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "submit");
            // DisabledButton only adds a CSS class and does not set the disabled attribute, so
            // clicks during a login still reach HandleLogin and are stopped by its IsLoading
            // check.
            builder.AddAttribute(38, "class", "btn btn-secondary " + DisabledButton);
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogin));
            builder.AddAttribute(40, CssScope);
            builder.AddContent(41, "Login");
            builder.CloseElement();
            builder.CloseElement();
        }

        private async Task HandleLogin()
        {
            // A click on the submit button raises both its onclick and the form's submit, so the
            // second of the two finds the login already running and sends nothing.
            if (IsLoading)
            {
                return;
            }
            // The onclick path runs without form validation, so empty fields are checked here;
            // they get a prompt and no request is sent.
            if (string.IsNullOrEmpty(loginModel.Username) || string.IsNullOrEmpty(loginModel.Password))
            {
                Message = "Παρακαλώ εισάγετε όνομα χρήστη και κωδικό.";
                return;
            }

            // Set before the await so that, when the handler yields, Blazor renders the locked
            // inputs and the waiting notice while the request is pending.
            DisabledButton = "disabled";
            IsDisabled = true;
            IsLoading = true;
            Message = "Συνδέεστε... Παρακαλώ περιμένετε";
            MessageColor = "text-white";

            var result = await AuthService.LoginAsync(loginModel);

            // Everything is reset before the status is inspected, so every outcome returns the
            // form to an editable state with red message text.
            DisabledButton = string.Empty;
            Message = string.Empty;
            IsDisabled = false;
            IsLoading = false;
            MessageColor = "text-danger";

            if (result.statusCode == HttpStatusCode.OK)
            {
                // forceLoad true makes the browser load the page afresh instead of routing within
                // the running app.
                Navigation.NavigateTo("/map/0/-1/-1", true);
            }
            else if (result.statusCode == HttpStatusCode.Unauthorized)
            {
                Message = "Λάθος όνομα χρήστη ή κωδικός.";
            }
            else
            {
                // Any other status shows its enum name and the service's text; for example, a 500
                // gives "InternalServerError," followed by result.message.
                Message = result.statusCode + "," + result.message;
            }
        }
    }
}
