using Microsoft.UI.Dispatching;
namespace ParkingGIS.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        // Loads App.xaml before MAUI creates the application.
        this.InitializeComponent();
    }

    /// <summary>
    /// Windows builds its app from the shared MauiProgram.CreateMauiApp setup.
    /// </summary>
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
