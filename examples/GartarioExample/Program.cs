// Example of the client library: uses ModelAccess as the WPF program's ConnectionHandler does.
// Connects to the service, signs on, opens the device on 127.0.0.1 (the device stand-in on
// 127.0.0.1:8552), prints its parameters, writes one value, reads it back and disconnects.
//   GartarioExample.exe [link [value]]     default: 2_0_1_0_0 (SPEED of the stand-in) 1600
using System;
using System.Threading;
using GartarioWCFLibrary.ExternalController;
using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.Model;

namespace GartarioExample
{
    internal class Program
    {
        /// <summary>
        /// This one string serves as the port name in every call below, and as the location that
        /// CheckIPAddress is asked to open.
        /// </summary>
        private const string c_strLocation = "127.0.0.1";

        private static int Main(string[] astrArgs)
        {
            // A link given in its text form with underscores. Without arguments, the link and
            // value shown here are used.
            Link oLink = new Link(astrArgs.Length > 0 ? astrArgs[0] : "2_0_1_0_0");
            string strValue = astrArgs.Length > 1 ? astrArgs[1] : "1600";
            ModelAccess oModelAccess = new ModelAccess();
            // The cast assumes every ModelChanged carries ModelAccess.MyEventArgs. Any other
            // argument type throws an InvalidCastException here.
            oModelAccess.ModelChanged += (s, e) => Console.WriteLine("ModelChanged: " + ((ModelAccess.MyEventArgs)e).strInfo + " " + ((ModelAccess.MyEventArgs)e).strLocation);

            // Nothing further is tried without a connection, and the program ends with exit code
            // 1.
            ReturnCode oRC = oModelAccess.ConnectServer("localhost", 8550);
            Console.WriteLine("ConnectServer: " + oRC);
            if (oRC != ReturnCode.OK)
            {
                return 1;
            }
            // The sign-on names no port and an empty link, and it is sent before the device is
            // requested.
            Console.WriteLine("DoOrder SERVER_SIGNON: " + oModelAccess.DoOrder("", new Link(), OrderCode.SERVER_SIGNON));
            Console.WriteLine("Server time: " + oModelAccess.GetServerDateTime());
            Console.WriteLine("DoOrder CheckIPAddress " + c_strLocation + ": " + oModelAccess.DoOrder(c_strLocation, new Link(), OrderCode.CheckIPAddress));
            // the service tells when its model of the device is read and up to date
            for (int ii = 0; ii < 300 && (oModelAccess.GetDevice(c_strLocation) == null || !oModelAccess.GetDevice(c_strLocation).bDeviceUpToDate); ii++)
            {
                Thread.Sleep(100);
            }
            // The loop also ends on timeout, so the condition is checked once more to tell success
            // from giving up.
            if (oModelAccess.GetDevice(c_strLocation) == null || !oModelAccess.GetDevice(c_strLocation).bDeviceUpToDate)
            {
                Console.WriteLine("no device on " + c_strLocation);
                oModelAccess.DisconnectServer();
                return 1;
            }

            // Walks the client's copy of the model built from the callbacks. Nothing here calls
            // the service.
            Device oDevice = oModelAccess.GetDevice(c_strLocation);
            foreach (GroupSubDevice oGSD in oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    Console.WriteLine(oSD.oLink.GetString() + " " + oGSD.strGroupSubDeviceName + " " + oSD.strInstanceName);
                    foreach (GroupParamAssembly oGPA in oSD.listGroupParamAssembly)
                    {
                        foreach (ParamAssembly oPA in oGPA.listParamAssembly)
                        {
                            foreach (Param oParam in oPA.listParam)
                            {
                                // Each parameter is printed with its own converter, which formats
                                // the raw value by the parameter's type.
                                Console.WriteLine("  " + oParam.oLink.GetString() + " " + oParam.strSymbol + " = " + oParam.ValueToStringConverter());
                            }
                        }
                    }
                }
            }

            Param oWrite = oModelAccess.GetParam(c_strLocation, oLink);
            if (oWrite == null)
            {
                Console.WriteLine("no parameter " + oLink.GetString());
            }
            else
            {
                // StringToValueConverter turns the text into the raw value the service expects.
                // The printed result is whatever WriteParam returns.
                Console.WriteLine("WriteParam " + oWrite.strSymbol + " = " + strValue + ": " + oModelAccess.WriteParam(c_strLocation, oLink, oWrite.StringToValueConverter(strValue, true)));
                ReturnReadParam oRead = oModelAccess.ReadParam(c_strLocation, oLink);
                // The raw ulong from ReadParam passes through GetValueFromValue and
                // ValueToStringConverter before printing. The value is printed next to the return
                // code whatever that code is.
                Console.WriteLine("ReadParam " + oWrite.strSymbol + ": " + (ReturnCode)oRead.m_unRC + ", " + oWrite.ValueToStringConverter(oWrite.GetValueFromValue(oRead.m_ulValue)));
            }
            // Disconnects on the success path as well. Only the failed-connection exit skips this
            // call.
            Console.WriteLine("DisconnectServer: " + oModelAccess.DisconnectServer());
            return 0;
        }
    }
}
