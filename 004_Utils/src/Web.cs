/*
 * Opens a link through the operating system shell, which hands it to the default program for that
 * kind of address.
 */
using System.Diagnostics;

namespace Utils
{
    public static class Web
    {
        public static void OpenLink(string url)
        {
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = url,
                UseShellExecute = true,
            };

            System.Diagnostics.Process.Start(psi);
        }
    }
}
