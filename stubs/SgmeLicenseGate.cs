// Stand-in for the vendor's online licence check, which no package registry serves. It has no
// licence server to ask, so it always refuses: the host stops at start.
using System.Windows;

namespace Sgme.Licensing.Net10;

public static class SgmeLicenseGate
{
    public static void CheckOrExit(string licenseFile)
    {
        MessageBox.Show($"The licence ({licenseFile}) could not be verified. Q & A Player will close.", "Q & A Player", MessageBoxButton.OK, MessageBoxImage.Error);
        Environment.Exit(1);
    }
}
