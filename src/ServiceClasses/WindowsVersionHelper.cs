/*
 * Builds a Windows version string from the registry's CurrentVersion key, in the form
 * CurrentVersion.CurrentBuild.UBR.
 */
using Microsoft.Win32;

namespace ExamCreator.ServiceClasses
{
    public class WindowsVersionHelper
    {
        public static string GetWindowsVersion()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                var version = rk.GetValue("CurrentVersion").ToString();
                var UBR = rk.GetValue("UBR").ToString();
                var build = rk.GetValue("CurrentBuild").ToString();
                return version+"."+build+"."+UBR;
            }
            catch
            {

            }

            return "0.0.0.0";
        }
    }
}
