/*
 * Tests the data and firmware types that need no running service: parsing and comparing Link
 * values, the bit fields of a Property word, and the Intel HEX loader. HexLine builds well-formed
 * HEX records. LoadHex pushes a whole file through the same FileUpdate steps the service takes
 * (Init, AddFilePart, then IsStreamComplete with a CRC) before IntelHexMemory.LoadFile reads it.
 * The image, fit and refusal tests are built on these two helpers.
 */
using System;
using System.Text;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.FirmwareFile;
using GartarioServiceLibrary.Service.WCF;
using Xunit;

namespace GartarioTests
{
    public class DataTests
    {
        /// <summary>
        /// A Link always has five bytes, and every missing or empty part becomes 255, so "3__4"
        /// gives 3, 255, 4, 255, 255.
        /// </summary>
        [Theory]
        [InlineData("0_0_1_0_5", new byte[] { 0, 0, 1, 0, 5 })]
        [InlineData("2_1", new byte[] { 2, 1, 255, 255, 255 })]
        [InlineData("3__4", new byte[] { 3, 255, 4, 255, 255 })]
        public void LinkIsParsedFromItsString(string strLink, byte[] aucExpected)
        {
            Assert.Equal(aucExpected, new Link(strLink).GetArray());
        }

        [Fact]
        public void LinksAreEqualByValue()
        {
            Link oLink = new Link(new byte[] { 2, 0, 1 });
            Assert.Equal(new byte[] { 2, 0, 1, 255, 255 }, oLink.GetArray());
            Assert.True(oLink.Equals(new Link(oLink)));
            Assert.Equal(oLink.GetHashCode(), new Link(oLink).GetHashCode());
            // Four bytes pad to 2, 0, 1, 0, 255, which differs from 2, 0, 1, 255, 255 in the
            // fourth position.
            Assert.False(oLink.Equals(new Link(new byte[] { 2, 0, 1, 0 })));
            Assert.Equal(new byte[] { 255, 255, 255, 255, 255 }, new Link((byte[])null).GetArray());
        }

        [Fact]
        public void PropertyWordIsDecoded()
        {
            // actual value (0x10), S16 (5 << 8), unit TIME_UTC (35 << 13)
            Property oProperty = new Property(0x10UL | (5UL << 8) | (35UL << 13));
            Assert.True(oProperty.bActualValue);
            Assert.False(oProperty.bInternal);
            Assert.Equal(PropertyTyp.S16, oProperty.oTyp);
            Assert.Equal(PropertyUnit.TIME_UTC, oProperty.oUnit);
            // The internal flag is bit 0x20, apart from the actual-value bit 0x10.
            Assert.True(new Property(0x20UL).bInternal);
        }

        /// <summary>
        /// Builds one Intel HEX record: byte count, big-endian address, record type, data, and then
        /// the two's complement of the byte sum, so that all bytes add to zero modulo 256. For
        /// example, HexLine(4, 0, 0x00, 0x01) sums 2 + 4 + 1 = 7, appends 0xF9 and gives
        /// ":020000040001F9".
        /// </summary>
        private static string HexLine(byte ucType, ushort usAddress, params byte[] aucData)
        {
            byte[] aucLine = new byte[4 + aucData.Length];
            aucLine[0] = (byte)aucData.Length;
            aucLine[1] = (byte)(usAddress >> 8);
            aucLine[2] = (byte)usAddress;
            aucLine[3] = ucType;
            Array.Copy(aucData, 0, aucLine, 4, aucData.Length);
            int nSum = 0;
            foreach (byte ucData in aucLine)
            {
                nSum += ucData;
            }
            return ":" + BitConverter.ToString(aucLine).Replace("-", "") + ((byte)(-nSum)).ToString("X2") + "\r\n";
        }

