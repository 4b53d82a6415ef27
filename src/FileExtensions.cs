/*
 * Converts paths with the Win32 long and short path functions, and reads or writes the file
 * association chain under HKEY_CLASSES_ROOT. That chain has three links: the extension key's
 * default value names a class, the class key exists, and the class's shell\open\command key holds
 * the command line in its default value. IsExtensionRegistered walks the chain read-only and
 * returns false at the first missing link. The RegisterExtension overloads open or create each
 * link and overwrite its default value.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.IO;
using Microsoft.Win32;

namespace XamlView
{
    public static class FileExtensions
    {

        /// <summary>
        /// With CharSet.Auto the runtime binds to the Unicode export on current Windows, so the
        /// buffer length passed is counted in characters, not bytes.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetLongPathName(
                                    [MarshalAs(UnmanagedType.LPTStr)]
                                    string path,
                                    [MarshalAs(UnmanagedType.LPTStr)]
                                    StringBuilder longPath,
                                    int longPathLength
                                );

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetShortPathName(
                                    [MarshalAs(UnmanagedType.LPTStr)]
                                    string path,
                                    [MarshalAs(UnmanagedType.LPTStr)]
                                    StringBuilder shortPath,
                                    int shortPathLength
                                );

        // Returns actual path
        public static string GetLongPathName(string Path)
        {
            // The builder's capacity of 1024 characters is passed as the size limit, and the
            // method returns whatever the buffer holds after the call.
            StringBuilder longPath = new StringBuilder(1024);
            GetLongPathName(Path, longPath, longPath.Capacity);

            return longPath.ToString();
        }


        // Return abridged path
        public static string GetShortPathName(string Path)
        {
            // The same pattern as the long path version, with a 255-character buffer.
            StringBuilder shortPath = new StringBuilder(255);
            GetShortPathName(Path, shortPath, shortPath.Capacity);

            return shortPath.ToString();
        }


        // Test wehter extension is registerd - do not care about path as long as the exe registered for the extensions class
        public static bool IsExtensionRegistered(string Extension)
        {
            // An empty path makes the two-argument overload skip the command comparison, so any
            // non-null open command counts as registered.
            return IsExtensionRegistered(Extension, "");
        }


        // Test wehter extension is registerd and if the registered exe is located at the specified path.
        public static bool IsExtensionRegistered(string Extension, string Path)
        {
            bool bRes = false;
            RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(Extension);
            if (extKey != null)
            {
                // The empty value name reads the key's default value, which holds the class name
                // the extension points to.
                String extClass = (String)extKey.GetValue("");
                if (extClass != null)
                {
                    // The class key is opened only to require that it exists. The command key is
                    // opened separately from the root by its full path.
                    RegistryKey classKey = Registry.ClassesRoot.OpenSubKey(extClass);
                    if (classKey != null)
                    {
                        RegistryKey openCmdKey = Registry.ClassesRoot.OpenSubKey(extClass + "\\shell\\open\\command");
                        if (openCmdKey != null)
                        {
                            String openCmd = (String)openCmdKey.GetValue("");
                            if (openCmd != null)
                            {
                                // Path is dereferenced here, so a null path throws once the chain
                                // is found.
                                if (Path.Length == 0)
                                {
                                    bRes = true;
                                }
                                else
                                {
                                    // The whole command string is compared, lower-cased on both
                                    // sides, so Path must equal it exactly, including any quotes
                                    // or arguments; "C:\A\x.exe" does not match "C:\A\x.exe
                                    // \"%1\"".
                                    bRes = (openCmd.ToLower() == Path.ToLower());
                                }
                            }

                            openCmdKey.Close();
                        }

                        classKey.Close();
                    }

                }


                extKey.Close();
            }

            return bRes;
        }


        // register file extension for this application
        public static bool RegisterExtension(string Extension, string Class, string AppName, string Path)
        {
            try
            {
                // The key is opened writable first so an existing key is reused, and CreateSubKey
                // runs only when the key is absent.
                RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(Extension, true);
                if (extKey == null)
                {
                    extKey = Registry.ClassesRoot.CreateSubKey(Extension, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (extKey == null)
                    {
                        return false;
                    }
                }

                // This replaces any class the extension was associated with before.
                extKey.SetValue("", Class);
                extKey.Close();


                RegistryKey classKey = Registry.ClassesRoot.OpenSubKey(Class, true);
                if (classKey == null)
                {
                    classKey = Registry.ClassesRoot.CreateSubKey(Class, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (classKey == null)
                    {
                        return false;
                    }
                }

                // AppName becomes the class key's default value.
                classKey.SetValue("", AppName);
                classKey.Close();


                // The three links are written in order, so if a later step fails, the values
                // already written stay in the registry.
                RegistryKey openCmdKey = Registry.ClassesRoot.OpenSubKey(Class + "\\shell\\open\\command", true);
                if (openCmdKey == null)
                {
                    openCmdKey = Registry.ClassesRoot.CreateSubKey(Class + "\\shell\\open\\command", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (openCmdKey == null)
                    {
                        return false;
                    }
                }

                openCmdKey.SetValue("", Path);
                openCmdKey.Close();
            }
            catch (System.Exception)
            {
                // Any exception, such as lacking write access to HKEY_CLASSES_ROOT, is reported as
                // false rather than thrown.
                return false;
            }

            return true;
        }


        /// <summary>
        /// Only points the extension at Class; it neither creates nor checks the class key or its
        /// open command.
        /// </summary>
        public static bool RegisterExtension(string Extension, string Class)
        {
            try
            {
                RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(Extension, true);
                if (extKey == null)
                {
                    extKey = Registry.ClassesRoot.CreateSubKey(Extension, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (extKey == null)
                    {
                        return false;
                    }
                }

                extKey.SetValue("", Class);
                extKey.Close();
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }


        // Checks if a sub key exists below the given registry hive
        public static bool DoesRegistryKeyExist(RegistryKey rootHive, string KeyName)
        {
            // The key is opened read-only and closed at once, since only its existence matters.
            RegistryKey checkKey = rootHive.OpenSubKey(KeyName);
            if (checkKey == null)
            {
                return false;
            }
            else
            {
                checkKey.Close();
                return true;
            }
        }

    }
}
