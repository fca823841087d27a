/*
 * Runs against the live service: a session checks the server clock, sends CheckAlive orders and
 * waits for the callbacks they trigger, including a keep-alive after a quiet spell.
 */
using System;
using GartarioServiceLibrary.Data;
using Xunit;

namespace GartarioTests
{
    [Collection("Service")]
    public class ServiceTests
    {
        [Fact]
        public void SessionAnswersAndReceivesCallbacks()
        {
            using (ServiceSession oSession = new ServiceSession())
            {
                DateTime oServerTime = oSession.m_oService.GetServerDateTime();
                Assert.True(Math.Abs((oServerTime - DateTime.Now).TotalMinutes) < 1);

                Assert.Equal((uint)ReturnCode.OK, oSession.m_oService.DoOrder(null, null, (byte)OrderCode.CheckAlive));
                // WaitFor polls for up to its default 20 seconds before giving null.
                Assert.NotNull(oSession.WaitFor(o => o.m_unInfoTyp == (uint)InformationTyp.RemovePort && o.m_strPortName.StartsWith("Start ")));
                // a keep-alive goes out only after 1.2 s without other information
                System.Threading.Thread.Sleep(1500);
                oSession.m_oService.DoOrder(null, null, (byte)OrderCode.CheckAlive);
                Assert.NotNull(oSession.WaitFor(o => o.m_unInfoTyp == 65535u));
            }
        }
    }
}
