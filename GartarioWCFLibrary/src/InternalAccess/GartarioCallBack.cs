/*
 * Receives service callback notifications and hands each Information to an owned
 * GartarioCallBackThread, also passing callback registration and activation on to it. One lock
 * keeps NewInfo, SetCallback and Stop from interleaving. Stop, reached through Dispose or the
 * finalizer, stops the thread object once and clears it.
 */
using GartarioWCFLibrary.GartarioServiceReference;
using System;
using System.ServiceModel;

namespace GartarioWCFLibrary.InternalAccess
{    
    // https://docs.microsoft.com/de-de/dotnet/framework/wcf/samples/duplex

    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    internal class GartarioCallBack : IGartarioServiceCallback, IDisposable
    {
        /// <summary>
        /// Set to null by Stop, after which incoming information is ignored.
        /// </summary>
        private GartarioCallBackThread m_oGartarioCallBackThread = null;
        private Object m_oLock = new object();  

        internal GartarioCallBack()
        {
            m_oGartarioCallBackThread = new GartarioCallBackThread();
        }

        ~GartarioCallBack()
        {
            Stop();
        }

        public void Dispose()
        {
            Stop();            
        }
   
        internal void ActivateCallback()
        {
            // Not locked or null-checked, so this must be called before Stop.
            m_oGartarioCallBackThread.ActivateCallback();
        }

        public void Stop()
        {
            lock (m_oLock)
            {
                // Repeated Stop calls from Dispose and the finalizer do nothing after the first.
                if (m_oGartarioCallBackThread != null) {
                    m_oGartarioCallBackThread.Stop();
                    m_oGartarioCallBackThread = null;
                }                
            }
        }

        internal void SetCallback(IGartarioServiceCallback oGartarioServiceCallback)
        {
            lock(m_oLock)
            {
                // Has no null check, so this must be called before Stop.
                m_oGartarioCallBackThread.SetCallback(oGartarioServiceCallback);
            }
        }

        public void NewInfo(Information oInfo)
        {
            lock (m_oLock)
            {
                // Information arriving after Stop is silently dropped.
                if (m_oGartarioCallBackThread != null) {                    
                    m_oGartarioCallBackThread.AddInformation(oInfo);
                }
            }            
        }        
    }
}
