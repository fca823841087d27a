/*
 * Tests Telegram framing: requests built from a function code, an optional Link, a control byte
 * and data, and replies fed byte by byte through SetNewInput until the telegram stops taking
 * input.
 */
using GartarioServiceLibrary.Data;
using Xunit;

namespace GartarioTests
{
    public class TelegramTests
    {
        /// <summary>
        /// Returns false at the first byte SetNewInput refuses, which the tests show for both a
        /// completed reply and a broken one.
        /// </summary>
        private static bool Feed(Telegram oTelegram, params byte[] aucReply)
        {
            foreach (byte ucData in aucReply)
            {
                if (!oTelegram.SetNewInput(ucData))
                {
                    return false;
                }
            }
            return true;
        }

        [Fact]
        public void RequestWithLinkAndDataIsFramed()
        {
            Telegram oTelegram = new Telegram((FC)17, new Link("2_0_1_0_5"), 4, new byte[] { 1, 2, 3, 4, 99 });
            oTelegram.SetCB(7);
            // The frame is 0xF0, the FC, 1 because a link follows, the five link bytes, the
            // control byte, a two-byte length, the data cut to length 4 (dropping 99), and 0x0F.
            Assert.Equal(new byte[] { 0xF0, 17, 1, 2, 0, 1, 0, 5, 7, 0, 4, 1, 2, 3, 4, 0x0F }, oTelegram.GetOutput());

            Telegram oNoLink = new Telegram(FC.BOOTLOADER_Get_Status);
            oNoLink.SetCB(1);
            Assert.Equal(new byte[] { 0xF0, 0x40, 0, 1, 0, 0, 0x0F }, oNoLink.GetOutput());
        }

        [Fact]
        public void ReplyIsParsedWithStatusAndData()
        {
            Telegram oTelegram = new Telegram(FC.READ_VALUE, new Link());
            oTelegram.SetCB(9);
            Assert.Equal(ReturnCode.UNKNOWN, oTelegram.GetStatus());
            // The length 2 makes 0xAB, 0x0F the data, so only the final 0x0F ends the frame.
            Assert.False(Feed(oTelegram, 0xF0, 5, 9, 0, 0, 2, 0xAB, 0x0F, 0x0F));
            Assert.Equal(ReturnCode.OK, oTelegram.GetStatus());
            Assert.Equal(new byte[] { 0xAB, 0x0F }, oTelegram.GetDataIn());

            oTelegram.ClearTelegram();
            // ClearTelegram counts one retry and drops the received data, so the same reply can be
            // fed again.
            Assert.Equal(1, oTelegram.nRetryCounter);
            Assert.Null(oTelegram.GetDataIn());
            Feed(oTelegram, 0xF0, 5, 9, 4, 0, 0, 0x0F);
            Assert.Equal(ReturnCode.Datalogger, oTelegram.GetStatus());
        }

        [Theory]
        [InlineData(new byte[] { 0x00 })]                            // no start byte
        [InlineData(new byte[] { 0xF0, 6 })]                         // other FC
        [InlineData(new byte[] { 0xF0, 5, 8 })]                      // other control byte
        [InlineData(new byte[] { 0xF0, 5, 9, 0, 0, 1, 0x22, 0x33 })] // no stop byte
        public void BrokenReplyIsRefused(byte[] aucReply)
        {
            Telegram oTelegram = new Telegram(FC.READ_VALUE, new Link());
            oTelegram.SetCB(9);
            Assert.False(Feed(oTelegram, aucReply));
            Assert.Equal(ReturnCode.ERROR, oTelegram.GetStatus());
            Assert.Null(oTelegram.GetDataIn());
        }
    }
}
