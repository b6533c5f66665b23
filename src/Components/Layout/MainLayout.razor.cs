/*
 * Lays out every page as a full-height column: a nav bar on top and, below it, a scrolling main
 * area holding the routed page's Body. The nav bar is built only when AuthorizeView finds the user
 * authorized. It holds six fixed links, two condition dropdowns and a logout link. AddLink and
 * AddFilterMenu each wrap their elements in a render region, so their inner sequence numbers start
 * again at 0 without clashing with the caller's numbers. Every link navigates by reloading the app
 * rather than routing in place.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ParkingGIS.Components.Layout
{
    /// <summary>
    /// The page body under a nav bar that only a signed-in user sees. Its links reload the app at
    /// their address, since the map sets up its layer on its first render only.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// Used by every link's click handler.
        /// </summary>
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Each entry is an href and its Greek label. The map routes carry three number segments,
        /// and the filter menus below put a condition number in the second or third segment in
        /// place of -1.
        /// </summary>
        private static readonly (string Href, string Text)[] Links =
        {
            ("map/0/-1/-1", "Στήλοι"),
            ("map/1/-1/-1", "Διαγραμμίσεις"),
            ("map/2/-1/-1", "Νέα διαγράμμιση"),
            ("CurrentStand", "Νέος στήλος"),
            ("CurrentLine", "Νέα γραμμή"),
            ("Statistics", "Στατιστικά")
        };

        /// <summary>
        /// Labels are indexed by condition number, and AddFilterMenu loops over this array's
        /// length. Adding a label therefore adds one more entry to both filter menus.
        /// </summary>
        private static readonly string[] Conditions = { "Καλή", "Μέτρια", "Χρήζει συντήρησης" };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page d-flex flex-column vh-100");
            builder.OpenComponent<AuthorizeView>(2);
            // The fragment ignores the authentication state it is given. AuthorizeView shows it
            // only to an authorized user and shows nothing otherwise, since no NotAuthorized
            // fragment is set.
            builder.AddComponentParameter(3, "Authorized", (RenderFragment<AuthenticationState>)(state => BuildNavBar));
            builder.CloseComponent();
            builder.OpenElement(4, "main");
            builder.AddAttribute(5, "class", "flex-grow-1 d-flex flex-column overflow-auto");
            builder.AddContent(6, Body);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildNavBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand navbar-dark bg-dark px-2 flex-wrap");
            builder.AddMarkupContent(2, "<span class=\"navbar-brand\">ParkingGIS</span>");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "navbar-nav flex-wrap");
            foreach (var link in Links)
            {
                AddLink(builder, 5, "nav-link", link.Href, link.Text);
            }
            // The sign filter puts the condition in the second segment; for example, condition 2
            // gives map/0/2/-1.
            AddFilterMenu(builder, 6, "Φίλτρο πινακίδων", c => $"map/0/{c}/-1");
            // The line filter puts the condition in the third segment; for example, condition 0
            // gives map/1/-1/0.
            AddFilterMenu(builder, 7, "Φίλτρο διαγραμμίσεων", c => $"map/1/-1/{c}");
            AddLink(builder, 8, "nav-link", "logout", "Αποσύνδεση");
            builder.CloseElement();
            builder.CloseElement();
        }

        private void AddLink(RenderTreeBuilder builder, int sequence, string cssClass, string href, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", cssClass);
            builder.AddAttribute(4, "href", href);
            // forceLoad true reloads the whole app at href. The default anchor navigation is
            // prevented on the next line, so this reload is the only navigation that happens.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo(href, true)));
            builder.AddEventPreventDefaultAttribute(6, "onclick", true);
            builder.AddContent(7, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A dropdown with one link per condition, 0 to 2.
        /// </summary>
        private void AddFilterMenu(RenderTreeBuilder builder, int sequence, string title, Func<int, string> href)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item dropdown");
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", "nav-link dropdown-toggle");
            builder.AddAttribute(4, "href", "#");
            builder.AddAttribute(5, "role", "button");
            builder.AddAttribute(6, "data-bs-toggle", "dropdown");
            builder.AddContent(7, title);
            builder.CloseElement();
            builder.OpenElement(8, "ul");
            builder.AddAttribute(9, "class", "dropdown-menu dropdown-menu-dark");
            for (int condition = 0; condition < Conditions.Length; condition++)
            {
                // All items share sequence 10 inside the region. Blazor tells them apart by their
                // order, which works because the list never changes.
                AddLink(builder, 10, "dropdown-item", href(condition), Conditions[condition]);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
