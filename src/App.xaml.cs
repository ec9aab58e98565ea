/*
 * Sets up the application. The constructor configures licence checking and the app directories and
 * creates the shared exam importer. Startup records the command-line arguments and loads saved
 * window settings, and exit saves those settings again. Any exception that reaches the UI
 * dispatcher is sent to the server as an error report.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ExamCreator
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : Application
    {
        public ExamFileImporter Importer = null;
        /// <summary>
        /// Holds the command-line arguments joined by single spaces; for example, args "a" and "b
        /// c" give "a b c". It is filled in Startup and sent with each dispatcher error report.
        /// </summary>
        public String StartupArguments = "";
        public bool IsReady = false;
        public String UserMessage = string.Empty;
        public App()
        {
            DataClass.LicenseManager.LicenseFilePath = ServiceClasses.AppPaths.AppFilePath;
            DataClass.LicenseManager.ServerUrl = ServiceClasses.TextUtilities.DecryptText(@"hxG5Pak6M/ap11Jrq+7jBFKy2dxYoW2/sRbjzHK7TAAPLBfw6dQGd9WLfgcCy4lg");
            ServiceClasses.AppPaths.EnsureDirectories();
            this.Importer = new ExamFileImporter();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            // Registered before the window settings are loaded, so a failure there is reported
            // too.
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            if (e.Args.Length != 0)
            {
                foreach (var arg in e.Args)
                    StartupArguments = StartupArguments + arg + " ";
                // Trim drops the trailing space left by the loop; with no arguments the field
                // stays empty.
                StartupArguments = StartupArguments.Trim();
            }
            DataClass.PrintSettings.WindowSettings.LoadAll();
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = new DataClass.ErrorReport(StartupArguments, e.Exception)
            {
                Version = System.Reflection.AssemblyName.GetAssemblyName(System.Reflection.Assembly.GetExecutingAssembly().Location).Version.ToString(),
                Language = System.Globalization.CultureInfo.CurrentCulture.Name,
                ActivationId = DataClass.LicenseManager.GetInstance().GetActivationId(),
                ProductCodeName = ExamCreator.Properties.Resources.AppCodeName,
            };
            ServiceClasses.ServerReporter.ReportExam(ex);
            // Marking the exception handled stops WPF from shutting the application down once the
            // report has been sent.
            e.Handled = true;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Pairs with LoadAll in Application_Startup, so window settings persist from one run
            // to the next.
            DataClass.PrintSettings.WindowSettings.SaveAll();
        }
    }
}
