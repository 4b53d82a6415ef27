/*
 * Starts the application by showing a splash window, parsing the command line, and opening the
 * viewer window with its restored state. If a file name was given, the viewer loads it before the
 * splash closes. Once startup is done, the viewer is enabled and the app may offer to register
 * itself as the handler for .xaml files.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Media3D;
using System.Reflection;
using System.Windows.Resources;
using System.Windows.Media.Animation;

using CommandLine;
using System.Windows.Threading;


namespace XamlView
{
    public partial class App : Application
    {
        void OnStartup(object sender, StartupEventArgs e)
        {
            SplashWindow splash = new SplashWindow();
            // Topmost keeps the splash above the viewer window, which is shown while the splash is
            // still open.
            splash.Topmost = true;
            splash.Show();

            Arguments arg = new Arguments();

            // When parsing fails, no viewer is created and MainWindow stays null, so the enabling
            // and registration steps below are skipped.
            if (CommandLine.Parser.ParseArgumentsWithUsage(e.Args, arg))
            {
                ViewWindow viewWindow = new ViewWindow();

                // The viewer stays disabled while the startup scene loads and is re-enabled only
                // after the splash closes.
                viewWindow.IsEnabled = false;
                viewWindow.RestoreWindowState();
                viewWindow.Show();
                
                if (arg.Filename != null)
                {
                    viewWindow.LoadStartupScene(splash, arg.Filename);
                }

                MainWindow = viewWindow;
            }

            // The splash is closed whether or not parsing succeeded.
            splash.Close();

            // we are up and running
            if (MainWindow != null)
            {
                MainWindow.IsEnabled = true;
                CheckFileExtensionReg();
            }
        }


        internal static void StartupError(string errorMsg)
        {
            MessageBox.Show(errorMsg, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            // This goes through Application.Current, so the static method needs no App instance.
            Application.Current.Shutdown();
        }


        private void CheckFileExtensionReg()
        {
            // Once the user picks NoAsk, the setting below turns this off, so the check is skipped
            // on later starts.
            if (Options.CheckDefaultViewerOnStartup)
            {
                String executablePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The short path form has no spaces, so the command string " %1" needs no quoting.
                executablePath = FileExtensions.GetShortPathName(executablePath);
                if (false == FileExtensions.IsExtensionRegistered(".xaml", executablePath + " %1"))
                {
                    FileExtensionWarningWindow warn = new FileExtensionWarningWindow();

                    warn.Owner = MainWindow;
                    warn.ShowDialog();

                    if (warn.Register)
                    {
                        // A false result is reported as a lack of administrator rights.
                        if (false == FileExtensions.RegisterExtension(".xaml", "xamlfile", "ValbeViaer", executablePath + " %1"))
                        {
                            MessageBox.Show(
                                "You must be running as an Administrator in order to change Default Viewer preferences.",
                                "Draritra Xaml File Viewer",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);
                        }
                    }

                    // we want to no bother the user with this dialog
                    // unless they start up without viewers again...
                    if (warn.NoAsk)
                    {
                        Options.CheckDefaultViewerOnStartup = false;
                    }
                }
            }

        }

        class Arguments
        {
            /// <summary>
            /// This binds the unnamed argument, which may appear at most once; Filename stays null
            /// when it is omitted.
            /// </summary>
            [CommandLine.DefaultArgument(CommandLine.ArgumentType.AtMostOnce, HelpText = "")]
            public string Filename;
        }


    }
}
