/*
 * Gives client programs one entry point to a model of locations (server ports and opened files)
 * and to the server behind the ports. One static Connection, set by ConnectServer and cleared by
 * DisconnectServer, is shared by all instances under s_oConnectionLock. Most operations take that
 * lock, find the location in AllData.m_oLocationList, and either forward the request to the server
 * or, for file locations, change the local model by feeding Information objects to a
 * SubscriberWCF. Results are ReturnCode values, and lost-connection codes make CheckReturnCode
 * disconnect. Model changes reach callers through AllData.MyModelChanged and the ModelChanged
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net;

using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.InternalAccess;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.ModelFile;
using GartarioWCFLibrary.FirmwareFile;
using GartarioWCFLibrary.GartarioServiceReference;

namespace GartarioWCFLibrary.ExternalController
{
    /// <summary>
    /// Provides a class interface for external controllers (for managers of a program)
    /// </summary>
	public class ModelAccess
	{
		/// <summary>
		/// Registers this instance's FireEventModelChanged as the AllData.MyModelChanged delegate.
		/// Because this is a plain assignment, it replaces any handler set before, so only the most
		/// recently constructed registering instance raises ModelChanged for the whole model.
		/// </summary>
		public ModelAccess()
		{
			// Must be set before DisconnectServer or AbortConnectServer run, because both invoke
			// AllData.MyModelChanged directly.
			AllData.MyModelChanged = new AllData.ModelChanged(FireEventModelChanged);
		}

        /// <summary>
        /// With bInit false the shared delegate is left untouched. GetServerConfigPath uses this to
        /// build a throwaway instance without taking model notifications away from the instance
        /// already registered.
        /// </summary>
        public ModelAccess(bool bInit)
        {
            // Only a true flag takes over the notifications, exactly as the parameterless
            // constructor does.
            if (bInit) 
            {
                AllData.MyModelChanged = new AllData.ModelChanged(FireEventModelChanged);
            }
        }

        /// <summary>
        /// Mirrors AllData.oDateTimeServerBuild. DisconnectServer resets it to a zero-tick
        /// DateTime, so a zero value means there is no current connection or the value was never
        /// set.
        /// </summary>
        public static DateTime oBuildTimeServer
        {
            get
            {
                // Static, so it can be read without creating an instance and without taking any
                // lock.
                return (AllData.oDateTimeServerBuild);
            }
        }

        /// <summary>
        /// Passes through the flag held by MyRegistry; nothing in this class reads it.
        /// </summary>
        public static bool bDemo
        {
            get { return (MyRegistry.bDemo); }
        }

        /// <summary>
        /// Assembly
        /// </summary>
        public static string strAssembly
        {
            // Static pass-through of the value held by MyRegistry; it is not related to
            // SetPassword's assembly argument.
            get { return (GartarioWCFLibrary.HelperClass.MyRegistry.strAssembly); }
        }

		/// <summary>
		/// Payload of the ModelChanged event. Subscribers receive it typed as EventArgs and must
		/// cast it to read the three values.
		/// </summary>
		public class MyEventArgs : EventArgs
		{
            /// <summary>
            /// Free text describing the change, for example the disconnect message sent by
            /// DisconnectServer.
            /// </summary>
            public string strInfo = "";
            /// <summary>
            /// Name of the affected location; null for notifications that concern the whole model,
            /// such as a disconnect.
            /// </summary>
            public string strLocation = "";
            /// <summary>
            /// Link into the hierarchy of the changed element; null when the change is not tied to
            /// a single element.
            /// </summary>
            public Link oLink = null;

            /// <summary>
            /// Stores the three values unchanged; null for location and link is accepted, as the
            /// disconnect notifications pass it.
            /// </summary>
            public MyEventArgs(string strInfo, string strLocation, Link oLink)
			{
                this.strInfo = strInfo;
                this.strLocation = strLocation;
                this.oLink = oLink;
			}
		}

        /// <summary>
        /// Set Connection
        /// </summary>
        private static Connection s_oConnection = null;
        /// <summary>
        /// Connection lock
        /// </summary>
        private static Object s_oConnectionLock = new Object();

        /// <summary>
        /// Connection Thread
        /// </summary>
        private static ThreadConnection s_oThreadConnection = null;
        /// <summary>
        /// ThreadConnection lock
        /// </summary>
        private static Object s_oThreadConnectionLock = new Object();

        /// <summary>
        /// Check alive thread
        /// </summary>
        private static ThreadCheckAlive s_oThreadCheckAlive = new ThreadCheckAlive();

        /// <summary>
        /// for gui: if setted during call ConnectServer: writes info and connectiondata from file to given service
        /// </summary>
        private static bool s_bUseConfigFromFile = false;

        /// <summary>
        /// the last Exception from a source
        /// </summary>
        private static Exception s_oException = null;

        /// <summary>
        /// Return codes from this value on are warnings
        /// </summary>
        private const ReturnCode s_oWarningStart = (ReturnCode)0x3200;

        /// <summary>
        /// Raised with this instance as sender and a MyEventArgs as argument whenever the model
        /// reports a change through AllData.MyModelChanged.
        /// </summary>
        public event EventHandler ModelChanged;

        /// <summary>
        /// Target of the AllData.MyModelChanged delegate; it turns the model's three-value callback
        /// into a standard .NET event.
        /// </summary>
        private void FireEventModelChanged(string strInfo, string strLocation, Link oLink)
		{
			// Without subscribers the notification is dropped instead of invoking a null delegate.
			if (ModelChanged != null) 
			{
				// A new argument object is built for each notification, so handlers never share
				// state between calls.
				MyEventArgs oArg = new MyEventArgs(strInfo, strLocation, oLink);
				ModelChanged(this, oArg);
			}
		}

        /// <summary>
        /// Disconnects from the server, if the return code shows a lost connection
        /// </summary>
        /// <param name="oRC">ReturnCode to check</param>
        internal void CheckReturnCode(ReturnCode oRC)
        {
            // Only these three codes count as a lost link; every other error, such as
            // Unknown_Param, leaves the connection in place.
            if (oRC == ReturnCode.DisconnectFromServer || oRC == ReturnCode.CommunicationException || oRC == ReturnCode.TimeoutException)
            {
                // Callers often already hold s_oConnectionLock; DisconnectServer takes it again,
                // which works because a C# lock is reentrant for the same thread.
                DisconnectServer();
            }
        }

        /// <summary>
        /// Checks an exception of the connection and disconnects, if necessary
        /// </summary>
        /// <param name="e">The occured exception</param>
        internal void ReConnect(Exception e)
        {
            // Holding the lock keeps s_oConnection from being disposed or replaced between the
            // null check and the calls below.
            lock (s_oConnectionLock)
            {
                // Without a connection there is nothing to check, so the exception is ignored.
                if (s_oConnection != null)
                {
                    // The error count is cleared before the exception is classified, so this check
                    // starts from zero rather than adding to earlier failures.
                    s_oConnection.ClearErrorCount();
                    // The connection maps the exception to a ReturnCode; only a lost-connection
                    // code leads to a disconnect.
                    CheckReturnCode(s_oConnection.CheckException(e));
                }
            }
        }


        /// <summary>
        /// Set a value, to use the configuration informations from file
        /// </summary>
        /// <param name="bUseConfigFromFile">true = get it from file, default is false</param>
        public void SetUseConfigFromFile(bool bUseConfigFromFile)
        {
            // Static, so it affects every instance. ConnectServer reads it when creating the
            // ThreadConnection, so it must be set before connecting to have any effect.
            s_bUseConfigFromFile = bUseConfigFromFile;
        }


        /// <summary>
        /// connect to the server with the address "localhost" over port 8550
        /// </summary>
        /// <returns>ReturnCode</returns>
		public ReturnCode ConnectServerDefault()
		{
            // Relies on ConnectServer's default arguments, "localhost" and 8550, with no user
            // credentials.
            return (ConnectServer());
		}

        /// <summary>
        /// returns the path to GartarioWCFLibrary.dll.config
        /// </summary>
        /// <returns>the path</returns>
        public string GetServerConfigPath()
        {
            // Takes the directory of the assembly that contains ModelAccess and appends the fixed
            // config file name with a backslash separator. If the assembly lies in C:\App, the
            // result is C:\App plus that file name.
            return (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(new ModelAccess(false).GetType()).Location) + "\\GartarioWCFLibrary.dll.config");
        }

		/// <summary>
		/// connect to the server
		/// </summary>
		/// <param name="strAdress">IP-Address of the server, default localhost</param>
		/// <param name="usPort">IP-Port of the server default 8550</param>
        /// <param name="strUser">Windows User name, default null</param>
        /// <param name="strPassword">Windows User password, default null</param>
        /// <param name="strDomain">Windows User Domain, default null</param>
		/// <returns>ReturnCode</returns>
		public ReturnCode ConnectServer(String strAdress = "localhost", UInt16 usPort = 8550, string strUser = null, string strPassword = null, String strDomain = null)
		{
            // Only used as the initial value; every path below assigns a concrete code before
            // returning.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            // Console trace only; it has no effect on the connection.
            Helper.ConsoleWriteLine("ModelAccess.ConnectServer");

            // Tears down any existing connection first, so at most one Connection is live at a
            // time.
            DisconnectServer();

            // The ThreadConnection is stored under its own lock so that AbortConnectServer,
            // running on another thread, can find it and abort it while this thread waits.
            lock (s_oThreadConnectionLock)
            {
                // The connect attempt runs in the ThreadConnection with the given credentials and
                // the static config-from-file flag.
                s_oThreadConnection = new ThreadConnection(strAdress, usPort, strUser, strPassword, strDomain, s_bUseConfigFromFile);
            }
            // Blocks outside the lock until the connect thread signals. Waiting outside the lock
            // lets AbortConnectServer take s_oThreadConnectionLock and interrupt the attempt.
            s_oThreadConnection.ThreadWaitOne();

            // Lock order here is s_oThreadConnectionLock, then s_oConnectionLock, the same order
            // AbortConnectServer uses, so the two cannot deadlock on each other.
            lock (s_oThreadConnectionLock)
            {
                // An aborted attempt stops the alive check and disposes the half-built connection;
                // the caller gets ConnectAbort instead of the thread's own code.
                if (s_oThreadConnection.bAbort)
                {
                    s_oThreadCheckAlive.Stop();
                    s_oThreadConnection.oConnection.DoDispose();
                    s_oThreadConnection = null;
                    return (ReturnCode.ConnectAbort);
                }
                // Result of the connect attempt made by the ThreadConnection.
                oRC = s_oThreadConnection.oRC;
                if (oRC == ReturnCode.OK)
                {
                    // The connection is published under s_oConnectionLock, so other methods see
                    // either null or a connection whose callback is already active.
                    lock (s_oConnectionLock)
                    {
                        s_oConnection = s_oThreadConnection.oConnection;
                        // The callback is activated before the connection becomes visible to other
                        // operations.
                        s_oConnection.ActivateCallback();
                    }
                    // Console trace only.
                    Helper.ConsoleWriteLine("Connect to Server");
                    // The alive-check thread receives this instance and runs only while a
                    // connection is published.
                    s_oThreadCheckAlive.Start(this);
                }
                else
                {
                    // A failed attempt is cleaned up like an aborted one, but its own ReturnCode
                    // is passed on. After success, by contrast, s_oThreadConnection stays set.
                    s_oThreadCheckAlive.Stop();
                    s_oThreadConnection.oConnection.DoDispose();
                    s_oThreadConnection = null;
                }
            }

            // The version order is sent only after the connection has been published and the locks
            // released.
            if (oRC == ReturnCode.OK)
            {
                // Sends SetVersion with location "1" and an empty link array. SendOrder exempts
                // SetVersion from the location check, so "1" does not have to exist in the model.
                // If this order fails with a lost-connection code, CheckReturnCode disconnects and
                // ConnectServer returns that code.
                oRC = SendOrder("1", (new Link().GetArray()), OrderCode.SetVersion);
            }

            return (oRC);
		}


		/// <summary>
		/// disconnect from the server
		/// </summary>
		/// <returns>ReturnCode</returns>
		public ReturnCode DisconnectServer()
		{
            // Returns OK in every case, including when no connection existed, so callers can use
            // it unconditionally.
            Helper.ConsoleWriteLine("ModelAccess.DisconnectServer");

            // Holding the lock keeps other operations from using s_oConnection while it is
            // disposed and cleared.
            lock (s_oConnectionLock)
            {
                // The alive check is stopped before the connection is disposed.
                s_oThreadCheckAlive.Stop();
                // Without a connection, none of the cleanup or notification below runs.
                if (s_oConnection != null)
                {
                    s_oConnection.DoDispose();
                    // Removes every port location from the model, since their data came from the
                    // server; opened files are not touched by this call.
                    AllData.m_oLocationList.RemoveAllPorts(null);
                    Helper.ConsoleWriteLine("Disconnect from Server");
                    // Listeners are told about the disconnect with no location and no link,
                    // matching the null MyEventArgs fields.
                    AllData.MyModelChanged("Disconnect from Server", null, null);
                    // Resets the build time so that oBuildTimeServer no longer shows the old
                    // server's value.
                    AllData.oDateTimeServerBuild = new DateTime(0);
                    // Cleared last, after the cleanup, so IsConnected stays true until the
                    // teardown above has finished.
                    s_oConnection = null;
                }
			}
			return (ReturnCode.OK);
		}


        /// <summary>
        /// Aborts the connection to the Gartario-Server
        /// </summary>
        /// <returns>ReturnCode</returns>
        public ReturnCode AbortConnectServer()
        {
            // Only used as the initial value; the method sets OK before returning.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            Helper.ConsoleWriteLine("ModelAccess.AbortConnectServer");

            // Takes s_oThreadConnectionLock first and s_oConnectionLock inside it, the same order
            // as ConnectServer.
            lock (s_oThreadConnectionLock)
            {
                // The alive check is stopped in both branches, before the state is changed.
                s_oThreadCheckAlive.Stop();
                // A ThreadConnection exists while a connect is pending and also stays set after a
                // successful connect.
                if (s_oThreadConnection != null)
                {
                    // Signals the connect thread to abort; the ConnectServer call waiting on it
                    // checks bAbort once its wait returns and does the cleanup there.
                    s_oThreadConnection.ThreadAbort(true);
                }
                else
                {
                    // With no ThreadConnection, any published connection is torn down as in
                    // DisconnectServer, except that the server build time is left unchanged.
                    lock (s_oConnectionLock)
                    {
                        if (s_oConnection != null)
                        {
                            s_oConnection.DoDispose();
                            AllData.m_oLocationList.RemoveAllPorts(null);
                            Helper.ConsoleWriteLine("Disconnect from Server");
                            AllData.MyModelChanged("Disconnect from Server", null, null);
                            s_oConnection = null;
                        }
                        // Port removal runs even when there was no connection, so the model ends
                        // up without any ports either way.
                        AllData.m_oLocationList.RemoveAllPorts(null);
                    }
                }
                // Console trace only.
                Helper.ConsoleWriteLine("Abort connect from Server");
                // The notification is sent on every path, so in the branch that disposed a
                // connection, listeners receive the disconnect message twice.
                AllData.MyModelChanged("Disconnect from Server", null, null);
                oRC = ReturnCode.OK;
            }
            return (oRC);
        }

        /// <summary>
        /// Register a Callback interface for the service.
        /// </summary>
        /// <param name="oGartarioServiceCallback">The intefaceclass</param>
        public void SetCallback(IGartarioServiceCallback oGartarioServiceCallback)
        {
            // Without a connection the callback is silently dropped, so this must be called after
            // ConnectServer succeeds.
            lock (s_oConnectionLock)
            {
                if (s_oConnection != null)
                {
                    // The callback is handed to the current connection only; a later ConnectServer
                    // creates a new connection that does not carry it over.
                    s_oConnection.SetCallback(oGartarioServiceCallback);
                }
            }
        }

		/// <summary>
		/// Get the LocationList
		/// </summary>
		/// <returns>LocationList</returns>
        public LocationList GetLocationList()
		{                  
            // Wraps the model's location list in a new LocationList object; no lock is taken.
            return (new LocationList(AllData.m_oLocationList.listLocation));
		}

		/// <summary>
		/// gets the Location by its name
		/// </summary>
		/// <param name="strLocation">strLocation</param>
		/// <returns>Location</returns>
        public Location GetLocation(String strLocation)
		{
            // Returns null for an unknown name; many methods below use that null to answer
            // Unknown_Location.
            return(AllData.m_oLocationList.GetLocation(strLocation));
		}

        /// <summary>
        /// Change the address of a customer.
        /// </summary>
        /// <param name="strLocation">Location where this customer is</param>
        /// <param name="oLink">Hash-Link of the customer</param>
        /// <param name="ucNewAddress">New address (1 ... 254)</param>
        /// <returns>ReturnCode</returns>
        private ReturnCode ChangeAddress(String strLocation, Link oLink, byte ucNewAddress)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            // Holds the connection lock so the connection cannot be disposed or replaced during
            // the call.
            lock (s_oConnectionLock)
            {
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                // An unknown location name answers Unknown_Location before any server call is
                // made.
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                // Only device locations go to the server; any other location answers
                // NotPosibleWithFile.
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        oRC = s_oConnection.ChangeAddress(strLocation, oLink, ucNewAddress);
                    }
                    else
                    {
                        // A device location without a live connection yields DisconnectFromServer
                        // without contacting anything.
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection code from the server also tears down the local connection
                    // state.
                    CheckReturnCode(oRC);
                    return (oRC);
                }
                // Non-device locations never reach the server.
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return (oRC);
        }


        /// <summary>
        /// Get an extracted param by its linkinformation
        /// </summary>
        /// <param name="strLocation">The location</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
        /// <returns>The extracted param or null</returns>
        public Param GetParam(String strLocation, Link oLink)
        {
            // Reads from the local model only, without the lock and without contacting the server.
            return AllData.m_oLocationList.GetParam(strLocation, oLink);
        }

        /// <summary>
        /// Get an extracted param assembly by its linkinformation
        /// </summary>
        /// <param name="strLocation">The location</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
        /// <returns>The extracted param or null</returns>
        public ParamAssembly GetParamAssembly(String strLocation, Link oLink)
        {
            // Same lookup pattern as GetParam, one level up in the hierarchy.
            return AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
        }

        /// <summary>
        /// Get an extracted GroupParamAssembly by its linkinformation
        /// </summary>
        /// <param name="strLocation">The location</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
        /// <returns>The extracted param or null</returns>
        public GroupParamAssembly GetGroupParamAssembly(String strLocation, Link oLink)
        {
            // Same lookup pattern as GetParam, at the group level of parameter assemblies.
            return AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
        }

        /// <summary>
        /// Get a SubDevice from file.
        /// The subdevice has no changes.
        /// </summary>
        /// <param name="strLocation">The file location</param>
        /// <returns>The subdevice or null</returns>
        public SubDevice GetSubDeviceFromFile(String strLocation)
        {
            // Returns the first SubDevice of the first group that has any; the inner return leaves
            // both loops at once. The location must have a Device for the enumeration to start.
            foreach (GroupSubDevice oGroupSubDevice in AllData.m_oLocationList.GetDevice(strLocation).listGroupSubDevice)
            {
                foreach (SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
                {
                    return (oSubDevice);
                }
            }
            // Reached only when every group's subdevice list is empty.
            return (null);
        }

        /// <summary>
        /// Get an extracted SubDevice by its linkinformation
        /// </summary>
        /// <param name="strLocation">The location</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
        /// <returns>The extracted param or null</returns>
        public SubDevice GetSubDevice(String strLocation, Link oLink)
        {
            // Local lookup without the lock; null when the link leads to no subdevice.
            return AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
        }

        /// <summary>
        /// Get an extracted GroupSubDevice by its linkinformation
        /// </summary>
        /// <param name="strLocation">The location</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
        /// <returns>The extracted param or null</returns>
        public GroupSubDevice GetGroupSubDevice(String strLocation, Link oLink)
        {
            // Local lookup without the lock; null when the link leads to no group.
            return AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
        }

        /// <summary>
        /// Get an extracted Device by its location
        /// </summary>
        /// <param name="strLocation">The location</param>
        /// <returns>The extracted device or null</returns>
        public Device GetDevice(String strLocation)
        {
            // Local lookup without the lock; null for an unknown location.
            return AllData.m_oLocationList.GetDevice(strLocation);
        }

        /// <summary>
        /// Get firmware information from a location
        /// </summary>
        /// <param name="strLocation">The location</param>
        /// <returns>The firmware info or null</returns>
        public Firmware GetFirmware(String strLocation)
        {
            // Local lookup without the lock; null when no firmware data is held for the location.
            return AllData.m_oLocationList.GetFirmware(strLocation);
        }

        /// <summary>
        /// Read Param from a port, quering server always.
        /// </summary>
        /// <param name="strLocation">The port location</param>
        /// <param name="oLinkIn">Global index into the hierarchy and the param number</param>
        /// <returns>ReturnReadParam</returns>
        public ReturnReadParam ReadParam(string strLocation, Link oLinkIn)
        {
            // The result starts empty; each return path below sets m_unRC, and only the local
            // success path also sets m_ulValue.
            ReturnReadParam oRetValue = new ReturnReadParam();
            // Works on a new Link built from oLinkIn rather than on the caller's object.
            Link oLink = new Link(oLinkIn);
            // Holds the lock so the connection and the model cannot change between the checks and
            // the read.
            lock (s_oConnectionLock)
            {
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                // An unknown location answers Unknown_Location before any read.
                if (oLocation == null)
                {
                    oRetValue.m_unRC = (uint)ReturnCode.Unknown_Location;
                    return oRetValue;
                }
                // Remote locations are always read from the server, never from the values cached
                // in the model.
                if (oLocation.bChangeRemote)
                {
                    if (s_oConnection != null)
                    {
                        // The server's result code is passed on, so CheckReturnCode below can
                        // react to a lost connection.
                        oRetValue = s_oConnection.ReadParam(strLocation, oLink);
                    }
                    else
                    {
                        // A remote location without a connection yields DisconnectFromServer.
                        oRetValue.m_unRC = (uint)ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode((ReturnCode)oRetValue.m_unRC);
                    return oRetValue;
                }
                // Non-remote locations, such as opened files, answer from the value stored in the
                // model.
                Param oParam = AllData.m_oLocationList.GetParam(strLocation, oLink);
                if (oParam != null)
                {
                    oRetValue.m_ulValue = oParam.ulValue;
                    oRetValue.m_unRC = (uint)ReturnCode.OK;
                    return oRetValue;
                }
                // Reached when the link does not lead to a parameter in the model.
                oRetValue.m_unRC = (uint)ReturnCode.Unknown_Param;
            }
            return oRetValue;
        }

        /// <summary>
        /// Write unsigend long into param
        /// </summary>
        /// <param name="strLocation">The port location</param>
        /// <param name="oLinkIn">Global index into the hierarchy and the param number</param>
        /// <param name="ulValue">Value to write</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode WriteParamLong(string strLocation, Link oLinkIn, ulong ulValue)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            // A new Link object is used so the caller's link is not handed on.
            Link oLink = new Link(oLinkIn);
            lock (s_oConnectionLock)
            {
                // Unknown location names answer Unknown_Location before anything is written.
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return oRC;
                }
                // Remote locations pass the raw 64-bit value to the server without any type check
                // against the parameter.
                if (oLocation.bChangeRemote)
                {
                    if (s_oConnection != null)
                    {
                        oRC = s_oConnection.WriteParam(strLocation, oLink, ulValue);
                    }
                    else
                    {
                        // A remote location without a connection yields DisconnectFromServer.
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection answer also tears down the local connection state.
                    CheckReturnCode(oRC);
                    return oRC;
                }
                // For local locations the change is expressed as a PARAM_CHANGED Information and
                // given to SubscriberWCF, which updates the model.
                SubscriberWCF oSubscriber = new SubscriberWCF();
                Information oInformation = new Information();
                InfoParamValue oInfoParamValue = new InfoParamValue();
                oInformation.m_strPortName = strLocation;
                oInformation.m_unInfoTyp = (uint)InfoLevel.PARAM_CHANGED;
                oInformation.m_aucLink = oLink.GetArray();
                // The change is stamped with local time and marked as changed.
                oInfoParamValue.oDateTime = DateTime.Now;
                oInfoParamValue.ulValue = ulValue;
                oInfoParamValue.bChanged = true;
                oInformation.m_oObject = oInfoParamValue;
                try
                {
                    // The parameter must exist before the Information is sent; otherwise
                    // Unknown_Param is returned and the model stays as it was.
                    if (AllData.m_oLocationList.GetParam(strLocation, oLink) == null)
                    {
                        oRC = ReturnCode.Unknown_Param;
                    }
                    else
                    {
                        oSubscriber.NewInformation(oInformation);
                        oRC = ReturnCode.OK;
                    }
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception ModelAccess.WriteParam: " + e.Message);
                    oRC = ReturnCode.Exception;
                }
            }
            return oRC;
        }

        /// <summary>
        /// Write parameter with min and max value
        /// </summary>
        /// <param name="strLocation">The port location</param>
        /// <param name="oLinkIn">Global index into the hierarchy and the param number</param>
        /// <param name="oValue">Value to write</param>
        /// <param name="oMin">minimal value of value</param>
        /// <param name="oMax">maximal value of value</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode WriteParamMinMax(string strLocation, Link oLinkIn, object oValue, object oMin, object oMax)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            Link oLink = new Link(oLinkIn);
            // The three values are converted into 64-bit words in the switch below before they are
            // sent.
            ulong ulValue = 0;
            ulong ulMin = 0;
            ulong ulMax = 0;
            // Holds the lock for the whole check-and-update sequence on the model.
            lock (s_oConnectionLock)
            {
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return oRC;
                }
                // Min and max can only be redefined in the local model; remote locations answer
                // NotPosibleWithPort.
                if (oLocation.bChangeRemote)
                {
                    oRC = ReturnCode.NotPosibleWithPort;
                    return oRC;
                }
                // The existing parameter supplies the symbol, property, default and changed flag
                // copied into the new description.
                Param oParam = GetParam(strLocation, oLink);
                if (oParam == null)
                {
                    oRC = ReturnCode.Unknown_Param;
                    return oRC;
                }
                // Unlike the value writes, this sends InfoLevel.PARAM, which redefines the
                // parameter's value, minimum and maximum together.
                SubscriberWCF oSubscriber = new SubscriberWCF();
                Information oInformation = new Information();
                InfoParam oInfoParam = new InfoParam();
                // The runtime type of oValue decides the conversion; oMin and oMax are unboxed as
                // that same type, so a boxed value of another type throws InvalidCastException,
                // which is not caught here.
                TypeCode oTypeCode = Type.GetTypeCode(oValue.GetType());
                oInformation.m_strPortName = strLocation;
                oInformation.m_unInfoTyp = (uint)InfoLevel.PARAM;
                oInformation.m_oObject = oInfoParam;
                // Preset so that a type that is not handled, or that does not fit the parameter
                // type, falls out of the switch with NotSame_ObjectType.
                oRC = ReturnCode.NotSame_ObjectType;
                switch (oTypeCode)
                {
                    // Each case accepts parameter types of the same signedness that are no wider
                    // than the .NET type, for example Int32 for S8, S16 or S32.
                    case System.TypeCode.SByte:
                        if (oParam.oProperty.oTyp == PropertyTyp.S8)
                        {
                            // In the default unchecked context a negative value is sign-extended,
                            // so (SByte)-1 becomes 0xFFFFFFFFFFFFFFFF.
                            ulValue = (ulong)((SByte)oValue);
                            ulMin = (ulong)((SByte)oMin);
                            ulMax = (ulong)((SByte)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                    case System.TypeCode.Byte:
                        if (oParam.oProperty.oTyp == PropertyTyp.U8)
                        {
                            ulValue = (ulong)((Byte)oValue);
                            ulMin = (ulong)((Byte)oMin);
                            ulMax = (ulong)((Byte)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                    case System.TypeCode.Int16:
                        if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16)
                        {
                            ulValue = (ulong)((Int16)oValue);
                            ulMin = (ulong)((Int16)oMin);
                            ulMax = (ulong)((Int16)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                    case System.TypeCode.UInt16:
                        if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16)
                        {
                            ulValue = (ulong)((UInt16)oValue);
                            ulMin = (ulong)((UInt16)oMin);
                            ulMax = (ulong)((UInt16)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                    // Int32 is accepted for S8, S16 and S32 parameters; a U32 parameter still gets
                    // NotSame_ObjectType.
                    case System.TypeCode.Int32:
                        if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32)
                        {
                            ulValue = (ulong)((Int32)oValue);
                            ulMin = (ulong)((Int32)oMin);
                            ulMax = (ulong)((Int32)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                    case System.TypeCode.UInt32:
                        if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32)
                        {
                            ulValue = (ulong)((UInt32)oValue);
                            ulMin = (ulong)((UInt32)oMin);
                            ulMax = (ulong)((UInt32)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                    case System.TypeCode.Int64:
                        if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32 || oParam.oProperty.oTyp == PropertyTyp.S64)
                        {
                            ulValue = (ulong)((Int64)oValue);
                            ulMin = (ulong)((Int64)oMin);
                            ulMax = (ulong)((Int64)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                    case System.TypeCode.UInt64:
                        if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32 || oParam.oProperty.oTyp == PropertyTyp.U64)
                        {
                            // UInt64 needs no widening, so the unboxed values are used as they
                            // are.
                            ulValue = (UInt64)oValue;
                            ulMin = (UInt64)oMin;
                            ulMax = (UInt64)oMax;
                            oRC = ReturnCode.OK;
                        }
                        break;
                    // Single is the only floating-point type handled, and only for F32 parameters;
                    // Double falls through the switch.
                    case System.TypeCode.Single:
                        if (oParam.oProperty.oTyp == PropertyTyp.F32)
                        {
                            // The float is turned into the model's 64-bit word by DataType.GetU64
                            // before it is stored.
                            ulValue = DataType.GetU64((Single)oValue);
                            ulMin = DataType.GetU64((Single)oMin);
                            ulMax = DataType.GetU64((Single)oMax);
                            oRC = ReturnCode.OK;
                        }
                        break;
                }
                // Returning here leaves the model untouched when the value's type does not fit the
                // parameter.
                if (oRC != ReturnCode.OK)
                {
                    return oRC;
                }
                oInformation.m_aucLink = oLink.GetArray();
                // The parameter ID is taken from the link's fifth part, which is the same link the
                // Information carries.
                oInfoParam.ucParamID = oLink.uc5ParamID;
                oInfoParam.strSymbol = oParam.strSymbol;
                oInfoParam.ulProperty = oParam.oProperty.ulProperty;
                oInfoParam.ulDefault = oParam.ulDefault;
                oInfoParam.bChanged = oParam.bChanged;
                // The converted value, minimum and maximum replace the parameter's description;
                // the other fields are copied from the existing parameter.
                oInfoParam.ulValue = ulValue;
                oInfoParam.ulMin = ulMin;
                oInfoParam.ulMax = ulMax;
                // Sent while still holding the lock, so the model changes before any other
                // ModelAccess call can read it.
                oSubscriber.NewInformation(oInformation);
            }
            return oRC;
        }

        /// <summary>
        /// Write parameter, that is no array
        /// </summary>
        /// <param name="strLocation">The port location</param>
        /// <param name="oLinkIn">Global index into the hierarchy and the param number</param>
        /// <param name="oValue">Value to write</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode WriteParam(string strLocation, Link oLinkIn, object oValue)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            Location oLocation;
            List<ulong> oListUL;
            // The loops below advance uc5ParamID on this new Link object, not on oLinkIn.
            Link oLink = new Link(oLinkIn);
            // Records whether at least one word was written with OK, for the result mapping below.
            bool bParameterNotChanged = false;
            // Holds the lock for the conversion and the whole sequence of writes.
            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return oRC;
                }
                // Converts the value into one or more 64-bit words. Strings, MAC and IP values can
                // produce several words, one for each consecutive parameter.
                oListUL = ObjectToArrayUnsignedLong(strLocation, oLink, oValue);
                // null means the .NET type or value form is not supported.
                if (oListUL == null)
                {
                    oRC = ReturnCode.NotSame_ObjectType;
                    return oRC;
                }
                // An empty list means the type is known but does not fit the parameter, or the
                // parameter does not exist at all, because the conversion only adds words once it
                // has found the parameter.
                if (oListUL.Count == 0)
                {
                    oRC = ReturnCode.NotSame_Type;
                    return oRC;
                }
                // For remote locations each word is written to the server separately.
                if (oLocation.bChangeRemote)
                {
                    if (s_oConnection != null)
                    {
                        // Word k goes to parameter ID start+k. For example, a MAC address gives
                        // two words, written to IDs n and n+1.
                        foreach (ulong ulValue in oListUL)
                        {
                            oRC = s_oConnection.WriteParam(strLocation, oLink, ulValue);
                            // The loop stops at the first error code, so later words are not sent.
                            if (Helper.IsError(oRC))
                            {
                                break;
                            }
                            if (oRC == ReturnCode.OK)
                            {
                                // Records that at least one word really changed on the device.
                                bParameterNotChanged = true;
                            }
                            oLink.uc5ParamID += 1;
                        }
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // Only the code of the last word sent is checked for a lost connection.
                    CheckReturnCode(oRC);
                    // If earlier words were written with OK and the last one only answered
                    // ParameterNotChanged, the whole write counts as OK; if no word changed,
                    // ParameterNotChanged is returned.
                    if (bParameterNotChanged && oRC == ReturnCode.ParameterNotChanged)
                    {
                        oRC = ReturnCode.OK;
                    }
                    return oRC;
                }
                // For local locations one Information object is reused; only its link and value
                // are updated before each word is sent.
                SubscriberWCF oSubscriber = new SubscriberWCF();
                Information oInformation = new Information();
                InfoParamValue oInfoParamValue = new InfoParamValue();
                oInformation.m_strPortName = strLocation;
                oInformation.m_unInfoTyp = (uint)InfoLevel.PARAM_CHANGED;
                oInfoParamValue.oDateTime = DateTime.Now;
                oInfoParamValue.bChanged = true;
                oInformation.m_oObject = oInfoParamValue;
                // Any exception during the model updates becomes ReturnCode.Exception; words
                // already sent stay applied.
                try
                {
                    foreach (ulong ulValue in oListUL)
                    {
                        // The link array is rebuilt for each word, because uc5ParamID moves on
                        // after every send.
                        oInformation.m_aucLink = oLink.GetArray();
                        oInfoParamValue.ulValue = ulValue;
                        oSubscriber.NewInformation(oInformation);
                        oLink.uc5ParamID += 1;
                    }
                    oRC = ReturnCode.OK;
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception ModelAccess.WriteParam: " + e.Message);
                    oRC = ReturnCode.Exception;
                }
            }
            return oRC;
        }

        /// <summary>
        /// Convert object to list of unsigned long
        /// </summary>
        /// <param name="strLocation">port name</param>
        /// <param name="oLink">link</param>
        /// <param name="oValue">value</param>
        /// <returns>list unsigned long</returns>
        private List<ulong> ObjectToArrayUnsignedLong(string strLocation, Link oLink, object oValue)
        {
            // Result rules: an empty list when the parameter is not found or its type does not
            // accept the value, null for an unsupported .NET type, a failed Object conversion or
            // any exception, and otherwise one or more 64-bit words.
            List<ulong> oList = new List<ulong>();
            try
            {
                Param oParam;
                // The parameter is found through its parameter assembly; if either is missing,
                // nothing is added and the list stays empty.
                ParamAssembly oParamAssembly = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                if (oParamAssembly != null)
                {
                    oParam = oParamAssembly.GetParam(oLink);
                    if (oParam != null)
                    {
                        // A null oValue throws here; the outer catch turns that into a null
                        // result.
                        TypeCode oTypeCode = Type.GetTypeCode(oValue.GetType());
                        switch (oTypeCode)
                        {
                            // Integer cases follow WriteParamMinMax: a .NET type is accepted for
                            // parameter types of the same signedness that are no wider than it.
                            case System.TypeCode.SByte:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8)
                                    {
                                        oList.Add((ulong)((SByte)oValue));
                                    }
                                }
                                break;
                            case System.TypeCode.Byte:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8)
                                    {
                                        oList.Add((ulong)((Byte)oValue));
                                    }
                                }
                                break;
                            case System.TypeCode.Int16:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16)
                                    {
                                        oList.Add((ulong)((Int16)oValue));
                                    }
                                }
                                break;
                            case System.TypeCode.UInt16:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16)
                                    {
                                        oList.Add((ulong)((UInt16)oValue));
                                    }
                                }
                                break;
                            case System.TypeCode.Int32:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32)
                                    {
                                        oList.Add((ulong)((Int32)oValue));
                                    }
                                }
                                break;
                            // UInt32 is also accepted for LINK_SHORT parameters, which no other
                            // integer type accepts.
                            case System.TypeCode.UInt32:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32 || oParam.oProperty.oTyp == PropertyTyp.LINK_SHORT)
                                    {
                                        oList.Add((ulong)((UInt32)oValue));
                                    }
                                }
                                break;
                            case System.TypeCode.Int64:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32 || oParam.oProperty.oTyp == PropertyTyp.S64)
                                    {
                                        oList.Add((ulong)((Int64)oValue));
                                    }
                                }
                                break;
                            case System.TypeCode.UInt64:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32 || oParam.oProperty.oTyp == PropertyTyp.U64)
                                    {
                                        oList.Add((UInt64)oValue);
                                    }
                                }
                                break;
                            // A Single fills an F32 parameter through DataType.GetU64, or a
                            // parameter whose unit is BITS15_PERCENT through the scaling below.
                            case System.TypeCode.Single:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.F32)
                                    {
                                        oList.Add(DataType.GetU64((Single)oValue));
                                    }
                                    else if (oParam.oProperty.oUnit == PropertyUnit.BITS15_PERCENT)
                                    {
                                        // Maps a percentage onto a 15-bit scale, with 100 percent
                                        // equal to 32768, and truncates the result: 50 gives
                                        // 16384, and 12.5 gives 4096.
                                        ulong ulValue = (ulong)(((Single)oValue) * 32768f / 100d);
                                        oList.Add(ulValue);

                                    }
                                }
                                break;
                            // A DateTime fills a U32 or U64 parameter as whole seconds since the
                            // start date built below.
                            case System.TypeCode.DateTime:
                                {
                                    if (oParam.oProperty.oTyp == PropertyTyp.U32 || oParam.oProperty.oTyp == PropertyTyp.U64)
                                    {
                                        // The DateTime Kind is not taken into account; the
                                        // subtraction uses ticks only.
                                        TimeSpan oSpan = (DateTime)oValue - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                                        // Fractional seconds are truncated: a value exactly one
                                        // day after the start date gives 86400.
                                        ulong ulValue = (ulong)oSpan.TotalSeconds;
                                        oList.Add(ulValue);
                                    }
                                }
                                break;
                            // Values of other reference types are handled by the parameter's unit;
                            // any cast or index failure in here yields null.
                            case System.TypeCode.Object:
                                {
                                    try
                                    {
                                        switch (oParam.oProperty.oUnit)
                                        {
                                            case PropertyUnit.STRING:
                                                // The value must be a char array, and the
                                                // destination size is the length of the parameter's
                                                // current char array.
                                                char[] acSource = (char[])oValue;
                                                char[] acDestination = (char[])oParam.GetValue();
                                                // The parameter type must be CHAR_START, and the new
                                                // text may not be longer than the existing buffer.
                                                if (oParam.oProperty.oTyp != PropertyTyp.CHAR_START || acDestination.Count() < acSource.Count())
                                                {
                                                    return null;
                                                }
                                                int j = 0;
                                                ulong ul = 0;
                                                int i = 0;
                                                for (; i < acSource.Count(); i++)
                                                {
                                                    // Characters that do not fit in one byte are
                                                    // replaced by '_' inside the caller's own array,
                                                    // since acSource is that same array object.
                                                    if (acSource[i] > 255)
                                                    {
                                                        acSource[i] = '_';
                                                    }
                                                    // Packs four characters into each word, with the
                                                    // first character in the lowest byte: "AB" gives
                                                    // 0x4241.
                                                    ul += (ulong)acSource[i] << (8 * j);
                                                    j++;
                                                    if (j > 3)
                                                    {
                                                        oList.Add(ul);
                                                        j = 0;
                                                        ul = 0;
                                                    }
                                                }
                                                // Pads with zero bytes up to the destination length,
                                                // so the word count is always the length divided by
                                                // four, rounded up. Source "AB" with length 8 gives
                                                // two words: 0x4241 and 0.
                                                for (; i < acDestination.Count(); i++)
                                                {
                                                    j++;
                                                    if (j > 3)
                                                    {
                                                        oList.Add(ul);
                                                        j = 0;
                                                        ul = 0;
                                                    }
                                                }
                                                // Adds the last partial word when the length is not
                                                // a multiple of four.
                                                if (j > 0)
                                                {
                                                    oList.Add(ul);
                                                }
                                                break;
                                            case PropertyUnit.MAC:
                                                // The six address bytes are split into two 24-bit
                                                // words with byte 0 in the lowest position: bytes 01
                                                // to 06 give 0x030201 and 0x060504.
                                                byte[] aucMac = ((PhysicalAddress)oValue).GetAddressBytes();
                                                ulong ulValueMac = ((((ulong)aucMac[2] << 8) + aucMac[1]) << 8) + aucMac[0];
                                                oList.Add(ulValueMac);
                                                ulValueMac = ((((ulong)aucMac[5] << 8) + aucMac[4]) << 8) + aucMac[3];
                                                oList.Add(ulValueMac);
                                                break;
                                            case PropertyUnit.IP:
                                                // Packs the first four address bytes into one word
                                                // with byte 0 lowest: bytes 1, 2, 3, 4 give
                                                // 0x04030201.
                                                byte[] aucIP = ((IPAddress)oValue).GetAddressBytes();
                                                ulong ulIP = ((((((ulong)aucIP[3] << 8) + aucIP[2]) << 8) + aucIP[1]) << 8) + aucIP[0];
                                                oList.Add(ulIP);
                                                break;
                                            // Units other than STRING, MAC and IP are not
                                            // supported for values of these types.
                                            default:
                                                return null;
                                        }
                                    }
                                    catch
                                    {
                                        return null;
                                    }
                                }
                                break;
                            // Any other type code, such as Double, String or Boolean, is logged to
                            // the application event log and rejected with null.
                            default:
                                Helper.AddApplicationEventLogEntry("type write: " + oTypeCode, System.Diagnostics.EventLogEntryType.SuccessAudit);
                                return null;
                        }
                    }
                }
            }
            catch
            {
                Helper.AddApplicationEventLogEntry("excettion write:", System.Diagnostics.EventLogEntryType.SuccessAudit);
                return null;
            }
            return oList;
        }

		/// <summary>
		/// Save a change to Eeprom
		/// </summary>
		/// <param name="strLocation">location</param>
		/// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
		/// <returns>ReturnCode</returns>
		public ReturnCode Save(String strLocation, Link oLink)
		{
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            lock (s_oConnectionLock)
            {
                // Unknown location names answer Unknown_Location before anything is saved.
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                // A device location is saved by the server, which receives the SAVE_CUSTOMER
                // function code.
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        oRC = s_oConnection.SendFunctionCode(strLocation, oLink, FC.SAVE_CUSTOMER);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection answer also tears down the local connection state.
                    CheckReturnCode(oRC);
                    return (oRC);
                }
                Information oInformation;

                // For other locations the subdevice is written to its XML file, and the model is
                // told through a FILE_SAVED Information.
                SubscriberWCF oSubscriber = new SubscriberWCF();

                XMLFileWrite oXMLWrite = new XMLFileWrite();
                try
                {
                    oRC = oXMLWrite.WriteSubDeviceToXML(strLocation);
                    // The writer's exception is copied even when it returns OK, so
                    // GetLastException always reflects the latest save.
                    s_oException = oXMLWrite.m_oException;
                }
                catch (Exception e)
                {
                    s_oException = e;
                    Helper.ConsoleWriteLine("Exception ModelAccess.Save: " + e.Message);
                    oRC = ReturnCode.Exception;
                }
                // The FILE_SAVED notice is sent only after a successful write.
                if (oRC == ReturnCode.OK)
                {
                    oInformation = new Information();
                    oInformation.m_unInfoTyp = (UInt32)InfoLevel.FILE_SAVED;
                    oInformation.m_strPortName = strLocation;
                    oInformation.m_aucLink = oLink.GetArray();
                    oInformation.m_oObject = null;
                    try
                    {
                        oSubscriber.NewInformation(oInformation);
                    }
                    catch (Exception e)
                    {
                        Helper.ConsoleWriteLine("Exception ModelAccess.Save: " + e.Message);
                        oRC = ReturnCode.Exception;
                    }
                }
            }
            return (oRC);
        }

        /// <summary>
        /// Save a config to file
        /// </summary>
        /// <param name="strLocation">location</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
        /// <param name="strLocationFile">file</param>
        /// <param name="bAll">default true, but one subdevice only if false</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode SaveAs(String strLocation, Link oLink, String strLocationFile, bool bAll = true)
        {
            // Only used as the initial value; both paths below assign a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            // Works on any location and needs no connection; the XML writer decides whether the
            // location and link are valid.
            lock (s_oConnectionLock)
            {
                XMLFileWrite oXMLWrite = new XMLFileWrite();
                try
                {
                    // An empty language string is passed; SaveAsLang is the variant with a chosen
                    // language.
                    oRC = oXMLWrite.WriteSubDeviceToXML(strLocation, oLink, strLocationFile, "", bAll);
                    // Like Save, this records the writer's exception for GetLastException even on
                    // success.
                    s_oException = oXMLWrite.m_oException;
                }
                catch (Exception e)
                {
                    s_oException = e;
                    Helper.ConsoleWriteLine("Exception ModelAccess.SaveAs: " + e.Message);
                    oRC = ReturnCode.Exception;
                }
            }
            return (oRC);
        }

        /// <summary>
        /// Save a config to file
        /// </summary>
        /// <param name="strLocation">location</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the parameter)</param>
        /// <param name="strLocationFile">file</param>
        /// <param name="strLang">Language name, like "de" or "en"</param>
        /// <param name="bAll">default true, but one subdevice only if false</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode SaveAsLang(String strLocation, Link oLink, String strLocationFile, string strLang, bool bAll = true)
        {
            // Only used as the initial value; both paths below assign a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            lock (s_oConnectionLock)
            {
                XMLFileWrite oXMLWrite = new XMLFileWrite();
                try
                {
                    // Same as SaveAs, but the language name is passed on to the XML writer.
                    oRC = oXMLWrite.WriteSubDeviceToXML(strLocation, oLink, strLocationFile, strLang, bAll);
                    s_oException = oXMLWrite.m_oException;
                }
                catch (Exception e)
                {
                    s_oException = e;
                    Helper.ConsoleWriteLine("Exception ModelAccess.SaveAs: " + e.Message);
                    oRC = ReturnCode.Exception;
                }
            }
            return (oRC);
        }

        /// <summary>
        /// Save to EEPROM factory settings
        /// </summary>
        /// <param name="strLocation">Location name</param>
        /// <param name="oLink">Link to subdevice (sub device ID = 255)</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode SaveFactory(String strLocation, Link oLink)
        {
            // Goes through SendFunctionCode, so it works only for remote locations and answers
            // NotPosibleWithFile otherwise.
            return (SendFunctionCode(strLocation, oLink, FC.SAVE_FACTORY));
        }

        /// <summary>
        /// Check if it is possible to transmit one sub device from source location to a destination location
        /// </summary>
        /// <param name="strLocationSource">Sourece location name</param>
        /// <param name="oLinkSource">Link to the sub device</param>
        /// <param name="strLocationDestination">Destination location name</param>
        /// <param name="oLinkDestination">Link to the sub device</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode CheckTransmitTo(String strLocationSource, Link oLinkSource, String strLocationDestination, Link oLinkDestination)
        {
            // Only used as the initial value; every path below returns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            lock (s_oConnectionLock)
            {
                // Both links must name the same group of subdevices before any lookup is made.
                if (oLinkSource.uc1GroupSubDeviceID != oLinkDestination.uc1GroupSubDeviceID)
                {
                    return(ReturnCode.NotSame_GroupSubDeviceID);
                }
                else
                {
                    // Both subdevices must exist in the model; a missing one answers
                    // Unknown_SubDevice.
                    SubDevice oSourceDescription = AllData.m_oLocationList.GetSubDevice(strLocationSource, oLinkSource);
                    if (oSourceDescription == null)
                    {
                        return (ReturnCode.Unknown_SubDevice);
                    }
                    SubDevice oDestinationDescription = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLinkDestination);
                    if (oDestinationDescription == null)
                    {
                        return (ReturnCode.Unknown_SubDevice);
                    }
                    // Only checks whether the transfer is possible and copies no values.
                    oRC = CopyAndPasteModel.CheckTransmitTo(oSourceDescription, oDestinationDescription, false);
                    if (oRC != ReturnCode.OK)
                    {
                        return (oRC);
                    }
                }
            }
            return (ReturnCode.OK);
        }

        /// <summary>
        /// Transmit a device from a type file to a port
        /// </summary>
        /// <param name="strLocationSource">type file</param>
        /// <param name="oLinkSource">link of subdevice (sub device ID = 255)</param>
        /// <param name="strLocationDestination">destination port</param>
        /// <param name="oLinkDestination">link from port to the device</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode TransmitTypeFileTo(String strLocationSource, Link oLinkSource, String strLocationDestination, Link oLinkDestination)
        {
            // Assigned on every path that reaches the return below.
            ReturnCode oRC;
            lock (s_oConnectionLock)
            {
                // The type file must not already be open, because this method opens and closes it
                // itself.
                if (AllData.m_oLocationList.GetLocation(strLocationSource) != null)
                {
                    return (ReturnCode.TypeFileIsOpen);
                }
                try
                {
                    // LoadFile and CloseFile take s_oConnectionLock again, which works because the
                    // lock is reentrant.
                    oRC = LoadFile(strLocationSource);
                    if (oRC != ReturnCode.OK)
                    {
                        CloseFile(strLocationSource);
                        return (ReturnCode.TypeFileCantOpen);
                    }
                    // The device copy is taken before the file is closed, so it stays usable after
                    // its location leaves the model.
                    Object oTmpDevice = CopyAndPasteModel.GetCopy(strLocationSource, new Link());
                    // The file is closed right after copying, whether or not a copy was obtained.
                    CloseFile(strLocationSource);
                    if (oTmpDevice == null)
                    {
                        return (ReturnCode.TypeFileCantOpen);
                    }
                    // Only the copy is transmitted; TransmitObjectTo decides from oLinkSource
                    // whether one part or the whole device is sent.
                    oRC = TransmitObjectTo(oLinkSource, (Device)oTmpDevice, strLocationDestination, oLinkDestination);
                }
                catch (Exception)
                {
                    CloseFile(strLocationSource);
                    return (ReturnCode.Exception);
                }
            }
            return (oRC);
        }

        /// <summary>
        /// transmit one device to a location
        /// </summary>
        /// <param name="strLocationSource">Sourece location name</param>
        /// <param name="oLinkSource">Link of the type file</param>
        /// <param name="strLocationDestination">Destination location name</param>
        /// <param name="oLinkDestination">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode TransmitTo(String strLocationSource, Link oLinkSource, String strLocationDestination, Link oLinkDestination)
        {
            ReturnCode oRC;
            lock (s_oConnectionLock)
            {
                // A group subdevice ID of 255 means the whole device; any other value means a
                // single subdevice.
                if (oLinkSource.uc1GroupSubDeviceID != 255)
                {
                    SubDevice oSourceDescription = AllData.m_oLocationList.GetSubDevice(strLocationSource, oLinkSource);
                    if (oSourceDescription == null)
                    {
                        return (ReturnCode.Unknown_SubDevice);
                    }
                    SubDevice oDestinationDescription = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLinkDestination);
                    if (oDestinationDescription == null)
                    {
                        return (ReturnCode.Unknown_SubDevice);
                    }
                    // The single-subdevice transfer stops with the first error code it meets.
                    oRC = CopyAndPasteModel.TransmitTo(oSourceDescription, oDestinationDescription, false, false);
                    if (oRC != ReturnCode.OK)
                    {
                        return (oRC);
                    }
                    return (ReturnCode.OK);
                }
                // Whole-device path: both locations must contain a device.
                Device oSourceDeviceDescription = AllData.m_oLocationList.GetDevice(strLocationSource);
                if (oSourceDeviceDescription == null)
                {
                    return (ReturnCode.Unknown_Device);
                }
                Device oDestinationDeviceDescription = AllData.m_oLocationList.GetDevice(strLocationDestination);
                if (oDestinationDeviceDescription == null)
                {
                    return (ReturnCode.Unknown_Device);
                }
                // The whole device is transmitted, and the first error code is returned.
                oRC = CopyAndPasteModel.TransmitTo(oSourceDeviceDescription, oDestinationDeviceDescription, false, false);
                if (oRC != ReturnCode.OK)
                {
                    return (oRC);
                }
            }
            return (ReturnCode.OK);
        }

        /// <summary>
        /// Same as TransmitTo, but does not cancel a paste, if a transmit to a single sub device fails
        /// </summary>
        /// <param name="strLocationSource">Sourece location name</param>
        /// <param name="oLinkSource">Link of the type file</param>
        /// <param name="strLocationDestination">Destination location name</param>
        /// <param name="oLinkDestination">Link</param>
        /// <returns>List of errors (maybe empty but not null)</returns>
        public List<TransmitToError> TransmitTo_TryAllSD(String strLocationSource, Link oLinkSource, String strLocationDestination, Link oLinkDestination)
        {
            // Holds the lock for the lookup and transfer; the error list is read after the lock is
            // released.
            lock (s_oConnectionLock)
            {
                // A group subdevice ID of 255 selects the whole-device path, as in TransmitTo.
                if (oLinkSource.uc1GroupSubDeviceID != 255)
                {
                    SubDevice oSourceDescription = AllData.m_oLocationList.GetSubDevice(strLocationSource, oLinkSource);
                    if (oSourceDescription == null)
                    {
                        // Lookup failures are reported as a new single-entry list holding the link
                        // that was not found.
                        return new List<TransmitToError> { new TransmitToError(ReturnCode.Unknown_SubDevice, new Link(oLinkSource), "", "") };
                    }
                    SubDevice oDestinationDescription = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLinkDestination);
                    if (oDestinationDescription == null)
                    {
                        return new List<TransmitToError> { new TransmitToError(ReturnCode.Unknown_SubDevice, new Link(oLinkDestination), "", "") };
                    }
                    // The return code is not used; the result is read from the error list
                    // CopyAndPasteModel fills during the transfer.
                    CopyAndPasteModel.TransmitTo(oSourceDescription, oDestinationDescription, false, false);
                    // Returns the static list object itself, so its contents belong to the latest
                    // transfer run through CopyAndPasteModel.
                    return (CopyAndPasteModel.s_listTransmitToError);
                }
                Device oSourceDeviceDescription = AllData.m_oLocationList.GetDevice(strLocationSource);
                if (oSourceDeviceDescription == null)
                {
                    // A missing device is reported with an empty link, since there is no subdevice
                    // link to show.
                    return new List<TransmitToError> { new TransmitToError(ReturnCode.Unknown_Device, new Link(), "", "") };
                }
                Device oDestinationDeviceDescription = AllData.m_oLocationList.GetDevice(strLocationDestination);
                if (oDestinationDeviceDescription == null)
                {
                    return new List<TransmitToError> { new TransmitToError(ReturnCode.Unknown_Device, new Link(), "", "") };
                }
                CopyAndPasteModel.TransmitTo(oSourceDeviceDescription, oDestinationDeviceDescription, false, false);
            }
            // Same static list as in the subdevice path.
            return (CopyAndPasteModel.s_listTransmitToError);
        }

        /// <summary>
        /// Copy item information from a port
        /// </summary>
        /// <param name="strLocationSource">Source location name</param>
        /// <param name="oLinkSource">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode CopyItem(String strLocationSource, Link oLinkSource)
        {
            // Assigned inside the lock before the return.
            ReturnCode oRC;
            lock (s_oConnectionLock)
            {
                // The copied data is held by CopyAndPasteModel; PasteItemTo and CheckPasteItemTo
                // use it later.
                oRC = CopyAndPasteModel.Copy(strLocationSource, oLinkSource);
            }
            return (oRC);
        }

        /// <summary>
        /// Write copy information to a port
        /// </summary>
        /// <param name="strLocationDestination">Destination location name</param>
        /// <param name="oLinkDestination">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode PasteItemTo(String strLocationDestination, Link oLinkDestination, bool bCal = false)
        {
            ReturnCode oRC;
            lock (s_oConnectionLock)
            {
                // Pastes what CopyItem stored last; bCal is passed on unchanged.
                oRC = CopyAndPasteModel.PasteItemTo(strLocationDestination, oLinkDestination, bCal);
            }
            return (oRC);
        }

        /// <summary>
        /// Same as PasteItemTo, but does not cancel a paste, if a transmit to a single sub device fails
        /// </summary>
        /// <param name="strLocationDestination">Destination location name</param>
        /// <param name="oLinkDestination">Link</param>
        /// <returns>List of errors (maybe empty but not null)</returns>
        public List<TransmitToError> PasteItemTo_TryAllSD(String strLocationDestination, Link oLinkDestination, bool bCal = false)
        {
            lock (s_oConnectionLock)
            {
                // The return code is not used; errors are read from CopyAndPasteModel's static
                // list after the lock is released.
                CopyAndPasteModel.PasteItemTo(strLocationDestination, oLinkDestination, bCal);
            }
            return (CopyAndPasteModel.s_listTransmitToError);
        }

        /// <summary>
        /// Check if it is possible to write copy information to a port
        /// </summary>
        /// <param name="strLocationDestination">Destination location name</param>
        /// <param name="oLinkDestination">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode CheckPasteItemTo(String strLocationDestination, Link oLinkDestination)
        {
            ReturnCode oRC;
            lock (s_oConnectionLock)
            {
                // Only checks whether the stored copy fits the destination; nothing is written.
                oRC = CopyAndPasteModel.CheckPasteItemTo(strLocationDestination, oLinkDestination);
            }
            return(oRC);
        }


        /// <summary>
        /// Get device from server, using an opbject instead of a filename.
        /// </summary>
        /// <param name="strLocation">Port</param>
        /// <param name="oLink">Link to subdevice</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode LoadCustomer(String strLocation, Link oLink)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            lock (s_oConnectionLock)
            {
                // Unknown location names answer Unknown_Location before anything is loaded.
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                // A device location reloads its settings on the server with the LOAD_CUSTOMER
                // function code.
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        oRC = s_oConnection.SendFunctionCode(strLocation, oLink, FC.LOAD_CUSTOMER);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection answer also tears down the local connection state.
                    CheckReturnCode(oRC);
                    return (oRC);
                }
                try
                {
                    Information oInformation;
                    SubscriberWCF oSubscriber = new SubscriberWCF();

                    Object oTmpDevice;
                    XMLFileRead oXMLRead = new XMLFileRead();
                    // The file is read a second time under a temporary location name made from the
                    // hash code of its path, so it does not clash with the location already open
                    // under that path.
                    String strTmpLocation = strLocation.GetHashCode().ToString();
                    oRC = oXMLRead.ReadDeviceFromXML(strLocation, strTmpLocation);
                    if (oRC != ReturnCode.OK)
                    {
                        return (oRC);
                    }
                    // The whole device is copied from the temporary location before that location
                    // is closed.
                    oTmpDevice = CopyAndPasteModel.GetCopy(strTmpLocation, new Link());

                    oInformation = new Information();
                    // PORT_CLOSE removes the temporary location from the model again.
                    oInformation.m_unInfoTyp = (UInt32)InfoLevel.PORT_CLOSE;
                    oInformation.m_strPortName = strTmpLocation;
                    oInformation.m_oObject = null;
                    oSubscriber.NewInformation(oInformation);

                    if (oTmpDevice == null)
                    {
                        return (ReturnCode.TypeFileCantOpen);
                    }
                    // Writes the values read from the file back into the open location at oLink,
                    // undoing changes made since the last save.
                    oRC = TransmitObjectTo(oLink, (Device)oTmpDevice, strLocation, oLink);
                }
                catch
                {
                    return (ReturnCode.Exception);
                }
            }
            return (oRC);
        }

        /// <summary>
        /// Open a file for work
        /// </summary>
        /// <param name="strLocationFile">filename</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode LoadFile(String strLocationFile)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                // A file that is already open answers FileIsOpen, so each file is loaded at most
                // once.
                if (AllData.m_oLocationList.GetLocation(strLocationFile) != null)
                {
                    oRC = ReturnCode.FileIsOpen;
                    return (oRC);
                }
                XMLFileRead oXMLRead = new XMLFileRead();
                try
                {
                    // A null second argument registers the location under the file name itself,
                    // which is the name CloseFile and TransmitTypeFileTo later look up.
                    oRC = oXMLRead.ReadDeviceFromXML(strLocationFile, null);
                }
                catch (UnauthorizedAccessException e)
                {
                    Helper.ConsoleWriteLine("Exception ModelAccess.LoadFile: " + e.Message);
                    oRC = ReturnCode.FileAccessDenied;
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception ModelAccess.LoadFile: " + e.Message);
                    oRC = ReturnCode.Exception;
                }
            }
            return (oRC);
        }

        /// <summary>
        /// Close an openend file
        /// </summary>
        /// <param name="strLocationFile">filename</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode CloseFile(String strLocationFile)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocationFile);
                if (oLocation != null)
                {
                    // A file switched to virtual access is closed by the server with a
                    // VirtualClose order; a plain file is closed locally with a PORT_CLOSE
                    // Information.
                    if (oLocation.bIsVirtual)
                    {
                        oRC = s_oConnection.SendOrder(oLocation.strLocation, (new Link().GetArray()), OrderCode.VirtualClose);
                    }
                    else 
                    {
                        Information oInformation;
                        SubscriberWCF oSubscriberWCF = new SubscriberWCF();
                        oInformation = new Information();
                        oInformation.m_unInfoTyp = (UInt32)InfoLevel.PORT_CLOSE;
                        oInformation.m_strPortName = strLocationFile;
                        oInformation.m_oObject = null;
                        try
                        {
                            oSubscriberWCF.NewInformation(oInformation);
                            oRC = ReturnCode.OK;
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception ModelAccess.CloseFile: " + e.Message);
                            oRC = ReturnCode.Exception;
                        }
                    }
                }
                else
                {
                    // Closing a file that is not open answers FileIsNotOpen.
                    oRC = ReturnCode.FileIsNotOpen;
                }
                if (oRC == ReturnCode.OK)
                {
                    // The location may stay in the model for a while after the close, so it polls
                    // up to 300 times 10 ms, about 3 seconds, for it to disappear.
                    for (int i = 0; i < 300 && AllData.m_oLocationList.GetLocation(strLocationFile) != null; i++)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    oLocation = AllData.m_oLocationList.GetLocation(strLocationFile);
                    if (oLocation != null)
                    {
                        // A location still present after the wait yields FileCantClose, even
                        // though the close request itself was accepted.
                        oRC = ReturnCode.FileCantClose;
                    }
                }
            }
            return oRC;
        }

        /// <summary>
        /// Load factory settings
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link to subdevice (sub device ID = 255)</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode LoadFactory(String strLocation, Link oLink)
        {
            // Goes through SendFunctionCode, so it works only for remote locations.
            return (SendFunctionCode(strLocation, oLink, FC.LOAD_FACTORY));
        }

        /// <summary>
        /// Load default setting
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link to subdevice (sub device ID = 255)</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode LoadDefault(String strLocation, Link oLink)
        {
            // Assigned by SwitchToVirtual and possibly replaced below.
            ReturnCode oRC;
            lock (s_oConnectionLock)
            {
                // Tries to turn a file into a virtual device first, so the server can load the
                // defaults.
                oRC = SwitchToVirtual(strLocation);
                // OK means the location is now virtual, and NotPosibleWithPort means it was
                // already a port; either way LOAD_DEFAULT goes to the server.
                if (oRC == ReturnCode.OK || oRC == ReturnCode.NotPosibleWithPort)
                {
                    return(SendFunctionCode(strLocation, oLink, FC.LOAD_DEFAULT));
                }
                else if (oRC == ReturnCode.Unknown_Device)
                {
                    Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    try
                    {
                        Object oTmpDevice = CopyAndPasteModel.GetCopy(strLocation, new Link());
                        if (oTmpDevice == null)
                        {
                            return(ReturnCode.Unknown_Location);
                        }

                        // bTypeFile false and bDefaultValues true make the transfer write each
                        // parameter's default value.
                        oRC = TransmitObjectTo(oLink, (Device)oTmpDevice, strLocation, oLink, false, true);
                    }
                    catch (Exception)
                    {
                        return(ReturnCode.Exception);
                    }
                }
            }
            // Codes other than those handled above are returned as SwitchToVirtual produced them.
            return(oRC);
        }

        /// <summary>
        /// Clear all operating hour 
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode ClearOperatingHour(String strLocation, Link oLink)
        {
            // Goes through SendFunctionCode, so it works only for remote locations.
            return(SendFunctionCode(strLocation, oLink, FC.DELETE_OPERATING_HOUR));
        }

        /// <summary>
        /// Start Hardware Test (only for silent and romove temperature sensor)
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode StartHwTest(String strLocation, Link oLink)
        {
            // Sends START_HW_TEST through SendFunctionCode; only remote locations accept it.
            return(SendFunctionCode(strLocation, oLink, FC.START_HW_TEST));
        }


        /// <summary>
        /// Clear energy counter. Not for all devices.
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode ClearEnergyCounter(String strLocation, Link oLink)
        {
            // Sends DELETE_ENERGIE_COUNTER through SendFunctionCode; only remote locations accept
            // it.
            return(SendFunctionCode(strLocation, oLink, FC.DELETE_ENERGIE_COUNTER));
        }

        /// <summary>
        /// Clear datalogger. Not for all devices.
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode ClearDatalogger(String strLocation, Link oLink)
        {
            // Sends DELETE_DL through SendFunctionCode; only remote locations accept it.
            return(SendFunctionCode(strLocation, oLink, FC.DELETE_DL));
        }

        /// <summary>
        /// Clear the change histories
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode ClearChangeHistory(String strLocation, Link oLink)
        {
            // Works only on the local model, takes no lock and contacts no server; the subdevice
            // must exist.
            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);

            oSubDevice.ClearChangeHistory();
            // Always reports OK once the history has been cleared.
            return(ReturnCode.OK);
        }

        /// <summary>
        /// Clear the actual values
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode ClearActualValues(String strLocation, Link oLink)
        {
            // Local model only and no lock, as in ClearChangeHistory; the subdevice must exist.
            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);

            oSubDevice.ClearActualValues();
            // Always reports OK once the values have been cleared.
            return (ReturnCode.OK);
        }

        /// <summary>
        /// Send a reset to a device
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link (subdevice ID = 255)</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode Reset(String strLocation, Link oLink)
        {
            // Sends RESET through SendFunctionCode; only remote locations accept it.
            return (SendFunctionCode(strLocation, oLink, FC.RESET));
        }

        /// <summary>
        /// Send a quit user event
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <param name="oLink">Link (subdevice ID = 255)</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode Quit(String strLocation, Link oLink)
        {
            // Sends QUIT through SendFunctionCode; only remote locations accept it.
            return (SendFunctionCode(strLocation, oLink, FC.QUIT));
        }

        /// <summary>
        /// Executes an order on a device or the server.
        /// If strLocation = "", it addresses the server.
        /// </summary>
        /// <param name="strLocation">Location name (file or port) or "", if server</param>
        /// <param name="oLink">Can be empty</param>
        /// <param name="oOC">order code</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode DoOrder(String strLocation, Link oLink, OrderCode oOC)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                // An unknown location is rejected unless the name is empty, which addresses the
                // server, or the order is CheckIPAddress or SetVersion, which may name locations
                // that are not in the model.
                if (AllData.m_oLocationList.GetLocation(strLocation) == null && (!strLocation.Equals("")) && oOC != OrderCode.CheckIPAddress && oOC != OrderCode.SetVersion)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                // Names that contain a backslash are file paths, so only names without one are
                // sent to the server.
                if (strLocation.Contains("\\") == false)
                {
                    if (s_oConnection != null)
                    {
                        oRC = s_oConnection.SendOrder(strLocation, oLink.GetArray(), oOC);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection answer also tears down the local connection state.
                    CheckReturnCode(oRC);
                    return (oRC);
                }
                // A file path answers NotPosibleWithFile without contacting the server.
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return (oRC);
        }

        /// <summary>
        /// Execute a command sequence on a device
        /// If strLocation = "", it addresses the server.
        /// </summary>
        /// <param name="strLocation">Location name (file or port) or "", if server</param>
        /// <param name="aucCS">command sequence</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode SendCommandSequence(String strLocation, byte[] aucCS)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                // Unlike DoOrder, an empty name is rejected here, so a command sequence always
                // targets a known location.
                if (AllData.m_oLocationList.GetLocation(strLocation) == null || (strLocation.Equals("")))
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                if (strLocation.Contains("\\") == false)
                {
                    // The sequence must be 1 to 8 bytes long. This is checked after the file test,
                    // so a file path answers NotPosibleWithFile whatever the data.
                    if (aucCS == null || aucCS.Length < 1 || aucCS.Length > 8)
                    {
                        return (ReturnCode.DataLength);
                    }
                    if (s_oConnection != null)
                    {
                        // The bytes travel as the order's data with OrderCode.CommandSequence.
                        oRC = s_oConnection.SendOrder(strLocation, aucCS, OrderCode.CommandSequence);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection answer also tears down the local connection state.
                    CheckReturnCode(oRC);
                    return (oRC);
                }
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return (oRC);
        }


        /// <summary>
        /// Executes an order on a device or the server.
        /// If strLocation = "", it addresses the server.
        /// </summary>
        /// <param name="strLocation">Location name (file or port) or "", if server</param>
        /// <param name="aucData">data dpendent on ordercode</param>
        /// <param name="oOC">order code</param>
        /// <returns>ReturnCode</returns>
        internal ReturnCode SendOrder(String strLocation, byte[] aucData, OrderCode oOC)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                // Same location rules as DoOrder, but with raw byte data; ConnectServer relies on
                // the SetVersion exemption.
                if (AllData.m_oLocationList.GetLocation(strLocation) == null && (!strLocation.Equals("")) && oOC != OrderCode.CheckIPAddress && oOC != OrderCode.SetVersion)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                if (strLocation.Contains("\\") == false)
                {
                    if (s_oConnection != null)
                    {
                        // aucData is passed unchanged and may be null, as CheckUpdateFirmwareDone
                        // and ChangeFirmwareIDs pass it.
                        oRC = s_oConnection.SendOrder(strLocation, aucData, oOC);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection answer also tears down the local connection state.
                    CheckReturnCode(oRC);
                    return (oRC);
                }
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return (oRC);
        }

		/// <summary>
		/// Gets the date and time of the server
		/// </summary>
		/// <returns>DateTime</returns>
		public DateTime GetServerDateTime()
		{
            // Assigned on every path: server time, local time, or local time after a failure.
            DateTime oDT;
            lock (s_oConnectionLock)
            {
                try
                {
                    if (s_oConnection != null)
                    {
                        oDT = s_oConnection.GetServerDateTime();
                    }
                    else
                    {
                        // Without a connection, local time is returned, so callers cannot tell it
                        // from server time.
                        oDT = DateTime.Now;
                    }
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception ModelAccess.GetServerDateTime: " + e.Message);
                    DisconnectServer();
                    oDT = DateTime.Now;
                }
            }
            return (oDT);
		}
		
        /// <summary>
        /// Set the password for this assembly
        /// </summary>
        /// <param name="strPassword">new password</param>
        /// <returns>true if write to registry succeed</returns>
        public bool SetPassword(string strPassword)
        {
            // Uses a fixed default assembly name and returns what AccessRights.SetPassword
            // reports.
            return(AllData.m_oAccessRights.SetPassword(strPassword, "quavira"));
        }

        /// <summary>
        /// Set the password for the given assembly
        /// </summary>
        /// <param name="strPassword">new password</param>
        /// <param name="strAssembly">assembly name, e. g. "quavira"</param>
        /// <returns>true if write to registry succeed</returns>
        public bool SetPassword(string strPassword, string strAssembly)
        {
            // A null or empty name falls back to the same default as the one-argument overload.
            if (strAssembly == null || strAssembly.Equals(""))
            {
                strAssembly = "quavira";
            }
            return (AllData.m_oAccessRights.SetPassword(strPassword, strAssembly));
        }

        /// <summary>
        /// Returns true if password is active for writing parameters
        /// </summary>
        public bool IsPasswordActive()
        {
            // Reads the flag held by AllData.m_oAccessRights; nothing is changed.
            return(AllData.m_oAccessRights.bPassword);
        }


        /// <summary>
        /// Returns true if client is connected to a server otherwise false
        /// </summary>
        public bool IsConnected()
        {
            // Reads the field without the lock, so the answer can change as soon as another thread
            // connects or disconnects.
            return (s_oConnection != null);
        }


        /// <summary>
        /// Send a FC that switches in the pulse mode.
        /// </summary>
        /// <param name="strLocation">The location to regulator</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the regulator)</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode RegulatorOn(String strLocation, Link oLink)
        {
            // Sends REGULATOR_ON through SendFunctionCode; only remote locations accept it.
            return (SendFunctionCode(strLocation, oLink, FC.REGULATOR_ON));
        }

        /// <summary>
        /// Send a FC that switches off a device
        /// </summary>
        /// <param name="strLocation">The location to regulator</param>
        /// <param name="oLink">Index into the hierarchy (linkinformation for the regulator)</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode RegulatorOff(String strLocation, Link oLink)
        {
            // Sends REGULATOR_OFF through SendFunctionCode; only remote locations accept it.
            return (SendFunctionCode(strLocation, oLink, FC.REGULATOR_OFF));
        }

        /// <summary>
        /// Send a function code to device
        /// </summary>
        /// <param name="strLocation">Location in model</param>
        /// <param name="oLink">Link to subdevice</param>
        /// <param name="oFC">Function code</param>
        /// <returns>ReturnCode</returns>
        private ReturnCode SendFunctionCode(String strLocation, Link oLink, FC oFC)
        {
            // Shared path for the function-code wrappers; unlike Save and LoadCustomer it tests
            // bChangeRemote, not bIsDevice.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            lock (s_oConnectionLock)
            {
                // Unknown location names answer Unknown_Location before any server call.
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                if (oLocation.bChangeRemote)
                {
                    // A remote location without a connection yields DisconnectFromServer.
                    if (s_oConnection != null)
                    {
                        oRC = s_oConnection.SendFunctionCode(strLocation, oLink, oFC);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // A lost-connection answer also tears down the local connection state.
                    CheckReturnCode(oRC);
                    return (oRC);
                }
                // Non-remote locations never reach the server.
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return (oRC);
        }

        /// <summary>
        /// Start an update over server at the location with the file.
        /// The data is transmitted asynchronously. The method returns, if the data transmitting is finished.
        /// While transmitting, status informations become acquired, so, every step of update can be seen.
        /// </summary>
        /// <param name="strLocation">port/file at which the update should be done (use CanUpdateFirmware() before)</param>
        /// <param name="strFirmwarePath">path + filename, directories seperatet with '\'</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode UpdateFirmware(String strLocation, string strFirmwarePath)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            // The lock is held for the whole update, so every other locked ModelAccess call waits
            // until it finishes.
            lock (s_oConnectionLock)
            {
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return(oRC);
                }
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        // Update receives this instance, which it can use for the orders it sends.
                        Update oUpdate = new Update();
                        oRC = oUpdate.DoUpdate(this, strLocation, strFirmwarePath);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // Codes from s_oWarningStart (0x3200) upward are warnings and skip the
                    // lost-connection check; only lower codes can cause a disconnect.
                    if (oRC < s_oWarningStart)
                    {
                        CheckReturnCode(oRC);
                    }
                    return(oRC);
                }
                // File locations cannot be updated.
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return(oRC);
        }

        /// <summary>
        /// Sends a order to server, if the m_oFirmware.oFirmwareState has ERROR (BIT 7) or DONE (BIT 6)
        /// </summary>
        /// <param name="strLocation">Location name</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode CheckUpdateFirmwareDone(String strLocation)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            lock (s_oConnectionLock)
            {
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        // Goes through SendOrder with no data, so the lost-connection check also
                        // runs inside SendOrder.
                        oRC = SendOrder(strLocation, null, OrderCode.UpdateCheckDone);
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // Warning codes skip the lost-connection check, as in UpdateFirmware.
                    if (oRC < s_oWarningStart)
                    {
                        CheckReturnCode(oRC);
                    }
                    return (oRC);
                }
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return (oRC);
        }

        /// <summary>
        /// Get firmware information from a intelhex file
        /// </summary>
        /// <param name="strFirmwarePath">Path + filename, directories seperatet with '\'</param>
        /// <returns>firmware informations /w null = load failed</returns>
        public Firmware GetFirmwareInfoFromHexFile(string strFirmwarePath)
        {
            // Stays null when the hex file cannot be loaded.
            Firmware oFirmware = null;
            // No server is involved; the lock only serializes this call with the other operations.
            lock (s_oConnectionLock)
            {
                IntelHexFile oIntelHexFile = new IntelHexFile();
                if (oIntelHexFile.LoadFile(strFirmwarePath) == ReturnCode.OK)
                {
                    // Firmware details are taken only from a file that loaded with OK.
                    oFirmware = oIntelHexFile.GetFirmwareInfo();
                }
            }
            return (oFirmware);
        }

        /// <summary>
        /// Perform a IDs change on a LD2-Device
        /// </summary>
        /// <param name="strLocation">Name of the location (file or port)</param>
        /// <param name="aucData">-> 8 Byte (0 = Device-ID, 1 = M3 interface output, 2 = M3 interface output silent)</param>
        /// <remarks>!!!Do only on LD2!!!</remarks>
        public ReturnCode ChangeFirmwareIDs(String strLocation, byte[] aucData)
        {
            // Only used as the initial value; every path below assigns a concrete code.
            ReturnCode oRC = ReturnCode.UNKNOWN;
            lock (s_oConnectionLock)
            {
                Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oRC = ReturnCode.Unknown_Location;
                    return (oRC);
                }
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        // The device is first switched into its bootloader; the ID change is sent
                        // only if that order succeeds.
                        oRC = SendOrder(strLocation, null, OrderCode.StartBootloader);
                        if (oRC == ReturnCode.OK)
                        {
                            // Reset so that a device that never reaches the update state returns
                            // UNKNOWN instead of the bootloader's OK.
                            oRC = ReturnCode.UNKNOWN;
                            Firmware oFirmware;
                            // Polls up to 80 times 100 ms, about 8 seconds, for the firmware state
                            // to show the Update bit, then sends ChangeFwIds once and stops.
                            for (int n = 0; n < 80; n++)
                            {                                
                                oFirmware = AllData.m_oLocationList.GetFirmware(strLocation);
                                if (oFirmware != null && (oFirmware.oFirmwareState & FiState.Update) > 0)
                                {
                                    oRC = SendOrder(strLocation, aucData, OrderCode.ChangeFwIds);
                                    break;
                                }
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                    else
                    {
                        oRC = ReturnCode.DisconnectFromServer;
                    }
                    // Warning codes skip the lost-connection check, as in UpdateFirmware.
                    if (oRC < s_oWarningStart)
                    {
                        CheckReturnCode(oRC);
                    }
                    return (oRC);
                }
                oRC = ReturnCode.NotPosibleWithFile;
            }
            return (oRC);
        }

        /// <summary>
        /// Get the last occured exception if ReturnCode is ERROR or Exception
        /// </summary>
        /// <returns>last occured exception</returns>
        public Exception GetLastException()
        {
            // Set only by Save, SaveAs and SaveAsLang in this class, so other failures do not
            // change it.
            return(s_oException);
        }

        /// <summary>
        /// Switch to virtual access
        /// </summary>
        /// <param name="strLocation">Location name</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode SwitchToVirtual(String strLocation)
        {
            // Assigned on every path that reaches the return below.
            ReturnCode oRC;
            lock (s_oConnectionLock)
            {
                try
                {
                    Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    if (oLocation == null)
                    {
                        return (ReturnCode.Unknown_Location);
                    }
                    // Only plain file locations can switch; every other location type answers
                    // NotPosibleWithPort.
                    if (oLocation.oLocationType != LocationType.FILE)
                    {
                        return (ReturnCode.NotPosibleWithPort);
                    }
                    // The link is aimed at parameter assembly 0 of the first group's subdevice,
                    // where parameter 0 holds an instance and parameter 1 an index into the device
                    // list.
                    Link oLink = oLocation.oDevice.oFirstGroupSubDevice.oLink;
                    oLink.uc2SubDeviceInstance = 0;
                    oLink.uc3GroupParamAssemblyID = 0;
                    oLink.uc4ParamAssemblyInstance = 0;
                    oLink.uc5ParamID = 0;
                    byte ucInstance = 0;
                    Param oParam = oLocation.oDevice.GetParam(oLink);
                    if (oParam != null)
                    {
                        // The instance stays 0 when parameter 0 is missing.
                        ucInstance = (byte)oParam.ulValue;
                    }
                    // The list index stays 0 when parameter 1 is missing.
                    byte ucLinkIndexToDevicesListID = 0;
                    oLink.uc5ParamID = 1;
                    oParam = oLocation.oDevice.GetParam(oLink);
                    if (oParam != null)
                    {
                        ucLinkIndexToDevicesListID = (byte)oParam.ulValue;
                    }
                    else
                    {
                        oLink.uc5ParamID = 0;
                    }
                    // The order link carries the instance and index in its fourth and fifth parts:
                    // values 2 and 5 give (group, 0, 0, 2, 5).
                    oLink.uc4ParamAssemblyInstance = ucInstance;
                    oLink.uc5ParamID = ucLinkIndexToDevicesListID;
                    // The file's values are copied before the location changes type, so they can
                    // be sent to the virtual device afterwards.
                    Object oTmpDevice = CopyAndPasteModel.GetCopy(oLocation.strLocation, new Link());
                    if (oTmpDevice == null)
                    {
                        // Without a copy the location is set back to FILE and Unknown_Location is
                        // returned.
                        oLocation.ChangeType(LocationType.FILE);
                        return (ReturnCode.Unknown_Location);
                    }
                    // FILE2VIRTUAL is an intermediate state that lasts until the location is
                    // changed from outside this method.
                    oRC = oLocation.ChangeType(LocationType.FILE2VIRTUAL);
                    if (oRC != ReturnCode.OK)
                    {
                        return (oRC);
                    }
                    // If the server refuses VirtualOpen, it is told VirtualClose and the location
                    // goes back to FILE, so no half-open state remains.
                    oRC = s_oConnection.SendOrder(oLocation.strLocation, oLink.GetArray(), OrderCode.VirtualOpen);
                    if (oRC != ReturnCode.OK)
                    {
                        s_oConnection.SendOrder(oLocation.strLocation, oLink.GetArray(), OrderCode.VirtualClose);
                        oLocation.ChangeType(LocationType.FILE);
                        return (oRC);
                    }
                    // Cleared so that WaitUpToDate below waits for fresh data from the virtual
                    // device.
                    oLocation.oDevice.bDeviceUpToDate = false;
                    int i;
                    // Polls up to 300 times 10 ms, about 3 seconds, for the location to leave
                    // FILE2VIRTUAL.
                    for (i = 0; i < 300 && oLocation.oLocationType == LocationType.FILE2VIRTUAL; i++)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    // Still pending after the wait: the server is told to close, the location goes
                    // back to FILE, and ERROR is returned.
                    if (oLocation.oLocationType == LocationType.FILE2VIRTUAL)
                    {
                        oRC = s_oConnection.SendOrder(oLocation.strLocation, (new Link().GetArray()), OrderCode.VirtualClose);
                        oLocation.ChangeType(LocationType.FILE);
                        return (ReturnCode.ERROR);
                    }
                    // Gives the new device time to deliver its data before values are written,
                    // with 5000 as the limit.
                    oLocation.oDevice.WaitUpToDate(5000);
                    // Points the link at parameter 0 again, which receives the instance number
                    // read from the file.
                    oLink.uc4ParamAssemblyInstance = 0;
                    oLink.uc5ParamID = 0;
                    oParam = oLocation.oDevice.GetParam(oLink);
                    if (oParam != null && oParam.oProperty.bCanWrite)
                    {
                        // Goes through WriteParamLong, which now sends the value to the server if
                        // the location is remote; the 100 ms pause follows the write.
                        oRC = WriteParamLong(strLocation, oLink, ucInstance);
                        System.Threading.Thread.Sleep(100);
                    }
                    // The return code of the transmit is the result: OK only when the file's values
                    // reached the virtual device.
                    oRC = TransmitObjectTo(new Link(), (Device)oTmpDevice, oLocation.strLocation, new Link(), true);
                }
                catch
                {
                    // Any exception during the switch yields ReturnCode.Exception.
                    return (ReturnCode.Exception);
                }
            }
            return (oRC);
        }

        /// <summary>
        /// Copy an device into another object
        /// </summary>
        /// <param name="oLinkSource">Can be null</param>
        /// <param name="oDeviceSource">Device to copy</param>
        /// <param name="strLocationDestination">Destionation location name</param>
        /// <param name="oLinkDestination">Destination link into the hierarchy or an empty Link object</param>
        /// <param name="bTypeFile">default true, if true, the password protection is respected</param>
        /// <param name="bDefaultValues">default false: if true, write the default value, else the description value (smaller)</param>
        /// <returns>ReturnCode</returns>
        private ReturnCode TransmitObjectTo(Link oLinkSource, Device oDeviceSource, String strLocationDestination, Link oLinkDestination, bool bTypeFile = true, bool bDefaultValues = false)
        {
            // Private helper for TransmitTypeFileTo, LoadCustomer, LoadDefault and
            // SwitchToVirtual; it takes the lock again, which works because the lock is reentrant.
            lock (s_oConnectionLock)
            {
                // The source must be exactly a Device; a derived type is rejected as well.
                if (oDeviceSource == null || oDeviceSource.GetType() != typeof(Device))
                {
                    return(ReturnCode.Unknown_Device);
                }
                // The destination must already exist in the model.
                if (AllData.m_oLocationList.GetLocation(strLocationDestination) == null)
                {
                    return (ReturnCode.Unknown_Location);
                }
                ReturnCode oRC;
                try
                {
                    // A non-null link with a group ID other than 255 sends a single part; a null
                    // link or ID 255 sends the whole device.
                    if (oLinkSource != null && oLinkSource.uc1GroupSubDeviceID != 255)
                    {
                        Object oSource = oDeviceSource.GetObject(oLinkSource);
                        if (oSource == null)
                        {
                            return(ReturnCode.Unknown_SubDevice);
                        }
                        Device oDestinationDevice = AllData.m_oLocationList.GetDevice(strLocationDestination);
                        if (oDestinationDevice == null)
                        {
                            return(ReturnCode.Unknown_Location);
                        }
                        Object oDestination = oDestinationDevice.GetObject(oLinkDestination);
                        if (oDestination == null)
                        {
                            return (ReturnCode.Unknown_Object);
                        }
                        // Source and destination objects must have exactly the same runtime type,
                        // for example two SubDevice objects.
                        if (oSource.GetType() != oDestination.GetType())
                        {
                            return (ReturnCode.NotSame_Type);
                        }
                        // The part transfer returns the first error code it meets.
                        oRC = CopyAndPasteModel.TransmitTo(oSource, oDestination, bTypeFile, bDefaultValues);
                        if (oRC != ReturnCode.OK)
                        {
                            return (oRC);
                        }
                    }
                    else
                    {
                        // Whole device: each source subdevice is sent to the destination subdevice
                        // with the same link, and the first failure stops the loop.
                        bool bWarteAufInitialisierung = true;
                        foreach (GroupSubDevice oGroupSubDevice in oDeviceSource.listGroupSubDevice)
                        {
                            foreach (SubDevice oSubDeviceSource in oGroupSubDevice.listSubDevice)
                            {
                                Link oLink = new Link(oSubDeviceSource.oLink);
                                // The destination must contain every subdevice the source has; a
                                // missing one stops the transfer with Unknown_SubDevice.
                                SubDevice oSubDeviceDestination = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLink);
                                if (oSubDeviceDestination == null)
                                {
                                    return (ReturnCode.Unknown_SubDevice);
                                }
                                oRC = CopyAndPasteModel.TransmitTo(oSubDeviceSource, oSubDeviceDestination, bTypeFile, bDefaultValues);
                                if (oRC != ReturnCode.OK)
                                {
                                    return (oRC);
                                }
                                // bWarteAufInitialisierung limits the wait below to the time after
                                // the first subdevice.
                                if (bWarteAufInitialisierung)
                                {
                                    // When the source has more than one group, the destination
                                    // device is given time to catch up before the remaining
                                    // subdevices are sent.
                                    if (oDeviceSource.listGroupSubDevice.Count > 1)
                                    {
                                        Device oDevice = AllData.m_oLocationList.GetDevice(strLocationDestination);
                                        if (oDevice != null)
                                        {
                                            oDevice.WaitUpToDate(5000);
                                        }
                                        else
                                        {
                                            // With no destination device to wait on, it sleeps
                                            // 5000 ms instead.
                                            System.Threading.Thread.Sleep(5000);
                                        }
                                    }
                                    bWarteAufInitialisierung = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return (ReturnCode.Exception);
                }
                return (ReturnCode.OK);
            }
        }

        /// <summary>
        /// Checks if SwitchToVirtual is possible on given location.
        /// Returns ReturnCode.OK, if possible
        /// </summary>
        /// <param name="strLocation">Location</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode CanSwitchToVirtual(String strLocation)
        {
            // Starts at OK, so an existing location that is not of type FILE also answers OK.
            ReturnCode oRC = ReturnCode.OK;
            lock (s_oConnectionLock)
            {
                try
                {
                    Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    if (oLocation == null)
                    {
                        return (ReturnCode.Unknown_Location);
                    }
                    // Only file locations are asked about; other existing locations keep the
                    // initial OK.
                    if (oLocation.oLocationType == LocationType.FILE)
                    {
                        if (s_oConnection != null)
                        {
                            // Builds the same order link as SwitchToVirtual: the instance and
                            // device-list index are read from parameters 0 and 1 of the first
                            // group.
                            Link oLink = oLocation.oDevice.oFirstGroupSubDevice.oLink;
                            oLink.uc2SubDeviceInstance = 0;
                            oLink.uc3GroupParamAssemblyID = 0;
                            oLink.uc4ParamAssemblyInstance = 0;
                            oLink.uc5ParamID = 0;
                            byte ucInstance = 0;
                            Param oParam = oLocation.oDevice.GetParam(oLink);
                            if (oParam != null)
                            {
                                ucInstance = (byte)oParam.ulValue;
                            }
                            byte ucLinkIndexToDevicesListID = 0;
                            oLink.uc5ParamID = 1;
                            oParam = oLocation.oDevice.GetParam(oLink);
                            if (oParam != null)
                            {
                                ucLinkIndexToDevicesListID = (byte)oParam.ulValue;
                            }
                            else
                            {
                                oLink.uc5ParamID = 0;
                            }
                            oLink.uc4ParamAssemblyInstance = ucInstance;
                            oLink.uc5ParamID = ucLinkIndexToDevicesListID;
                            // VirtualCanOpen only asks the server; no location type changes and no
                            // data is copied.
                            oRC = s_oConnection.SendOrder(oLocation.strLocation, oLink.GetArray(), OrderCode.VirtualCanOpen);
                        }
                        else
                        {
                            // A file location without a connection answers DisconnectFromServer.
                            oRC = ReturnCode.DisconnectFromServer;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception during the check yields ReturnCode.Exception.
                    return (ReturnCode.Exception);
                }
            }
            return (oRC);
        }
    }
}
