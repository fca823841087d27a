/*
 * Drives a child process in place of a serial port. Open starts the process named in the port
 * information, with redirected stdin and stdout, plus a background reader thread. The reader turns
 * hex text from the process output into bytes in m_oQueue. SendTelegramNow clears stale input,
 * writes the telegram as comma-separated hex pairs, then feeds reply bytes into the telegram until
 * it reports it is complete. Failures raise m_nErrorCounter. Past MAX_ErrorCounter, Restore
 * reopens the process, and once the reopen attempts are used up, Remove closes it and passes the
 * port name to Server.s_oThreadCheckPorts.
 */
using System;
using System.Threading;
using System.Collections;
using System.IO;
using System.Diagnostics;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;

namespace GartarioServiceLibrary.Management
{
  internal class ChannelVirtual : Channel
  {
    private const int MAX_ErrorCounter = 4;
    private const int MAX_RestoreCounter = 2;

    private Process m_oProcess = null;
    private StreamWriter m_oStreamWriter = null;
    private StreamReader m_oStreamReader = null;
    private Thread m_oThreadStreamReader = null;
    private bool m_bContinue = false;
    /// <summary>
    /// Filled by the reader thread and emptied by senders. Every access locks the queue itself.
    /// </summary>
    private Queue m_oQueue = new Queue();
    /// <summary>
    /// Maps a nibble value from 0 to 15 to its uppercase hex digit.
    /// </summary>
    private readonly char[] c_acHex = "0123456789ABCDEF".ToCharArray();

    public ChannelVirtual(PortInformation oPortInformation)
    {
      m_oPortInformation = oPortInformation;
      m_bVirtual = true;
    }

    /// <summary>
    /// A process has no baud rate, so switching always reports success.
    /// </summary>
    internal override bool SwitchBaudRate(bool bStart)
    {
      return true;
    }

    /// <summary>
    /// Returns ComPort_IsOpen after a successful start and ComPort_WasOpen if a process already
    /// exists. It returns ComPort_CantOpen when restores are used up, Stop was called, or the start
    /// throws.
    /// </summary>
    internal override ReturnCode Open()
    {
      ReturnCode _nReturn = ReturnCode.ComPort_IsOpen;

      lock (m_oLock)
      {
        if (m_oProcess != null)
        {
          _nReturn = ReturnCode.ComPort_WasOpen;
        }
        else if (m_nRestoreCounter >= MAX_RestoreCounter)
        {
          _nReturn = ReturnCode.ComPort_CantOpen;
        }
        else if (bStop == true)
        {
          _nReturn = ReturnCode.ComPort_CantOpen;
        }
        else
        {
          ProcessStartInfo _oStartInfo = new ProcessStartInfo(m_oPortInformation.m_strProcessName);

          _oStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
          _oStartInfo.CreateNoWindow = true;
          _oStartInfo.RedirectStandardInput = true;
          _oStartInfo.RedirectStandardOutput = true;
          _oStartInfo.UseShellExecute = false;

          try
          {
            m_oStreamWriter = null;
            m_oStreamReader = null;
            m_oProcess = Process.Start(_oStartInfo);
            m_oStreamWriter = m_oProcess.StandardInput;
            m_oStreamReader = m_oProcess.StandardOutput;
            m_bContinue = true;
            // Runs as a background thread.
            m_oThreadStreamReader = new Thread(new ThreadStart(this.ThreadLoop));
            m_oThreadStreamReader.Name = "ThreadStreamReader";
            m_oThreadStreamReader.IsBackground = true;
            m_oThreadStreamReader.Start();
            Thread.Sleep(10);
            TelegramLog.WriteString(m_strPortName, "--- Virtual opened ---", true);
          }
          catch (Exception _oException)
          {
            TelegramLog.WriteError(m_strPortName, "Can't open virtual");
            Helper.AddServerDebugLogEntry(_oException);
            Close();
            _nReturn = ReturnCode.ComPort_CantOpen;
          }
        }
      }
      return _nReturn;
    }

    /// <summary>
    /// Each input byte below '0' (such as ',' or a line break) ends a value and enqueues the byte
    /// built so far. Digits and letters shift in as nibbles. For example, "3F," enqueues 0x3F, and
    /// two separators in a row also enqueue a 0. Exceptions are ignored, and reading goes on while
    /// m_bContinue is true.
    /// </summary>
    private void ThreadLoop()
    {
      byte _ucData = 0;
      int _nNumber = 0;
      StreamReader _oStreamReader = m_oProcess.StandardOutput;

      while (m_bContinue == true)
      {
        try
        {
          _nNumber = _oStreamReader.BaseStream.ReadByte();
          if (_nNumber >= 0)
          {
            if (_nNumber < (byte)'0')
            {
              lock (m_oQueue)
              {
                m_oQueue.Enqueue(_ucData);
              }
              _ucData = 0;
            }
            else
            {
              // Only the last two hex digits survive the shift. For example, "ABC," enqueues 0xBC.
              _ucData <<= 4;
              if (_nNumber <= (byte)'9')
              {
                _ucData += (byte)(_nNumber - (byte)'0');
              }
              else
              {
                _ucData += (byte)(_nNumber - (byte)'A' + 10);
              }
            }
          }
        }
        catch
        {
        }
      }
    }


