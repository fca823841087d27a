/*
 * Stores one copied model object (a Device or one of its groups, sub-devices, assemblies or
 * parameters) as produced by ObjectClone.Clone, and transfers its values onto a matching object of
 * the live model. Copy fills the clipboard. PasteItemTo and CheckPasteItemTo look up a destination
 * for it, while TransmitTo and CheckTransmitTo take both objects from the caller. All of them set
 * shared mode flags and descend Device → GroupSubDevice → SubDevice → GroupParamAssembly →
 * ParamAssembly → Param, pairing children by link and skipping those missing in the destination.
 * In check mode the walk only validates; otherwise differing parameter values are written through
 * ModelAccess. The private descent methods read the flags and error list that the locked public
 * entry points reset.
 */
using System;
using System.Collections.Generic;
using GartarioWCFLibrary.ExternalController;
using GartarioWCFLibrary.Model;
using System.Threading;

namespace GartarioWCFLibrary.HelperClass
{
    /// <summary>
    /// Static, so the clipboard, the mode flags and the error list are process-wide and shared by
    /// every caller of the class.
    /// </summary>
    internal static class CopyAndPasteModel
    {
        /// <summary>
        /// Guards the clipboard, flags and error list. Monitor locks are re-entrant, so Copy and
        /// CheckPasteItemTo can call GetCopy, GetLink and CheckTransmitTo while already holding it.
        /// </summary>
        private static object s_oLock = new object();
        /// <summary>
        /// The clipboard: the object returned by GetCopy, or null when nothing was copied or the
        /// last lookup failed. While it is null, PasteItemTo and CheckPasteItemTo return UNKNOWN.
        /// </summary>
        private static object s_oObject = null;
        /// <summary>
        /// True for dry runs (CheckPasteItemTo, CheckTransmitTo). CheckTransmitToP then only
        /// compares password-protected values and writes nothing, and CheckTransmitToD
        /// hardware-checks only the first GroupSubDevice.
        /// </summary>
        private static bool s_bCheck = true;
        /// <summary>
        /// Set for type-file transfers. CheckSameHardware then stops after its first parameter
        /// comparison, and CheckTransmitToP uses the device-origin and actual-value flags instead
        /// of the copy-permission rules.
        /// </summary>
        private static bool s_bTypeFile = false;
        /// <summary>
        /// When true, CheckTransmitToP compares against and writes each source parameter's
        /// ulDefault instead of its ulValue.
        /// </summary>
        private static bool s_bDefaultValues = false;
        /// <summary>
        /// Nur wichtig für calc Werte
        /// </summary>
        private static bool s_bCal = false;

        /// <summary>
        /// Errors collected by the current operation. Each public entry point except GetCopy,
        /// GetLink and CheckSameHardware replaces it with a new list, so callers must read it
        /// before starting another call. A non-hardware SubDevice failure in CheckTransmitToGSD
        /// discards the earlier entries and leaves only its own.
        /// </summary>
        public static List<TransmitToError> s_listTransmitToError = new List<TransmitToError>();


        /// <summary>
        /// z.B. Param-Instanz[1:64]
        /// </summary>
        /// <param name="strLocation"></param>
        /// <param name="oLink"></param>
        /// <returns></returns>
        public static ReturnCode Copy(String strLocation, Link oLink)
        {
            ReturnCode oRC = ReturnCode.OK;
            lock (s_oLock)
            {
                // The previous clipboard is cleared first, so a failed lookup leaves nothing
                // copied rather than the old object.
                s_oObject = null;
                s_oObject = GetCopy(strLocation, oLink);
                if (s_oObject == null)
                {
                    // UNKNOWN is the only failure code here; GetCopy does not report which level
                    // was missing.
                    oRC = ReturnCode.UNKNOWN;
                }
            }
            return oRC;
        }

