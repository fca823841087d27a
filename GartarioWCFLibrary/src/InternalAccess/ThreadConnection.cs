/*
 * Connects to a server on a background thread started by the constructor, while the caller blocks
 * on an auto-reset event in ThreadWaitOne. The worker builds a service-reference or a channel
 * connection, depending on bUseConfigFromFile. Any exception from building or connecting is mapped
 * to a ReturnCode in oRC, and then the event is signalled. A caller that gives up calls
 * ThreadAbort(true), which also releases the wait. If the worker finishes after that, it disposes
 * the connection it made and does not signal.
 */
using System;
using System.Threading;
using System.ServiceModel;
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.Model;


namespace GartarioWCFLibrary.InternalAccess
{
  internal class ThreadConnection
  {
    private string m_strAdress="";
    private Thread m_oThreadConnection;
    private Connection m_oConnection;
    private ushort m_usPort;
    private string m_strUser;
    private string m_strPassword;
    private string m_strDomain;
    private bool m_bUseConfigFromFile;
    private ReturnCode m_oRC;
    private bool m_bAbort;
    private object m_oLock=new object();
    /// <summary>
    /// One Set releases one waiting ThreadWaitOne, or the next call if nobody is waiting yet.
    /// </summary>
    private EventWaitHandle m_waitHandle = new AutoResetEvent (false); 

    public ReturnCode oRC {get{return m_oRC;}}
    public bool bAbort {get{return m_bAbort;}}
    public Connection oConnection {get{return m_oConnection;}}

    // constructor
    //------------
    public ThreadConnection(string strAdress, ushort usPort, string strUser=null, string strPassword=null, string strDomain=null, bool bUseConfigFromFile = false)
    {
      m_strAdress = strAdress;
      m_usPort = usPort;
      m_strUser = strUser;
      m_strPassword = strPassword;
      m_strDomain = strDomain;
      m_bUseConfigFromFile = bUseConfigFromFile;
      try
      {
        m_oThreadConnection = new Thread(ThreadLoopConnect);
        m_oThreadConnection.Name = "ConnectionThread";
        m_oThreadConnection.IsBackground = true;
        m_oThreadConnection.Start();
      }
      catch(Exception e)
      {
        Helper.ConsoleWriteLine("Exception ThreadCheckAlive: " + e.Message);
      }
    }

    // wait for thread return
    //-----------------------
    public void ThreadWaitOne()
    {
      m_waitHandle.WaitOne();
    }
    // abort if reply comes too late
    //------------------------------
    public void ThreadAbort(bool bAbort=false)
    {
      // Shares the lock with the worker's last step, so an abort lands either before that step
      // checks the flag, and the connection gets disposed, or after the worker has already
      // signalled.
      lock(m_oLock)
      {
        m_bAbort = bAbort;
        m_waitHandle.Set();
      }
    }

    // helper
    //-------
    private void ThreadLoopConnect()
    {
      try
      {
        if(!m_bUseConfigFromFile)
        {
          m_oConnection = new ConnectionServiceReference(m_strAdress, m_usPort, m_strUser, m_strPassword, m_strDomain);
        }
        else
        {
          m_oConnection = new ConnectionChannel(m_strAdress, m_usPort, m_strUser, m_strPassword, m_strDomain);
        }
        // If this throws, m_oConnection still holds the created object, and the matching catch
        // below records the code.
        m_oConnection.DoConnect();
        m_oRC=ReturnCode.OK;
      }
      // exceptions
      // deny access
      catch(System.ServiceModel.Security.SecurityNegotiationException e)
      {
        Helper.ConsoleWriteLine("Exception ModelAccess.ConnectServer: " + e.Message);
        m_oRC=ReturnCode.SecurityAccessDeniedException;
      }
      // got exception from remote side
      catch(System.ServiceModel.FaultException e)
      {
        Helper.ConsoleWriteLine("Exception ModelAccess.ConnectServer: " + e.Message);
        m_oRC=ReturnCode.FaultException;
      }
      // Connection failed
      catch(System.ServiceModel.EndpointNotFoundException e)
      {
        Helper.ConsoleWriteLine("Exception ModelAccess.ConnectServer: " + e.Message);
        m_oRC=ReturnCode.CommunicationObjectAbortedException;
      }
      // Communication problem: Connection broken, Connection failed, closing connection failed
      catch(System.ServiceModel.CommunicationObjectAbortedException e)
      {
        Helper.ConsoleWriteLine("Exception ModelAccess.ConnectServer: " + e.Message);
        m_oRC=ReturnCode.CommunicationObjectAbortedException;
      }
      // Can't access connection because it's closed.
      catch(ObjectDisposedException e)
      {
        Helper.ConsoleWriteLine("Exception ModelAccess.ConnectServer: " + e.Message);
        m_oRC=ReturnCode.ObjectDisposedException;
      }
      // Communication problem: general error
      catch(System.InvalidOperationException e)
      {
        Helper.ConsoleWriteLine("Exception ModelAccess.ConnectServer: " + e.Message);
        m_oRC=ReturnCode.InvalidOperationException;
      }
      // creation general exception
      catch(Exception e)
      {
        Helper.ConsoleWriteLine("Exception ModelAccess.ConnectServer: " + e.Message);
        m_oRC=ReturnCode.Exception;
      }
      lock(m_oLock)
      {
        // No caller is waiting to take the connection any more, so it is disposed here and the
        // event is not set again.
        if(m_bAbort)
        {
          if(m_oConnection != null)
            m_oConnection.DoDispose();
          return;
        }
        // Signals the waiter with m_bAbort false. The lock is re-entrant, so this nested call does
        // not deadlock.
        ThreadAbort(false);
      }
    }
  }
}
