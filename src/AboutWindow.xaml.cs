/*
 * Shows an about box. The constructor builds the XAML content and wires the close button, then
 * fills the version text from the running assembly's file version and the runtime version.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics; //FileVersionInfo

namespace XamlView
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            btnClose.Click += new RoutedEventHandler(OnClickClose);
            SetVersionStampText();
        }

        private void OnClickClose(System.Object Sender, RoutedEventArgs args)
        {
            this.Close();
        }

        private void SetVersionStampText()
        {
            string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(exePath);
            // The formats zero-pad the minor part to two digits and the build part to four: file
            // version 1.2.34 shows as "1.02.0034".
            string exeVersion = ver.FileMajorPart.ToString() + "." + ver.FileMinorPart.ToString("#00") + "." + ver.FileBuildPart.ToString("#0000");

            string netVer = " (.Net Framework " + System.Environment.Version + ")";
            tbAppVersion.Text = exeVersion + netVer;
        }
    }
} // End of namespace