        /// <summary>
        /// Returns the addressed object run through ObjectClone.Clone, or null if it is not found;
        /// it does not touch the clipboard. The deepest link field that is not 255 decides the
        /// level. For example, uc5ParamID = 7 yields a Param even when every higher field is set,
        /// while a link with all five fields at 255 yields the Device for the location.
        /// </summary>
        public static object GetCopy(String strLocation, Link oLink)
        {
            object oReturn;
            lock (s_oLock)
            {
                oReturn = null;
                // 255 marks an unused level, so the tests run from the Param level upward and the
                // first match wins.
                if (oLink.uc5ParamID != 255)
                {
                    Param oP = AllData.m_oLocationList.GetParam(strLocation, oLink);
                    if (oP == null)
                    {
                        return null;
                    }
                    oReturn = ObjectClone.Clone(oP);
                }
                else if (oLink.uc4ParamAssemblyInstance != 255)
                {
                    ParamAssembly oPA = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                    if (oPA == null)
                    {
                        return null;
                    }
                    oReturn = ObjectClone.Clone(oPA);
                }
                else if (oLink.uc3GroupParamAssemblyID != 255)
                {
                    GroupParamAssembly oGPA = AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
                    if (oGPA == null)
                    {
                        return null;
                    }
                    oReturn = ObjectClone.Clone(oGPA);
                }
                else if (oLink.uc2SubDeviceInstance != 255)
                {
                    SubDevice oSD = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
                    if (oSD == null)
                    {
                        return null;
                    }
                    oReturn = ObjectClone.Clone(oSD);
                }
                else if (oLink.uc1GroupSubDeviceID != 255)
                {
                    GroupSubDevice oGSD = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                    if (oGSD == null)
                    {
                        return null;
                    }
                    oReturn = ObjectClone.Clone(oGSD);
                }
                else
                {
                    // At Device level only the location is used; the link is not consulted.
                    Device oD = AllData.m_oLocationList.GetDevice(strLocation);
                    if (oD != null)
                    {
                        oReturn = ObjectClone.Clone(oD);
                    }
                }
            }
            return oReturn;
        }


