/*
 * Applies change messages from the service to the client's in-memory model in
 * AllData.m_oLocationList, and forwards local chart and change-history edits to the matching
 * SubDevice. NewInformation casts each Information message's type code to InformationTyp and walks
 * the hierarchy of location, device, group sub-device, sub-device and group param assembly. The
 * walk is keyed by the port name and a Link built from m_aucLink, and the typed payload goes to
 * the node it finds. NewInformationLog repeats the lookups only to write one text line to WCFLog,
 * and NewOtherInfos handles firmware payloads. The local Add and Clear methods act only when the
 * file path's location exists and has bChangeLocal set, and any lookup miss ends a call silently.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using GartarioWCFLibrary;

using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.ModelFile;
using GartarioWCFLibrary.ParsingCode;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// Holds no fields of its own. Every method reads or writes the static AllData members
    /// (m_oLocationList, oDateTimeLastInfo, oDateTimeServerBuild), so separate instances all act on
    /// the same shared model.
    /// </summary>
    internal class SubscriberWCF
    {
        /// <summary>
        /// Clears one sub-device's change history. It acts only when neither argument is null, a
        /// location is registered under strFilePath, that location has bChangeLocal set, and a
        /// sub-device exists at oLink. Any other case returns without effect.
        /// </summary>
        internal void ClearChangeHistory(string strFilePath, Link oLink)
        {
            if ((strFilePath == null) || (oLink == null))
                return;

            // The location is looked up first so the bChangeLocal gate can be tested before any
            // sub-device search.
            Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null)
                return;
            // Every local edit method in this class uses this same gate. While it is false, the
            // call changes nothing.
            if (oLocation.bChangeLocal == false)
                return;

            // GetSubDevice takes both the path and the link. A null result means no sub-device
            // sits at that link, and the history is left as it is.
            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oLink);

            if (oSubDevice != null)
            {
                oSubDevice.ClearChangeHistory();
            }
        }

        /// <summary>
        /// Records an old/new parameter pair with its time stamp in the owning sub-device's change
        /// history. Both parameters must carry links for which Equals is true, so a pair describing
        /// two different parameters is dropped. oDateTime is a value type and is passed on without
        /// a check.
        /// </summary>
        internal void AddChangeHistoryEntry(string strFilePath, DateTime oDateTime, Param oParamOld, Param oParamNew)
        {
            if ((strFilePath == null) || (oParamOld == null) || (oParamNew == null))
                return;

            if (oParamNew.oLink.Equals(oParamOld.oLink) == false)
                return;

            // The location gate runs only after the link comparison, so a mismatched pair returns
            // before any lookup.
            Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null)
                return;
            if (oLocation.bChangeLocal == false)
                return;

            // The lookup uses the old parameter's link, which the check above has already found
            // equal to the new one.
            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oParamOld.oLink);

            if (oSubDevice != null)
            {
                oSubDevice.AddChangeHistoryEntry(oDateTime, oParamOld, oParamNew);
            }
        }

        /// <summary>
        /// Forwards one y-axis setting to the sub-device at _link. It passes the chart number, axis
        /// number, series count, both IComparable pairs and the series list unchanged. Only
        /// strFilePath and _link are null-checked, so null bounds or a null _serieList reach
        /// SubDevice.AddYAxisEntry as they are.
        /// </summary>
        internal void AddYAxisEntry(string strFilePath, int _NoChart, int _NoAxis, int _iCountSerie, IComparable _ActMin, IComparable _ActMax,
                                IComparable _Min, IComparable _Max, List<SavedSerie> _serieList, Link _link)
        {
            if ((strFilePath == null) || (_link == null))
                return;
            // Same gate as in the other local edit methods: an unknown path or a location without
            // bChangeLocal ends the call silently.
            Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null)
                return;
            if (oLocation.bChangeLocal == false)
                return;

            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);

            if (oSubDevice != null)
            {
                oSubDevice.AddYAxisEntry(_NoChart, _NoAxis, _iCountSerie, _ActMin, _ActMax, _Min, _Max, _serieList);
            }
        }

        /// <summary>
        /// The x-axis counterpart of AddYAxisEntry. It carries no axis number, series count or
        /// series list, only the chart number and the two IComparable pairs, and uses the same
        /// null, location and bChangeLocal guards.
        /// </summary>
        internal void AddXAxisEntry(string strFilePath, int _NoChart, IComparable _ActMin, IComparable _ActMax, IComparable _Min, IComparable _Max, Link _link)
        {
            if ((strFilePath == null) || (_link == null))
                return;
            Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null)
                return;
            if (oLocation.bChangeLocal == false)
                return;

            // _link selects which sub-device gets the x-axis entry. The link itself is not passed
            // on.
            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);

            if (oSubDevice != null)
            {
                oSubDevice.AddXAxisEntry(_NoChart, _ActMin, _ActMax, _Min, _Max);
            }
        }

        /// <summary>
        /// Forwards a visibility flag for chart number _NoChart to the sub-device at _link, under
        /// the same guards as the axis methods.
        /// </summary>
        internal void AddChartEntry(string strFilePath, int _NoChart, bool _visible, Link _link)
        {
            if ((strFilePath == null) || (_link == null))
                return;
            Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null)
                return;
            if (oLocation.bChangeLocal == false)
                return;

            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);

            if (oSubDevice != null)
            {
                oSubDevice.AddChartEntry(_NoChart, _visible);
            }
        }

        /// <summary>
        /// Forwards the two diagram flags to the sub-device at _link. Unlike the chart and axis
        /// methods, it carries no chart number.
        /// </summary>
        internal void AddDiagramEntry(string strFilePath, bool _streaming, bool _fullGraph, Link _link)
        {
            if ((strFilePath == null) || (_link == null))
                return;
            Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null)
                return;
            if (oLocation.bChangeLocal == false)
                return;

            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);

            if (oSubDevice != null)
            {
                oSubDevice.AddDiagramEntry(_streaming, _fullGraph);
            }
        }

        /// <summary>
        /// Entry point for one message from the service. A null message is ignored before anything
        /// is touched. Otherwise one switch branch finds the target node and hands it the payload.
        /// When the node is missing, the message is dropped without a notification. Only AddPort,
        /// RemovePort when something was removed, SubDeviceRefresh, SubDeviceClearChanged,
        /// DeviceRefresh, and an UpdateFirmware for an unknown device raise AllData.MyModelChanged
        /// here. The other branches only call node methods.
        /// </summary>
        public void NewInformation(GartarioWCFLibrary.GartarioServiceReference.Information oInformation)
        {
            if (oInformation == null)
                return;
            // Set for every non-null message before dispatch, including unknown types and messages
            // whose target is not found. It therefore marks the last contact from the service, not
            // the last applied change.
            AllData.oDateTimeLastInfo = DateTime.Now;

            // The wire value is cast to the local enum. Values with no
            // matching case, including SendFunction, fall to default and change nothing.
            switch ((InformationTyp)oInformation.m_unInfoTyp)
            {
                case InformationTyp.AddPort:
                    // The "Port added" notification is raised whatever AddLocation did with the
                    // name.
                    AllData.m_oLocationList.AddLocation(oInformation.m_strPortName);
                    AllData.MyModelChanged("Port added", oInformation.m_strPortName, null);
                    break;
                case InformationTyp.RemovePort:
                    {
                        // Starts false, so "Port removed" is raised only when a removal call
                        // reports a change. The "Start " path never sets it.
                        bool bModelChanged = false;
                        // The checks run in this order and compare exactly. "*" calls
                        // RemoveAllPorts with null, "COM*" calls it with "COM", and any other
                        // name, such as "com*", is removed as an ordinary location. A null port
                        // name throws here.
                        if (oInformation.m_strPortName.Equals("*"))
                            bModelChanged = AllData.m_oLocationList.RemoveAllPorts(null);
                        else if (oInformation.m_strPortName.Equals("COM*"))
                            bModelChanged = AllData.m_oLocationList.RemoveAllPorts("COM");
                        else if (oInformation.m_strPortName.StartsWith("Start "))
                        {
                            // "Start " is six characters long, so Substring(6, Length - 6) takes
                            // everything after it: "Start X" yields "X". An XMLFile is constructed
                            // and discarded first. An exception from either step is swallowed, so
                            // oDateTimeServerBuild keeps its previous value.
                            try
                            {
                                new XMLFile();
                                AllData.oDateTimeServerBuild = Helper.StringToDateTime(oInformation.m_strPortName.Substring(6, oInformation.m_strPortName.Length - 6));
                            }
                            catch
                            {
                            }
                        }
                        else
                            bModelChanged = AllData.m_oLocationList.RemoveLocation(oInformation.m_strPortName);
                        // Reached by all four RemovePort paths. Only a true result from
                        // RemoveAllPorts or RemoveLocation produces the notification.
                        if (bModelChanged == true)
                            AllData.MyModelChanged("Port removed", oInformation.m_strPortName, null);
                    }
                    break;
                case InformationTyp.AddDevice:
                    {
                        // The device's parent location is found by port name alone. m_aucLink
                        // plays no part in this branch.
                        Location oLocation = AllData.m_oLocationList.GetLocation(oInformation.m_strPortName);
                        if (oLocation == null)
                            break;
                        // The payload must be exactly InfoDevice. CheckObjectType throws on any
                        // other type, so a wrong payload ends NewInformation with an exception,
                        // and a null m_oObject throws from GetType.
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoDevice)) == false)
                            break;
                        oLocation.AddDevice((GartarioWCFLibrary.GartarioServiceReference.InfoDevice)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.RemoveDevice:
                    {
                        Location oLocation = AllData.m_oLocationList.GetLocation(oInformation.m_strPortName);
                        if (oLocation == null)
                            break;

                        // RemoveDevice takes no argument, so the location's device is removed
                        // whatever m_aucLink holds.
                        oLocation.RemoveDevice();
                    }
                    break;
                case InformationTyp.AddGroupSubDevice:
                    {
                        // The device is found by port name only. The link is read only when the
                        // group sub-device itself is added.
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoGroupSubDevice)) == false)
                            break;
                        oDevice.AddGroupSubDevice((GartarioWCFLibrary.GartarioServiceReference.InfoGroupSubDevice)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.RemoveGroupSubDevice:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice == null)
                            break;

                        // The group sub-device to remove is named by a Link decoded from
                        // m_aucLink. The device is found by port name only.
                        oDevice.RemoveGroupSubDevice(new Link(oInformation.m_aucLink));
                    }
                    break;
                case InformationTyp.AddSubDevice:
                    {
                        // The parent group is selected by port name plus link. The new
                        // sub-device's own data comes from the InfoSubDevice payload.
                        GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oGroupSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoSubDevice)) == false)
                            break;
                        oGroupSubDevice.AddSubDevice((GartarioWCFLibrary.GartarioServiceReference.InfoSubDevice)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.RemoveSubDevice:
                    {
                        // The same m_aucLink bytes serve twice: once to select the parent group
                        // here, and again as the link passed to RemoveSubDevice.
                        GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oGroupSubDevice == null)
                            break;

                        oGroupSubDevice.RemoveSubDevice(new Link(oInformation.m_aucLink));
                    }
                    break;
                case InformationTyp.AddGroupParamAssembly:
                    {                        
                        // A group param assembly hangs under the sub-device that the link selects.
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoGroupParamAssembly)) == false)
                            break;
                        oSubDevice.AddGroupParamAssembly((GartarioWCFLibrary.GartarioServiceReference.InfoGroupParamAssembly)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.AddParamAssembly:
                    {
                        // A param assembly hangs one level lower, under the group param assembly
                        // selected by port name and link.
                        GroupParamAssembly oGroupParamAssembly = AllData.m_oLocationList.GetGroupParamAssembly(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oGroupParamAssembly == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamAssembly)) == false)
                            break;
                        oGroupParamAssembly.AddParamAssembly((GartarioWCFLibrary.GartarioServiceReference.InfoParamAssembly)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.AddParam:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParam)) == false)
                            break;
                        // AddParam receives the link again as a fresh Link instance alongside the
                        // InfoParam payload, so the sub-device can place the parameter by its full
                        // link.
                        oSubDevice.AddParam(new Link(oInformation.m_aucLink), (GartarioWCFLibrary.GartarioServiceReference.InfoParam)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.ParamChanged:
                    {
                        // Built once and reused for both the lookup and ParamChanged, so both see
                        // the same decoded link.
                        Link oLink = new Link(oInformation.m_aucLink);
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, oLink);
                        if (oSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValue)) == false)
                            break;
                        oSubDevice.ParamChanged(oLink, (GartarioWCFLibrary.GartarioServiceReference.InfoParamValue)(oInformation.m_oObject));
                    }
                    break;
                // AddDatalogger and AddActualValues both expect an InfoParamLinkList. Only
                // AddActualValues also receives the port name.
                case InformationTyp.AddDatalogger:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList)) == false)
                            break;
                        oSubDevice.AddDataLogger((GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.AddActualValues:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList)) == false)
                            break;
                        oSubDevice.AddActualValues((GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList)(oInformation.m_oObject), oInformation.m_strPortName);
                    }
                    break;
                // Datalogger entries and actual-value entries both arrive as InfoParamValueList
                // payloads for the sub-device at the link.
                case InformationTyp.AddDataloggerEntry:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList)) == false)
                            break;
                        oSubDevice.AddDataLoggerEntry((GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.ClearDataloggerEntrys:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                            break;
                        // This message carries no payload, so there is no type check before the
                        // entries are cleared.
                        oSubDevice.ClearDataLoggerEntrys();
                    }
                    break;
                case InformationTyp.AddActualValuesEntry:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                            break;
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList)) == false)
                            break;
                        oSubDevice.AddActualValuesEntry((GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList)(oInformation.m_oObject));
                    }
                    break;
                case InformationTyp.SubDeviceRefresh:
                    {
                        // The device is found by port name alone, and the whole device is
                        // processed, not only the sub-device named in the link.
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice == null)
                            break;

                        // Link references are regenerated for the device before its flags are
                        // updated. This branch and DeviceRefresh run the same three steps in the
                        // same order.
                        oDevice.GenerateLinkReference();
            
                        // Decoded only to be passed along with the notification.
                        Link oLink = new Link(oInformation.m_aucLink);

                        oDevice.UpdateAllFlags();

                        AllData.MyModelChanged("SubDevice refreshed", oInformation.m_strPortName, oLink);
                    }
                    break;
                case InformationTyp.SubDeviceClearChanged:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice == null)
                            break;

                        // A value of 255 in either link field acts as a wildcard. Example:
                        // uc1GroupSubDeviceID 255 with uc2SubDeviceInstance 2 clears instance 2 in
                        // every group, and 4 with 255 clears every sub-device of group 4.
                        Link oLink = new Link(oInformation.m_aucLink);
                        foreach (GroupSubDevice oGroupSubDevice in oDevice.listGroupSubDevice)
                        {
                            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc1GroupSubDeviceID == oGroupSubDevice.oLink.uc1GroupSubDeviceID))
                            {
                                foreach (SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
                                {
                                    if ((oLink.uc2SubDeviceInstance == 255) || (oLink.uc2SubDeviceInstance == oSubDevice.oLink.uc2SubDeviceInstance))
                                    {
                                        // Each matched sub-device receives the whole link, not
                                        // just the two fields compared here.
                                        oSubDevice.ClearChanged(oLink);
                                    }
                                }
                            }
                        }

                        // Raised once after both loops whenever the device exists, even if no
                        // group or instance matched.
                        AllData.MyModelChanged("SubDevice Clear Flags changed", oInformation.m_strPortName, null);
                    }
                    break;
                case InformationTyp.DeviceRefresh:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice == null)
                            break;

                        // Same steps as SubDeviceRefresh; only the notification text differs.
                        oDevice.GenerateLinkReference();

                        Link oLink = new Link(oInformation.m_aucLink);

                        oDevice.UpdateAllFlags();

                        AllData.MyModelChanged("Device refreshed", oInformation.m_strPortName, oLink);
                    }
                    break;
                case InformationTyp.DeviceUpToDate:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice == null)
                            break;
                        // Sets the flag only. Unlike the refresh branches, no MyModelChanged is
                        // raised.
                        oDevice.bDeviceUpToDate = true;
                    }
                    break;
                case InformationTyp.SendOtherInfos:
                    {
                        // The payload type is checked here because NewOtherInfos casts it without
                        // a check of its own.
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoOther)) == false)
                            break;
                        NewOtherInfos(oInformation);
                    }
                    break;
                // Type codes with no case, including SendFunction, leave the model as it is, but
                // they still updated oDateTimeLastInfo above.
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds one text line per message and writes it to WCFLog under the port name. The line
        /// is the InformationTyp name, three spaces, then either the link text or an "Error: ..."
        /// marker naming the lookup or type that failed. It reads the model but never changes it.
        /// Unlike NewInformation, it does not check oInformation for null, and it has a case for
        /// SendFunction. Type checks go through CheckObjectType, so a wrong payload type throws
        /// before anything is written.
        /// </summary>
        public void NewInformationLog(GartarioWCFLibrary.GartarioServiceReference.Information oInformation)
        {
            // An undefined type code prints as its number. No case below matches such a value, so
            // only that number is logged.
            string strLog = ((InformationTyp)oInformation.m_unInfoTyp).ToString();

            switch ((InformationTyp)oInformation.m_unInfoTyp)
            {
                case InformationTyp.AddPort:
                    // Port messages do no lookup and always log the link text.
                    strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                    break;
                case InformationTyp.RemovePort:
                    strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                    break;
                case InformationTyp.AddDevice:
                    {
                        Location oLocation = AllData.m_oLocationList.GetLocation(oInformation.m_strPortName);
                        // Example: an AddDevice for an unknown port logs "AddDevice   Error:
                        // Location", and the payload type is then not examined.
                        if (oLocation == null)
                        {
                            strLog = strLog + "   " + "Error: Location";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoDevice)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoDevice";
                        }
                    }
                    break;
                // RemoveDevice logs the link text when the location exists, although
                // NewInformation's removal ignores the link.
                case InformationTyp.RemoveDevice:
                    {
                        Location oLocation = AllData.m_oLocationList.GetLocation(oInformation.m_strPortName);
                        if (oLocation != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Location";
                        }
                    }
                    break;
                case InformationTyp.AddGroupSubDevice:
                    {
                        // The device is looked up before the payload is examined, so a missing
                        // device is logged even when the payload type is also wrong.
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice == null)
                        {
                            strLog = strLog + "   " + "Error: Device";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoGroupSubDevice)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoGroupSubDevice";
                        }
                    }
                    break;
                case InformationTyp.RemoveGroupSubDevice:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Device";
                        }
                    }
                    break;
                case InformationTyp.AddSubDevice:
                    {
                        // The group sub-device is found by port name and link, as in
                        // NewInformation, so the same miss is reported here as "Error:
                        // GroupSubDevice".
                        GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oGroupSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: GroupSubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoSubDevice)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoSubDevice";
                        }
                    }
                    break;
                case InformationTyp.RemoveSubDevice:
                    {
                        GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oGroupSubDevice != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: GroupSubDevice";
                        }
                    }
                    break;
                case InformationTyp.AddGroupParamAssembly:
                    {                        
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoGroupParamAssembly)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoGroupParamAssembly";
                        }
                    }
                    break;
                case InformationTyp.AddParamAssembly:
                    {
                        GroupParamAssembly oGroupParamAssembly = AllData.m_oLocationList.GetGroupParamAssembly(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oGroupParamAssembly == null)
                        {
                            strLog = strLog + "   " + "Error: GroupParamAssembly";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamAssembly)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoParamAssembly";
                        }
                    }
                    break;
                case InformationTyp.AddParam:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParam)) == true)
                        {
                            // Besides the link, the AddParam line lists the payload's value, min,
                            // max, default and property fields.
                            GartarioWCFLibrary.GartarioServiceReference.InfoParam oInfoParam = (GartarioWCFLibrary.GartarioServiceReference.InfoParam)(oInformation.m_oObject);
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString() + "   Value=" + oInfoParam.ulValue + "   Min=" + oInfoParam.ulMin + "   Max=" + oInfoParam.ulMax + "   Default=" + oInfoParam.ulDefault + "   Property=" + oInfoParam.ulProperty;
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoParam";
                        }
                    }
                    break;
                case InformationTyp.ParamChanged:
                    {
                        Link oLink = new Link(oInformation.m_aucLink);
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, oLink);
                        if (oSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValue)) == true)
                        {
                            GartarioWCFLibrary.GartarioServiceReference.InfoParamValue oInfoParamValue = (GartarioWCFLibrary.GartarioServiceReference.InfoParamValue)(oInformation.m_oObject);
                            // ParamChanged adds only the new value to the link text.
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString() + "   Value=" + oInfoParamValue.ulValue;
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoParamValue";
                        }
                    }
                    break;
                // SendFunction is handled only in this logger. The payload's function code is cast
                // to FC and printed by its name, or as a number when FC has no member for it.
                case InformationTyp.SendFunction:
                    {
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoSendFunction)) == true)
                        {
                            GartarioWCFLibrary.GartarioServiceReference.InfoSendFunction oInfoSendFunction = (GartarioWCFLibrary.GartarioServiceReference.InfoSendFunction)(oInformation.m_oObject);
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString() + "   FC=" + ((FC)oInfoSendFunction.ucFC).ToString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoSendFunction";
                        }
                    }
                    break;
                case InformationTyp.AddDatalogger:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoParamLinkList";
                        }
                    }
                    break;
                case InformationTyp.AddActualValues:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoParamLinkList";
                        }
                    }
                    break;
                case InformationTyp.AddDataloggerEntry:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList)) == true)
                        {
                            GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList oInfoParamValueList = (GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList)(oInformation.m_oObject);
                            // With the null-conditional operator, a null aulValue appends nothing
                            // after "Value?=".
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString() + "   Value?=" + oInfoParamValueList.aulValue?.ToString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoParamValueList";
                        }
                    }
                    break;
                // ClearDataloggerEntrys has no payload, so only the sub-device lookup decides
                // between the link text and the error marker.
                case InformationTyp.ClearDataloggerEntrys:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                        }
                    }
                    break;
                case InformationTyp.AddActualValuesEntry:
                    {
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName, new Link(oInformation.m_aucLink));
                        if (oSubDevice == null)
                        {
                            strLog = strLog + "   " + "Error: SubDevice";
                            break;
                        }
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoParamValueList)) == true)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoParamValueList";
                        }
                    }
                    break;
                // The refresh, clear and up-to-date messages log the link text whenever the device
                // exists for the port name. The link itself is not checked.
                case InformationTyp.SubDeviceRefresh:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Device";
                        }
                    }
                    break;
                case InformationTyp.SubDeviceClearChanged:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Device";
                        }
                    }
                    break;
                case InformationTyp.DeviceRefresh:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Device";
                        }
                    }
                    break;
                case InformationTyp.DeviceUpToDate:
                    {
                        Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                        if (oDevice != null)
                        {
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Device";
                        }
                    }
                    break;
                case InformationTyp.SendOtherInfos:
                    {
                        if (CheckObjectType(oInformation.m_oObject, typeof(GartarioWCFLibrary.GartarioServiceReference.InfoOther)) == true)
                        {
                            GartarioWCFLibrary.GartarioServiceReference.InfoOther oInfoOther = (GartarioWCFLibrary.GartarioServiceReference.InfoOther)(oInformation.m_oObject);
                            // The other-info type is printed with the field's own ToString, after
                            // the link text.
                            strLog = strLog + "   " + (new Link(oInformation.m_aucLink)).GetString() + "   Typ=" + oInfoOther.m_unInfoOtherTyp.ToString();
                        }
                        else
                        {
                            strLog = strLog + "   " + "Error: Type InfoOther";
                        }
                    }
                    break;
            }

            // Written once per call after the switch, so every path, error markers included, ends
            // here unless an exception was thrown earlier.
            WCFLog.WriteString(oInformation.m_strPortName, strLog, true);
        }

        /// <summary>
        /// Handles a SendOtherInfos payload. The payload is cast to InfoOther without a check.
        /// NewInformation checks first, but a direct caller passing another type gets an
        /// InvalidCastException, and a null payload throws when m_unInfoOtherTyp is read.
        /// </summary>
        public void NewOtherInfos(GartarioWCFLibrary.GartarioServiceReference.Information oInformation)
        {
            GartarioWCFLibrary.GartarioServiceReference.InfoOther oInfoOther = (GartarioWCFLibrary.GartarioServiceReference.InfoOther)(oInformation.m_oObject);

            InfoOtherTyp oInfoOtherTyp = (InfoOtherTyp)oInfoOther.m_unInfoOtherTyp;
            // AddFirmware passes the whole payload to the device's oFirmware.AllChanged. When the
            // port has no device, nothing happens and no notification is raised.
            if (oInfoOtherTyp == InfoOtherTyp.AddFirmware)
            {
                Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                if (oDevice != null)
                {
                    oDevice.oFirmware.AllChanged(oInfoOther);
                }
            }
            else if (oInfoOtherTyp == InfoOtherTyp.UpdateFirmware)
            {
                Device oDevice = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                if (oDevice != null)
                {
                    oDevice.oFirmware.ProgressChanged(oInfoOther);
                }
                else
                    AllData.MyModelChanged("UpdateFirmware no Device", oInformation.m_strPortName, null);
            }
        }

        /// <summary>
        /// Compares exact runtime types, so an instance of a subclass of oT fails too. It returns
        /// true or throws: on a mismatch, the message goes to Helper.ConsoleWriteLine and is then
        /// thrown as a plain Exception. A null oObject throws a NullReferenceException from GetType
        /// before any message is built.
        /// </summary>
        private bool CheckObjectType(object oObject, Type oT)
        {
            if (oT != oObject.GetType())
            {
                // The ?. on oT matters: a null oT always differs from the object's type, reaches
                // this line, and prints as an empty string.
                string strError = "CheckObjectType: Wrong Object Type! " + oT?.ToString() + " != " + oObject.GetType()?.ToString();
                Helper.ConsoleWriteLine(strError);
                throw new Exception(strError);
            }
            return true;
        }
    }
}
