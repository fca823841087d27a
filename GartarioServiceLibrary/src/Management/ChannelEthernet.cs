/*
 * Runs telegram exchanges over a TCP connection to m_oIPAddress on port 8552, following the same
 * flow as the serial channel. Open connects a TcpClient and sets timeouts on its NetworkStream,
 * then wraps the stream in a reader and a writer. Close closes the client and drops all four
 * references. SendTelegramNow drains waiting data, writes the telegram output and feeds reply
 * bytes to the telegram until it reports completion, clearing or raising m_nErrorCounter as it
 * goes. Past MAX_ErrorCounter, Restore reconnects once, then Remove closes the channel and passes
 * the port name to Server.s_oThreadCheckPorts. Open, Close and IsOpen serialize on m_oLock.
 */
using System;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Data;
using System.IO.Ports;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Management;

namespace GartarioServiceLibrary.Management
{
    /// <summary>
    /// Verschiedene Typen sind möglich:
    ///  ComPort : Stimmt ComPort - Ansteuerung
    ///  Ethernet : Stimmung Ethernet - Ansteuerung
    /// </summary>
    internal class ChannelEthernet : Channel
    {
        /// <summary>
        /// With 3, errors one to three only increment and the fourth calls Restore.
        /// </summary>
        private const int MAX_ErrorCounter = 3;     // max. Fehlerzähler auf dem Port
        /// <summary>
        /// One reopen after a good reply: the Close/Open of a restart into or out of the bootloader,
        /// or one local Restore before Remove.
        /// </summary>
        private const int MAX_RestoreCounter = 1;   // max. Anzahl des Restore Versuches

        /// <summary>
        /// Null means closed, and IsOpen tests only this field.
        /// </summary>
        private TcpClient m_oClientSocket;          // ClientSocket
        /// <summary>
        /// Set only after a connect succeeds; SendTelegramNow reads and writes the reply through it
        /// directly.
        /// </summary>
        private NetworkStream m_oServerStream;      // bereits ermitteltest Netzwork
        private StreamWriter m_oServerStreamWriter; // writer für ServerStream
        /// <summary>
        /// Used only to drain stale data; the reply itself is read from m_oServerStream.
        /// </summary>
        private StreamReader m_oServerStreamReader; // reader für ServerStream

        public ChannelEthernet(PortInformation oPortInformation)
        {
            m_oPortInformation = oPortInformation;
        }

        /// <summary>
        /// Ethernetanschluss öffnen
        /// </summary>
        internal override ReturnCode Open()
        {
            // Only the failure paths overwrite this success value, which Restore checks for.
            ReturnCode eRet = ReturnCode.ComPort_IsOpen;

            lock (m_oLock)
            {
                // A client that is already present is not reconnected, which is why Restore closes
                // first.
                if (m_oClientSocket != null)                // Port ist schon vorhanden
                {
                    eRet = ReturnCode.ComPort_WasOpen;      // Port ist als geöffnet angemerkt
                    return eRet;
                }

                // With a maximum of 1, one Restore attempt uses up the allowance, and the value
                // Remove sets keeps every later Open failing here until the counter is reset.
                if (m_nRestoreCounter >= MAX_RestoreCounter) // hat Port vorher schon probiert?
                {                                           // nur so oft probieren
                    eRet = ReturnCode.ComPort_CantOpen;
                    return eRet;
                }

                if (bStop == true)
                {
                    eRet = ReturnCode.ComPort_CantOpen;
                    return eRet;
                }

                try
                {
                    m_oClientSocket = new TcpClient();
                    // Connect blocks until it connects or throws; a refused or unreachable device
                    // ends in the catch with ComPort_CantOpen.
                    m_oClientSocket.Connect(m_oIPAddress, 8552);
                    m_oServerStream = m_oClientSocket.GetStream();
                    // The 800 ms read timeout bounds each single-byte read of a reply, and the 400
                    // ms write timeout bounds the request write.
                    m_oServerStream.ReadTimeout = 800;
                    m_oServerStream.WriteTimeout = 400;
                    m_oServerStreamWriter = new StreamWriter(m_oServerStream);
                    m_oServerStreamReader = new StreamReader(m_oServerStream);
                }
                catch (Exception ex)
                {
                    TelegramLog.WriteError(m_strPortName, "Can't open");

                    Helper.AddServerDebugLogEntry(ex);

                    // Close drops a client created before a failed connect, so IsOpen stays false.
                    // The nested lock is re-entered by the same thread.
                    Close();
                    eRet = ReturnCode.ComPort_CantOpen;
                }
            }

            return eRet;
        }

