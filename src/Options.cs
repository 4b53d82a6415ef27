using System;
using System.Globalization;
using Microsoft.Win32;

namespace XamlView
{
    /// <summary>
    /// The settings registry: each property reads or writes its value under
    /// HKEY_CURRENT_USER\Software\Draritra\Xaml File Viewer at each get and set, so a setting made
    /// in one run is there in the next. A missing or unreadable value gives the default.
    /// </summary>
    public static class Options
    {
        private const string KEY_PATH = @"Software\Draritra\Xaml File Viewer";

        /// <summary>
        /// Kept as the name of the value; every use of the WPF type stays inside this property so
        /// the other settings work where WPF does not load.
        /// </summary>
        public static System.Windows.WindowState WindowState
        {
            get
            {
                System.Windows.WindowState state;
                if (Enum.TryParse(ReadValue("WindowState"), out state) && Enum.IsDefined(typeof(System.Windows.WindowState), state))
                {
                    return state;
                }
                return System.Windows.WindowState.Normal;
            }
            set { WriteValue("WindowState", value.ToString()); }
        }

        public static double WindowLeft
        {
            get { return ReadDouble("WindowLeft", double.NaN); }
            set { WriteDouble("WindowLeft", value); }
        }

        public static double WindowTop
        {
            get { return ReadDouble("WindowTop", double.NaN); }
            set { WriteDouble("WindowTop", value); }
        }

        public static double WindowWidth
        {
            get { return ReadDouble("WindowWidth", 800); }
            set { WriteDouble("WindowWidth", value); }
        }

        public static double WindowHeight
        {
            get { return ReadDouble("WindowHeight", 600); }
            set { WriteDouble("WindowHeight", value); }
        }

        public static double HierarchyTreeWidth
        {
            get { return ReadDouble("HierarchyTreeWidth", 200); }
            set { WriteDouble("HierarchyTreeWidth", value); }
        }

        public static bool ViewHierarchy
        {
            get { return ReadBool("ViewHierarchy", true); }
            set { WriteBool("ViewHierarchy", value); }
        }

        public static bool HighlightSelection
        {
            get { return ReadBool("HighlightSelection", false); }
            set { WriteBool("HighlightSelection", value); }
        }

        public static bool CheckDefaultViewerOnStartup
        {
            get { return ReadBool("CheckDefaultViewerOnStartup", true); }
            set { WriteBool("CheckDefaultViewerOnStartup", value); }
        }

        public static string DefaultPath
        {
            get
            {
                string strPath = ReadValue("DefaultPath");
                return (strPath == null) ? "" : strPath;
            }
            set { WriteValue("DefaultPath", value); }
        }

        /// <summary>
        /// The value as a string, or null when the key or the value is missing.
        /// </summary>
        private static string ReadValue(string strName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH);
            if (key == null)
            {
                return null;
            }
            object value = key.GetValue(strName);
            key.Close();
            return value as string;
        }

        private static void WriteValue(string strName, string strValue)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_PATH);
            key.SetValue(strName, strValue);
            key.Close();
        }

        private static double ReadDouble(string strName, double dblDefault)
        {
            double dblValue;
            if (double.TryParse(ReadValue(strName), NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue))
            {
                return dblValue;
            }
            return dblDefault;
        }

        private static void WriteDouble(string strName, double dblValue)
        {
            // "R" round-trips the value exactly.
            WriteValue(strName, dblValue.ToString("R", CultureInfo.InvariantCulture));
        }

        private static bool ReadBool(string strName, bool bDefault)
        {
            bool bValue;
            if (bool.TryParse(ReadValue(strName), out bValue))
            {
                return bValue;
            }
            return bDefault;
        }

        private static void WriteBool(string strName, bool bValue)
        {
            WriteValue(strName, bValue.ToString());
        }
    }
}
