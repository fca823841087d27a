/*
 * Wraps a duplex WCF link over net.tcp to the service behind IGartarioService, so device
 * operations (address change, parameter read and write, function codes, orders, server time) can
 * be sent and retried after a dropped link. Connection holds the shared state: host, port,
 * credentials, the service callback, a lock and an error counter. ConnectionChannel and
 * ConnectionServiceReference override ReConnect to build a new client and callback object, and
 * override each operation to call that client in a loop. A failed call goes to CheckException,
 * which allows one reconnect per call by way of the counter. DoConnect, or a first failing call,
 * creates the client; DoDispose tears it down.
 */
using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.HelperClass;
using System;
using System.Reflection;

namespace GartarioWCFLibrary.InternalAccess
{
    /// <summary>
    /// Base of the connection types. Its ReConnect never connects, and its operations answer OK (or
    /// the local time) without contacting a server, so real work happens only in the overrides
    /// below.
    /// </summary>
    internal class Connection : IDisposable
    {
        /// <summary>
        /// Host part of the net.tcp URI that the derived ReConnect methods build; it stays empty
        /// unless a constructor sets it.
        /// </summary>
        internal string m_strConnectionAdress = "";
        /// <summary>
        /// Client-side callback sink, kept here so each GartarioCallBack created by a reconnect is
        /// given it again.
        /// </summary>
        internal IGartarioServiceCallback m_oGartarioServiceCallback;
        /// <summary>
        /// Callback object that the server's duplex messages reach through the InstanceContext; it
        /// is null until the first derived ReConnect, replaced on every reconnect and set back to
        /// null by DoDispose.
        /// </summary>
        internal GartarioCallBack m_oGartarioCallBack = null;

        /// <summary>
        /// Port part of the net.tcp URI.
        /// </summary>
        internal ushort m_usConnectionPort;
        /// <summary>
        /// A null user selects the process's default network credentials in ReConnect; otherwise
        /// user, password and domain form an explicit NetworkCredential.
        /// </summary>
        internal string m_strConnectionUser;
        internal string m_strConnectionPassword;
        internal string m_strConnectionDomain;

        // Zur Sicherheit haben wier ein Reconnect
        // "Mal" probiert. Dazu gibt's diese Variable
        internal int m_nErrorCount;

        /// <summary>
        /// Remembered across reconnects, so a newly created GartarioCallBack is activated again if
        /// callbacks were active before.
        /// </summary>
        internal bool m_bCallbackActive;

        /// <summary>
        /// Guards the swap of the client or channel factory and of the callback object, plus the
        /// callback flag, against concurrent ActivateCallback, SetCallback, ReConnect and
        /// DoDispose.
        /// </summary>
        internal object m_oLock = new object();

        /// <summary>
        /// Leaves every field at its default; the derived constructors call it implicitly and then
        /// fill the fields themselves.
        /// </summary>
        public Connection()
        {
        }
        //setup
        public Connection(string strAdress, ushort usPort, string strUser = null, string strPassword = null, string strDomain = null)
        {
            m_strConnectionAdress = strAdress;
            m_usConnectionPort = usPort;
            m_strConnectionUser = strUser;
            m_strConnectionPassword = strPassword;
            m_strConnectionDomain = strDomain;

            // Normalises credentials: with no user, password and domain are dropped; with a user,
            // a missing password or domain becomes an empty string. E.g. ("u", null, null) stores
            // user "u", password "" and domain "".
            if (m_strConnectionUser == null)
            {
                m_strConnectionPassword = null;
                m_strConnectionDomain = null;
            }
            else
            {
                if (m_strConnectionPassword == null)
                {
                    m_strConnectionPassword = "";
                }
                if (m_strConnectionDomain == null)
                {
                    m_strConnectionDomain = "";
                }
            }
            m_oGartarioServiceCallback = null;
        }

        //Destructor
        ~Connection()
        {
            // DoDispose is virtual, so the override of the runtime type runs even from this
            // finalizer.
            Helper.ConsoleWriteLine("Connection.~Connection");
            DoDispose();
        }

