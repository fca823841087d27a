/*
 * Maps numeric firmware IDs to firmware image files shipped beside the executing assembly, and
 * uses those images to judge whether a device's firmware can be updated or is out of date. The
 * constructor reads the date of each shipped image once into a per-ID cache. The query methods
 * then compare a device's reported firmware against that cache by ID. IsFirmwareUpToDate also
 * records when a device carries newer firmware than the shipped image for its ID, and
 * ShowGartarioToolUpdateAvailable reports that once. A separate table groups IDs into sets used to
 * decide whether a firmware ID may be changed.
 */
using System;
using System.Reflection;

namespace WelriRix
{
    public class FirmwareFileVersion
    {
        /// <summary>
        /// Indexed by firmware ID. Only entries ending in ".hex" name a shipped image. Every other
        /// entry is a placeholder, and the methods here treat such an ID as having no file, no path
        /// and no update.
        /// </summary>
        private static readonly string[] c_astrHexFileName = new string[]
        {
            "FWID_NONE",                          // 0
            "FWID_DEBUG",                         // 1
            "Gartario_PX_CE.hex",                    // 2
            "FWID_GARTARIO_PX_BL",                   // 3
            "FWID_DASM_MODULE",                   // 4
            "FWID_DASM_MODULE_BL",                // 5
            "FWID_IO_MODULE",                     // 6
            "FWID_IO_MODULE_BL",                  // 7
            "T1A2A_2015_C.hex",                   // 8
            "FWID_GARTARIO_1A2A_2015_BL",            // 9
            "T3A_2015_C.hex",                     // 10
            "FWID_GARTARIO_3A_2015_BL",              // 11
            "T1A2A_2015_SEMI_C.hex",              // 12
            "T1A_2015_SEMI_C_BL",                // 13
            "FWID_NONE",                          // 14
            "FWID_DEBUG",                         // 15
            "FWID_NONE",                          // 16
            "FWID_DEBUG",                         // 17
            "DC_Elimination_C.hex",               // 18
            "FWID_DC_ELIMINATION_BL",             // 19
            "Basic_Bus_Module_CE.hex",            // 20
            "FWID_BASIC_BUS_MODULE_BL",           // 21
            "FWID_NONE",                          // 22
            "FWID_DEBUG",                         // 23
            "Gartario_PX_V2_CE.hex",                 // 24
            "FWID_GARTARIO_PXv2_C_BL",               // 25
            "FWID_NONE",                          // 26
            "FWID_DEBUG",                         // 27
            "TAplus_1A2A_CE.hex",                 // 28
            "FWID_GARTARIO_Aplus_1A2A_BL",           // 29
            "TAplus_3A_CE.hex",                   // 30
            "FWID_GARTARIO_Aplus_3A_BL",             // 31
            "FWID_NONE",                          // 32
            "FWID_DEBUG",                         // 33
            "TAplus_1A_C30_C.hex",                // 34
            "FWID_GARTARIO_Aplus_C30_BL",            // 35
            "FWID_NONE",                          // 36
            "FWID_DEBUG",                         // 37
            "Gartario_XD_C_CE.hex",                  // 38
            "FWID_GARTARIO_XD_C_BL",                 // 39
            "FWID_NONE",                          // 40
            "FWID_DEBUG",                         // 41
            "ATE_MEASUREMENT.hex",                // 42
            "FWID_GARTARIO_ATE_MEASUREMENT",         // 43
            "Basic_Bus_Module_V2_CE.hex",         // 44
            "FWID_BASIC_BUS_MODULE_V2_BL",        // 45
            "Advanced_Bus_Module_CE.hex",         // 46
            "FWID_ADVANCED_BUS_MODULE_BL"         // 47
        };

        /// <summary>
        /// Parallel to the file-name table and indexed by the same firmware ID, with 48 entries in
        /// both. GetFirmwareResourceString returns an entry as it stands.
        /// </summary>
        private static readonly string[] c_astrResourceString = new string[]
        {
            "Default",    // 0
            "Default",    // 1
            "L2",         // 2
            "Default",    // 3
            "L200",       // 4
            "Default",    // 5
            "L110",       // 6
            "Default",    // 7
            "L3",         // 8
            "Default",    // 9
            "L3",         // 10
            "Default",    // 11
            "L3",         // 12
            "Default",    // 13
            "Default",    // 14
            "Default",    // 15
            "Default",    // 16
            "Default",    // 17
            "L201",       // 18
            "Default",    // 19
            "L1",         // 20
            "Default",    // 21
            "Default",    // 22
            "Default",    // 23
            "L2",       // 24
            "Default",    // 25
            "Default",    // 26
            "Default",    // 27
            "L0",    // 28
            "Default",    // 29
            "L0",         // 30
            "Default",    // 31
            "Default",    // 32
            "Default",    // 33
            "L0",  // 34
            "Default",    // 35
            "Default",    // 36
            "Default",    // 37
            "L101",       // 38
            "Default",    // 39
            "Default",    // 40
            "Default",    // 41
            "L4",         // 42
            "Default",    // 43
            "L1",         // 44
            "Default",    // 45     
            "L1",         // 46
            "Default"     // 47
        };

