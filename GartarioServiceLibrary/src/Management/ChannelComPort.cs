/*
 * Runs telegram exchanges over one serial port. Open builds a SerialPort at the baud rate picked
 * by SwitchBaudRate, with no parity, 8 data bits, one stop bit and no handshake. Close disposes
 * that port and nulls m_oSerialPort, which is all IsOpen tests. SendTelegramNow discards stale
 * input, writes the telegram's output and feeds reply bytes to the telegram until it reports
 * completion. Each outcome clears or raises m_nErrorCounter; past MAX_ErrorCounter, Restore closes
 * and reopens the port, and once reopens are used up Remove closes it and passes its name to
 * Server.s_oThreadCheckPorts. Open, Close and IsOpen serialize on m_oLock.
 */
using System;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Data;
using System.IO.Ports;
using System.Threading;
using System.Management;

namespace GartarioServiceLibrary.Management
{
    /// <summary>
    /// Verschiedene Typen sind möglich:
    ///  ComPort : Stimmt ComPort - Ansteuerung
    ///  Ethernet : Stimmung Ethernet - Ansteuerung
    /// </summary>
    internal class ChannelComPort : Channel
    {
        /// <summary>
        /// IncreaseErrorCounter counts up to this value and restores on the next error: with 4,
        /// errors one to four only increment and the fifth calls Restore.
        /// </summary>
        private const int MAX_ErrorCounter = 4;     // max. Fehlerzähler auf dem Port
        /// <summary>
        /// Open refuses once m_nRestoreCounter reaches this value, and Restore adds one per reopen.
        /// With 2, a port gets two reopens before Remove, unless a good reply resets the count
        /// through ClearErrorCounter.
        /// </summary>
        private const int MAX_RestoreCounter = 2;   // max. Anzahl des Restore Versuches

        private SerialPort m_oSerialPort;   // ComPort Zugriff
        /// <summary>
        /// Open reads this index, so a change made by SwitchBaudRate takes effect only at the next
        /// Open.
        /// </summary>
        private int m_nUseBaudRate;          // 0 = mit der eingestellten, 1-2 mit den mit Fehlereinausreduzierten BaudRates

        public ChannelComPort(PortInformation oPortInformation)
        {
            m_oPortInformation = oPortInformation;
        }

        // versucht eine andere BaudRate
        // wenn möglich, wird true für eine andere BaudRate zurückgegeben 
        internal override bool SwitchBaudRate(bool bStart)
        {
            // With bStart the index goes back to the configured rate and true is returned.
            // Otherwise it steps on: from 1 to 2 it returns true if m_anBaudRate[2] is nonzero,
            // and from 2 to 3 it resets to 0 and returns false. A zero entry ends the sequence
            // early, and the index test runs before the array read, so index 3 is never read.
            if (bStart)
            {
                m_nUseBaudRate = 0;
            }
            else
            {
                m_nUseBaudRate++;
                if (m_nUseBaudRate >= 3 || (m_anBaudRate[m_nUseBaudRate] == 0))  // höhre Zahl als aus Array
                {
                    m_nUseBaudRate = 0; // Default BaudRate
                    return false;   // kein BaudRate mehr vorhanden
                }
            }
            return true;    // mit anderer BaudRate weiter versuchen
        }

        /// <summary>
        /// Öffnen des ComPorts
        /// </summary>
        internal override ReturnCode Open()
        {
            // Only the failure paths below overwrite this, so a completed open returns
            // ComPort_IsOpen, the value Restore checks for.
            ReturnCode eRet = ReturnCode.ComPort_IsOpen;

            lock (m_oLock)
            {
                // An existing object is not reopened, which is why Restore calls Close first.
                if (m_oSerialPort != null)                  // Port ist schon vorhanden
                {
                    eRet = ReturnCode.ComPort_WasOpen;      // Port ist als geöffnet angemerkt
                    return eRet;
                }

                // Remove sets the counter to this maximum, so every Open fails here until the
                // counter is reset.
                if (m_nRestoreCounter >= MAX_RestoreCounter) // hat Port vorher schon mal 2 mal probiert?
                {                                           // nur so oft probieren
                    eRet = ReturnCode.ComPort_CantOpen;
                    return eRet;
                }

                // A set bStop blocks any new port from being built.
                if (bStop == true)
                {
                    eRet = ReturnCode.ComPort_CantOpen;
                    return eRet;
                }

                m_oSerialPort = new SerialPort();

                m_oSerialPort.PortName = m_strPortName;

                // Index values above 2 fall back to the configured rate at index 0.
                m_oSerialPort.BaudRate = (m_nUseBaudRate > 2) ? m_anBaudRate[0] : m_anBaudRate[m_nUseBaudRate];

                m_oSerialPort.Parity = Parity.None;
                m_oSerialPort.DataBits = 8;
                m_oSerialPort.StopBits = StopBits.One;
                m_oSerialPort.Handshake = Handshake.None;
                // The 600 ms read timeout bounds each ReadByte in SendTelegramNow's reply loop; a
                // silent device ends that loop with an exception that counts as one error.
                m_oSerialPort.ReadTimeout = 600;
                m_oSerialPort.WriteTimeout = 300;
                try
                {
                    // A failure in SerialPortFixer.Execute is handled the same way as a failed
                    // open.
                    SerialPortFixer.Execute(m_strPortName);
                    m_oSerialPort.Open();
                    Thread.Sleep(10);
                    TelegramLog.WriteString(m_strPortName, "--- Port opened with baud " + m_oSerialPort.BaudRate.ToString() + " ---", true);
                }
                catch (ObjectDisposedException ex)      
                {                                       // Nur diese Exception behandelt der Main- Thread ansonsten wird der Serverthread neu gestartet
                    TelegramLog.WriteError(m_strPortName, "Can't open port");

                    Helper.AddServerDebugLogEntry(ex);

                    // Close disposes the half-built SerialPort and nulls the field, so IsOpen
                    // stays false and the next Open can build a new one. The nested lock is taken
                    // by the same thread, which C# lock allows.
                    Close();
                    eRet = ReturnCode.ComPort_CantOpen;
                }
                catch (Exception ex)
                {
                    TelegramLog.WriteError(m_strPortName, "Can't open port");

                    Helper.AddServerDebugLogEntry(ex);

                    Close();
                    eRet = ReturnCode.ComPort_CantOpen;
                }
            }

            return eRet;
        }

