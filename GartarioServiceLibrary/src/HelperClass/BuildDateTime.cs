/*
 * Reads the link time stamp from the COFF file header of an assembly's file on disk and turns it
 * into a local DateTime. ReadBuildDateTime follows the offset stored at byte 60 of the file to the
 * PE header, skips the four-byte signature, and copies the header bytes into a pinned buffer
 * mapped onto _IMAGE_FILE_HEADER. GetBuildDateTime calls it once and keeps the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GartarioServiceLibrary.HelperClass
{
    public static class BuildDateTime
    {
        #region CLASS
        struct _IMAGE_FILE_HEADER
        {
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            public UInt32 TimeDateStamp;
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }
        #endregion CLASS

        #region FIELD
        static DateTime s_oBuildDateTime;
        static bool s_bReadDateTime;
        #endregion FIELD

        #region METHODE
        private static void ClearStruct()
        {
            _IMAGE_FILE_HEADER _Struct = new _IMAGE_FILE_HEADER();
            _Struct.Machine = 0;
            _Struct.NumberOfSections = 0;
            _Struct.TimeDateStamp = 0;
            _Struct.PointerToSymbolTable = 0;
            _Struct.NumberOfSymbols = 0;
            _Struct.SizeOfOptionalHeader = 0;
            _Struct.Characteristics = 0;
        }

        /// <summary>
        /// Only the first call reads a file; later calls return the stored value without looking at
        /// their assembly argument, and a default DateTime from a missing file is kept as well.
        /// </summary>
        public static DateTime GetBuildDateTime(Assembly assembly)
        {
            if (!s_bReadDateTime)
            {
                s_oBuildDateTime = ReadBuildDateTime(assembly);
                s_bReadDateTime = true;
            }

            return s_oBuildDateTime;
        }
        public static DateTime ReadBuildDateTime(Assembly assembly)
        {
            const int c_PeHeaderOffset = 60;

            if (File.Exists(assembly.Location))
            {
                // Sized for the larger of the header and the four-byte offset, so both reads fit
                // in one buffer.
                byte[] b = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
                using (FileStream fs = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
                {
                    fs.Position = c_PeHeaderOffset;
                    fs.Read(b, 0, 4);
                    fs.Position = BitConverter.ToUInt32(b, 0);
                    // This four-byte read skips the PE signature, so the next read starts at the
                    // file header.
                    fs.Read(b, 0, 4);
                    fs.Read(b, 0, b.Length);
                }
                GCHandle h = GCHandle.Alloc(b, GCHandleType.Pinned);
                try
                {
                    _IMAGE_FILE_HEADER _Struct = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(
                        h.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));

                    // TimeDateStamp counts seconds since the Unix epoch and is widened to long
                    // before the multiply, e.g. 86400 gives one day; the sum is then treated as
                    // UTC and converted to local time.
                    return TimeZone.CurrentTimeZone.ToLocalTime(
                        new DateTime(1970, 1, 1) + new System.TimeSpan(_Struct.TimeDateStamp * TimeSpan.TicksPerSecond));
                }
                finally
                {
                    h.Free();
                }
            }
            else
            {
                // Assemblies with no file at their Location get DateTime.MinValue.
                return new DateTime();
            }
        }
        #endregion METHODE
    }
}