        /// <summary>
        /// Datensatz wird in Ziel eingefügt, wobei es nötig ist, dass der gleiche Location-Name vorhanden ist
        /// Ziel kann kleiner sein als die Quelle. 
        /// </summary>
        /// <param name="strLocation"></param>
        /// <param name="oLink"></param>
        /// <param name="bCal"></param>
        /// <returns></returns>
        public static ReturnCode PasteItemTo(String strLocation, Link oLink, bool bCal = false)
        {
            // Pastes the clipboard onto the same-typed object at strLocation/oLink and writes
            // differing values, because s_bCheck is false. With bCal, CheckTransmitToP writes only
            // parameters whose bNotFromDevice is true; without it, only those whose flag is false.
            ReturnCode oRC;
            lock (s_oLock)
            {
                // The flags are set before any validation, so the descent methods see this call's
                // mode and not that of an earlier call.
                s_bCheck = false;
                s_bTypeFile = false;
                s_bDefaultValues = false;
                s_bCal = bCal;

                // A fresh list per call, so entries from an earlier operation do not mix with this
                // one's.
                s_listTransmitToError = new List<TransmitToError>();
                if (s_oObject == null)
                {
                    oRC = ReturnCode.UNKNOWN;
                    goto Ende;
                }
                // A null or empty location is rejected before any lookup and recorded with an
                // empty Link.
                if (strLocation == null || strLocation == "")
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_Location, new Link(), "", ""));
                    oRC = ReturnCode.Unknown_Location;
                    goto Ende;
                }
                if (oLink == null)
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.Link, new Link(), "", ""));
                    oRC = ReturnCode.Link;
                    goto Ende;
                }
                // The type that GetLinkType reports for the target link must equal the clipboard's
                // type, so a copied SubDevice can only be pasted onto a SubDevice link.
                if (s_oObject.GetType() != oLink.GetLinkType())
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.NotSame_Type, new Link(), "", ""));
                    oRC = ReturnCode.NotSame_Type;
                    goto Ende;
                }

                // Each branch looks the destination up in the live model and records a specific
                // Unknown_ code if it is missing. Otherwise it starts the descent with the
                // clipboard as source.
                switch (s_oObject.GetType().Name)
                {
                    case "Device":
                        Device oDLoc = AllData.m_oLocationList.GetDevice(strLocation);
                        if (oDLoc == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_Device, new Link(), "", ""));
                            oRC = ReturnCode.Unknown_Device;
                            goto Ende;
                        }
                        // A Device paste handles its GroupSubDevices one after another, with
                        // pauses and a reload of the destination; see CheckTransmitToD.
                        oRC = CheckTransmitToD((Device)s_oObject, oDLoc);
                        goto Ende;

                    case "GroupSubDevice":
                        GroupSubDevice oGSDCompare = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                        if (oGSDCompare == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_GroupSubDevice, new Link(), "", ""));
                            oRC = ReturnCode.Unknown_GroupSubDevice;
                            goto Ende;
                        }
                        oRC = CheckTransmitToGSD((GroupSubDevice)s_oObject, oGSDCompare);
                        goto Ende;

                    case "SubDevice":
                        SubDevice oSDCompare = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
                        if (oSDCompare == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_SubDevice, new Link(), "", ""));
                            oRC = ReturnCode.Unknown_SubDevice;
                            goto Ende;
                        }
                        oRC = CheckTransmitToSD((SubDevice)s_oObject, oSDCompare);
                        goto Ende;

                    case "GroupParamAssembly":
                        GroupParamAssembly oGPACompare = AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
                        if (oGPACompare == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_GroupParamAssembly, new Link(), "", ""));
                            oRC = ReturnCode.Unknown_GroupParamAssembly;
                            goto Ende;
                        }
                        oRC = CheckTransmitToGPA((GroupParamAssembly)s_oObject, oGPACompare);
                        goto Ende;

                    case "ParamAssembly":
                        ParamAssembly oPACompare = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                        if (oPACompare == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_ParamAssembly, new Link(), "", ""));
                            oRC = ReturnCode.Unknown_ParamAssembly;
                            goto Ende;
                        }
                        oRC = CheckTransmitToPA((ParamAssembly)s_oObject, oPACompare);
                        goto Ende;

                    case "Param":
                        Param oPCompare = AllData.m_oLocationList.GetParam(strLocation, oLink);
                        if (oPCompare == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_Param, new Link(), "", ""));
                            oRC = ReturnCode.Unknown_Param;
                            goto Ende;
                        }
                        oRC = CheckTransmitToP((Param)s_oObject, oPCompare);
                        goto Ende;

                    // Any other clipboard type records ParamPW_Different and returns it directly.
                    default:
                        s_listTransmitToError.Add(new TransmitToError(ReturnCode.ParamPW_Different, new Link(), "", ""));
                        return ReturnCode.ParamPW_Different;
                }
            }
        // Jumping to Ende leaves the lock block, so the lock is released before the code is
        // returned.
        Ende:
            return oRC;
        }



        /// <summary>
        /// Liefert eine Kopie des Links des kopierten Objekts
        /// </summary>
        /// <returns></returns>
        public static Link GetLink()
        {
            // Returns a Link built from the clipboard object's link, or null when nothing is
            // copied. A Device has no case below, so it gets this default Link.
            Link oL = new Link();

            if (s_oObject == null)
            {
                return null;
            }
            lock (s_oLock)
            {
                switch (s_oObject.GetType().Name)
                {
                    case "GroupSubDevice":
                        oL = new Link(((GroupSubDevice)s_oObject).oLink);
                        break;

                    case "SubDevice":
                        oL = new Link(((SubDevice)s_oObject).oLink);
                        break;

                    case "GroupParamAssembly":
                        oL = new Link(((GroupParamAssembly)s_oObject).oLink);
                        break;

                    case "ParamAssembly":
                        oL = new Link(((ParamAssembly)s_oObject).oLink);
                        break;

                    case "Param":
                        oL = new Link(((Param)s_oObject).oLink);
                        break;
                        // bei einem Device ist der Link eh 0 !
                }
            }
            return oL;
        }


        public static ReturnCode CheckPasteItemTo(String strLocation, Link oLink)
        {
            // Dry run of PasteItemTo that returns the code the paste would give without writing.
            // Unlike PasteItemTo, the early checks here add no entries to s_listTransmitToError,
            // and a missing destination yields UNKNOWN rather than a specific Unknown_ code.
            lock (s_oLock)
            {
                s_bCheck = true;
                s_bTypeFile = false;
                s_bDefaultValues = false;
                s_bCal = false;

                s_listTransmitToError = new List<TransmitToError>();
                if (s_oObject == null)
                {
                    return ReturnCode.UNKNOWN;
                }
                if (strLocation == null || strLocation == "")
                {
                    return ReturnCode.Unknown_Location;
                }
                if (oLink == null)
                {
                    return ReturnCode.Link;
                }
                if (s_oObject.GetType() != oLink.GetLinkType())
                {
                    return ReturnCode.NotSame_Type;
                }

                // Group IDs that are fixed in the copied object's link must match the target link.
                // For example, a copied ParamAssembly with uc3GroupParamAssemblyID 2 fails against
                // a target link with 4, while a 255 in the copied link skips that comparison.
                Link oCompare = GetLink();
                if (oCompare == null)
                {
                    return ReturnCode.UNKNOWN;
                }
                if (oCompare.uc1GroupSubDeviceID != 255 && oCompare.uc1GroupSubDeviceID != oLink.uc1GroupSubDeviceID)
                {
                    return ReturnCode.Link;
                }
                if (oCompare.uc3GroupParamAssemblyID != 255 && oCompare.uc3GroupParamAssemblyID != oLink.uc3GroupParamAssemblyID)
                {
                    return ReturnCode.Link;
                }

                switch (s_oObject.GetType().Name)
                {
                    case "Device":
                        Device oDLoc = AllData.m_oLocationList.GetDevice(strLocation);
                        if (oDLoc == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        // CheckTransmitTo resets the flags (bTypeFile false) and the error list
                        // again before the descent, so its entries are what callers see
                        // afterwards.
                        return CheckTransmitTo(s_oObject, oDLoc);

                    case "GroupSubDevice":
                        GroupSubDevice oGSDCompare = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                        if (oGSDCompare == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oGSDCompare);

                    case "SubDevice":
                        SubDevice oSDCompare = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
                        if (oSDCompare == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oSDCompare);

                    case "GroupParamAssembly":
                        GroupParamAssembly oGPACompare = AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
                        if (oGPACompare == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oGPACompare);

                    case "ParamAssembly":
                        ParamAssembly oPACompare = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                        if (oPACompare == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oPACompare);

                    case "Param":
                        Param oPCompare = AllData.m_oLocationList.GetParam(strLocation, oLink);
                        if (oPCompare == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oPCompare);

                    default:
                        break;
                }
                // Reached only for a clipboard type that has no case above.
                return ReturnCode.ObjectType_NotPermittet;
            }
        }


        /// <summary>
        /// Public dry run for any two model objects of the same type, with no writes because
        /// s_bCheck is true. bTypeFile makes CheckSameHardware compare only the first device
        /// parameter, and makes CheckTransmitToP follow the type-file branch.
        /// </summary>
        public static ReturnCode CheckTransmitTo(object oSource, object oDestination, bool bTypeFile = false)
        {
            ReturnCode oRC;

            lock (s_oLock)
            {
                s_bCheck = true;
                s_bTypeFile = bTypeFile;
                s_bDefaultValues = false;
                s_bCal = false;

                s_listTransmitToError = new List<TransmitToError>();
                if (oSource == null || oDestination == null)
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.UNKNOWN, new Link(), "", ""));
                    oRC = ReturnCode.UNKNOWN;
                    goto Ende;
                }
                // Both arguments must have the same runtime type, which also makes the casts of
                // the destination in the switch valid.
                if (oSource.GetType() != oDestination.GetType())
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.NotSame_Type, new Link(), "", ""));
                    oRC = ReturnCode.NotSame_Type;
                    goto Ende;
                }
                switch (oSource.GetType().Name)
                {
                    case "Device":
                        oRC = CheckTransmitToD((Device)oSource, (Device)oDestination);
                        break;

                    case "GroupSubDevice":
                        oRC = CheckTransmitToGSD((GroupSubDevice)oSource, (GroupSubDevice)oDestination);
                        break;

                    case "SubDevice":
                        oRC = CheckTransmitToSD((SubDevice)oSource, (SubDevice)oDestination);
                        break;

                    case "GroupParamAssembly":
                        oRC = CheckTransmitToGPA((GroupParamAssembly)oSource, (GroupParamAssembly)oDestination);
                        break;

                    case "ParamAssembly":
                        oRC = CheckTransmitToPA((ParamAssembly)oSource, (ParamAssembly)oDestination);
                        break;

                    case "Param":
                        oRC = CheckTransmitToP((Param)oSource, (Param)oDestination);
                        break;

                    default:
                        // Unlisted types return without an entry in the error list.
                        return ReturnCode.ObjectType_NotPermittet;
                }
            }
        Ende:
            return oRC;
        }


        /// <summary>
        /// Mit "TypeFile" für das Hinzufügen eines BMP Files
        /// </summary>
        /// <param name="oSource"></param>
        /// <param name="oDestination"></param>
        /// <param name="bTypeFile"></param>
        /// <param name="bDefaultValues"></param>
        /// <returns></returns>
        public static ReturnCode TransmitTo(object oSource, object oDestination, bool bTypeFile = false, bool bDefaultValues = false)
        {
            // Writing counterpart of CheckTransmitTo for objects supplied by the caller rather
            // than the clipboard. With bDefaultValues the source parameters' default values are
            // compared and written instead of their current values.
            ReturnCode oRC;

            lock (s_oLock)
            {
                s_bCheck = false;
                s_bTypeFile = bTypeFile;
                s_bDefaultValues = bDefaultValues;
                s_bCal = false;

                s_listTransmitToError = new List<TransmitToError>();
                if (oSource == null || oDestination == null)
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.UNKNOWN, new Link(), "", ""));
                    oRC = ReturnCode.UNKNOWN;
                    goto Ende;
                }
                if (oSource.GetType() != oDestination.GetType())
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.NotSame_Type, new Link(), "", ""));
                    oRC = ReturnCode.NotSame_Type;
                    goto Ende;
                }
                // Switches on the destination's type name; after the equality check above, this is
                // the same as the source's.
                switch (oDestination.GetType().Name)
                {
                    case "Device":
                        oRC = CheckTransmitToD((Device)oSource, (Device)oDestination);
                        break;

                    case "GroupSubDevice":
                        oRC = CheckTransmitToGSD((GroupSubDevice)oSource, (GroupSubDevice)oDestination);
                        break;

                    case "SubDevice":
                        oRC = CheckTransmitToSD((SubDevice)oSource, (SubDevice)oDestination);
                        break;

                    case "GroupParamAssembly":
                        oRC = CheckTransmitToGPA((GroupParamAssembly)oSource, (GroupParamAssembly)oDestination);
                        break;

                    case "ParamAssembly":
                        oRC = CheckTransmitToPA((ParamAssembly)oSource, (ParamAssembly)oDestination);
                        break;

                    case "Param":
                        oRC = CheckTransmitToP((Param)oSource, (Param)oDestination);
                        break;

                    default:
                        return ReturnCode.ObjectType_NotPermittet;
                }
            }
        Ende:
            return oRC;
        }


        /// <summary>
        /// Descends into each source GroupSubDevice; an empty list returns OK. The first one is
        /// always hardware-checked and must exist in the destination. In check mode, later ones
        /// skip the hardware check and are ignored when absent. In write mode, every one is
        /// hardware-checked and must exist, and there is an extra 5 s pause and a reload of the
        /// destination device after the first.
        /// </summary>
        private static ReturnCode CheckTransmitToD(Device oSource, Device oDestination)
        {
            ReturnCode oRC;
            bool bCheckSameHardware = true;
            bool bSleep = true;

            foreach (GroupSubDevice oGSDSource in oSource.listGroupSubDevice)
            {
                // The destination is paired by the source's link, not by list index.
                GroupSubDevice oGSDDestination = oDestination.GetGroupSubDevice(oGSDSource.oLink);

                if (bCheckSameHardware)
                {
                    if (oGSDDestination == null)
                    {
                        // A missing GroupSubDevice on the hardware-checked path ends the call
                        // without an error-list entry.
                        return ReturnCode.Unknown_GroupSubDevice;
                    }
                    oRC = CheckTransmitToGSD(oGSDSource, oGSDDestination);
                    if (oRC != ReturnCode.OK)
                    {
                        return oRC;
                    }

                    if (s_bCheck)
                    {
                        //z.B. darf nicht alles zusammen geschrieben werden, wenn sich nur 4 oder 16 Geräte unterscheiden
                        bCheckSameHardware = false;
                    }
                    else
                    {
                        // bSleep is cleared at the end of the first iteration, so the long pause
                        // and the reload happen once per call.
                        if (bSleep)
                        {
                            //nach der ersten Sub-Baugruppe eine Pause von 5 Sekunden
                            Thread.Sleep(5000);
                            //neu laden, weil die Hardware-Erkennung erneuert werden muss
                            oDestination = AllData.m_oLocationList.GetDevice(oDestination.strLocation);
                            // The reloaded device replaces oDestination for all later iterations.
                            // If the location list no longer has it, the transfer stops with
                            // Unknown_Device.
                            if (oDestination == null)
                            {
                                return ReturnCode.Unknown_Device;
                            }
                        }
                    }
                    // This 100 ms pause follows every hardware-checked GroupSubDevice, in check
                    // mode as well.
                    Thread.Sleep(100);
                }
                else
                {
                    // Without the hardware check, a GroupSubDevice missing from the destination is
                    // skipped, in line with the rule that the destination may be smaller than the
                    // source.
                    if (oGSDDestination != null)
                    {
                        oRC = CheckTransmitToGSD(oGSDSource, oGSDDestination, false);
                        if (oRC != ReturnCode.OK)
                        {
                            return oRC;
                        }
                    }
                }
                bSleep = false;

            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Ziel kann kleiner als die Quelle sein
        /// </summary>
        /// <param name="oSource"></param>
        /// <param name="oDestination"></param>
        /// <param name="bCheckSameHardware"></param>
        /// <returns></returns>
        private static ReturnCode CheckTransmitToGSD(GroupSubDevice oSource, GroupSubDevice oDestination, bool bCheckSameHardware = true)
        {
            // The group ID must match, otherwise NotSame_Type is returned without an error entry.
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID)
            {
                return ReturnCode.NotSame_Type;
            }

            ReturnCode oRC;
            foreach (SubDevice oSDSource in oSource.listSubDevice)
            {
                SubDevice oSDDestination = oDestination.GetSubDevice(oSDSource.oLink);
                if (oSDDestination != null)
                {
                    if (bCheckSameHardware)
                    {
                        // Hardware mismatches are recorded and the loop continues, so one call
                        // reports every mismatching SubDevice. SubDevices that do match are still
                        // processed, so in write mode they can be written before the call ends
                        // with the collected error.
                        oRC = CheckSameHardware(oSDSource, oSDDestination, s_bTypeFile);
                        if (oRC != ReturnCode.OK)
                        {
                            s_listTransmitToError.Add(new TransmitToError(oRC, new Link(oSDSource.oLink), oSDSource.oLink.GetResourceString(), oSDSource.strInstanceName));
                            //die anderen SD weiter auf Hardware überprüfen
                            continue;
                        }
                        // CheckTransmitToSD runs CheckSameHardware on this pair again before
                        // descending.
                        oRC = CheckTransmitToSD(oSDSource, oSDDestination, bCheckSameHardware);
                        if (oRC != ReturnCode.OK)
                        {
                            // A non-hardware failure replaces the collected list with this single
                            // entry and stops at once.
                            s_listTransmitToError = new List<TransmitToError>();
                            s_listTransmitToError.Add(new TransmitToError(oRC, new Link(oSDSource.oLink), oSDSource.oLink.GetResourceString(), oSDSource.strInstanceName));
                            return oRC;
                        }
                    }
                    else
                    {
                        oRC = CheckTransmitToSD(oSDSource, oSDDestination, bCheckSameHardware);
                        if (oRC != ReturnCode.OK)
                        {
                            s_listTransmitToError = new List<TransmitToError>();
                            s_listTransmitToError.Add(new TransmitToError(oRC, new Link(oSDSource.oLink), oSDSource.oLink.GetResourceString(), oSDSource.strInstanceName));
                            return oRC;
                        }
                    }
                }
            }
            // Returns the first recorded error. For example, if two SubDevices fail the hardware
            // check with NotSame_Hardware and then NotExist_Hardware, the result is
            // NotSame_Hardware.
            if (s_listTransmitToError.Count > 0)
            {
                return s_listTransmitToError[0].oRC;
            }
            return ReturnCode.OK;
        }



        /// <summary>
        /// Ziel kann kleiner als die Quelle sein
        /// </summary>
        /// <param name="oSource"></param>
        /// <param name="oDestination"></param>
        /// <param name="bCheckSameHardware"></param>
        /// <returns></returns>
        private static ReturnCode CheckTransmitToSD(SubDevice oSource, SubDevice oDestination, bool bCheckSameHardware = true)
        {
            // Same group-ID requirement as in CheckTransmitToGSD, returned without an error entry.
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID)
            {
                return ReturnCode.NotSame_Type;
            }

            ReturnCode oRC;
            if (bCheckSameHardware)
            {
                oRC = CheckSameHardware(oSource, oDestination, s_bTypeFile);
                if (oRC != ReturnCode.OK)
                {
                    return oRC;
                }
            }
            if (s_bCheck && AllData.m_oAccessRights.bPassword)
            {
                //bei einer Internen Prüfung mit Kennwort, 
                //werden die CVs bzw Params nicht geprüft, ob diese beschrieben werden dürfen
                return ReturnCode.OK;
            }
            // GroupParamAssemblies missing in the destination are skipped, and the first non-OK
            // result ends the walk.
            foreach (GroupParamAssembly oGPASource in oSource.listGroupParamAssembly)
            {
                GroupParamAssembly oGPADestination = oDestination.GetGroupParamAssembly(oGPASource.oLink);
                if (oGPADestination != null)
                {
                    oRC = CheckTransmitToGPA(oGPASource, oGPADestination);
                    if (oRC != ReturnCode.OK)
                    {
                        return oRC;
                    }
                }
            }
            return ReturnCode.OK;
        }

        private static ReturnCode CheckTransmitToGPA(GroupParamAssembly oSource, GroupParamAssembly oDestination)
        {
            // Both the group ID and the param-assembly group ID must match; the children are then
            // paired through the GetParamAssembly lookup by link.
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID || oSource.oLink.uc3GroupParamAssemblyID != oDestination.oLink.uc3GroupParamAssemblyID)
            {
                return ReturnCode.NotSame_Type;
            }

            ReturnCode oRC;
            foreach (ParamAssembly oPASource in oSource.listParamAssembly)
            {
                ParamAssembly oPADestination = oDestination.GetParamAssembly(oPASource.oLink);
                if (oPADestination != null)
                {
                    oRC = CheckTransmitToPA(oPASource, oPADestination);
                    if (oRC != ReturnCode.OK)
                    {
                        return oRC;
                    }
                }
            }
            return ReturnCode.OK;
        }


        private static ReturnCode CheckTransmitToPA(ParamAssembly oSource, ParamAssembly oDestination)
        {
            // Same ID check as CheckTransmitToGPA. The first failing Param ends the walk, so later
            // parameters of this assembly are not processed.
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID ||
                oSource.oLink.uc3GroupParamAssemblyID != oDestination.oLink.uc3GroupParamAssemblyID)
            {
                return ReturnCode.NotSame_Type;
            }
            foreach (Param oPSource in oSource.listParam)
            {
                Param oPDestination = oDestination.GetParam(oPSource.oLink);
                if (oPDestination != null)
                {
                    ReturnCode oRC = CheckTransmitToP(oPSource, oPDestination);
                    if (oRC != ReturnCode.OK)
                    {
                        return oRC;
                    }
                }
            }
            return ReturnCode.OK;
        }


        private static ReturnCode CheckTransmitToP(Param oSource, Param oDestination)
        {
            // A new ModelAccess is created for each parameter before the ID check; it is used only
            // for writes and the connection test.
            ModelAccess oCC = new ModelAccess(false);

            // Adds uc5ParamID to the comparison, so values only move between parameters with the
            // same number.
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID ||
                oSource.oLink.uc3GroupParamAssemblyID != oDestination.oLink.uc3GroupParamAssemblyID ||
                oSource.oLink.uc5ParamID != oDestination.oLink.uc5ParamID)
            {
                return ReturnCode.NotSame_Type;
            }

            // Check mode reports ParamPW_Different only when the parameter is not shown for
            // copying, not internal, password-protected and writable, and its value differs. Equal
            // values and read-only password parameters pass.
            if (s_bCheck)
            {
                if (!oDestination.ShowParamCopy() && !oDestination.oProperty.bInternal)
                {
                    if (oDestination.oProperty.bPassword && oDestination.oProperty.bCanWrite)
                    {
                        if (oDestination.ulValue != oSource.ulValue)
                        {
                            return ReturnCode.ParamPW_Different;
                        }
                    }
                }
            }
            else
            {
                String strLocation;
                try
                {
                    // A missing parent anywhere in this chain raises an exception, which becomes
                    // Unknown_Location before any write is attempted.
                    strLocation = oDestination.oParentPA.oParentGPA.oParentSD.oParentGSD.oParentD.strLocation;
                }
                catch (Exception)
                {
                    return ReturnCode.Unknown_Location;
                }

                // Parameters whose value already equals the source value (or the default with
                // s_bDefaultValues) are skipped, so no write is issued for them.
                if (oDestination.ulValue != (s_bDefaultValues ? oSource.ulDefault : oSource.ulValue))
                {
                    // Without a type file the copy-permission rules decide; with one, the
                    // device-origin flags do.
                    if (!s_bTypeFile)
                    {
                        //ein Passwortgeschütztes Parameter "Write-All" kann nur in ein entsprechendes SubPW geschrieben werden (Man hat trotzdem das Kennwort!)
                        if (
                            (oDestination.ShowParamCopy() && (AllData.m_oAccessRights.bWriteAll||oDestination.oProperty.bCanWrite))
                            &&
                            (oDestination.oProperty.bNotFromDevice == s_bCal)
                            )
                        {
                            // Written only when the parameter is shown for copying and is writable
                            // (or write-all rights are set), and its bNotFromDevice equals s_bCal.
                            // For example, a normal paste (s_bCal false) skips a parameter whose
                            // bNotFromDevice is true, while a calc paste writes only such
                            // parameters.
                            ReturnCode oRC = oCC.WriteParamLong(strLocation, oDestination.oLink, s_bDefaultValues ? oSource.ulDefault : oSource.ulValue);

                            // ParameterNotChanged counts as success. Any other failure is passed
                            // up and stops the whole transfer.
                            if (oRC != ReturnCode.OK && oRC != ReturnCode.ParameterNotChanged)
                            {
                                return oRC;
                            }
                            // Checked after each write, so a lost server connection ends the
                            // transfer with DisconnectFromServer.
                            if (!oCC.IsConnected())
                            {
                                return ReturnCode.DisconnectFromServer;
                            }
                        }
                    }
                    else
                    {
                        // In type-file mode only parameters without bNotFromDevice and
                        // bActualValue are written; the others are only logged to the console.
                        if (!oDestination.oProperty.bNotFromDevice && !oDestination.oProperty.bActualValue)
                        {
                            if (oSource != null)
                            {
                                ReturnCode oRC = oCC.WriteParamLong(strLocation, oDestination.oLink, s_bDefaultValues ? oSource.ulDefault : oSource.ulValue);

                                if (oRC != ReturnCode.OK && oRC != ReturnCode.ParameterNotChanged)
                                {
                                    return oRC;
                                }
                                if (!oCC.IsConnected())
                                {
                                    return ReturnCode.DisconnectFromServer;
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine("++l++ NotFromDevice: " + oDestination.oLink.GetString());
                        }
                        
                    }
                }
            }

            
            return ReturnCode.OK;
        }


        /// <summary>
        /// wird verwendet um z.B. alle Parameter-Einstellung aus einer Datei zu laden,
        /// nur wenn die Hardware exakt gleich ist (stimmt die Software überein?)
        /// </summary>
        /// <param name="oSDSource"></param>
        /// <param name="oSDDestination"></param>
        /// <param name="bTypeFile"></param>
        /// <returns></returns>
        public static ReturnCode CheckSameHardware(SubDevice oSDSource, SubDevice oSDDestination, bool bTypeFile = false)
        {
            // Compares two SubDevices in two stages: the parameter addressed by the pattern
            // "x_x_0_0_0", then, unless bTypeFile, the read-only parameters of the assembly at
            // "x_x_1_0". It takes the lock itself, so it can also be called directly.
            lock (s_oLock)
            {
                // Both links are derived from the SubDevice links with the same pattern, so the
                // parameters looked up sit at the same relative position in each SubDevice.
                Link oLinkSource = new Link(oSDSource.oLink, "x_x_0_0_0");
                Link oLinkDestination = new Link(oSDDestination.oLink, "x_x_0_0_0");

                if (oLinkSource.uc1GroupSubDeviceID != oLinkDestination.uc1GroupSubDeviceID)
                {
                    return ReturnCode.NotSame_GroupSubDeviceID;
                }
                Param oPSource = oSDSource.GetParam(oLinkSource);
                Param oPDestination = oSDDestination.GetParam(oLinkDestination);
                if (oPSource == null || oPDestination == null)
                {
                    return ReturnCode.NotExist_ParamDevice;
                }

                // For group ID 3 the values of this parameter may differ; every other group
                // requires them to be equal.
                if (oLinkSource.uc1GroupSubDeviceID != 3 && oPSource.ulValue != oPDestination.ulValue)
                {
                    return ReturnCode.NotSame_ParamDevice;
                }
                // A type file only needs this first match, so the assembly comparison below is
                // skipped.
                if (bTypeFile)
                {
                    return ReturnCode.OK;
                }

                Link oLinkSD = new Link(oSDSource.oLink, "x_x_1_0");
                Link oLinkDD = new Link(oSDDestination.oLink, "x_x_1_0");
                ParamAssembly oPASource = oSDSource.GetParamAssembly(oLinkSD);
                // If the source has no such assembly, the result is OK only when the destination
                // has none either; otherwise NotExist_Hardware.
                if (oPASource == null)
                {
                    if (oSDDestination.GetParamAssembly(oLinkSD) == null)
                    {
                        return ReturnCode.OK;
                    }
                    return ReturnCode.NotExist_Hardware;
                }

                foreach (Param oPSourceTemp in oPASource.listParam)
                {
                    // Only read-only parameters that are not UTC times are compared, and a
                    // parameter missing from the destination is ignored. oLinkDD is reused, and
                    // its parameter ID is overwritten for each source parameter.
                    if (!oPSourceTemp.oProperty.bCanWrite && oPSourceTemp.oProperty.oUnit != PropertyUnit.TIME_UTC)
                    {
                        oLinkDD.uc5ParamID = oPSourceTemp.ucParamID;
                        oPDestination = oSDDestination.GetParam(oLinkDD);
                        if (oPDestination != null && oPSourceTemp.ulValue != oPDestination.ulValue)
                        {
                            //bei einem Keyboard mit mehr Tasten weicht der SW-Stand ab,
                            //deshalb nur auf den lower-Status prüfen 
                            if (oPSourceTemp.oLink.Equals(new Link("3_0_1_0_3")))
                            {
                                // Only the low 13 bits are compared. For example, 0x2005 and
                                // 0x4005 both give 0x0005 and pass, while 0x0005 and 0x0006 differ
                                // and fail.
                                if ((oPSourceTemp.ulValue & 0x1FFF) != (oPDestination.ulValue & 0x1FFF))
                                {
                                    return ReturnCode.NotSame_Hardware;
                                }
                            }
                            else if (oPSourceTemp.oLink.Equals(new Link("3_0_1_0_13")))
                            {
                                //nimmer auf Keyboard-Dongle prüfen
                            }
                            else
                            {
                                // Any other differing read-only parameter counts as different
                                // hardware.
                                return ReturnCode.NotSame_Hardware;
                            }
                        }
                    }
                }
                // Reached when every compared parameter matched or was skipped.
                return ReturnCode.OK;
            }
        }
    }
}
