/*
 * Runs a background watchdog. Once Start supplies a ModelAccess, it sends a CheckAlive order about
 * once a second. When AllData.oDateTimeLastInfo is more than 5 seconds old, it starts a reconnect
 * on a separate thread. Start and Stop toggle the run flag under a lock that the loop also takes.
 * Dispose and the finalizer set the flag that ends the loop.
 */
using System;
using System.Threading;
using GartarioWCFLibrary;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.ExternalController;

namespace GartarioWCFLibrary.InternalAccess
{
  internal class ThreadCheckAlive : IDisposable
  {
    private object m_oLock = new object();
    private Thread m_oThreadCheckAlive;
    private bool m_bStopThread;
    private bool m_bRun;
    private ModelAccess m_oModelAccess;

    public ThreadCheckAlive()
    {
      try
      {
        m_oThreadCheckAlive = new Thread(ThreadLoopCheckAlive);
        m_oThreadCheckAlive.Name = "CheckAliveThread";
        m_oThreadCheckAlive.IsBackground = true;
        m_oThreadCheckAlive.Start();
      }
      catch(Exception e)
      {
        Helper.ConsoleWriteLine("Exception ThreadCheckAlive: " + e.Message);
      }
    }
    ~ThreadCheckAlive()
    {
      m_bStopThread = true;
    }
    public void Dispose()
    {
      m_bStopThread = true;
    }

    internal void Start(ModelAccess oModelAccess)
    {
      lock(m_oLock)
      {
        m_oModelAccess = oModelAccess;
        Helper.ConsoleWriteLine("ThreadCheckAlive.Start");
        // Setting the last-info time 20 s ahead gives about 25 s before the first timeout can
        // fire: 20 s of grace plus the 5000 ms limit.
        AllData.oDateTimeLastInfo = DateTime.Now.AddSeconds(20);
        m_bRun = true;
      }
    }
    internal void Stop()
    {
      lock(m_oLock)
      {
        Helper.ConsoleWriteLine("ThreadCheckAlive.Stop");
        m_bRun = false;
      }
    }

    private void ThreadLoopCheckAlive()
    {
      while(!m_bStopThread)
      {
        bool bRun;
        lock(m_oLock)
        {
          bRun = m_bRun;
          if(bRun)
          {
            // Example: last info at 10:00:00 and now 10:00:06 gives 6000 ms, which is over the
            // limit, so a reconnect starts.
            if((DateTime.Now - AllData.oDateTimeLastInfo).TotalMilliseconds>5000)
            {
              InformDisconnectFromServer();
            }
          }
        }
        // The order is sent outside the lock, based on the copied flag, so Start and Stop are not
        // blocked while it runs.
        if(bRun)
        {
          m_oModelAccess.DoOrder("", new Link(), OrderCode.CheckAlive);
        }
        Thread.Sleep(1000);
      }
    }

    // helper
    //-------
    private void InformDisconnectFromServer()
    {
      try
      {
        // Run Async
        ThreadStart s=delegate()
        {
          try
          {
            m_oModelAccess.ReConnect(new Exception("Exception.CheckAlive"));
          }
          catch(Exception e)
          {
            Helper.ConsoleWriteLine("Exception ThreadCheckAlive.InfoDisconnectFromServer: " + e.Message);
          }
        };
        // Resetting the time before the reconnect thread starts keeps later passes from starting
        // another reconnect for about 25 s.
        AllData.oDateTimeLastInfo = DateTime.Now.AddSeconds(20);
        Thread t = new Thread(s);
        t.Name = "CheckAliveDisconnectThread";
        t.Start();
      }
      catch(Exception e)
      {
        Helper.ConsoleWriteLine("Exception ThreadCheckAlive.InfoDisconnectFromServer: " + e.Message);
      }
    }
  }
}