        /// <summary>
        /// Runs the same DoDispose as the finalizer; in the derived types a second call finds the
        /// client null and does nothing.
        /// </summary>
        public void Dispose()
        {
            Helper.ConsoleWriteLine("Connection.Dispose");
            DoDispose();
        }

        /// <summary>
        /// Resetting the counter lets ReConnect rebuild the connection once more.
        /// </summary>
        internal void ClearErrorCount()
        {
            m_nErrorCount = 0;
        }

        internal void ActivateCallback()
        {
            lock (this.m_oLock)
            {
                // The flag is set even when no callback object exists yet, so the next ReConnect
                // activates the GartarioCallBack it creates.
                this.m_bCallbackActive = true;
                if (this.m_oGartarioCallBack != null)
                {
                    this.m_oGartarioCallBack.ActivateCallback();
                }
            }
        }

        /// <summary>
        /// Zeroing the counter guarantees that the ReConnect below really tries. In the derived
        /// types it builds and opens the client and returns true, or lets the exception from
        /// opening reach the caller; the base version returns false.
        /// </summary>
        internal bool DoConnect()
        {
            //Try Connection to real device number of times -----------------------
            m_nErrorCount = 0;
            return ReConnect();
        }

        /// <summary>
        /// Counts the attempt (the counter never goes above 1) but makes no connection and always
        /// returns false, so CheckException on a plain Connection reports DisconnectFromServer.
        /// </summary>
        internal virtual bool ReConnect()
        {
            //Reconnect for 1 times.
            if (m_nErrorCount < 1)
            {
                m_nErrorCount++;
            }

            //No Re-Connect was performed
            return false;

        } //internal bool ReConnect()


        /// <summary>
        /// Teardown hook for the finalizer and Dispose; the base type owns nothing to release.
        /// </summary>
        internal virtual void DoDispose()
        {
        } //internal virtual void DoDispose(){}

        public void SetCallback(IGartarioServiceCallback oGartarioServiceCallback)
        {
            // Stored for later reconnects and also forwarded to the current callback object, if
            // one exists.
            lock (m_oLock)
            {
                m_oGartarioServiceCallback = oGartarioServiceCallback;
                if (m_oGartarioCallBack != null)
                {
                    m_oGartarioCallBack.SetCallback(oGartarioServiceCallback);
                }
            }
        }

        internal ReturnCode CheckException(Exception e)
        {
            // Compares exact types, so a subclass such as the generic FaultException<T> takes the
            // reconnect branch rather than the FaultException one.
            System.Type typEx = e.GetType();

            if (typEx == typeof(System.ServiceModel.Security.SecurityAccessDeniedException))
            {
                return ReturnCode.SecurityAccessDeniedException;
            }
            else if (typEx == typeof(System.ServiceModel.FaultException))
            {
                return ReturnCode.FaultException;
            }
            else
            {
                // Any other exception is treated as a lost link, and OK tells the calling loop to
                // retry on the new client. The operations zero the counter, so the first failure
                // reconnects (counter 0 to 1, OK). A second failure finds the counter at 1, so
                // ReConnect returns false. If ReConnect throws, that exception is classified
                // again; the nested ReConnect then returns false, so the recursion stops after one
                // level.
                try
                {
                    //Generic try to complet the function
                    if (ReConnect())
                    {
                        //Resend work, only if the client can connect to the server.
                        return ReturnCode.OK;
                    }
                    else
                    {
                        // Reached when this call's single reconnect is used up, or in the base
                        // type, where no reconnect is possible.
                        return ReturnCode.DisconnectFromServer;
                    }
                }
                catch (Exception e2)
                {
                    //Fatal Error.
                    return CheckException(e2);
                }
            }
        } //internal virtual ReturnCode CheckException(Exception e)

        //Functions 
        // ChangeAddress
        // ReadParam
        // WriteParam
        // SendFunctionCode

