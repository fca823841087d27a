using GartarioWCFLibrary.Model;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace GartarioWCFLibrary.HelperClass
{
    public static class Helper
    {
        /// <summary>
        /// A fixed culture is used for the fallback parse, so the result does not depend on the
        /// culture of the machine.
        /// </summary>
        static private CultureInfo m_oCultureInfo = CultureInfo.CreateSpecificCulture("de-DE");

        /// <summary>
        /// Converts string to byte[] by ASCII
        /// </summary>
        /// <param name="str">string</param>
        /// <returns>byte array</returns>
        public static byte[] StringToByteArray(string str)
        {
            return new ASCIIEncoding().GetBytes(str);
        }

        /// <summary>
        /// Converts byte[] to string by ASCII
        /// </summary>
        /// <param name="arr">byte array</param>
        /// <returns>string</returns>
        public static string ByteArrayToString(byte[] arr)
        {
            char[] delime = new char[] { '\0' };
            // Trailing NUL bytes from fixed-length fields are stripped. Embedded NULs and
            // non-ASCII bytes stay in the result, the latter as '?'.
            return new ASCIIEncoding().GetString(arr).TrimEnd(delime);
        }

        /// <summary>
        /// Returns a Value from a byte array on position
        /// </summary>
        /// <param name="aucData">byte array with data</param>
        /// <param name="nPos">position in bytefield</param>
        /// <returns>Value ushort</returns>
        public static ushort GetShortFromArray(byte[] aucData, int nPos)
        {
            // Big-endian: the byte at nPos is the high byte. For example, {0x12, 0x34} gives
            // 0x1234. It throws if nPos + 1 is past the end.
            return (ushort)((aucData[nPos++] << 8) + aucData[nPos++]);
        }

        /// <summary>
        ///  Returns a Byte array from value
        /// </summary>
        /// <param name="usValue">ushort value </param>
        /// <returns></returns>
        public static byte[] GetArrayFromShort(ushort usValue)
        {
            byte[] aucData = new byte[2];

            aucData[0] = (byte)(usValue >> 8);
            aucData[1] = (byte)(usValue);
            return aucData;
        }

        /// <summary>
        /// Returns a UInt32 Value from a byte array on position
        /// </summary>
        /// <param name="aucData">UInt8 array with data</param>
        /// <param name="nPos">position in bytefield</param>
        /// <returns>Value uint</returns>
        public static uint GetIntFromArray(byte[] aucData, int nPos)
        {
            // Big-endian, four bytes from nPos. For example, {0x00, 0x00, 0x01, 0x02} gives 258. A
            // top byte of 0x80 or more overflows the int shift, and the cast back to uint restores
            // the bit pattern.
            return (UInt32)((aucData[nPos++] << 24)
                + (aucData[nPos++] << 16)
                + (aucData[nPos++] << 8)
                + aucData[nPos++]);
        }

        /// <summary>
        ///  Returns a Byte array from value
        /// </summary>
        /// <param name="unValue">uint value </param>
        /// <returns></returns>
        public static byte[] GetArrayFromInt(uint unValue)
        {
            byte[] aucData = new byte[4];

            aucData[0] = (byte)(unValue >> 24);
            aucData[1] = (byte)(unValue >> 16);
            aucData[2] = (byte)(unValue >> 8);
            aucData[3] = (byte)(unValue);
            return aucData;
        }

        /// <summary>
        /// Returns a UInt64 Value from a byte array on position
        /// </summary>
        /// <param name="aucData">UInt8 array with data</param>
        /// <param name="nPos">position in bytefield</param>
        /// <returns>Value ulong</returns>
        public static ulong GetLongFromArray(byte[] aucData, int nPos)
        {
            int nI;
            ulong ulValue = 0;

            // Reads eight bytes big-endian, each one shifting the earlier ones up, so the byte at
            // nPos ends up most significant.
            for (nI = 0; nI < 8; nI++)
            {
                ulValue = (ulValue << 8) + aucData[nPos++];
            }
            return ulValue;
        }

        /// <summary>
        ///  Returns a Byte array from value
        /// </summary>
        /// <param name="ulValue">ulong value </param>
        /// <returns></returns>
        public static byte[] GetArrayFromLong(ulong ulValue)
        {
            int nI;
            byte[] aucData = new byte[8];

            // Fills from the last index backwards, so the low byte lands at index 7 (big-endian),
            // which matches GetLongFromArray.
            for (nI = 7; nI >= 0; nI--)
            {
                aucData[nI] = (byte)ulValue;
                ulValue >>= 8;
            }
            return aucData;
        }

        /// <summary>
        /// Converts string to date time
        /// Format "2010.12.26 22:10:10 1000" 
        /// </summary>
        /// <param name="strDateTime">string</param>
        /// <returns>date time</returns>
        public static DateTime StringToDateTime(string strDateTime)
        {
            // Fixed positions expect "YYYY.MM.DD HH:MI:SS mmm". Any separator character is
            // accepted, and the field after the seconds is read as milliseconds from its first
            // three digits.
            int[] anPart = new int[7];
            bool bNumber = true;

            try
            {
                anPart[0] = StringToDateTimePart(strDateTime, 0, 4); // YYYY
                anPart[1] = StringToDateTimePart(strDateTime, 5, 2); // MM
                anPart[2] = StringToDateTimePart(strDateTime, 8, 2); // DD
                anPart[3] = StringToDateTimePart(strDateTime, 11, 2); // HH
                anPart[4] = StringToDateTimePart(strDateTime, 14, 2); // MI
                anPart[5] = StringToDateTimePart(strDateTime, 17, 2); // SS
                anPart[6] = StringToDateTimePart(strDateTime, 20, 3); // MS
                // Any part marked -1 (missing or not numeric) skips the fast path and falls back
                // to ParseExact.
                foreach (int nI in anPart)
                {
                    if (nI < 0)
                    {
                        bNumber = false;
                    }
                }
                if (bNumber)
                {
                    return new DateTime(anPart[0], anPart[1], anPart[2], anPart[3], anPart[4], anPart[5], anPart[6]);
                }
            }
            catch
            {
            }
            // The fallback needs '/' separators and four fraction digits. A string that fits
            // neither form throws FormatException to the caller.
            return DateTime.ParseExact(strDateTime, "yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfo);
        }

        private static int StringToDateTimePart(string strDateTime, int nStart, int nLength)
        {
            try
            {
                string strHelp;
                // If the character right after the field is still a digit, the field is longer
                // than expected, so the part is rejected rather than truncated.
                if (strDateTime.Length > nStart + nLength + 1)
                {
                    strHelp = strDateTime.Substring(nStart + nLength, 1);
                    if (strHelp.All(char.IsDigit))
                    {
                        return -1;
                    }
                }
                else if (strDateTime.Length < nStart + nLength)
                {
                    return -1;
                }
                strHelp = strDateTime.Substring(nStart, nLength);
                if (strHelp.All(char.IsDigit))
                {
                    return Int32.Parse(strHelp);
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Converts date time to string 
        /// Format "2010.12.26 22:10:10 1000" 
        /// </summary>
        /// <param name="oDateTime">date time</param>
        /// <returns>string</returns>
        public static string DateTimeToString(DateTime oDateTime)
        {
            // Prints three millisecond digits and then a literal '0', giving a four-digit
            // fraction. For example, 5 ms is written as "0050". StringToDateTime reads back only
            // the first three digits.
            return string.Format("{0:yyyy}.{0:MM}.{0:dd} {0:HH}:{0:mm}:{0:ss} {1,3:D3}0", oDateTime, oDateTime.Millisecond);
        }

        /// <summary>
        /// Replaces for set resource
        /// </summary>
        public static string StringToResource(string strTemp)
        {
            string strResource = strTemp;

            // Each of these characters is replaced by '_'. Other characters pass through
            // unchanged.
            string strRemove = " \"!?.,;/";
            for (int nI = 0; nI < strRemove.Length; nI++)
            {
                char ch = strRemove[nI];
                strResource = strResource.Replace(ch, '_');
            }
            return strResource;
        }

        /// <summary>
        /// Prints a message in console
        /// </summary>
        /// <param name="strMessage">string for print</param>
        public static void ConsoleWriteLine(String strMessage) { }

        /// <summary>
        /// Return true if ReturnCode isn't OK or ParameterNotChanged
        /// </summary>
        /// <param name="oRC">return code</param>
        /// <returns>true if ReturnCode isn't OK or ParameterNotChanged</returns>
        public static bool IsError(ReturnCode oRC)
        {
            // ParameterNotChanged counts as success, like OK.
            return ((oRC != ReturnCode.OK) && (oRC != ReturnCode.ParameterNotChanged));
        }

        static bool s_bCreateSource = false;

        /// <summary>
        /// Adds message to application event log.
        /// </summary>
        /// <param name="strMessage">Message text</param>
        /// <param name="oEventLogEntryType">Message type</param>
        public static void AddApplicationEventLogEntry(string strMessage,
            EventLogEntryType oEventLogEntryType)
        {
            try
            {
                Thread oThread;
                // The write runs on its own thread so that slow event log access never blocks the
                // caller. All failures are swallowed.
                oThread = new Thread(delegate ()
                {
                    try
                    {
                        string strSource = "GartarioWCFLibraryCom";
                        string strLog = "Application";

                        // When the source does not exist yet, it is only created and this message
                        // is dropped. Writing starts with later calls, once the source is
                        // registered.
                        if (!EventLog.SourceExists(strSource))
                        {
                            // The flag stops repeated creation attempts in this process, for
                            // example when creation needs rights the process lacks.
                            if (!s_bCreateSource)
                            {
                                EventLog.CreateEventSource(strSource, strLog);
                                s_bCreateSource = true;
                            }
                        }
                        else
                        {
                            EventLog eventLog = new EventLog();
                            eventLog.Source = strSource;
                            eventLog.WriteEntry(strMessage, oEventLogEntryType, 0);
                        }
                    }
                    catch
                    {
                    }
                });
                oThread.Name = "ServerApplicationLogThread";
                oThread.Start();
            }
            catch
            {
            }
        }
    }
}
