/*
 * Keeps the client's record of server connections: a list of known endpoints keyed by address, the
 * endpoint of the current connection and a connected flag. ConnectToServer connects and signs on
 * through the model access object. The endpoint is recorded and the flag set only when both steps
 * succeed. Disconnecting or aborting clears the flag when the model returns OK, and a "Disconnect
 * from Server" model notification clears it too. The list starts with a default entry for
 * localhost on port 8550.
 */
using System;
using System.Collections.Generic;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.ExternalController;

namespace WelriRix
{
    public class ConnectionHandler
    {
        public class ConnectionElement
        {
            public string ConnectionName = null;
            public string AdressString = null;
            public ushort PortNumber = 0;
        }
        /// <summary>
        /// Set true only by a successful ConnectToServer; set false by a successful disconnect or
        /// abort, or by the model's disconnect notification.
        /// </summary>
        public bool ConnectionStatus;
        /// <summary>
        /// A separate object from the list entry added in the constructor, because
        /// AddToConnectionList stores a fresh element. Updating this field never alters the list.
        /// </summary>
        ConnectionElement CurrentConnection;
        List<ConnectionElement> ConnectionList;

        public ConnectionHandler()
        {
            ConnectionList = new List<ConnectionHandler.ConnectionElement>();
            CurrentConnection = new ConnectionElement();
            CurrentConnection.AdressString = "localhost";
            CurrentConnection.PortNumber = 8550;
            CurrentConnection.ConnectionName = "Default";
            AddToConnectionList(CurrentConnection.ConnectionName, CurrentConnection.AdressString, CurrentConnection.PortNumber);
            App.MyModelAccess.ModelChanged += ModelAccess_ModelChanged;
        }

        private void ModelAccess_ModelChanged(object Sender, System.EventArgs myEventArgs)
        {
            ModelAccess.MyEventArgs iMyEventArgs = myEventArgs as ModelAccess.MyEventArgs;

            // Covers disconnects reported by the model, not only those requested through
            // DisconnectFromServer.
            if (iMyEventArgs.strInfo == "Disconnect from Server")
            {
                ConnectionStatus = false;
            }
        }

        private bool AddToConnectionList(string name, string adress, ushort port)
        {
            // A miss returns a blank element whose address is null, which is the not-found test
            // below.
            ConnectionElement TempConnection = GetConnectionByAdress(adress);
            if (TempConnection.AdressString != null)
            {
                // IndexOf finds this same object, so the entry is updated in place, and false
                // signals that nothing was appended. Example: adding "Lab" at localhost:9000 after
                // the default renames the localhost entry and sets its port to 9000.
                ConnectionList[ConnectionList.IndexOf(TempConnection)].ConnectionName = name;
                ConnectionList[ConnectionList.IndexOf(TempConnection)].PortNumber = port;
                return false;
            }
            else
            {
                // On a miss the blank element itself becomes the new entry, so each address
                // appears at most once.
                TempConnection.ConnectionName = name;
                TempConnection.AdressString = adress;
                TempConnection.PortNumber = port;
                ConnectionList.Add(TempConnection);
                return true;
            }
        }

        public ReturnCode ConnectToServer(string name, string adress, ushort port, string username, string password, string domain)
        {
            var iReturnCode = App.MyModelAccess.ConnectServer(adress, port, username, password, domain);

            // The connection is recorded only if both the connect and SERVER_SIGNON succeed. If
            // the sign-on fails, the connection is closed again, its code is returned and the
            // status is left unchanged.
            if (iReturnCode == ReturnCode.OK)
            {
                var iOrderReturnCode = App.MyModelAccess.DoOrder("", new Link(), OrderCode.SERVER_SIGNON);
                if (iOrderReturnCode != ReturnCode.OK)
                {
                    App.MyModelAccess.DisconnectServer();
                    return iOrderReturnCode;
                }

                AddToConnectionList(name, adress, port);
                ConnectionStatus = true;
                CurrentConnection.AdressString = adress;
                CurrentConnection.PortNumber = port;
                CurrentConnection.ConnectionName = name;
                System.Console.WriteLine("WPFClient: ClientConnection - Connected at : " + adress + ":" + port + " / Time from server: " + App.MyModelAccess.GetServerDateTime().ToString());
                return ReturnCode.OK;
            }
            else
            {
                return iReturnCode;
            }
        }

        public ReturnCode DisconnectFromServer()
        {
            // ConnectionStatus changes only when the model reports OK; after a failed disconnect
            // it keeps its value.
            var iReturnCode = App.MyModelAccess.DisconnectServer();
            if (iReturnCode == ReturnCode.OK)
            {
                System.Console.WriteLine("WPFClient: ClientConnection - Disconnected at : / Time from server: " + App.MyModelAccess.GetServerDateTime().ToString());
                ConnectionStatus = false;
            }

            return iReturnCode;
        }

        public ReturnCode AbortConnectToServer()
        {
            var iReturnCode = App.MyModelAccess.AbortConnectServer();
            if (iReturnCode == ReturnCode.OK)
            {
                System.Console.WriteLine("WPFClient: ClientConnection - Connecting aborted at : / Time from server: " + App.MyModelAccess.GetServerDateTime().ToString());
                ConnectionStatus = false;
            }

            return iReturnCode;
        }

        public ConnectionElement GetConnectionByAdress(string myAdress)
        {
            foreach (ConnectionElement myConnection in ConnectionList)
            {
                // An exact, case-sensitive string match, so "LocalHost" and "localhost" would be
                // separate entries.
                if (myConnection.AdressString == myAdress)
                {
                    return myConnection;
                }
            }
            // Never returns null; callers detect a miss by the null AdressString.
            return new ConnectionElement();
        }

        public string GetCurrentConnectionAdress()
        {
            return CurrentConnection.AdressString.ToString();
        }

        public List<string> GetAdressList()
        {
            List<string> AdressList = new List<string>();
            foreach (ConnectionElement Connection in ConnectionList)
            {
                AdressList.Add(Connection.AdressString.ToString());
            }
            return AdressList;
        }
        public List<ushort> GetPortList()
        {
            List<ushort> PortList = new List<ushort>();
            foreach (ConnectionElement Connection in ConnectionList)
            {
                // Ports need deduplication while addresses do not, because AddToConnectionList
                // keeps one entry per address. Example: localhost:8550, A:8550 and B:9000 give
                // [8550, 9000].
                if (PortList.Contains(Connection.PortNumber) == false)
                {
                    PortList.Add(Connection.PortNumber);
                }
            }
            return PortList;
        }

        public Boolean SaveConnectionList()
        {
            return true;
        }

        public Boolean RestoreConnectionList()
        {
            return true;
        }

    }
}