        /// <summary>
        /// Schliesst Ethernet- Anschluss
        /// </summary>
        internal override void Close()
        {
            lock (m_oLock)
            {
                // Nothing happens when the channel is already closed; the references are cleared
                // even if closing threw.
                if (m_oClientSocket != null)
                {
                    try
                    {
                        TelegramLog.WriteString(m_strPortName, "--- Port closed ---", true);
                        m_oClientSocket.Close();
                    }
                    catch (Exception ex)
                    {
                        Helper.AddServerDebugLogEntry(ex);
                    }

                    // The streams are only dropped here, since closing the TcpClient disposes the
                    // stream it returned.
                    m_oServerStream = null;
                    m_oServerStreamWriter = null;
                    m_oServerStreamReader = null;
                    m_oClientSocket = null;
                }
            }
        }

        /// <summary>
        /// Ist der Ethernetanschluß geöffnet
        /// </summary>
        internal override bool IsOpen()
        {
            bool bRet;
            lock (m_oLock)
            {
                // Tests only the reference, not the live state of the connection.
                bRet = (m_oClientSocket != null);
            }
            return bRet;
        }

        /// <summary>
        /// Fehler am Port, um die Restauration zu erleichtern, die Anforderungen des Ports entfernen
        /// </summary>
        private void Remove()
        {
            // At their maxima both counters block Open, and Server.s_oThreadCheckPorts takes over
            // with the port name.
            m_nRestoreCounter = MAX_RestoreCounter;   // -> restore versuchen
            m_nErrorCounter = MAX_ErrorCounter;
            Close();
            Server.s_oThreadCheckPorts.AddRestorePort(m_strPortName);
        }

        /// <summary>
        /// Lokale Restoreanfrage
        /// </summary>
        protected override void Restore()
        {
            m_nErrorCounter = 0;

            // With a maximum of 1, the first Restore reconnects, and the next one goes straight to
            // Remove unless a good reply has reset the count in between.
            if (m_nRestoreCounter < MAX_RestoreCounter) // nur so oft probieren
            {
                // Close runs first, since Open skips reconnecting while a client exists.
                Close();
                ReturnCode enRet = Open();
                m_nRestoreCounter++;

                if (enRet == ReturnCode.ComPort_IsOpen)
                    return;
            }

            Remove();
        }

        /// <summary>
        /// Erhöht den Fehlerzähler vom ComPort
        /// Wenn Grenze erreicht ist, wird Restore getriggert
        /// </summary>
        private void IncreaseErrorCounter()
        {
            // Restore zeroes the count, so after a reconnect another four errors lead to the next
            // Restore.
            if (m_nErrorCounter < MAX_ErrorCounter)
            {
                m_nErrorCounter++;
            }
            else
            {
                TelegramLog.WriteError(m_strPortName, "Communikation (RestorePort)");
                Restore();
            }
        }

        /// <summary>
        /// Fehlerzähler im Port löschen
        /// </summary>
        private void ClearErrorCounter()
        {
            // One good reply renews both the error allowance and the single reconnect.
            m_nErrorCounter = 0;
            m_nRestoreCounter = 0;
        }