        /// <summary>
        /// Each row is a set of firmware IDs that belong together for an ID change. Rows are padded
        /// to equal width with FWID_NONE. GetFwIdArray returns the whole row for a matching ID.
        /// </summary>
        private static readonly GartarioWCFLibrary.Model.FirmwareIDs[,] c_aunCompatibleFwIds
            = new GartarioWCFLibrary.Model.FirmwareIDs[,]
        {
            {
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_GARTARIO_1A2A_2015,
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_GARTARIO_3A_2015,
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_NONE,
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_NONE
            },
            {
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_GARTARIO_Aplus_1A2A,
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_GARTARIO_Aplus_3A,
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_NONE,
                GartarioWCFLibrary.Model.FirmwareIDs.FWID_NONE
            }
        };

        /// <summary>
        /// Holds the cached image date per firmware ID and has the same length as the file-name
        /// table. An entry stays at default(DateTime) when the ID has no shipped image or its file
        /// could not be read.
        /// </summary>
        private System.DateTime[] m_aoDateTime = new System.DateTime[c_astrHexFileName.Length];

        private string m_strFirmwarePath;

        /// <summary>
        /// Set by IsFirmwareUpToDate when a device reports updatable firmware dated later than the
        /// shipped image. Nothing clears it.
        /// </summary>
        private bool bNewGartarioTool; 
        /// <summary>
        /// Makes ShowGartarioToolUpdateAvailable report the newer-device case only once per
        /// instance.
        /// </summary>
        private bool bShowNewGartarioTool;

        public string strFirmwarePath
        {
            get { return m_strFirmwarePath; }
        }

        public FirmwareFileVersion()
        {
            // The firmware folder is resolved from the assembly file's location, so it follows the
            // install folder rather than the current working directory.
            Assembly assembly = Assembly.GetExecutingAssembly();
            m_strFirmwarePath =
                System.IO.Path.GetDirectoryName(assembly.Location)
                + "\\Resources\\Firmware";

            m_aoDateTime = new System.DateTime[c_astrHexFileName.Length];
            // Each slot is read once here. No later call refreshes the cache, so image files
            // replaced after construction are not seen.
            for (uint unFWIndex = 0; unFWIndex < m_aoDateTime.Length; ++unFWIndex)
            {
                UpdateFileState(unFWIndex);
            }
        }

        /// <summary>
        /// Reads the date embedded in the image file through ModelAccessWrapper and stores it in
        /// the cache slot for that ID.
        /// </summary>
        private void UpdateFileState(uint unFWID)
        {
            if (unFWID >= (uint)c_astrHexFileName.Length
                || !c_astrHexFileName[unFWID].EndsWith(".hex"))
            {
                m_aoDateTime[unFWID] = new DateTime();
            }
            else
            {
                // The path is joined with a backslash separator, as everywhere else in this class.
                GartarioWCFLibrary.Model.Firmware oFirmware
                    = ModelAccessWrapper.GetFirmwareInfoFromHexFile(
                        m_strFirmwarePath + '\\' + c_astrHexFileName[unFWID]);

                // A null result leaves the slot at default(DateTime), the same as for a
                // placeholder ID. A failed read therefore looks like "no image" to every caller.
                if (oFirmware == null)
                {
                    m_aoDateTime[unFWID] = new DateTime();
                }
                else
                {
                    m_aoDateTime[unFWID] = oFirmware.oDateTime;
                }
            }
        }

        /// <summary>
        /// Returns the full path of the shipped image for an ID, or null when the ID is out of
        /// range or names a placeholder.
        /// </summary>
        public string GetFirmwarePath(uint unFWID)
        {
            if (unFWID >= (uint)c_astrHexFileName.Length
                || !c_astrHexFileName[unFWID].EndsWith(".hex"))
            {
                return null;
            }

            return m_strFirmwarePath + '\\' + c_astrHexFileName[unFWID];
        }

        /// <summary>
        /// Uses the same checks as GetFirmwarePath but returns only the file name.
        /// </summary>
        public string GetFirmwareName(uint unFWID)
        {
            if (unFWID >= (uint)c_astrHexFileName.Length
                || !c_astrHexFileName[unFWID].EndsWith(".hex"))
            {
                return null;
            }

            return c_astrHexFileName[unFWID];
        }

