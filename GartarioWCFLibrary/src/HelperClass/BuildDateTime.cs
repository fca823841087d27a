using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace GartarioWCFLibrary.HelperClass
{
  public static class BuildDateTime
  {
    private static DateTime s_oBuildDateTime;
    private static bool s_bReadDateTime;

    private static void ClearStruct()
    {
      _IMAGE_FILE_HEADER oIMAGE_FILE_HEADER = new _IMAGE_FILE_HEADER();

      oIMAGE_FILE_HEADER.Machine=0;
      oIMAGE_FILE_HEADER.NumberOfSections=0;
      oIMAGE_FILE_HEADER.TimeDateStamp=0;
      oIMAGE_FILE_HEADER.PointerToSymbolTable=0;
      oIMAGE_FILE_HEADER.NumberOfSymbols=0;
      oIMAGE_FILE_HEADER.SizeOfOptionalHeader=0;
      oIMAGE_FILE_HEADER.Characteristics=0;
    }

    /// <summary>
    /// Reads the file once and caches the result, including default(DateTime) when the file was
    /// missing.
    /// </summary>
    public static DateTime GetBuildDateTime(Assembly assembly)
    {
      if(!s_bReadDateTime)
      {
        s_oBuildDateTime = BuildDateTime.ReadBuildDateTime(assembly);
        s_bReadDateTime=true;
      }
      return s_oBuildDateTime;
    }
    public static DateTime ReadBuildDateTime(Assembly assembly)
    {
      // value type buffer
      byte[] buffer;
      // skipped buffer
      byte[] skippedBuffer;

      // default DateTime if the file is missing
      DateTime oBuildDateTime = default(DateTime);

      if(File.Exists(assembly.Location))
      {
        // Size reference type and value type (marshal size is 20)
        buffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];

        using (FileStream fileStream = new FileStream(assembly.Location, 
                FileMode.Open, FileAccess.Read))
        {
          // Skip First 60 bytes of the file and read the next 4 bytes
          fileStream.Position = 60;
          // read start position value to position the pointer
          fileStream.Read(buffer, 0, 4);

          // re position pointer on "PE\0\0" signature of Image File Header
          // position = value of 4 bytes
          fileStream.Position = BitConverter.ToUInt32(buffer, 0);
        
          // The 4 signature bytes are read only to move past them.
          skippedBuffer = new byte[4];
          // read 4 bytes "PE\0\0"
          fileStream.Read(skippedBuffer, 0, skippedBuffer.Length);

          // we are on the Image File Header
          // read the image file header into the buffer
          fileStream.Read(buffer, 0, buffer.Length);
        }
        // Pinned so PtrToStructure reads from a fixed address.
        GCHandle gcHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

        try
        {
          // convert to structure
          _IMAGE_FILE_HEADER imageFileHeader = (_IMAGE_FILE_HEADER)
                  Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), 
                  typeof(_IMAGE_FILE_HEADER));

          // get linker timestamp in UTC
          oBuildDateTime = TimeZone.CurrentTimeZone.ToLocalTime(
                  new DateTime(1970,1,1)+new TimeSpan(
                  imageFileHeader.TimeDateStamp*10000000L));
        }
        finally
        {
          // release the pinned buffer
          gcHandle.Free();
        }
      }
      return oBuildDateTime;
    }

    // structure "PE\0\0"
    private struct _IMAGE_FILE_HEADER
    {
      public UInt16 Machine;
      public UInt16 NumberOfSections;
      public UInt32 TimeDateStamp;
      public UInt32 PointerToSymbolTable;
      public UInt32 NumberOfSymbols;
      public UInt16 SizeOfOptionalHeader;
      public UInt16 Characteristics;
    }
  }
}
