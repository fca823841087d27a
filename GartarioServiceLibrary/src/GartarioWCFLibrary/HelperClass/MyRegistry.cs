/*
 * Reads comma-separated lists of ports to ignore and to use from the registry once, when the class
 * is first touched, and exposes them as two arrays. IgnoreComPort is read from the native key and
 * then from the Wow6432Node key, and the second value replaces the first when both exist.
 * UseComPort is read only from the Wow6432Node key. Every registry failure, including a value that
 * is not a string, is swallowed and leaves that list empty. Digits-only entries get a "COM"
 * prefix, so "3,COM5" becomes {"COM3","COM5"}.
 */
using System;
using System.Linq;

using Microsoft.Win32;

namespace GartarioWCFLibrary.HelperClass
{
    /// <summary>
    /// The static class MyRegistry
    /// </summary>
    internal static class MyRegistry
    {
        /// <summary>
        /// A string array with ignored com ports
        /// </summary>
        static private string[] s_astrPortBlock;

        /// <summary>
        /// A string array with used com ports
        /// </summary>
        static private string[] s_astrPortUse;

        /// <summary>
        /// Static consturctor for initial objects ans variables
        /// </summary>
        static MyRegistry()
        {
            try
            {
                RegistryKey oLocalMachine = Registry.LocalMachine;
                RegistryKey oKey;

                try
                {
                    // Native registry view of the service key.
                    oKey = oLocalMachine.OpenSubKey("SOFTWARE\\BriraDex\\GartarioWindowsService");
                    if (oKey != null)
                    {
                        try
                        {
                            object oValue = oKey.GetValue("IgnoreComPort");
                            if (oValue != null)
                            {
                                // Split on commas only. Entries are not trimmed, so " 5" stays as
                                // written and gets no prefix.
                                s_astrPortBlock = ((String)oValue).Split(',');
                            }
                        }
                        catch
                        {
                        }
                       
                        oKey.Close();
                    }
                }
                catch
                {
                }

                // 64 Bit Windows

                try
                {
                    // Read after the native key, so a value found here overrides the one read
                    // above.
                    oKey = oLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\BriraDex\\GartarioWindowsService");
                    if (oKey != null)
                    {
                        try
                        {
                            object oValue = oKey.GetValue("IgnoreComPort");
                            if (oValue != null)
                            {
                                s_astrPortBlock = ((String)oValue).Split(',');
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            // UseComPort is only looked up under this key.
                            object oValue = oKey.GetValue("UseComPort");
                            if (oValue != null)
                            {
                                s_astrPortUse = ((String)oValue).Split(',');
                            }
                        }
                        catch
                        {
                        }

                        oKey.Close();
                    }
                }
                catch
                {
                }

                oLocalMachine.Close();
            }
            catch
            {
            }

            // Null means no value was found or reading failed. Normalizing to an empty array lets
            // the properties never return null.
            if (s_astrPortBlock == null)
            {
                s_astrPortBlock = new string[] { };
            }

            // remove last empty one
            if ((s_astrPortBlock.Length == 1) && (s_astrPortBlock[0].Equals("")))
            {
                // An empty registry string splits into one empty element, and this turns it into
                // an empty list.
                s_astrPortBlock = new string[] { };
            }

            for (int i = 0; i < s_astrPortBlock.Length; i++)
            {
                // Example: "12" becomes "COM12", while "COM4" or "X1" are left unchanged.
                if (s_astrPortBlock[i].All(Char.IsDigit))
                {
                    s_astrPortBlock[i] = "COM" + s_astrPortBlock[i];
                }
            }

            if (s_astrPortUse == null)
            {
                s_astrPortUse = new string[] { };
            }

            // remove last empty one
            if ((s_astrPortUse.Length == 1) && (s_astrPortUse[0].Equals("")))
            {
                s_astrPortUse = new string[] { };
            }

            for (int i = 0; i < s_astrPortUse.Length; i++)
            {
                // Same prefixing rule as the ignore list.
                if (s_astrPortUse[i].All(Char.IsDigit))
                {
                    s_astrPortUse[i] = "COM" + s_astrPortUse[i];
                }
            }
        }

        /// <summary>
        /// Get a string array with ignored com ports
        /// </summary>
        static public string[] astrPortBlock { get { return s_astrPortBlock; } }

        /// <summary>
        /// Get a string array with used com ports
        /// </summary>
        static public string[] astrPortUse { get { return s_astrPortUse; } }
    }
}