    /// <summary>
    /// Does nothing if there is no process. Otherwise it stops the reader thread, then kills and
    /// disposes the process, logging exceptions instead of passing them on.
    /// </summary>
    internal override void Close()
    {
      lock (m_oLock)
      {
        if (m_oProcess != null)
        {
          try
          {
            TelegramLog.WriteString(m_strPortName, "--- Virtual closed ---", true);

            try
            {
              m_bContinue = false;
              if (m_oThreadStreamReader != null)
              {
                m_oThreadStreamReader.Abort();
                m_oThreadStreamReader = null;
              }
            }
            catch (Exception _oException)
            {
              Helper.AddServerDebugLogEntry(_oException);
              m_oThreadStreamReader = null;
            }

            try
            {
              m_oProcess.CloseMainWindow();
              m_oProcess.Kill();
              m_oProcess.Close();
            }
            catch (ObjectDisposedException _oException)
            {
              Helper.AddServerDebugLogEntry(_oException);
            }
            catch (Exception _oException)
            {
              // Waits 50 ms when the kill fails, then closes the process handle.
              Helper.AddServerDebugLogEntry(_oException);
              Thread.Sleep(50);
              m_oProcess.Close();
            }
            m_oProcess.Dispose();
          }
          catch (ObjectDisposedException _oException)
          {
            Helper.AddServerDebugLogEntry(_oException);
          }
          catch (Exception _oException)
          {
            Helper.AddServerDebugLogEntry(_oException);
          }
          // Clearing m_oProcess makes IsOpen return false and lets Open start a new process.
          m_oStreamWriter = null;
          m_oStreamReader = null;
          m_oProcess = null;
        }
      }
    }

    internal override bool IsOpen()
    {
      bool _blIsOpen = false;

      lock (m_oLock)
      {
        _blIsOpen = m_oProcess != null;
      }
      return _blIsOpen;
    }

    /// <summary>
    /// Setting both counters to their maximum makes Open refuse, and makes any later Restore come
    /// straight back here. The port is then handed to the check-ports thread.
    /// </summary>
    private void Remove()
    {
      m_nRestoreCounter = MAX_RestoreCounter;
      m_nErrorCounter = MAX_ErrorCounter;

      Close();
      Server.s_oThreadCheckPorts.AddRestorePort(m_strPortName);
    }

    /// <summary>
    /// Each call uses up one reopen attempt. If the reopen fails, or no attempts are left, the
    /// channel is removed.
    /// </summary>
    protected override void Restore()
    {
      m_nErrorCounter = 0;
      if (m_nRestoreCounter < MAX_RestoreCounter)
      {
        Close();
        ReturnCode _nReturn = Open();
        m_nRestoreCounter++;
        if (_nReturn == ReturnCode.ComPort_IsOpen)
        {
          return;
        }
      }
      Remove();
    }

