using System;
using System.ServiceModel;
using System.Threading;
using GartarioServiceLibrary.Service.WCF;

namespace GartarioServiceLibrary
{
    /// <summary>
    /// Host of the Gartario service: opens the ServiceHost of GartarioService as app.config sets it
    /// (net.tcp://localhost:8550/GartarioServiceLibrary) and runs until the process is ended.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ServiceHost oHost = new ServiceHost(typeof(GartarioService));
            oHost.Open();
            foreach (System.ServiceModel.Description.ServiceEndpoint oEndpoint in oHost.Description.Endpoints)
            {
                Console.WriteLine("GartarioService listening on " + oEndpoint.Address);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
