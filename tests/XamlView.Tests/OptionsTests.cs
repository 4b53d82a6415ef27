using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace XamlView.Tests
{
    public class OptionsTests
    {
        const string PARENT_PATH = @"Software\Draritra";
        const string KEY_PATH = PARENT_PATH + @"\Xaml File Viewer";

        [Fact]
        public void SettingsPersistUnderTheKeyAndFallBackToDefaults()
        {
            // The parent key is removed afterwards only if this test created it, so existing
            // settings of other programs under it survive.
            bool bHadParent = FileExtensions.DoesRegistryKeyExist(Registry.CurrentUser, PARENT_PATH);
            // The user's real settings are saved here and put back in the finally block.
            Dictionary<string, object> saved = SaveKey();
            try
            {
                // The fractional width checks that a double survives the round trip without
                // rounding.
                Options.WindowWidth = 1024.25;
                Options.ViewHierarchy = false;
                Options.DefaultPath = @"C:\Scenes";
                Assert.Equal(1024.25, Options.WindowWidth);
                Assert.False(Options.ViewHierarchy);
                Assert.Equal(@"C:\Scenes", Options.DefaultPath);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH))
                {
                    // This checks that the value reached the registry and was not only held in
                    // memory.
                    Assert.NotNull(key.GetValue("WindowWidth"));
                }

                // An unreadable value gives the default.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_PATH))
                {
                    key.SetValue("WindowHeight", "tall");
                }
                Assert.Equal(600, Options.WindowHeight);

                // With the key gone, every getter must fall back to its default. WindowLeft
                // defaults to NaN, not 0.
                Registry.CurrentUser.DeleteSubKeyTree(KEY_PATH, false);
                Assert.Equal(800, Options.WindowWidth);
                Assert.True(double.IsNaN(Options.WindowLeft));
                Assert.Equal(200, Options.HierarchyTreeWidth);
                Assert.True(Options.ViewHierarchy);
                Assert.False(Options.HighlightSelection);
                Assert.True(Options.CheckDefaultViewerOnStartup);
                Assert.Equal("", Options.DefaultPath);
            }
            finally
            {
                RestoreKey(saved);
                if (!bHadParent)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(PARENT_PATH, false);
                }
            }
        }

        /// <summary>
        /// The values under the key before the test, or null when there was no key.
        /// </summary>
        private static Dictionary<string, object> SaveKey()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH))
            {
                // Null marks "no key", so that RestoreKey leaves the key deleted rather than
                // recreating it empty.
                if (key == null)
                {
                    return null;
                }
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (string strName in key.GetValueNames())
                {
                    values[strName] = key.GetValue(strName);
                }
                return values;
            }
        }

        private static void RestoreKey(Dictionary<string, object> saved)
        {
            // Deleting first drops values the test added that were not there before.
            Registry.CurrentUser.DeleteSubKeyTree(KEY_PATH, false);
            if (saved != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_PATH))
                {
                    foreach (KeyValuePair<string, object> value in saved)
                    {
                        key.SetValue(value.Key, value.Value);
                    }
                }
            }
        }
    }
}
