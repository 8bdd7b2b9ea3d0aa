using System.Windows;
using System.Windows.Threading;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using AlnoNor.Infrastructure;
using AlnoNor.Services;

namespace AlnoNor;

public sealed partial class App : Application
{
    /// <summary>
    /// Loads App.xaml and then applies the saved theme over its brushes, so the resources match
    /// the user's light or dark theme, and registers the handlers that translate and check every
    /// window when it loads, for the plain start and the self-tests alike. The markup compiler's
    /// own InitializeComponent would only load, so the build leaves it out (AlnoNor.csproj).
    /// </summary>
    public void InitializeComponent()
    {
        BamlConnector.Load(this, "/AlnoNor;component/app.xaml");
        PremiumThemeService.Apply(this);
        UiLocalizationService.RegisterWindowHandler();
        UiConsistencyService.RegisterWindowHandler();
    }
}
