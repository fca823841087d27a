/*
 * Delivers each item dequeued by the base Publisher thread to one client through its callback
 * interface, calling NewInfo on the publisher thread.
 */
using System;


using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;

using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Distribution;

namespace GartarioServiceLibrary.Service.WCF
{
    internal class PublisherWCF : Publisher
    {
        /// <summary>
        /// Callback interface object
        /// </summary>
        private IGartarioServiceCallback m_oIGartarioServiceCallback;

        /// <summary>
        /// With no callback, items are still dequeued but then discarded.
        /// </summary>
        public PublisherWCF()
            : base()
        {
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="oIGartarioServiceCallback"></param>
        public PublisherWCF(IGartarioServiceCallback oIGartarioServiceCallback)
            : base()
        {
            m_oIGartarioServiceCallback = oIGartarioServiceCallback;
            // A null callback is logged as an error, but the publisher is still created and its
            // thread keeps running.
            if (m_oIGartarioServiceCallback == null)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Couldn't open callback channel.", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Callback on new information
        /// </summary>
        /// <param name="oInformation">New information</param>
        protected override void NewInformation(Data.Information oInformation)
        {
            try
            {
                if (m_oIGartarioServiceCallback != null)
                {
                    // Exceptions from the client call are caught and logged with the item's port
                    // and type name, so a failing client does not stop the delivery loop.
                    m_oIGartarioServiceCallback.NewInfo(oInformation);
                }
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException, "NewInformation: Port=" + oInformation.m_strPortName + "  " + ((InformationTyp)oInformation.m_unInfoTyp).ToString());
            }
        }
    }
}