        /// <summary>
        /// Only the range is checked. Placeholder IDs already hold default(DateTime) from the
        /// constructor, so they return that value too.
        /// </summary>
        public System.DateTime GetFirmwareDateTime(uint unFWID)
        {
            if (unFWID >= (uint)c_astrHexFileName.Length)
            {
                return new DateTime();
            }

            return m_aoDateTime[unFWID];

        }

        /// <summary>
        /// Out-of-range IDs fall back to "Default", the same value most placeholder slots hold.
        /// </summary>
        public string GetFirmwareResourceString(uint unFWID)
        {
            if (unFWID >= (uint)c_astrResourceString.Length)
            {
                return "Default";
            }

            return c_astrResourceString[unFWID];
        }

        /// <summary>
        /// Only the date parts are compared, so images from the same day count as equal whatever
        /// their time. For example, a shipped image dated one day after the device firmware gives
        /// false, and one from the same day gives true.
        /// </summary>
        public bool IsFirmwareUpToDate(GartarioWCFLibrary.Model.Firmware oFirmware)
        {
            if (oFirmware.unFirmwareID < c_astrHexFileName.Length)
            {
                // If the device carries a later date than the updatable shipped image, this tool
                // is older than the device firmware. That case is recorded for
                // ShowGartarioToolUpdateAvailable.
                if (IsFirmwareUpdatePossible(oFirmware)
                    && m_aoDateTime.Length > oFirmware.unFirmwareID
                    && m_aoDateTime[oFirmware.unFirmwareID].Date
                        < oFirmware.oDateTime.Date) bNewGartarioTool = true;

                // For an ID without a shipped image the cached date is default(DateTime), the
                // earliest possible value. The result is therefore true for every such ID.
                return m_aoDateTime[oFirmware.unFirmwareID].Date
                    <= oFirmware.oDateTime.Date;
            }
            // IDs beyond the table have no shipped image to compare against and count as up to
            // date.
            return true;
        }

        
        /// <summary>
        /// Returns true at most once per instance, and only after IsFirmwareUpToDate has seen a
        /// device newer than the shipped image. Every later call returns false.
        /// </summary>
        public bool ShowGartarioToolUpdateAvailable()
        {
            if (bNewGartarioTool && !bShowNewGartarioTool)
            {
                bShowNewGartarioTool = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Refused when the device reports the error state bit, when the ID is outside the table,
        /// or when the ID names a placeholder rather than an image.
        /// </summary>
        public bool IsFirmwareUpdatePossible(GartarioWCFLibrary.Model.Firmware oFirmware)
        {
            if (((uint)oFirmware.oFirmwareState & (uint)GartarioWCFLibrary.Model.FirmwareState.FwHasError) > 0)
            {
                return false;
            }

            if (oFirmware.unFirmwareID >= c_astrHexFileName.Length)
            {
                return false;
            }

            return c_astrHexFileName[oFirmware.unFirmwareID].EndsWith(".hex");
        }

        /// <summary>
        /// Requires the same error check as IsFirmwareUpdatePossible, a non-zero ID that appears in
        /// the compatible-ID table, and a shipped image for the current ID.
        /// </summary>
        public bool IsChangeFwIdPossible(GartarioWCFLibrary.Model.Firmware oFirmware)
        {
            if (((uint)oFirmware.oFirmwareState & (uint)GartarioWCFLibrary.Model.FirmwareState.FwHasError) > 0)
            {
                return false;
            }

            if (oFirmware.unFirmwareID == 0
                || GetFwIdArray((GartarioWCFLibrary.Model.FirmwareIDs)oFirmware.unFirmwareID) == null)
            {
                return false;
            }

            return c_astrHexFileName[oFirmware.unFirmwareID].EndsWith(".hex");
        }

        /// <summary>
        /// Scans the table row by row and returns a copy of the first row that contains the ID,
        /// padding included, so callers can modify the result without touching the table. For
        /// example, FWID_GARTARIO_3A_2015 yields the first row: its two IDs followed by two
        /// FWID_NONE entries. Returns null when no row contains the ID.
        /// </summary>
        public GartarioWCFLibrary.Model.FirmwareIDs[] GetFwIdArray(GartarioWCFLibrary.Model.FirmwareIDs oFirmwareIDs)
        {
            int rows = c_aunCompatibleFwIds.GetLength(0);
            int cols = c_aunCompatibleFwIds.GetLength(1);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    // Passing the padding value FWID_NONE matches the first row that contains it.
                    if (c_aunCompatibleFwIds[i, j].Equals(oFirmwareIDs))
                    {
                        // The copy always has the full column count, so callers must skip
                        // FWID_NONE entries themselves.
                        GartarioWCFLibrary.Model.FirmwareIDs[] array = new GartarioWCFLibrary.Model.FirmwareIDs[cols];
                        for (int k = 0; k < cols; k++)
                        {
                            array[k] = c_aunCompatibleFwIds[i, k];
                        }
                        return array;
                    }
                }
            }

            return null; 
        }
    }
}
