/*
 * Delivers Information objects on a dedicated background thread. Producers enqueue them and signal
 * an auto-reset event, and the loop dequeues them one at a time. Each item goes first to a
 * SubscriberWCF and then to the registered service callback. Nothing is delivered until
 * ActivateCallback is called, so items pile up in the queue until then. Stop ends the loop and
 * clears the callback. One lock guards the queue, both flags and the callback reference.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.HelperClass;

namespace GartarioWCFLibrary.InternalAccess
{
  internal class GartarioCallBackThread
  {
    internal IGartarioServiceCallback m_oGartarioServiceCallback;
    protected Thread m_oThread;

    private object m_oLock = new object();
    private bool m_bContinue = true;
    private SubscriberWCF m_oSubscriberWCF;
    private bool m_bCallbackActive;
    /// <summary>
    /// Non-generic queue of Information items; it is only touched inside m_oLock.
    /// </summary>
    private Queue m_oInformationQueue = new Queue();
    /// <summary>
    /// With an auto-reset event, a Set that finds no waiter stays signalled until the next WaitOne.
    /// A signal sent while the loop is busy delivering is therefore not lost.
    /// </summary>
    private EventWaitHandle m_waitHandle = new AutoResetEvent (false); 

    // constructor
    public GartarioCallBackThread()
    {
      m_oSubscriberWCF = new SubscriberWCF();
      m_oThread = new Thread(ThreadLoop);
      m_oThread.Name = "GartarioCallBackThread";
      m_oThread.IsBackground = true;
      m_oThread.Start();
    }

    internal void ActivateCallback()
    {
      lock(m_oLock)
      {
        m_bCallbackActive = true;
        // Wakes the loop so information queued before activation is delivered.
        m_waitHandle.Set();
      }
    }
    public void Stop()
    {
      lock(m_oLock)
      {
        m_bCallbackActive = false;
        m_bContinue = false;
        // Clearing the callback under the lock means a delivery still in progress skips the
        // service callback after Stop.
        m_oGartarioServiceCallback = null;
        m_waitHandle.Set();
      }
    }

    internal void SetCallback(IGartarioServiceCallback oGartarioServiceCallback)
    {
      lock(m_oLock)
      {
        m_oGartarioServiceCallback = oGartarioServiceCallback;
      }
    }
    internal void AddInformation(Information oInformation)
    {
      if(oInformation!=null)
      {
        lock(m_oLock)
        {
          // add new buffer to working queue!
          m_oInformationQueue.Enqueue(oInformation);
          m_waitHandle.Set();
        }
      }
    }

    private Information GetNextInformation()
    {
      Information oInformation=null;
      lock(m_oLock)
      {
        if(m_oInformationQueue.Count>0)
        {
          oInformation = (Information)m_oInformationQueue.Dequeue();
        }
      }
      return oInformation;
    }

    // callback support
    private void ThreadLoop()
    {
      Information oInformation;
      while(true)
      {
        // Get next Buffer from Queue, if callback is active!
        while(m_bContinue && m_bCallbackActive && ((oInformation=GetNextInformation())!=null))
        {
          NewInformation(oInformation);
        }
        // if no buffer try Dequeue or anything we have to do
        try
        {
          if(m_bContinue)
          {
            m_waitHandle.WaitOne();
          }
        }
        catch(ThreadInterruptedException) {}
        // Checked after waking, so the Set from Stop ends the thread instead of starting another
        // drain.
        if(!m_bContinue)
        {
          break;
        }
      }
    }

    protected virtual void NewInformation(Information oInformation)
    {
      try
      {
        m_oSubscriberWCF.NewInformation(oInformation);
      }
      catch(Exception e)
      {
        Helper.ConsoleWriteLine("Exception GartarioCallBack.NewInformation: " + e.Message);
      }
      lock(m_oLock)
      {
        // The callback runs under the lock, so SetCallback or Stop cannot replace it mid-call. A
        // subscriber failure above is only logged and does not skip this call.
        try
        {
          // callback active
          if(m_oGartarioServiceCallback!=null)
          {
            m_oGartarioServiceCallback.NewInfo(oInformation);
          }
        }
        catch(Exception e)
        {
          Helper.ConsoleWriteLine("Exception GartarioCallBack.NewInformation: " + e.Message);
        }
      }
    }
  }
}
