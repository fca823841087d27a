/*
 * Runs alignment and calibration jobs on every sub-device of every device location in the shared
 * model data. GetSubDevices rebuilds the device list, with an optional filter by device type. Each
 * batch method then starts the same job on every listed AlignmentDevice and waits for each
 * device's worker thread to get one return code per device. All of these steps hold m_oLock, so a
 * batch, a rebuild and a listAD snapshot never overlap. ClearParam resets shared HWParam state
 * before each rebuild and on Dispose.
 */
namespace GartarioWCFLibrary.Alignment
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using GartarioWCFLibrary.ExternalController;
    using GartarioWCFLibrary.Model;

    public class Alignment : IDisposable
    {
        /// <summary>
        /// Devices for the current batch. The list is only read or changed while m_oLock is held.
        /// </summary>
        private List<AlignmentDevice> m_listAD = new List<AlignmentDevice>();
        /// <summary>
        /// This field is static, so every instance uses the latest non-null ModelAccess passed to
        /// any constructor.
        /// </summary>
        internal static ModelAccess s_oModelAccess;
        private object m_oLock = new object();
        private object m_oLockThread = new object();

        public List<AlignmentDevice> listAD
        { get {
            // Returns a copy made under the lock, so callers can iterate over it while
            // GetSubDevices clears and refills the internal list.
            List<AlignmentDevice> list = new List<AlignmentDevice>();
            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    list.Add(oAD);
                }
            }
            return list;
        } }

        public Alignment(ModelAccess oModelAccess)
        {
            // A null argument keeps whatever ModelAccess an earlier instance stored.
            if (oModelAccess != null)
                s_oModelAccess = oModelAccess;
        }

        public void Dispose()
        {
            ClearParam();
        }

        public ReturnCode GetSubDevices(IMeasureSignal oIMS, DeviceType oDeviceType = DeviceType.UNKNOWN)
        {
            // A sub-device is kept only when SetSubDevice returns OK, and failing sub-devices are
            // dropped silently. A return of OK does not mean any device was found; the list can
            // still be empty.
            ClearParam();
            // Cleared under m_oLock, so a running job finishes before the list changes.
            lock (m_oLock)
                m_listAD.Clear();
            // This check runs after the clear, so a call with a null interface still empties the
            // previous list.
            if (oIMS == null)
                return ReturnCode.IOSignalNoMeasureInterface;
            lock (m_oLock)
            {
                foreach (Location oLocation in AllData.m_oLocationList.listLocation)
                {
                    if (oLocation.bIsDevice)
                    {
                        foreach (GroupSubDevice oGroup in oLocation.oDevice.listGroupSubDevice)
                        {
                            foreach (SubDevice oSubDevice in oGroup.listSubDevice)
                            {
                                AlignmentDevice oADevice = new AlignmentDevice();
                                if (oADevice.SetSubDevice(oIMS, oLocation.strLocation, oSubDevice.oLink) == ReturnCode.OK)
                                    m_listAD.Add(oADevice);
                            }
                        }
                    }
                }
 
                // herausfiltern anderen Typs
                if (oDeviceType != DeviceType.UNKNOWN)
                {
                    // After RemoveAt, the next element moves down into slot i, and i-- makes the
                    // loop test that slot again. For example, removing index 2 of 5 leaves the
                    // next candidate at index 2.
                    for (int i = 0; i < m_listAD.Count; i++)
                    {
                        if (m_listAD[i].oDeviceType != oDeviceType)
                        {
                            m_listAD.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
            return ReturnCode.OK;
        }

        private List<ReturnCode> GetListReturnCode(int nTimeOut)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            // The results follow the order of m_listAD. A device with no thread yields UNKNOWN.
            // Otherwise the code blocks until that device's thread ends and then reads its
            // oThreadRC. Callers hold m_oLock while this runs.
            foreach (AlignmentDevice oAD in m_listAD)
            {
                Thread oT = oAD.oThread;
                if (oT == null)
                {
                    listRC.Add(ReturnCode.UNKNOWN);
                    continue;
                }
                // das Warten auf das Ende des Threads ist nicht gut - aber Hardare antwortet oft nicht!!
                oT.Join();
                if (!oT.IsAlive)
                    listRC.Add(oAD.oThreadRC);
                else
                    listRC.Add(ReturnCode.UNKNOWN);
            }
            return listRC;
        }

        // ** Standard *******************************************
        public List<ReturnCode> SetDefaultAll()
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                // All jobs are started before any result is collected, so the devices work in
                // parallel. The call returns only after the slowest device thread has finished.
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.SetDefaultAll();
                }
                listRC = GetListReturnCode(2000);
            }
            return listRC;
        }

        // ** Indicate *******************************************
        public List<ReturnCode> CalUIOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                // Uses the same start-all-then-collect pattern. The start and end limits are
                // passed unchanged to each device.
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIOffset(oIOS, dStartMaxAbs, dEndMaxAbs);
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        public List<ReturnCode> CalUIScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                // Same pattern as CalUIOffset, with relative limits instead of absolute ones.
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIScaleInside(oIOS, dStartMaxRel, dEndMaxRel);
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        public List<ReturnCode> CalUIScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIScaleTransformer(oIOS, dStartMaxRel, dEndMaxRel);
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        // ** AnalogOut ******************************************
        public List<ReturnCode> CalUIOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                // Same pattern. One result per listed device, in list order.
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIOffsetEff(oIOS, dStartMaxAbs, dEndMaxAbs);
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        public List<ReturnCode> CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalAnalogOutput(oIOS, dStartMaxRel, dEndMaxRel);
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        // Setpoint
        public List<ReturnCode> CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                // An empty device list gives an empty result list, not an error.
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalSetpoint(oIOS, dStartMaxRel, dEndMaxRel);
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        // ** Parameter ******************************************

        public List<ReturnCode> CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalTemperature(oIOS, dStartMaxAbs, dEndMaxAbs);
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        // Wiederherstellen
        public List<ReturnCode> RestoreParam()
        {
            List<ReturnCode> listRC = new List<ReturnCode>();
            lock (m_oLock)
            {
                // Starts a restore job on every device, then collects the results the same way as
                // the calibrations.
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.RestoreParam();
                }
                listRC = GetListReturnCode(5000);
            }
            return listRC;
        }

        public void ClearParam()
        {
            // Clears shared HWParam state for every device, with null arguments, not only for this
            // instance.
            HWParam.ClearParam(null, null);
        }
    }
}