        /// <summary>
        /// Hands the file to a FileUpdate as the service receives it and loads it from there
        /// </summary>
        private static IntelHexMemory LoadHex(string strFile, out ReturnCode oRC)
        {
            byte[] aucFile = Encoding.ASCII.GetBytes(strFile);
            FileUpdate oFileUpdate = new FileUpdate();
            // The four Init bytes are the file length in big-endian order; only the low two are
            // filled, so this helper covers files up to 65535 bytes.
            Assert.Equal(ReturnCode.OK, oFileUpdate.Init("P", new byte[] { 0, 0, (byte)(aucFile.Length >> 8), (byte)aucFile.Length }));
            Assert.Equal(ReturnCode.OK, oFileUpdate.AddFilePart("P", aucFile));
            GartarioWCFLibrary.FirmwareFile.CRC32_Firmware oCRC = new GartarioWCFLibrary.FirmwareFile.CRC32_Firmware();
            oCRC.CalcCRC(aucFile, 0, aucFile.Length);
            uint unCRC = oCRC.GetCRC();
            // Every transfer step is asserted OK, so an error code left in oRC comes from LoadFile
            // and not from the upload.
            Assert.Equal(ReturnCode.OK, oFileUpdate.IsStreamComplete("P", new byte[] { (byte)(unCRC >> 24), (byte)(unCRC >> 16), (byte)(unCRC >> 8), (byte)unCRC }));
            IntelHexMemory oHex = new IntelHexMemory();
            oRC = oHex.LoadFile(oFileUpdate);
            return oHex;
        }

        [Fact]
        public void IntelHexMemoryBuildsTheImage()
        {
            // The type 4 record sets the upper address half to 0x0001, so the two data records
            // land at 0x10010 and 0x10000. Although they come out of order, the image starts at
            // 0x10000 and ends at 0x10010 + 2 = 0x10012.
            string strFile = HexLine(4, 0, 0x00, 0x01)
                + HexLine(0, 0x0010, 0xAA, 0xBB)
                + HexLine(0, 0x0000, 0x11, 0x22, 0x33)
                + HexLine(1, 0);
            ReturnCode oRC;
            IntelHexMemory oHex = LoadHex(strFile, out oRC);
            Assert.Equal(ReturnCode.OK, oRC);
            Assert.Equal(0x10000L, oHex.lAddressStart);
            Assert.Equal(0x10012L, oHex.lAddressEnd);
            // Offsets count from lAddressStart, and offset 3, which no record fills, reads as
            // 0xFF.
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0xFF }, oHex.GetFirmwarePart(0, 4));
            Assert.Equal(new byte[] { 0xAA, 0xBB }, oHex.GetFirmwarePart(0x10, 2));
        }

        [Theory]
        [InlineData(8, ReturnCode.FirmwareError)]               // ends where the image ends: fits, on to the boot block
        [InlineData(7, ReturnCode.FirmwareLineAddress)]         // ends before the image end
        public void TheImageMustFitTheDevicesProgramBlock(byte ucProgramBlockLength, ReturnCode oExpected)
        {
            ReturnCode oRC;
            // The data record puts eight bytes at 0x10000, so a program block of seven bytes ends
            // before the image does.
            IntelHexMemory oHex = LoadHex(HexLine(4, 0, 0x00, 0x01) + HexLine(0, 0x0000, 0, 0, 0, 0x40, 0, 0, 0, 0) + HexLine(1, 0), out oRC);
            // flash layout: ID block, boot block at 0x10000, program block at 0x10000 with the length
            byte[] aucFlash = new byte[36];
            aucFlash[17] = 1;
            aucFlash[29] = 1;
            aucFlash[35] = ucProgramBlockLength;
            GartarioServiceLibrary.Management.Model.Firmware oFirmware = new GartarioServiceLibrary.Management.Model.Firmware();
            Assert.True(oFirmware.SetFlashStruct(aucFlash));
            Assert.Equal(oExpected, oHex.CheckFirmware(oFirmware));
        }

        [Theory]
        [InlineData(":020000040001F9\r\n:0200000011223!\r\n", ReturnCode.FirmwareLineWrongChar)]
        [InlineData("020000040001F9\r\n02000000112200\r\n", ReturnCode.FirmwareLineNoColon)]
        [InlineData(":020000040001F9\r\n:02000000112200\r\n", ReturnCode.FirmwareLineCRC)]
        [InlineData(":020000040001F9\r\n:020000061122C5\r\n", ReturnCode.FirmwareLineTyp)]
        public void BrokenHexFileIsRefused(string strFile, ReturnCode oExpected)
        {
            ReturnCode oRC;
            LoadHex(strFile, out oRC);
            Assert.Equal(oExpected, oRC);
        }
    }
}
