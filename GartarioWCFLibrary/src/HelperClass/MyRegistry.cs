/*
 * Reads installation settings from HKEY_LOCAL_MACHINE once, in the static constructor that runs
 * before first use, and exposes them through two read-only properties. The demo flag starts true
 * and is cleared if any of six product keys opens: three under SOFTWARE and their Wow6432Node
 * counterparts for 32-bit registrations. The assembly string comes from the Assembly value of a
 * vendor key, which is checked in both registry views. Each probe sits in its own try, so a failed
 * open or read skips only that probe.
 */
using Microsoft.Win32;
using System;

namespace GartarioWCFLibrary.HelperClass
{
    static class MyRegistry
    {
        /// <summary>
        /// Only ever changes from true to false, so the result does not depend on which key is
        /// found first.
        /// </summary>
        static bool s_bDemo;
        static string s_strAssembly;

        static MyRegistry()
        {
            s_bDemo = true;
            // The assembly value stays "QUAVIRA" unless a registry "Assembly" value is exactly
            // "CA". Any other value maps back to "QUAVIRA".
            s_strAssembly = "QUAVIRA";
            // This outer catch keeps exceptions from escaping the static constructor, which would
            // make every later access to the class fail with TypeInitializationException.
            try
            {
                RegistryKey regLocalMachine = Registry.LocalMachine;
                RegistryKey regKey;

                try
                {
                    // A key that exists but cannot be opened for reading throws here, and the
                    // catch leaves the flag as it was.
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Contoso Controls Ltd\\Gartario-Tool AX");
                    if (regKey != null)
                    {
                        s_bDemo = false;
                        regKey.Close();
                    }
                }
                catch { }
                try
                {
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Fabrikam Industrial\\Gartario-Tool AX");
                    if (regKey != null)
                    {
                        s_bDemo = false;
                        regKey.Close();
                    }
                }
                catch { }
                try
                {
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Fabrikam Industrial\\Gartario-Tool Pro");
                    if (regKey != null)
                    {
                        s_bDemo = false;
                        regKey.Close();
                    }
                }
                catch { }
                // This probe runs before the Wow6432Node probe below, so when both keys hold an
                // Assembly value, the later one wins.
                try
                {
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Fabrikam Industrial");
                    if (regKey != null)
                    {
                        try
                        {
                            Object objResult = regKey.GetValue("Assembly");

                            // A missing value leaves the previous result; a value that is not a
                            // string throws on the cast before the assignment, and the swallowed
                            // exception also leaves it unchanged.
                            if (objResult != null)
                            {
                                s_strAssembly = (string)objResult;
                                if (!s_strAssembly.Equals("CA"))
                                {
                                    s_strAssembly = "QUAVIRA";
                                }
                            }
                        }
                        catch { }
                        regKey.Close();
                    }
                }
                catch { }
                try
                {
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Contoso Controls Ltd\\Gartario-Tool AX");
                    if (regKey != null)
                    {
                        s_bDemo = false;
                        regKey.Close();
                    }
                }
                catch { }
                try
                {
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Fabrikam Industrial\\Gartario-Tool AX");
                    if (regKey != null)
                    {
                        s_bDemo = false;
                        regKey.Close();
                    }
                }
                catch { }
                try
                {
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Fabrikam Industrial\\Gartario-Tool Pro");
                    if (regKey != null)
                    {
                        s_bDemo = false;
                        regKey.Close();
                    }
                }
                catch { }
                try
                {
                    regKey = regLocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Fabrikam Industrial");
                    if (regKey != null)
                    {
                        try
                        {
                            Object objResult = regKey.GetValue("Assembly");

                            if (objResult != null)
                            {
                                s_strAssembly = (string)objResult;
                                if (!s_strAssembly.Equals("CA"))
                                {
                                    s_strAssembly = "QUAVIRA";
                                }
                            }
                        }
                        catch { }
                        regKey.Close();
                    }
                }
                catch { }
                regLocalMachine.Close();
            }
            catch { }
        }

        /// <summary>
        /// Reports the demo flag as computed at class initialization, so registry changes made
        /// after that are not seen.
        /// </summary>
        public static bool bDemo
        {
            get { return s_bDemo; }
        }

        public static string strAssembly
        {
            get { return s_strAssembly; }
        }
    }
}
