/*
 * Static helpers for ASCII and big-endian byte conversion, a fixed-position date/time text format,
 * and event-log output. DateTimeToString writes the format that StringToDateTime reads back.
 * StringToDateTime checks each digit field with StringToDateTimePart and falls back to a
 * culture-based ParseExact. AddApplicationEventLogEntry does its event-log work on a separate
 * thread for each call.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace GartarioServiceLibrary.HelperClass
{
    public static class Helper
    {
        /// <summary>
        /// German culture for the ParseExact fallback: its date separator is '.', so the '/' in
        /// that format string matches the dots that DateTimeToString writes.
        /// </summary>
        static System.Globalization.CultureInfo m_oCultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
        /// <summary>
        /// Set once this process has created the event source, so creation is attempted only once.
        /// </summary>
        static bool s_bCreateSource = false;

        /// <summary>
        ///     Given a string. It will return its ASCII bytes.
        /// </summary>
        /// <param name="str">The string that we wish to convert.</param>
        /// <returns>Returns an array of bytes.</returns>
        public static Byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        public static String ByteArrayToString(Byte[] arr)
        {
            char[] charsToTrim = { '\0' };

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            // Drops trailing NUL padding, then replaces every character that is not a word
            // character, '.', '@' or '-' with '_'; e.g. the bytes of "a b" followed by two NULs
            // give "a_b".
            return Regex.Replace(encoding.GetString(arr).TrimEnd(charsToTrim), @"[^\w\.@-]", "_");
        }

        public static UInt16 GetShortFromArray(Byte[] aucData, int nPos)
        {
            // Big-endian: the byte at nPos is the high byte, e.g. {0x12, 0x34} gives 0x1234; the
            // increments only move the local copy of nPos.
            return (UInt16)((aucData[nPos++] << 8) | aucData[nPos++]);
        }

        public static Byte[] GetArrayFromShort(UInt16 usValue)
        {
            Byte[] aucData = { ((Byte)(usValue >> 8)), ((Byte)usValue)};
            return aucData;
        }

        public static UInt32 GetIntFromArray(Byte[] aucData, int nPos)
        {
            UInt32 unValue;

            // Four bytes big-endian, e.g. 01 02 03 04 gives 0x01020304; nPos + 3 must lie inside
            // the array.
            unValue = aucData[nPos++];
            unValue = (unValue << 8) | aucData[nPos++];
            unValue = (unValue << 8) | aucData[nPos++];
            unValue = (unValue << 8) | aucData[nPos++];

            return unValue;
        }

        public static Byte[] GetArrayFromInt(UInt32 unValue)
        {
            Byte[] aucData = new Byte[4];

            aucData[0] = (Byte)(unValue >> 24);
            aucData[1] = (Byte)(unValue >> 16);
            aucData[2] = (Byte)(unValue >> 8);
            aucData[3] = (Byte)unValue;

            return aucData;
        }

        public static UInt64 GetLongFromArray(Byte[] aucData, int nPos)
        {
            int nNum;
            UInt64 ullBuffer = 0;

            for (nNum = 0; nNum < 8; nNum++)
            {
                // Each step shifts the earlier bytes up by one byte, so the byte at nPos ends up
                // most significant.
                ullBuffer = (ullBuffer<<8) | aucData[nPos++];
            }
            return ullBuffer;
        }

        public static Byte[] GetArrayFromLong(UInt64 ulValue)
        {
            int nNum;
            Byte[] aucData = new Byte[8];

            for (nNum = 7; nNum >= 0; nNum--)
            {
                // Filling from index 7 downward while shifting right puts the least significant
                // byte last, matching GetLongFromArray.
                aucData[nNum] = (Byte)ulValue;
                ulValue = ulValue >> 8;
            }

            return aucData;
        }

        public static DateTime StringToDateTime(string strDateTime)
        {
            int[] anDateTime = new int[7];
            bool bSuccess = true;

            try
            {
                // Fields sit at fixed offsets, and the separator characters at positions 4, 7, 10,
                // 13, 16 and 19 are never checked; a part that fails gives -1.
                anDateTime[0] = StringToDateTimePart(strDateTime, 0, 4);    // 4 Digits Jahr
                anDateTime[1] = StringToDateTimePart(strDateTime, 5, 2);    // 2 Digits Monat
                anDateTime[2] = StringToDateTimePart(strDateTime, 8, 2);    // 2 Digits Tag
                anDateTime[3] = StringToDateTimePart(strDateTime, 11, 2);   // 2 Digits Stunde
                anDateTime[4] = StringToDateTimePart(strDateTime, 14, 2);   // 2 Digits Minute
                anDateTime[5] = StringToDateTimePart(strDateTime, 17, 2);   // 2 Digits Sekunde
                anDateTime[6] = StringToDateTimePart(strDateTime, 20, 3);   // 3 Digits MilliSekunde

                foreach (int nValue in anDateTime)
                {
                    if (nValue < 0)
                    {
                        bSuccess = false;
                    }
                }

                // Any -1 part, or a constructor exception for out-of-range values such as month
                // 13, falls through to ParseExact, which throws if the text does not match its
                // format either.
                if (bSuccess == true)
                {
                    //  year,month,day,hour,minute,second,millisecond
                    return new DateTime(anDateTime[0], anDateTime[1], anDateTime[2], anDateTime[3], anDateTime[4], anDateTime[5], anDateTime[6]);
                }
            }
            catch
            {
            }

            return DateTime.ParseExact(strDateTime, "yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfo);
        }

        private static int StringToDateTimePart(string strDateTime, int nStart, int nLength)
        {
            try
            {
                String strTemp;

                // When at least two characters follow the field, the first of them must not be a
                // digit, so a field longer than expected (e.g. a five-digit year) is rejected; a
                // string that ends before the field ends gives -1.
                if (strDateTime.Length > (nStart + nLength + 1))
                {
                    strTemp = strDateTime.Substring(nStart + nLength, 1);
                    if (strTemp.All(char.IsDigit) == true)
                    {
                        return -1;
                    }
                }
                else if (strDateTime.Length < (nStart + nLength))
                {
                    return -1;
                }

                strTemp = strDateTime.Substring(nStart, nLength);
                // char.IsDigit also accepts non-ASCII digits; if int.Parse then fails, the catch
                // below turns the failure into -1.
                if (strTemp.All(char.IsDigit) == true)
                {
                    return int.Parse(strTemp);
                }
                return -1;
            }
            catch
            {
            }

            return -1;
        }

        public static String DateTimeToString(DateTime oDateTime)
        {
            // Writes three millisecond digits plus a literal 0, e.g. millisecond 45 gives "0450",
            // so the text fits the four-digit fraction of the ParseExact fallback; the
            // 24-character result also passes the fast path of StringToDateTime.
            return String.Format("{0:yyyy}.{0:MM}.{0:dd} {0:HH}:{0:mm}:{0:ss} {1,3:D3}0", oDateTime, oDateTime.Millisecond);
        }

        #region EVENTLOG

        public static void AddServerDebugLogEntry(Exception ex, string strInfo = null)
        {
        }

        public static void WriteStringToLogFile(string strLogMessage)
        {
        }

        /// <param name="strMessage">Character sets may be of any length.Embedded characters should represent readable text.</param>
        /// <param name="oEventLogEntryType"></param>
        public static void AddApplicationEventLogEntry(string strMessage, EventLogEntryType oEventLogEntryType)
        {
            try
            {
                // Each call starts its own thread, so the caller does not wait on event-log
                // access; exceptions inside the thread are swallowed.
                Thread oThread = new Thread(delegate ()
                {
                    try
                    {
                        string strSource = "GartarioWindowsService";
                        string strLog = "Application";
                        if (!EventLog.SourceExists(strSource))
                        {
                            // On the call that creates the source, the message goes only to trace
                            // and the log file, not to the event log.
                            if (!s_bCreateSource)
                            {
                                EventLog.CreateEventSource(strSource, strLog);
                                Helper.TraceWriteLine("CreatedEventSource " + strSource);
                                s_bCreateSource = true;
                            }
                        }
                        else
                        {
                            EventLog oEventLog = new EventLog();
                            oEventLog.Source = strSource;
                            oEventLog.WriteEntry(strMessage, oEventLogEntryType, 0);
                        }
                        Helper.TraceWriteLine(strMessage);
                        Helper.WriteStringToLogFile(strMessage);
                    }
                    catch
                    {
                    }
                });
                oThread.Name = "ServerApplicationLogThread";
                oThread.Start();
            }
            catch (Exception ex)
            {
                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + ex.Message);
            }
        }

        public static void TraceWriteLine(string strMessage)
        {
        }
        #endregion EVENTLOG
    }
}
