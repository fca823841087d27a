/*
 * Base class for a port channel. Open, Close, IsOpen, SwitchBaudRate, SendTelegramNow and
 * CheckEraseDone default to doing nothing or to failure results, and subclasses override them.
 * SendTelegram is the send entry point. It waits for Server.s_ucNextTelegramm to turn nonzero,
 * then runs sends one at a time under m_oLock. While the server is suspended it closes the
 * channel, waits, and restores before sending. Stop sets a flag with its own lock, which makes
 * waiting and later sends return null.
 */
using GartarioServiceLibrary;
using	GartarioServiceLibrary.Data;
using	GartarioServiceLibrary.HelperClass;
using System.Threading;
using System.Net;

namespace GartarioServiceLibrary.Management
{
  internal class Channel: System.IDisposable
  {
    protected PortInformation m_oPortInformation = new PortInformation();

    protected object m_oLock = new object();
    private object m_oLockStop = new object();
    /// <summary>
    /// Set back to -1 before each Restore in SendTelegram. In ChannelVirtual the values -1, 0 and 1
    /// all pass the check against 2, so that allows three reopen attempts.
    /// </summary>
    protected int m_nRestoreCounter = -1;
    /// <summary>
    /// A byte counter, so after 255 it wraps to 0.
    /// </summary>
    protected byte m_ucCB = 0;
    protected int m_nErrorCounter = 0;
    protected bool m_bVirtual = false;
    private bool m_bStop = false;

    public string m_strPortName
    {
      get
      {
        return(m_oPortInformation.m_strPortName);
      }
    }
    
    public int[] m_anBaudRate
    {
      get
      {
        return(m_oPortInformation.m_anBaudRate);
      }
    }

    public string m_strDeviceID
    {
      get
      {
        return(m_oPortInformation.m_strDeviceID);
      }
    }

    public IPAddress m_oIPAddress
    {
      get
      {
        return(m_oPortInformation.m_oIPAddress);
      }
    }

    public bool bVirtual
    {
      get
      {
        return(m_bVirtual);
      }
    }

    public bool bStop
    {
      get
      {
        bool _bStop = false;

        lock(m_oLockStop)
        {
          _bStop = m_bStop;
        }
        return _bStop;
      }
    }

    public void Dispose()
    {
      Close();
    }

    internal virtual bool IsOpen()
    {
      return(false);
    }

    internal virtual bool SwitchBaudRate(bool bStart)
    {
      return(false);
    }

    internal virtual ReturnCode Open()
    {
      return(ReturnCode.UNKNOWN);
    }

    internal virtual void Close()
    {
    }

    internal void Stop()
    {
      lock(m_oLockStop)
      {
        m_bStop = true;
      }
    }

    internal Telegram SendTelegram(Telegram oTelegram)
    {
      Telegram _oTelegram = null;

      if (oTelegram == null)
      {
        return(null);
      }
      while (bStop == true)
      {
        return(null);
      }
      // Polls every 50 ms until a send is allowed or Stop is called.
      while ((Server.s_ucNextTelegramm == 0) && (bStop == false))
      {
        Thread.Sleep(50);
      }
      if (bStop == true)
      {
        return(null);
      }
      // A value of 1 is consumed, so the next caller waits again. A value of 2 or more is left as
      // it is, and later sends go straight through.
      if (Server.s_ucNextTelegramm < 2)
      {
        Server.s_ucNextTelegramm = 0;
      }
      lock (m_oLock)
      {
        if (Server.bSuspend == true)
        {
          Close();
          // The wait ends when suspend clears, the server stops continuing, Server.nCounter drops
          // to 0, or Stop is called.
          while ((Server.bSuspend == true) && (Server.s_bContinue == true) && (Server.nCounter > 0) && (bStop == false))
          {
            Thread.Sleep(100);
          }
          // If the wait ended for any other reason, nothing is sent and null is returned.
          if (Server.bSuspend == false && bStop == false)
          {
            m_nRestoreCounter = -1;
            Restore();

            _oTelegram = SendTelegramNow(oTelegram);
          }
        }
        else
        {
          _oTelegram = SendTelegramNow(oTelegram);
        }
      }
      return(_oTelegram);
    }

    protected virtual Telegram SendTelegramNow(Telegram oTelegram)
    {
      return(null);
    }

    /// <summary>
    /// By default Restore only closes. Subclasses reopen here.
    /// </summary>
    protected virtual void Restore()
    {
      Close();
    }

    internal virtual bool CheckEraseDone()
    {
      return(false);
    }
  }
}
