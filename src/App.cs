using Microsoft.AspNetCore.Components.WebView.Maui;

namespace ParkingGIS
{
    /// <summary>
    /// The MAUI application (Windows target): one window whose page is a BlazorWebView showing
    /// the Routes component.
    /// </summary>
    public class App : Application
    {
        protected override Window CreateWindow(IActivationState activationState)
        {
            var blazorWebView = new BlazorWebView { HostPage = "wwwroot/index.html" };
            blazorWebView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(Components.Routes) });
            return new Window(new ContentPage { Content = blazorWebView }) { Title = "ParkingGIS" };
        }
    }
}
