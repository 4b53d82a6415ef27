using System;
using Microsoft.Win32;
using Xunit;

namespace XamlView.Tests
{
    public class FileExtensionsTests
    {
        const string EXTENSION = ".xamlviewtest";
        const string CLASS = "XamlViewTest.File";
        const string OTHER_CLASS = "XamlViewTest.Other";

        [Fact]
        public void RegisteredCommandCountsUntilAnotherClassTakesTheExtension()
        {
            try
            {
                // The extension must be unregistered beforehand, or the assertions below would
                // test leftover state from an earlier run.
                Assert.False(FileExtensions.IsExtensionRegistered(EXTENSION));

                Assert.True(FileExtensions.RegisterExtension(EXTENSION, CLASS, "Test Viewer", @"C:\Viewer\XamlView.exe %1"));
                // Matching the stored command ignores case.
                Assert.True(FileExtensions.IsExtensionRegistered(EXTENSION, @"c:\VIEWER\xamlview.EXE %1"));
                Assert.False(FileExtensions.IsExtensionRegistered(EXTENSION, @"C:\Other\XamlView.exe %1"));

                // As "Make Microsoft Presentation Host the Default Viewer" does.
                Assert.True(FileExtensions.RegisterExtension(EXTENSION, OTHER_CLASS));
                // Once another class owns the extension, a command stored under the old class no
                // longer counts.
                Assert.False(FileExtensions.IsExtensionRegistered(EXTENSION, @"C:\Viewer\XamlView.exe %1"));
            }
            finally
            {
                // Passing false makes the cleanup not throw for keys the test never created.
                Registry.ClassesRoot.DeleteSubKeyTree(EXTENSION, false);
                Registry.ClassesRoot.DeleteSubKeyTree(CLASS, false);
                Registry.ClassesRoot.DeleteSubKeyTree(OTHER_CLASS, false);
            }
        }
    }
}