    /// <summary>
    /// Starting from 0, calls one to four only count up to 4, and the fifth call triggers Restore.
    /// </summary>
    private void IncreaseErrorCounter()
    {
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
    /// A good reply resets both counters, so the full number of restore attempts is available
    /// again.
    /// </summary>
    private void ClearErrorCounter()
    {
      m_nErrorCounter = 0;
      m_nRestoreCounter = 0;
    }

    protected override Telegram SendTelegramNow(Telegram oTelegram)
    {
      byte[] _aucData = null;

      // Returns null if the channel is not open.
      if ((m_oProcess == null) || (m_oStreamWriter == null) || (m_oStreamReader == null))
      {
        return null;
      }
      try
      {
        byte _ucData;
        ReturnCode _nReturn;

        try
        {
          lock (m_oQueue)
          {
            // Drains up to 2000 stale bytes left from earlier replies, logging each one, so they
            // are not read as part of this reply.
            for (int nX = 0; nX < 2000; nX++)
            {
              if (m_oQueue.Count <= 0)
              {
                break;
              }
              _ucData = (byte)m_oQueue.Dequeue();
              TelegramLog.AddInput(m_strPortName, _ucData);
            }
          }
        }
        catch (Exception _oException)
        {
          Helper.TraceWriteLine("Exception:  Timeout read " + m_strPortName + "  " + _oException.Message);
        }
        TelegramLog.WriteBuffer(m_strPortName);
        // Any bytes past the 2000 are dropped and logged as an error.
        lock (m_oQueue)
        {
          if (m_oQueue.Count > 0)
          {
            TelegramLog.WriteError(m_strPortName, "InBuf to long\n");
            m_oQueue.Clear();
          }
        }
        // Each telegram gets the next value of m_ucCB.
        oTelegram.SetCB(++m_ucCB);
        _aucData = oTelegram.GetOutput();
        if (_aucData != null)
        {
          foreach (byte _byData in _aucData)
          {
            // Each byte is sent as two hex digits and a comma. For example, 0x3F goes out as
            // "3F,".
            m_oStreamWriter.BaseStream.WriteByte((byte)c_acHex[(_byData >> 4) & 0xF]);
            m_oStreamWriter.BaseStream.WriteByte((byte)c_acHex[(_byData >> 0) & 0xF]);
            m_oStreamWriter.BaseStream.WriteByte((byte)',');
          }
          TelegramLog.WriteOutput(m_strPortName, _aucData);
        }
        m_oStreamWriter.Flush();

        try
        {
          int _nWaitCounter = 0;

          // The wait counter is not reset between bytes. The whole reply therefore shares sleeps
          // of 1 to 11 ms, about 66 ms in total, before a TimeoutException is thrown.
          for (; ; )
          {
            int _nCount;

            lock (m_oQueue)
            {
              _nCount = m_oQueue.Count;
            }
            while (_nCount <= 0)
            {
              if (_nWaitCounter > 10)
              {
                throw new System.TimeoutException();
              }
              _nWaitCounter++;
              Thread.Sleep(_nWaitCounter);
              lock (m_oQueue)
              {
                _nCount = m_oQueue.Count;
              }
            }
            lock (m_oQueue)
            {
              _ucData = (byte)m_oQueue.Dequeue();
            }
            TelegramLog.AddInput(m_strPortName, _ucData);
            // The telegram returns false once it has all the input it expects.
            if (oTelegram.SetNewInput(_ucData) == false)
            {
              break;
            }
          }
          TelegramLog.WriteInput(m_strPortName);
          _nReturn = oTelegram.GetStatus();
          if (_nReturn != ReturnCode.OK)
          {
            TelegramLog.WriteError(m_strPortName, oTelegram.GetStatus().ToString() + "\n");
            // These statuses count as a working link, so they reset the counters instead of
            // raising them.
            switch (_nReturn)
            {
              case ReturnCode.Datalogger:
              case ReturnCode.CommandStarted:
              case ReturnCode.CommandRunning:
              case ReturnCode.BOOTLOADER_IDNotSet:
                ClearErrorCounter();
                break;
              default:
                IncreaseErrorCounter();
                break;
            }
          }
          else
          {
            ClearErrorCounter();
          }
        }
        catch (Exception _oException)
        {
          Helper.TraceWriteLine("Exception:  Timeout read " + m_strPortName + "  " + _oException.Message);

          TelegramLog.WriteInput(m_strPortName);
          TelegramLog.WriteError(m_strPortName, "Timeout read  " + _oException.Message + "\n");

          IncreaseErrorCounter();
          TelegramLog.Flush();
        }
        return oTelegram;
      }
      catch (System.TimeoutException _oException)
      {
        // Only the last retry of a telegram writes a debug log entry. Earlier retries only trace.
        if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
        {
          Helper.AddServerDebugLogEntry(_oException, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
        }
        Helper.TraceWriteLine("Exception:  Timeout write " + m_strPortName);
        TelegramLog.WriteError(m_strPortName, "Timeout write  " + _oException.Message);

        IncreaseErrorCounter();
        TelegramLog.Flush();
      }

      catch (IOException _oException)
      {
        Thread.Sleep(100);
        if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
        {
          Helper.AddServerDebugLogEntry(_oException, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
        }
        Helper.TraceWriteLine("Exception:  IOException write " + m_strPortName + "  " + _oException.Message);
        TelegramLog.WriteError(m_strPortName, "IOException write  " + _oException.Message);

        IncreaseErrorCounter();
        TelegramLog.Flush();
      }
      catch (Exception _oException)
      {
        if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
        {
          Helper.AddServerDebugLogEntry(_oException, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
        }
        Helper.TraceWriteLine("Exception:  Exception write " + m_strPortName);
        TelegramLog.WriteError(m_strPortName, "Exception write  " + _oException.Message);

        IncreaseErrorCounter();
        TelegramLog.Flush();
      }
      // Reached only when the write phase failed.
      return null;
    }
  }
}
