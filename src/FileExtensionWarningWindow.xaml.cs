using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace XamlView
{
    /// <summary>
    /// Interaction logic for FileExtensionWarningWindow.xaml
    /// </summary>
    public partial class FileExtensionWarningWindow : Window
    {
        /// <summary>
        /// Set only by the Yes button, so closing through No, Escape or the title bar leaves it
        /// false.
        /// </summary>
        private bool m_bRegister;

        public FileExtensionWarningWindow()
        {
            InitializeComponent();
            m_bRegister = false;

            // do it in code so we don't pass the event handler a null pointer initially on start
            btnYes.Click += new RoutedEventHandler(this.OnClickYes);
        }

        public bool NoAsk
        {
            get
            {
                bool? bRes = chkNoAsk.IsChecked;
                // IsChecked is nullable, and an indeterminate (null) state counts as not checked.
                return (bRes == true);
            }
        }

        public bool Register
        {
            get
            {
                return m_bRegister;
            }
        }

        private void OnClickYes(Object Sender, RoutedEventArgs args)
        {
            m_bRegister = true;
            this.Close();
        }
    }
}