        /// <summary>
        /// Sendet einen Telegram an den Ethernet- Anschluß
        /// Der ausgehende Telegram kann eine Antwort mit mehreren Paketen empfangen
        /// z.B. Start- Counter- Telegram hat 2 Antworten 
        /// </summary>
        /// <param name="oTelegram">Zusendender Telegram, der die Empfangsmethoden enthält</param>
        /// <returns>Empfangener Telegram</returns>
        protected override Telegram SendTelegramNow(Telegram oTelegram)
        {
            byte[] aucVector;
            byte ucData;
            // One-byte slot for the reply loop; only index 0 is used.
            byte[] aucBuffer = new byte[2];

            // With no client, returns null without counting an error.
            if (m_oClientSocket == null)        // Socket darf nicht null sein
                return null;


            try
            {
                int nRead;

                // max Read Cycles
                for (int i = 0; i < 2000; ++i)  // nie mehr als ... lesen
                {
                    // Draining stops as soon as nothing is waiting, after at most 2000 reads.
                    if (m_oServerStream.DataAvailable == false)
                        break;

                    // add read data to telegram log
                    ucData = (byte)m_oServerStreamReader.Read();
                    TelegramLog.AddInput(m_strPortName, ucData);
                }

                TelegramLog.WriteBuffer(m_strPortName);

                // If data is still waiting after 2000 reads, it is logged together with the
                // socket's receive buffer size, then read until none is left, so it cannot mix
                // into the new reply.
                if (m_oServerStream.DataAvailable == true)
                {
                    TelegramLog.WriteError(m_strPortName, "InBuf to long " + m_oClientSocket.ReceiveBufferSize.ToString() + "\n");
                    while(m_oServerStream.DataAvailable == true)
                        ucData = (byte)m_oServerStreamReader.Read();
                }

                // Each send hands the next value of m_ucCB to the telegram before the output is
                // built.
                oTelegram.SetCB(++m_ucCB);
                aucVector = oTelegram.GetOutput();
                if (aucVector != null)
                {
                    // The stream is flushed right after writing so the request goes out before the
                    // reply is awaited.
                    m_oServerStream.Write(aucVector, 0, aucVector.Length);
                    m_oServerStream.Flush();
                    TelegramLog.WriteOutput(m_strPortName, aucVector);
                }

                // Read failures, including the read timeout, are caught here and counted, and the
                // telegram is still returned. Failures in draining or writing reach the outer
                // catches and yield null.
                try
                {
                    do
                    {
                        // Reads one byte per call; the byte in aucBuffer[0] goes to SetNewInput,
                        // which decides when the reply is complete.
                        nRead = m_oServerStream.Read(aucBuffer, 0, 1);

                        if (nRead > 0)
                        {
                            TelegramLog.AddInput(m_strPortName, aucBuffer[0]);
                        }
                    }
                    while (oTelegram.SetNewInput(aucBuffer[0]) == true);

                    TelegramLog.WriteInput(m_strPortName);

                    ReturnCode enRet = oTelegram.GetStatus();

                    if (enRet != ReturnCode.Ok)
                    {
                        TelegramLog.WriteError(m_strPortName, oTelegram.GetStatus().ToString() + "\n");
                        // These statuses clear the counters just like Ok; any other non-Ok status
                        // counts as an error.
                        if ((enRet == ReturnCode.Datalogger)
                            || (enRet == ReturnCode.CommandStarted)
                            || (enRet == ReturnCode.CommandRunning)
                            || (enRet == ReturnCode.BOOTLOADER_IDNotSet))
                        {
                            ClearErrorCounter();
                        }
                        else
                        {
                            IncreaseErrorCounter();
                        }
                    }
                    else
                        ClearErrorCounter();
                }
                catch (Exception ex)
                {
                    Helper.TraceWriteLine("Exception:  Timeout read " + m_strPortName + "  " + ex.Message);
                    TelegramLog.WriteInput(m_strPortName);
                    TelegramLog.WriteError(m_strPortName, "Timeout read  " + ex.Message + "\n");
                    IncreaseErrorCounter();
                    TelegramLog.Flush();
                }
                return oTelegram;
            }
            catch (TimeoutException ex)
            {
                // The debug log entry is written only after the telegram's last retry.
                if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
                {
                    Helper.AddServerDebugLogEntry(ex, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
                }
                Helper.TraceWriteLine("Exception:  Timeout write " + m_strPortName);
                TelegramLog.WriteError(m_strPortName, "Timeout write  " + ex.Message);
                IncreaseErrorCounter();
                TelegramLog.Flush();
            }
            catch (System.IO.IOException ex)
            {
                // Unlike the serial channel, there is no pause before counting an IOException.
                if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
                {
                    Helper.AddServerDebugLogEntry(ex, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
                }
                Helper.TraceWriteLine("Exception:  IOException write " + m_strPortName);
                TelegramLog.WriteError(m_strPortName, "IOException write  " + ex.Message);
                IncreaseErrorCounter();
                TelegramLog.Flush();
            }
            catch (Exception ex)
            {
                if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
                {
                    Helper.AddServerDebugLogEntry(ex, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
                }
                Helper.TraceWriteLine("Exception:  Exception write " + m_strPortName);
                TelegramLog.WriteError(m_strPortName, "Exception write  " + ex.Message);
                IncreaseErrorCounter();
                TelegramLog.Flush();
            }
            // Null reports the failed send to the caller.
            return null;
        }
    }
}
