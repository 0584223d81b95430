/*
 * Runs the licence gate before creating and showing the main window.
 */
using System.Windows;
using Sgme.Licensing.Net10;

namespace TriviaNightPlayer;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        var originalShutdownMode = ShutdownMode;
        // Explicit shutdown stops a window closed during the gate from ending the app before
        // MainWindow exists.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        base.OnStartup(e);
        SgmeLicenseGate.CheckOrExit("sgme-online.xml");

        MainWindow = new MainWindow();
        ShutdownMode = originalShutdownMode;
        MainWindow.Show();
    }
}
