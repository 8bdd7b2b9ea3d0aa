using System.Windows;
using System.Windows.Threading;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace AlnoNor;

public sealed partial class App : Application
{
}
