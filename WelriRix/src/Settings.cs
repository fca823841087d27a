using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// This class holds all the settings  
    /// </summary>
    public class Settings
    {

        /// <summary>
        /// This constructor upgrades the stored settings if they still hold the default value and marks the parameter files to be copied.
        /// </summary>
        public Settings()
        {
            // The literal "defaultValue" is the sentinel a fresh settings store holds; seeing it
            // means no parameter path has been saved yet.
            string strDefaultValue; //is set to the default value if the actual value is failing

            strDefaultValue = Properties.Settings.Default.ParamPath;
            
            //If the defaultValue is used, the values are set up new
            if (strDefaultValue.Equals("defaultValue"))
            {
                // Upgrade pulls in previously stored user settings. If none exist, the sentinel
                // stays and the path is blanked, so the getter falls back to the default folder.
                Properties.Settings.Default.Upgrade();
                if (Properties.Settings.Default.ParamPath.Equals("defaultValue"))
                {
                    Properties.Settings.Default.ParamPath = "";
                }
                //After all the setting are set, so the parameter files with the new settings can be copied
                s_bCopy = true;
            }
        }

        /// <summary>
        /// Static, so a flag set by any instance is seen by all instances in the process.
        /// </summary>
        private static bool s_bCopy;

        /// <summary>
        /// This method copies all given param files in the resource folder
        /// </summary>
        public void CopyParamFiles()
        {
            // Copies only after a constructor found the sentinel. Otherwise this does nothing, and
            // files already in the target folders stay untouched.
            if (s_bCopy)
            {
                //First copy all accessories files
                string[] strFolders = { "Accessories", "Gartario-S", "Gartario-A", "Gartario-A+", "Gartario-Aeco", "Gartario-AX", "Gartario-PX", "Gartario-XD" };
                string strParamSourcePath;
                string strParamTargetPath;
                string sLibDir;

                // Each folder is copied under its own try, so a failure in one still lets the
                // others be attempted.
                foreach (string strFolder in strFolders)
                {
                    try
                    {
                        // CodeBase is a file URI. Path.GetDirectoryName turns it into a path
                        // starting with file:\, which the Replace below strips to leave a plain
                        // directory.
                        sLibDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                        strParamSourcePath = (sLibDir + "\\Resources\\Parameter\\" + strFolder).Replace(@"file:\", "");
                        // Target is Documents\<company>\<program>\<folder>, created if missing.
                        strParamTargetPath = GetDefaultParamPath(strFolder);
                        RecursiveCopy(new DirectoryInfo(strParamSourcePath), new DirectoryInfo(strParamTargetPath));
                    }
                    catch
                    {
                    }
                }
                // Cleared even if copies failed, so nothing is retried until a constructor sets
                // the flag again.
                s_bCopy = false;
            }
        }

        /// <summary>
        /// This property is the Setter/Getter for the parameter path 
        /// </summary>
        public string strParamPath
        {
            get
            {
                string strTemp = Properties.Settings.Default.ParamPath;
                // An empty, missing or deleted folder all fall back to the default folder, which
                // is created on demand.
                if (strTemp == null || !Directory.Exists(strTemp))
                {
                    return GetDefaultParamPath(); //there is no path stored, therefore use default
                }
                else
                {
                    return strTemp;
                }
            }
            set
            {
                string strNewPath = value;
                // Null or non-existent paths are ignored silently; valid ones are saved at once.
                if ((strNewPath != null) && (Directory.Exists(strNewPath)))
                {
                    Properties.Settings.Default.ParamPath = strNewPath;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// This property is the Setter/Getter for the selected language code 
        /// </summary>
        public string strLanguageCode
        {
            get
            {
                return Properties.Settings.Default.LanguageCode;
            }
            set
            {
                string strNewPath = value;
                // Only null is rejected; the code is not checked against the available languages.
                if ((strNewPath != null))
                {
                    Properties.Settings.Default.LanguageCode = strNewPath;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// This method returns the ip list as a list with string.
        /// </summary>
        /// <returns></returns>
        public List<string> GetIPList()
        {
            string strListIP = Properties.Settings.Default.IPList;
            List<string> lstReturn;
            // Handled separately because "".Split('|') yields one empty entry, which would appear
            // as a blank address.
            if (strListIP.Equals(""))
            {
                lstReturn = new List<string>();
            }
            else
            {
                lstReturn = new List<string>(strListIP.Split('|'));
            }
            return lstReturn;
        }

        /// <summary>
        /// This method sorts the ip and puts the new one on first place
        /// </summary>
        /// <param name="strNewIP"></param>
        public void AddIP2List(string strNewIP)
        {
            string strListIP = Properties.Settings.Default.IPList;
            List<string> lstIP = new List<string>();
            try
            {
                if (!strListIP.Equals(""))
                {
                    lstIP = new List<string>(strListIP.Split('|'));
                }
            }
            catch
            {
                lstIP = new List<string>();
            }

            try
            {
                // Three cases: a new address, an address already first, or an address further
                // down.
                int iIndex = lstIP.FindIndex(x => x.Equals(strNewIP));
                if (iIndex < 0)
                {
                    lstIP.Sort();
                    lstIP.Insert(0, strNewIP);
                }
                else
                {
                    if (iIndex == 0)
                    {
                        // Already first, so nothing changes and nothing is saved.
                        return;
                    }
                    lstIP.Sort();
                    iIndex = lstIP.FindIndex(x => x.Equals(strNewIP));
                    strListIP = lstIP[iIndex];
                    lstIP.RemoveAt(iIndex);
                    lstIP.Insert(0, strListIP);
                }
                strListIP = string.Join("|", lstIP);
            }
            catch
            {
                // Any failure leaves the stored list unchanged.
                return;
            }
            Properties.Settings.Default.IPList = strListIP;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Clears the saved IP List
        /// </summary>
        public void ClearIPList()
        {
            Properties.Settings.Default.IPList = "";
        }

        /// <summary>
        /// This method copies all files in source path to the target path.  
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void RecursiveCopy(DirectoryInfo source, DirectoryInfo target)
        {
            //Copy the sub folders
            try
            {
                // Subfolders are copied before files, and hidden entries are skipped at every
                // level. CreateSubdirectory reuses a target folder that already exists.
                foreach (DirectoryInfo dir in source.GetDirectories())
                {
                    if ((dir.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        RecursiveCopy(dir, target.CreateSubdirectory(dir.Name));
                    }
                }
            }
            catch
            {
            }

            //Copy the files
            try
            {
                foreach (FileInfo myFileInfo in source.GetFiles())
                {
                    if ((myFileInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        try
                        {
                            // Existing target files are overwritten. A failing file is skipped so
                            // the rest still copy.
                            myFileInfo.CopyTo(Path.Combine(target.FullName, myFileInfo.Name), true);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return;
        }

        /// <summary>
        /// This method returns the name of the company folder 
        /// </summary>
        /// <returns></returns>
        private string GetCompanyPath()
        {
            string strPath = "Contoso Systems";
            // The folder name comes from the default language strings when they define it;
            // otherwise the built-in name is used.
            if (App.MyLanguageHandler.DefaultLanguageStrings.ContainsKey("AssemblyCompanyPath"))
            {
                strPath = App.MyLanguageHandler.DefaultLanguageStrings["AssemblyCompanyPath"];
            }
            return strPath;
        }

        /// <summary>
        /// Same lookup as the company folder, for the program folder name.
        /// </summary>
        public string GetProgramName()
        {
            string strPath = "Gartario-Tool Pro";
            if (App.MyLanguageHandler.DefaultLanguageStrings.ContainsKey("AssemblyToolName"))
            {
                strPath = App.MyLanguageHandler.DefaultLanguageStrings["AssemblyToolName"];
            }
            return strPath;
        }

        /// <summary>
        /// This method returns the path of the default parameter folder 
        /// </summary>
        /// <param name="strFolder"></param>
        /// <returns></returns>
        private string GetDefaultParamPath(string strFolder = null)
        {
            // Documents\<company>\<program>, plus the given subfolder if there is one.
            string strPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + GetCompanyPath() + "\\" + GetProgramName();
            if (strFolder != null)
            {
                strPath = strPath + "\\" + strFolder;
            }
            //Is this folder existing?
            if (!Directory.Exists(strPath))
            {
                try
                {
                    Directory.CreateDirectory(strPath);
                }
                catch
                {
                    // If the folder can't be created, the shared application data folder itself is
                    // returned, without company, program or subfolder parts.
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
            }
            return strPath;
        }

        public bool Save_Settings()
        {
            return true;
        }
    }
}