        /// <summary>
        /// Schliesst ComPort
        /// </summary>
        internal override void Close()
        {
            // Each stage has its own try, so failed diagnostics or buffer discards still reach
            // Close and Dispose, and the field is nulled whatever fails.
            lock (m_oLock)
            {
                try
                {
                    if (m_oSerialPort != null)
                    {
                        TelegramLog.WriteString(m_strPortName, "--- Port closed ---", true);

                        try
                        {
                            // BaseStream and the discard calls throw when the port is not open,
                            // for example after a failed Open; that is logged and the close
                            // continues.
                            Helper.TraceWriteLine("BreakState " + m_oSerialPort.BreakState.ToString());
                            Helper.TraceWriteLine("IsOpen " + m_oSerialPort.IsOpen.ToString());
                            Helper.TraceWriteLine("BaseStream " + m_oSerialPort.BaseStream.ToString());
                         
                            m_oSerialPort.DiscardOutBuffer();
                            m_oSerialPort.DiscardInBuffer();
                        }
                        catch (ObjectDisposedException ex)
                        {
                            Helper.AddServerDebugLogEntry(ex);
                        }
                        catch (Exception ex)
                        {
                            Helper.AddServerDebugLogEntry(ex);
                        }

                        try
                        {
                            m_oSerialPort.Close();
                        }
                        catch (ObjectDisposedException ex)
                        {
                            Helper.AddServerDebugLogEntry(ex);
                        }
                        catch (Exception ex)
                        {
                            Helper.AddServerDebugLogEntry(ex);
                            // After a failed Close there is a 50 ms pause before Dispose.
                            Thread.Sleep(50);
                        }

                        m_oSerialPort.Dispose();
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    Helper.AddServerDebugLogEntry(ex);
                }
                catch (Exception ex)
                {
                    Helper.AddServerDebugLogEntry(ex);
                }

                // The field is nulled even if Dispose threw, so IsOpen reports false and Open may
                // build a new port.
                m_oSerialPort = null;
            }
        }

        /// <summary>
        /// Ist der Port geöffnet
        /// </summary>
        internal override bool IsOpen()
        {
            bool bRet;
            lock (m_oLock)
            {
                // Tests only whether an object exists, not SerialPort.IsOpen.
                bRet = (m_oSerialPort != null);
            }
            return bRet;
        }

        /// <summary>
        /// Fehler am Port, um die Restauration zu erleichtern, die Anforderungen des Ports entfernen
        /// </summary>
        private void Remove()
        {
            // With both counters at their maxima, Open cannot succeed, and recovery is left to
            // Server.s_oThreadCheckPorts, which receives the port name.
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
            // The reopened port starts with a fresh error allowance.
            m_nErrorCounter = 0;

            if (m_nRestoreCounter < MAX_RestoreCounter) // nur so oft probieren
            {
                Close();
                // Close runs first, because Open returns ComPort_WasOpen without reopening while
                // an object exists.
                ReturnCode enRet = Open();
                // Counted whether or not the open worked. With a maximum of 2, restores at counts
                // 0 and 1 reopen, and the third finds 2 and goes straight to Remove.
                m_nRestoreCounter++;

                // Any other result, such as ComPort_CantOpen, falls through to Remove.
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
            // Restore zeroes the count, so after a successful reopen another five errors are
            // needed before the next Restore.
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
            // Both counts reset, so one good reply restores the full error and reopen allowance.
            m_nErrorCounter = 0;
            m_nRestoreCounter = 0;
        }

        /// <summary>
        /// Sendet einen Telegram an den Com-Port
        /// Der ausgehende Telegram kann eine Antwort mit mehreren Paketen empfangen
        /// z.B. Stop- Counter- Telegram hat 2 Antworten 
        /// </summary>
        /// <param name="oTelegram">Zusendender Telegram, der die Empfangsmethoden enthält</param>
        /// <returns>Empfangener Telegram = null (Sendeerror)</returns>
        protected override Telegram SendTelegramNow(Telegram oTelegram)
        {
            // With no port, returns null without counting an error.
            if (m_oSerialPort == null)
                return null;

            byte[] aucVector;
            byte ucData;

            try
            {
                // Leftover bytes from earlier replies are read and logged first, at most 2000 per
                // call. Anything still waiting is discarded so it cannot be parsed as part of the
                // new reply.
                int nRead = m_oSerialPort.BytesToRead;
                if (nRead > 2000)   // nie mehr als ... lesen
                    nRead = 2000;
                for (int i = 0; i < nRead; ++i)
                {
                    ucData = (byte)m_oSerialPort.ReadByte();
                    TelegramLog.AddInput(m_strPortName, ucData);
                }
                TelegramLog.WriteBuffer(m_strPortName);
                if (m_oSerialPort.BytesToRead > 0) // und richtig löschen
                {
                    TelegramLog.WriteError(m_strPortName, "InBuf to long " + m_oSerialPort.BytesToRead.ToString() + "\n");
                    m_oSerialPort.DiscardInBuffer();
                }

                // Each send hands the next value of m_ucCB to the telegram before it builds its
                // output.
                oTelegram.SetCB(++m_ucCB);
                aucVector = oTelegram.GetOutput();
                // With no output nothing is written, but a reply is still read.
                if (aucVector != null)
                {
                    m_oSerialPort.Write(aucVector, 0, aucVector.Length);
                    TelegramLog.WriteOutput(m_strPortName, aucVector);
                }

                // Failures while reading the reply are caught here and counted, and the telegram
                // is still returned. Only failures during draining or writing reach the outer
                // catches and yield null.
                try
                {
                    // Bytes are fed one at a time until SetNewInput returns false, so the telegram
                    // decides when its reply is complete.
                    do
                    {
                        ucData = (byte)m_oSerialPort.ReadByte();
                        TelegramLog.AddInput(m_strPortName, ucData);
                    }
                    while (oTelegram.SetNewInput(ucData) == true);

                    TelegramLog.WriteInput(m_strPortName);

                    ReturnCode enRet = oTelegram.GetStatus();

                    if (enRet != ReturnCode.Ok)
                    {
                        TelegramLog.WriteError(m_strPortName, oTelegram.GetStatus().ToString() + "\n");
                        // These statuses count as a responsive device and clear the counters like
                        // Ok; any other non-Ok status counts as an error.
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
                // The debug log entry is written only once the telegram's retries are used up;
                // earlier failures leave only the telegram log and trace.
                if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax) {
                    Helper.AddServerDebugLogEntry(ex, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
                }
                Helper.TraceWriteLine("Exception:  Timeout write " + m_strPortName);
                TelegramLog.WriteError(m_strPortName, "Timeout write  " + ex.Message);
                IncreaseErrorCounter();
                TelegramLog.Flush();
            }
            catch (System.IO.IOException ex)
            {
                // Unlike the other failures, an IOException pauses 100 ms before logging and
                // counting.
                Thread.Sleep(100);
                if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax) {
                    Helper.AddServerDebugLogEntry(ex, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
                }
                Helper.TraceWriteLine("Exception:  IOException write " + m_strPortName + "  " + ex.Message);
                TelegramLog.WriteError(m_strPortName, "IOException write  " + ex.Message);
                IncreaseErrorCounter();
                TelegramLog.Flush();
            }
            catch (Exception ex)
            {
                if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax) {
                    Helper.AddServerDebugLogEntry(ex, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
                }
                Helper.TraceWriteLine("Exception:  Exception write " + m_strPortName);
                TelegramLog.WriteError(m_strPortName, "Exception write  " + ex.Message);
                IncreaseErrorCounter();
                TelegramLog.Flush();
            }
            // Every failure in draining or writing ends here with null, which signals a send error
            // to the caller.
            return null;
        }

        /// <summary>
        /// Polls at most one pending byte and returns true only if it equals
        /// GlobalConstant.ERASE_DONE. A null port, an empty buffer or any exception gives false,
        /// and a byte that does not match is consumed.
        /// </summary>
        internal override bool CheckEraseDone()
        {
            try
            {
                if ((m_oSerialPort != null) && (m_oSerialPort.BytesToRead > 0))
                {
                    byte ucData = (byte)m_oSerialPort.ReadByte();
                    TelegramLog.AddInput(m_strPortName, ucData);
                    TelegramLog.WriteInput(m_strPortName);
                    if (ucData == GlobalConstant.ERASE_DONE)
                        return true;
                }
            }
            catch
            { }

            return false;
        }
    }
}