        #region Functions
        internal virtual ReturnCode ChangeAddress(string strLocation, Link oLink, byte ucNewAddress)
        {
            // Base operations contact no server: each only zeroes the counter and reports OK.
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            return ret;
        }
        internal virtual ReturnReadParam ReadParam(string strLocation, Link oLink)
        {
            // ReturnReadParam carries the code in m_unRC; here it is OK and the other fields keep
            // their defaults.
            ReturnReadParam ret = new ReturnReadParam();
            ReturnCode rc = ReturnCode.OK;
            m_nErrorCount = 0;
            ret.m_unRC = (uint)rc;
            return ret;
        }
        internal virtual ReturnCode WriteParam(string strLocation, Link oLink, ulong ulValue)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            return ret;
        }
        internal virtual ReturnCode SendFunctionCode(string strLocation, Link oLink, FC oFC)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            return ret;
        }
        internal virtual ReturnCode SendOrder(string strLocation, byte[] aucData, OrderCode oOC)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            return ret;
        }
        internal virtual DateTime GetServerDateTime()
        {
            m_nErrorCount = 0;
            // Without a server, the local clock is returned.
            return DateTime.Now;
        }
        #endregion


    } //class Connection



    /// <summary>
    /// Connection that writes the embedded app.config next to the library and builds a
    /// DuplexChannelFactory from it, with the endpoint address set from the stored host and port.
    /// </summary>
    internal class ConnectionChannel : Connection, IDisposable
    {
        //Windows services is CommunicationException not a fault exception
        // Should be reconnect again.

        // ReSharper disable InconsistentlySynchronizedField

        private IGartarioService m_oClient;
        /// <summary>
        /// Configuration opened from the written file; the factory reads the named endpoint and its
        /// binding from it.
        /// </summary>
        private System.Configuration.Configuration m_oConfiguration;
        // Typed by its base class: Mono has no ConfigurationDuplexChannelFactory, and a field of that
        // type would keep this class (and ThreadConnection, which names it) from loading at all.
        private System.ServiceModel.DuplexChannelFactory<IGartarioService> m_oChannelFactory;
        /// <summary>
        /// Location of the written config file; ReConnect overwrites it each time and the finalizer
        /// deletes it.
        /// </summary>
        private string m_strPathConfig;

        //setup
        public ConnectionChannel(string strAdress, ushort usPort, string strUser = null, string strPassword = null, string strDomain = null)
        {
            // The base's parameterless constructor has already run; the credential normalisation
            // from Connection is repeated here.
            m_strConnectionAdress = strAdress;
            m_usConnectionPort = usPort;
            m_strConnectionUser = strUser;
            m_strConnectionPassword = strPassword;
            m_strConnectionDomain = strDomain;

            if (m_strConnectionUser == null)
            {
                m_strConnectionPassword = null;
                m_strConnectionDomain = null;
            }
            else
            {
                if (m_strConnectionPassword == null)
                {
                    m_strConnectionPassword = "";
                }
                if (m_strConnectionDomain == null)
                {
                    m_strConnectionDomain = "";
                }
            }
            m_oGartarioServiceCallback = null;
            // Directory of the assembly that defines ModelAccess (an instance is built only to get
            // its type), joined with a backslash to GartarioWCFLibrary.dll.config; directory D
            // gives D\GartarioWCFLibrary.dll.config.
            m_strPathConfig = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(new GartarioWCFLibrary.ExternalController.ModelAccess(false).GetType()).Location) + "\\GartarioWCFLibrary.dll.config";
        }

        //Destructor
        ~ConnectionChannel()
        {
            try
            {
                // Removes the config file written by ReConnect and swallows any file error. After
                // this body the base finalizer runs too and calls DoDispose again, which then
                // finds m_oClient null.
                if (System.IO.File.Exists(m_strPathConfig) == true)
                {
                    System.IO.File.Delete(m_strPathConfig);
                }
            }
            catch
            {
            }
            Helper.ConsoleWriteLine("Connection.~Connection");
            DoDispose();
        }

        /// <summary>
        /// When the counter allows, rebuilds the whole client: drops the old factory and callback
        /// object, creates a new callback object, writes the embedded config, opens a factory for
        /// the host and port, and creates the channel. Returns true on success and false when this
        /// call's one attempt is used up. Exceptions from writing the file or opening propagate to
        /// the caller.
        /// </summary>
        internal override bool ReConnect()
        {
            //Call from connect,
            // try to reconnect to server
            // and do a reinitialize.
            //Local for principle coding.

            // The Connection in ServiceProxy.cs is set up in the constructor.
            // To avoid problems after a timeout, we will replace it by a new one.
            //Reconnect for 1 times.
            if (m_nErrorCount < 1)
            {
                // Counted before any work, so a failure later in this method still uses up the
                // attempt, and a nested ReConnect from CheckException returns false.
                m_nErrorCount++;

                lock (m_oLock)
                {
                    if (m_oChannelFactory != null)
                    {
                        try
                        {
                            // Abort ends the old factory at once without waiting; an error is only
                            // logged so the rebuild goes on.
                            m_oChannelFactory.Abort();
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.ReConnect: " + e.Message);
                        }
                    }
                    if (m_oGartarioCallBack != null)
                    {
                        // The old callback object is stopped before a new one takes its place.
                        m_oGartarioCallBack.Stop();
                    }
                }

                // Die Connection im Client steuert die CallBacks
                m_oGartarioCallBack = new GartarioCallBack();
                // The new object gets the stored sink and, if callbacks were activated before, is
                // activated again.
                m_oGartarioCallBack.SetCallback(m_oGartarioServiceCallback);
                if (m_bCallbackActive)
                {
                    m_oGartarioCallBack.ActivateCallback();
                }

                // Server callbacks on the new channel are dispatched to this object.
                System.ServiceModel.InstanceContext iCtx = new System.ServiceModel.InstanceContext(m_oGartarioCallBack);

                lock (m_oLock)
                {
                    //Test-BugFix:
                    //Test-Server mit App.Resources.config crasht den aufrufenden Client bei 
                    // "new ChannelFactory<...>" 
                    //wegen File not Found.
                    //Benutze wie GartarioServiceLibrary.exe die Embedded App.config,
                    // manchmal direkt in..dll.config, manchmal auch "config".

                    Assembly oAssembly = Assembly.GetExecutingAssembly();
                    // The embedded config must exist under this name: a null stream makes the
                    // BinaryReader constructor throw ArgumentNullException.
                    System.IO.Stream oStream = oAssembly.GetManifestResourceStream("GartarioWCFLibrary.Resources.app.config");
                    using (System.IO.BinaryReader br = new System.IO.BinaryReader(oStream))
                    {
                        // FileMode.Create overwrites any file left by an earlier reconnect.
                        using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new System.IO.FileStream(m_strPathConfig, System.IO.FileMode.Create)))
                        {
                            // 64 kB
                            byte[] buffer = new byte[65536];
                            // Copies in 64 KB blocks until Read returns 0; e.g. a 100,000-byte
                            // resource is written as 65,536 then 34,464 bytes.
                            var lenght = br.Read(buffer, 0, buffer.Length);
                            while (lenght > 0)
                            {
                                bw.Write(buffer, 0, lenght);
                                lenght = br.Read(buffer, 0, buffer.Length);
                            }
                            bw.Flush();
                        }
                    }

                    // Adresse manuel ändern
                    System.ServiceModel.EndpointAddress oAddress = new System.ServiceModel.EndpointAddress("net.tcp://" + m_strConnectionAdress.ToString() + ":" + m_usConnectionPort.ToString() + "/GartarioServiceLibrary");
                    // Opens the file just written as an exe configuration, so endpoint and binding
                    // settings come from the embedded copy rather than the host application's
                    // config.
                    m_oConfiguration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = m_strPathConfig }, System.Configuration.ConfigurationUserLevel.None);
                    // Binding comes from the endpoint GartarioServiceLibrary.netTCPEndpoint in
                    // that configuration, the address from the net.tcp URI built above (host and
                    // port joined by a colon), and callbacks go to the context built above.
                    m_oChannelFactory = new System.ServiceModel.Configuration.ConfigurationDuplexChannelFactory<IGartarioService>(iCtx, "GartarioServiceLibrary.netTCPEndpoint", oAddress, m_oConfiguration);

                    // get user
                    string[] strUserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name.Split('\\');

                    // A null user (see the constructor) selects the process's default network
                    // credentials; otherwise the stored user, password and domain are used for
                    // Windows authentication.
                    if (m_strConnectionUser == null)
                    {
                        m_oChannelFactory.Credentials.Windows.ClientCredential = System.Net.CredentialCache.DefaultNetworkCredentials;
                    }
                    else
                    {
                        m_oChannelFactory.Credentials.Windows.ClientCredential = new System.Net.NetworkCredential(m_strConnectionUser, m_strConnectionPassword, m_strConnectionDomain);
                    }

                    //Now try to connect,
                    // 1. It will be initialize the connection to server.
                    m_oChannelFactory.Open();

                    // The channel is created only after Open succeeds; the operations use it until
                    // the next reconnect.
                    m_oClient = m_oChannelFactory.CreateChannel();
                }

                return true;
            } //if(m_nErrorCount < 1)

            //No Re-Connect was performed
            return false;

        } //internal bool ReConnect()

        /// <summary>
        /// Tears down under the lock, and only if a channel was created: tries a graceful Close,
        /// aborts if the factory is still not Closed, then drops the channel and stops the callback
        /// object.
        /// </summary>
        internal override void DoDispose()
        {
            lock (m_oLock)
            {
                Helper.ConsoleWriteLine("Connection.DoDispose");
                if (m_oClient != null)
                {

                    //Try to close
                    if (m_oChannelFactory.State != System.ServiceModel.CommunicationState.Closed)
                    {
                        try
                        {
                            // Close can throw on a faulted factory; the error is logged and the
                            // Abort below still runs.
                            m_oChannelFactory.Close();
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
                        }
                    }

                    //If it was not closed it should be aborted
                    if (m_oChannelFactory.State != System.ServiceModel.CommunicationState.Closed)
                    {
                        try
                        {
                            m_oChannelFactory.Abort();
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
                        }
                    }
                    m_oClient = null;
                    if (m_oGartarioCallBack != null)
                    {
                        // The flag is cleared with the callback object, so a later ReConnect does
                        // not activate callbacks until ActivateCallback is called again.
                        m_bCallbackActive = false;
                        m_oGartarioCallBack.Stop();
                        m_oGartarioCallBack = null;
                    }
                } //if(ServClient != NULL)

            } //lock
        } //internal virtual void DoDispose(){}
        #region Functions

        /// <summary>
        /// Each operation follows the same pattern: zero the counter, call the channel, and on an
        /// exception ask CheckException. OK means a reconnect succeeded and the call is repeated on
        /// the new channel; any other code is returned. A call therefore makes at most two
        /// attempts. If no channel exists yet, the NullReferenceException leads to a first connect
        /// the same way.
        /// </summary>
        internal override ReturnCode ChangeAddress(string strLocation, Link oLink, byte ucNewAddress)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    // The service's numeric result is cast to ReturnCode as it is.
                    return (ReturnCode)m_oClient.ChangeAddress(strLocation, oLink.GetArray(), ucNewAddress);
                }
                catch(Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.ChangeAddress: " + e.Message);
                    ret = CheckException(e);
                }
            }while(ret == ReturnCode.OK);
            return ret;
        }
        internal override ReturnReadParam ReadParam(string strLocation, Link oLink)
        {
            ReturnReadParam ret = new ReturnReadParam();
            ReturnCode rc = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    // On success the server's ReturnReadParam is passed through unchanged.
                    return m_oClient.ReadParam(strLocation, oLink.GetArray());
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.ReadParam: " + e.Message);
                    rc = CheckException(e);
                }
            } while (rc == ReturnCode.OK);

            //Set RC only when Error
            ret.m_unRC = (uint)rc;
            return ret;
        }
        internal override ReturnCode WriteParam(string strLocation, Link oLink, ulong ulValue)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return (ReturnCode)m_oClient.WriteParam(strLocation, oLink.GetArray(), ulValue);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.WriteParam: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            return ret;
        }
        internal override ReturnCode SendFunctionCode(string strLocation, Link oLink, FC oFC)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return (ReturnCode)m_oClient.SendFunctionCode(strLocation, oLink.GetArray(), (byte)oFC);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.SendFunctionCode: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            return ret;
        }
        internal override ReturnCode SendOrder(string strLocation, byte[] aucData, OrderCode oOC)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    // SendOrder maps to the service's DoOrder, with the order code sent as a byte.
                    return (ReturnCode)m_oClient.DoOrder(strLocation, aucData, (byte)oOC);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.DoOrder: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            return ret;
        }
        internal override DateTime GetServerDateTime()
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return m_oClient.GetServerDateTime();
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.GetServerDateTime: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            // After a failed reconnect the local clock is returned, so callers cannot tell it from
            // a server time.
            return DateTime.Now;
        }

        #endregion

    } //class ConnectionChannel : Connection, IDisposable




    /// <summary>
    /// Connection built from the generated GartarioServiceClient. Its endpoint configuration comes
    /// from the application's own config, with the address overridden by the constructor's host and
    /// port.
    /// </summary>
    internal class ConnectionServiceReference : Connection, IDisposable
    {
        //Windows services is CommunicationException not a fault exception
        // Should be reconnect again.

        // ReSharper disable InconsistentlySynchronizedField

        private GartarioServiceClient m_oClient;

        //setup
        public ConnectionServiceReference(string strAdress, ushort usPort, string strUser = null, string strPassword = null, string strDomain = null)
        {
            // Same normalisation as in Connection; this type writes no config file.
            m_strConnectionAdress = strAdress;
            m_usConnectionPort = usPort;
            m_strConnectionUser = strUser;
            m_strConnectionPassword = strPassword;
            m_strConnectionDomain = strDomain;

            if (m_strConnectionUser == null)
            {
                m_strConnectionPassword = null;
                m_strConnectionDomain = null;
            }
            else
            {
                if (m_strConnectionPassword == null)
                {
                    m_strConnectionPassword = "";
                }
                if (m_strConnectionDomain == null)
                {
                    m_strConnectionDomain = "";
                }
            }
            m_oGartarioServiceCallback = null;
        }

        //Destructor
        ~ConnectionServiceReference()
        {
            // Only DoDispose here; the base finalizer then calls it again, which does nothing once
            // m_oClient is null.
            Helper.ConsoleWriteLine("Connection.~Connection");
            DoDispose();
        }

        /// <summary>
        /// Same sequence as ConnectionChannel.ReConnect, but builds a GartarioServiceClient from
        /// the named endpoint and the URI string, and opens it outside the lock. An exception from
        /// Open propagates with the attempt already counted.
        /// </summary>
        internal override bool ReConnect()
        {
            //Call from connect,
            // try to reconnect to server
            // and do a reinitialize.
            //Local for principle coding.

            // The Connection in ServiceProxy.cs is set up in the constructor.
            // To avoid problems after a timeout, we will replace it by a new one.
            //Reconnect for 1 times.
            if (m_nErrorCount < 1)
            {
                m_nErrorCount++;

                lock (m_oLock)
                {
                    if (m_oClient != null)
                    {
                        try
                        {
                            // Aborts the previous client at once; errors are only logged.
                            m_oClient.Abort();
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.ReConnect: " + e.Message);
                        }
                    }
                    if (m_oGartarioCallBack != null)
                    {
                        m_oGartarioCallBack.Stop();
                    }
                }

                // Die Connection im Client steuert die CallBacks
                m_oGartarioCallBack = new GartarioCallBack();
                // Sink and active flag carry over to the new callback object.
                m_oGartarioCallBack.SetCallback(m_oGartarioServiceCallback);
                if (m_bCallbackActive)
                {
                    m_oGartarioCallBack.ActivateCallback();
                }

                System.ServiceModel.InstanceContext iCtx = new System.ServiceModel.InstanceContext(m_oGartarioCallBack);


                lock (m_oLock)
                {
                    m_oClient = new GartarioWCFLibrary.GartarioServiceReference.GartarioServiceClient(iCtx, "GartarioServiceLibrary.netTCPEndpoint", "net.tcp://" + m_strConnectionAdress.ToString() + ":" + m_usConnectionPort.ToString() + "/GartarioServiceLibrary");

                    // get user
                    string[] strUserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name.Split('\\');

                    // Credentials are set here, before the Open below.
                    if (m_strConnectionUser == null)
                    {
                        m_oClient.ClientCredentials.Windows.ClientCredential = System.Net.CredentialCache.DefaultNetworkCredentials;
                    }
                    else
                    {
                        m_oClient.ClientCredentials.Windows.ClientCredential = new System.Net.NetworkCredential(m_strConnectionUser, m_strConnectionPassword, m_strConnectionDomain);
                    }

                }

                //Now try to connect,
                // 1. It will be initialize the connection to server.
                m_oClient.Open();


                // m_oClient was assigned before Open, so if Open throws, the unopened client stays
                // in place until the next ReConnect or DoDispose.
                return true;
            } //if(m_nErrorCount < 1)

            return false;

        } //internal bool ReConnect()

        /// <summary>
        /// Same teardown as ConnectionChannel.DoDispose, applied to the client itself.
        /// </summary>
        internal override void DoDispose()
        {
            lock (m_oLock)
            {
                Helper.ConsoleWriteLine("Connection.DoDispose");
                if (m_oClient != null)
                {

                    //Try to close
                    if (m_oClient.State != System.ServiceModel.CommunicationState.Closed)
                    {
                        try
                        {
                            // A short timeout: Mono's duplex channel never finishes a Close and
                            // would wait the whole default timeout (1 min) before the Abort below
                            ((System.ServiceModel.ICommunicationObject)m_oClient).Close(TimeSpan.FromSeconds(1));
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
                        }
                    }

                    //If it was not closed it should be aborted
                    if (m_oClient.State != System.ServiceModel.CommunicationState.Closed)
                    {
                        try
                        {
                            // Reached when Close timed out or failed; Abort drops the client at
                            // once.
                            m_oClient.Abort();
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
                        }
                    }
                    m_oClient = null;
                    if (m_oGartarioCallBack != null)
                    {
                        // As in ConnectionChannel, a later ReConnect does not reactivate
                        // callbacks.
                        m_bCallbackActive = false;
                        m_oGartarioCallBack.Stop();
                        m_oGartarioCallBack = null;
                    }
                } //if(ServClient != NULL)

            } //lock
        } //internal virtual void DoDispose(){}
        #region Functions

        /// <summary>
        /// Same retry pattern as in ConnectionChannel: at most two attempts per call, with
        /// CheckException choosing between a retry and returning its code.
        /// </summary>
        internal override ReturnCode ChangeAddress(string strLocation, Link oLink, byte ucNewAddress)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return (ReturnCode)m_oClient.ChangeAddress(strLocation, oLink.GetArray(), ucNewAddress);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.ChangeAddress: " + e.Message);
                    ret = CheckException(e);
                }
            }
            while (ret == ReturnCode.OK);
            return ret;
        }
        internal override ReturnReadParam ReadParam(string strLocation, Link oLink)
        {
            ReturnReadParam ret = new ReturnReadParam();
            ReturnCode rc = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return m_oClient.ReadParam(strLocation, oLink.GetArray());
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.ReadParam: " + e.Message);
                    rc = CheckException(e);
                }
            } while (rc == ReturnCode.OK);

            //Set RC only when Error
            ret.m_unRC = (uint)rc;
            // On failure the otherwise empty ReturnReadParam carries the code from CheckException.
            return ret;
        }
        internal override ReturnCode WriteParam(string strLocation, Link oLink, ulong ulValue)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return (ReturnCode)m_oClient.WriteParam(strLocation, oLink.GetArray(), ulValue);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.WriteParam: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            return ret;
        }
        internal override ReturnCode SendFunctionCode(string strLocation, Link oLink, FC oFC)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return (ReturnCode)m_oClient.SendFunctionCode(strLocation, oLink.GetArray(), (byte)oFC);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.SendFunctionCode: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            return ret;
        }
        internal override ReturnCode SendOrder(string strLocation, byte[] aucData, OrderCode oOC)
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return (ReturnCode)m_oClient.DoOrder(strLocation, aucData, (byte)oOC);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.DoOrder: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            return ret;
        }
        internal override DateTime GetServerDateTime()
        {
            ReturnCode ret = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    return m_oClient.GetServerDateTime();
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.GetServerDateTime: " + e.Message);
                    ret = CheckException(e);
                }
            } while (ret == ReturnCode.OK);
            // The local time is returned after a failure, as in ConnectionChannel.
            return DateTime.Now;
        }

        #endregion

    } //class ConnectionServiceReference : Connection, IDisposable

} //namespace GartarioWCFLibrary.InternalAccess
