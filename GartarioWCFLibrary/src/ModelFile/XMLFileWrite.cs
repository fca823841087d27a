/*
 * Builds an XML export of a location's sub-devices and writes it either back into the location's
 * open file stream or to a file path. Each public overload first calls DeviceToXML, which loads
 * the default template into the inherited m_oXElement and picks the sub-devices to export from the
 * Link's wildcard bytes. For each sub-device, AddSubDeviceToXML fills the shared m_oXElementSD
 * with parameter, data logger, actual value, change history and diagram sections. That element is
 * appended to m_oXElement only at the end. The overload then saves m_oXDocument and clears both
 * inherited fields. Most helpers log and store exceptions in m_oException and return a ReturnCode
 * instead of throwing, but the path-based overload lets exceptions from Save reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GartarioWCFLibrary.Model;
using System.Xml.Linq;
using System.IO;
using GartarioWCFLibrary.HelperClass;
using System.Xml;
using System.Reflection;

namespace GartarioWCFLibrary.ModelFile
{
    /// <summary>
    /// Uses m_oXDocument, m_oXElement, ReadXMLDefault, DateTimeToString and GetParamList from the
    /// XMLFile base. The helpers below share state through fields, so they are only meaningful when
    /// called in the order DeviceToXML sets up.
    /// </summary>
    class XMLFileWrite : XMLFile
    {
        /// <summary>
        /// The SubDevice element being built right now. AddSubDeviceToXML replaces it for each
        /// sub-device, and the Add*ToXML section helpers append their children to it, so it must be
        /// set before any of them runs.
        /// </summary>
        XElement m_oXElementSD;
        /// <summary>
        /// Holds the last exception caught by any method here. The shown code only ever assigns it
        /// and never clears it on success, so a value here may come from an earlier call.
        /// </summary>
        public Exception m_oException;

        #region Public Functions

        //======================================================
        //Public: XMLFileWrite
        //
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public XMLFileWrite()
        {
        } //Public: XMLFileWrite 


        //======================================================
        //Public: WriteSubDeviceToXML
        //
        /// <summary>
        /// Alle Datensätze aus dem Locationcontroller in den Filestream schreiben.
        /// </summary>
        /// <param name="strLocation">
        /// Location für den die Daten vom Device in die Datei geschrieben werden sollen.
        /// </param>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        internal ReturnCode WriteSubDeviceToXML(string strLocation)
        {
            Location oLocation;
            ReturnCode nRet;

            // An unknown location ends the call with Unknown_Location before any XML is built.
            oLocation = AllData.m_oLocationList.GetLocation(strLocation);
            if (oLocation == null)
            {
                return ReturnCode.Unknown_Location;
            }

            // Without an open stream on the location there is nowhere to write, so it returns
            // UNKNOWN and builds nothing.
            if (oLocation.m_oFileStream == null)
            {
                return ReturnCode.UNKNOWN;
            }

            // Alle Daten vorbereiten im Datenbankformat
            nRet = DeviceToXML(strLocation, new Link(), "",true);
            if (nRet != ReturnCode.OK)
            {
                return nRet;
            }


            // Alles Speichern
            oLocation.m_oFileStream.Seek(0, SeekOrigin.Begin);
            try
            {
                m_oXDocument.Save(oLocation.m_oFileStream);
                // Cuts the stream to the bytes just written. Example: if the old content was 5000
                // bytes and the new document is 3000 bytes, then without this the last 2000 old
                // bytes would stay behind the new root element and the file would no longer parse.
                oLocation.m_oFileStream.SetLength(oLocation.m_oFileStream.Position);
                oLocation.m_oFileStream.Flush();
            }
            catch (System.IO.IOException e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.WriteSubDeviceToXML: " + e.Message);
                return ReturnCode.IOException;
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.WriteSubDeviceToXML: " + e.Message);
                return ReturnCode.Exception;
            }

            // Clearing the inherited document fields after a successful save means the next export
            // starts from a freshly loaded template. On the error returns above they keep the
            // partly built document.
            m_oXElement = null;
            m_oXDocument = null;
            return ReturnCode.OK;
        }//Public: WriteSubDeviceToXML


        //======================================================
        //Public: WriteSubDeviceToXML
        //
        /// <summary>
        /// Die Datensätze der Location in eine Datei schreiben.
        /// </summary>
        /// <param name="strLocation">
        /// Location für den die Daten vom Device in die Datei geschrieben werden sollen.
        /// </param>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        internal ReturnCode WriteSubDeviceToXML(string strLocation, Link oLink, string strFilePath, string strLang, bool bAll)
        {
            ReturnCode nRet;

            // Alle Daten vorbereiten im Datenbankformat
            nRet = DeviceToXML(strLocation, oLink, strLang, bAll);
            if (nRet != ReturnCode.OK)
            {
                return nRet;
            }

            // Alles in die Datei speichern
            m_oXDocument.Save(strFilePath);
            
            m_oXElement = null;
            m_oXDocument = null;
            return ReturnCode.OK;
        }//Public: WriteSubDeviceToXML


        #endregion

        #region Privat Helperfunctions

        //======================================================
        //Privat: DeviceToXML
        //
        /// <summary>
        /// Alle Datensätze aus dem Locationcontroller in ein XDocument für Datei schreiben.
        /// </summary>
        /// <param name="strLocation">
        /// Location für den die Daten vom Device in die Datei geschrieben werden sollen.
        /// </param>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        private ReturnCode DeviceToXML(string strLocation, Link oLink, string strLang, bool bAll)
        {
            Device oDevice;
            ReturnCode nRet = ReturnCode.OK;

            // Loads the embedded default template for the given language. The only success signal
            // checked here is whether m_oXElement is non-null afterwards.
            ReadXMLDefault("GartarioWCFLibrary.Resources.Files.Default.xml", strLang);
            if (m_oXElement == null)
	        {
		        return ReturnCode.UNKNOWN;
	        }

            // If the template root has a Version attribute, it is overwritten with the executing
            // assembly's build date in the current culture's short date format. A template without
            // that attribute is left as it is.
            XAttribute oXVersion = m_oXElement.Attribute("Version");
            if (oXVersion != null)
            {
                DateTime oDateTime = BuildDateTime.GetBuildDateTime(Assembly.GetExecutingAssembly());
                oXVersion.Value = oDateTime.ToShortDateString();
            }

            if (oLink.uc1GroupSubDeviceID == 0xFF) // GroupSubDeviceID (Alle SubDevices der Location)
            {
                // The whole-location case needs the location's Device. A missing device gives
                // Unknown_Device before anything is added.
                oDevice = AllData.m_oLocationList.GetDevice(strLocation);
                if (oDevice == null)
                {
                    return ReturnCode.Unknown_Device;
                }

                // Walks every group and every instance in list order. The first non-OK result,
                // including Exception, stops the walk and is returned. Sub-devices appended before
                // that point stay in m_oXElement.
                foreach (GroupSubDevice oGroupSubDevice in oDevice.listGroupSubDevice)
                {
                    foreach (SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
                    {
                        nRet = AddSubDeviceToXML(strLocation, new Link(oSubDevice.oLink),bAll);
                        if (nRet != ReturnCode.OK)
                        {
                            return nRet;
                        }
                    }
                }
            }
            else if (oLink.uc2SubDeviceInstance == 0xFF)// Instance (Alle SubDevices des GroupSubDevice)
            {
                // The group is looked up with the caller's Link, so only its group byte needs to
                // be meaningful here. The instance byte is the 0xFF wildcard.
                GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                if (oGroupSubDevice == null)
                {
                    return ReturnCode.Unknown_GroupSubDevice;
                }

                foreach (SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
                {
                    nRet = AddSubDeviceToXML(strLocation, new Link(oSubDevice.oLink), bAll);
                    if (nRet != ReturnCode.OK)
                    {
                        return nRet;
                    }
                }
            }
            else
            {
                // The single sub-device case returns AddSubDeviceToXML's result unchanged, so a
                // section exception appears as ReturnCode.Exception even though the SubDevice
                // element was still appended.
                nRet = AddSubDeviceToXML(strLocation, new Link(oLink), bAll);
            }

            return nRet;

        }//Privat: DeviceToXML


        //======================================================
        //Privat: AddSubDeviceToXML
        //
        /// <summary>
        /// Erzeugt den XObject String für ein SubDevice.
        /// </summary>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        private ReturnCode AddSubDeviceToXML(string strLocation, Link oLink, bool bAll)
        {
            GroupSubDevice oGroupSubDevice;
            SubDevice oSubDevice;
            Param oParam;
            Link oLink2;
            ReturnCode nRet;
            bool bFlag = false;

            // The sub-device must exist. A miss returns Unknown_Device, the same code DeviceToXML
            // uses for a missing device.
            oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
            if (oSubDevice == null)
            {
                return ReturnCode.Unknown_Device;
            }

            // A Link built from only the group id is used to fetch the group, whose name becomes
            // the GSDN attribute.
            oLink2 = new Link(oLink.uc1GroupSubDeviceID);
            oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink2);
            if (oGroupSubDevice == null)
            {
                return ReturnCode.UNKNOWN;
            }
            oLink2 = new Link(oLink);
            // Zeroing the three parameter-level bytes addresses the sub-device's own parameter.
            // Its ulValue is written as the DeviceID attribute, and if it is missing the
            // sub-device is rejected with UNKNOWN.
            oLink2.uc3GroupParamAssemblyID = 0;
            oLink2.uc4ParamAssemblyInstance = 0;
            oLink2.uc5ParamID = 0;
            oParam = AllData.m_oLocationList.GetParam(strLocation, oLink2);
            if (oParam == null)
            {
                return ReturnCode.UNKNOWN;
            }
            
            // A new element per sub-device. The previous one was already appended to m_oXElement
            // at the end of the prior call, so replacing the field loses nothing.
            m_oXElementSD = XElement.Parse(@"<SubDevice>  </SubDevice>");
            // SetAttributeValue removes the attribute when given null. A null group or instance
            // name therefore leaves GSDN or SDIN out instead of writing an empty value.
            m_oXElementSD.SetAttributeValue("id", oLink.GetString()??"");
            m_oXElementSD.SetAttributeValue("DeviceID", oParam.ulValue.ToString()??"");
            m_oXElementSD.SetAttributeValue("GSDN", oGroupSubDevice.strGroupSubDeviceName);
            m_oXElementSD.SetAttributeValue("SDIN", oSubDevice.strInstanceName);

            // Sections are added in a fixed order: Params, Datalogger, Actualvalues,
            // ChangeHistory, Diagram. A section that returns Exception only sets bFlag, so later
            // sections are still written. Any other non-OK code aborts, and the SubDevice element
            // is then never appended.
            nRet = AddParamToXML(oSubDevice, oLink);
            if (nRet == ReturnCode.Exception)
            {
                bFlag = true;
            }
            else if (nRet != ReturnCode.OK)
            {
                return nRet;
            }
            
            nRet = AddDataloggerToXML(oSubDevice,bAll);
            if (nRet == ReturnCode.Exception)
            {
                bFlag = true;
            }
            else if (nRet != ReturnCode.OK)
            {
                return nRet;
            }

            nRet = AddActualvaluesToXML(oSubDevice,bAll);
            if (nRet == ReturnCode.Exception)
            {
                bFlag = true;
            }
            else if (nRet != ReturnCode.OK)
            {
                return nRet;
            }

            nRet = AddChangeHistoryToXML(oSubDevice,bAll);
            if (nRet == ReturnCode.Exception)
            {
                bFlag = true;
            }
            else if (nRet != ReturnCode.OK)
            {
                return nRet;
            }

            nRet = AddDiagramToXML(oSubDevice,bAll);
            if (nRet == ReturnCode.Exception)
            {
                bFlag = true;
            }
            else if (nRet != ReturnCode.OK)
            {
                return nRet;
            }

            try
            {
                // Appending only after all sections have run keeps aborted sub-devices out of the
                // document. Sub-devices with a caught section exception are still appended,
                // missing just that section.
                m_oXElement.Add(m_oXElementSD);
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.SubDeviceToXML: " + e.Message);
                return ReturnCode.Exception;
            }

            // Reports Exception after the element was added, so callers see the failure even
            // though the output contains the sub-device.
            if (bFlag)
            {
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }//Privat: AddSubDeviceToXML


        //======================================================
        //Privat: AddParamToXML
        //
        /// <summary>
        /// Erzeugt den XObject String für die Parameter eines SubDevice.
        /// </summary>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        private ReturnCode AddParamToXML(SubDevice oSubDevice, Link oLink)
        {
            String strXElement;
            XElement oXElement;

            try
            {
                // The Params element is built on its own and attached to m_oXElementSD only after
                // every assembly and parameter has parsed. An exception part way through drops the
                // whole Params section rather than leaving part of it.
                strXElement = @"<Params>  </Params>";
                oXElement = XElement.Parse(strXElement);

                XElement oXElement2;
                
                foreach (GroupParamAssembly oGroupParamAssembly in oSubDevice.listGroupParamAssembly)
                {
                    // The caller's Link is modified in place to build each id. After the loops it
                    // still holds the last group, instance and parameter values visited.
                    oLink.uc3GroupParamAssemblyID = oGroupParamAssembly.ucGroupParamAssemblyID;

                    foreach (ParamAssembly	oParamAssembly in oGroupParamAssembly.listParamAssembly)
                    {
                        oLink.uc4ParamAssemblyInstance = oParamAssembly.ucInstance;
                        // Puts 255 in the parameter byte only for the Assembly element's id. Each
                        // Param below overwrites it with its own id.
                        oLink.uc5ParamID = 255;
                        
                        strXElement = @"<Assembly ";
                        strXElement += "id=\"" + oLink.GetString() + "\" ";
                        // Names and symbols are escaped before they are pasted into the markup
                        // text, so a quote, '<' or '&' in them still parses.
                        strXElement += "Name=\"" + System.Security.SecurityElement.Escape(oParamAssembly.strInstanceName) + "\" ";
                        strXElement += @"> </Assembly>";

                        oXElement2 = XElement.Parse(strXElement);

                        foreach (Param	oParam in oParamAssembly.listParam)
                        {
                            oLink.uc5ParamID = oParam.ucParamID;

                            // Value, Default, Min and Max go through ValueToString so each is
                            // written in the parameter's own numeric type. Min and Max pass
                            // bMinMax = true for the combo-unit rule there.
                            strXElement = @"<Param id=""" + oLink.GetString() + "\" ";
                            strXElement += " Symbol=\"" + System.Security.SecurityElement.Escape(oParam.strSymbol) + "\" ";
                            strXElement += " Value=\"" + ValueToString(oParam.ulValue, oParam.oProperty) + "\" ";
                            strXElement += " Property=\"" + oParam.oProperty.ulProperty.ToString() + "\" ";
                            strXElement += " Default=\"" + ValueToString(oParam.ulDefault, oParam.oProperty) + "\" ";
                            strXElement += " Min=\"" + ValueToString(oParam.ulMin, oParam.oProperty, true) + "\" ";
                            strXElement += " Max=\"" + ValueToString(oParam.ulMax, oParam.oProperty, true) + "\"> ";
                            strXElement += @" </Param>";

                            oXElement2.Add(XElement.Parse(strXElement)); 
                        }

                        oXElement.Add(oXElement2);
                        oXElement2 = null;
                    }
                }
                m_oXElementSD.Add(oXElement);
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddParamToXML: " + e.Message);
                return ReturnCode.Exception;
            }
            oXElement = null;
            return ReturnCode.OK;
        }//Privat: AddParamToXML


        //======================================================
        //Privat: AddDataloggerToXML
        //
        /// <summary>
        /// Erzeugt den XObject String für die Datalogger.
        /// </summary>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        private ReturnCode AddDataloggerToXML(SubDevice oSubDevice,bool bAll)
        {
            // A sub-device without a data logger gets no Datalogger element and counts as success.
            if (oSubDevice.oDataLogger == null)
            {
                return ReturnCode.OK;
            }
            XElement oXElement;

            // A null parameter list is reported as UNKNOWN. In AddSubDeviceToXML that aborts the
            // whole sub-device rather than just skipping this section.
            List<Param> listParam = GetParamList(oSubDevice, oSubDevice.oDataLogger.listLink);
            if (listParam == null)
            {
                return ReturnCode.UNKNOWN;
            }

            try
            {
                // The Links attribute lists the logged parameters' ids joined by semicolons, in
                // the same order as the values inside each Entry's Data attribute.
                oXElement = XElement.Parse(@"<Datalogger " + "Links=\""
                + LinksToString(oSubDevice.oDataLogger.listLink) + "\" " + @"> </Datalogger>");

                if (bAll)
                {
                    oXElement = AddEntrys(oXElement, listParam, oSubDevice.oDataLogger.listParamSetEntry);
                }
                else
                {
                    // Without bAll only the newest 64 entries are exported. Example: 100 stored
                    // entries give indexes 36 through 99.
                    oXElement = AddEntrys(oXElement, listParam, oSubDevice.oDataLogger.listParamSetEntry, 64);
                }

                m_oXElementSD.Add(oXElement);
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddDataloggerToXML: " + e.Message);
                return ReturnCode.Exception;
            }

            oXElement = null;
            return ReturnCode.OK;
        }//Privat: AddDataloggerToXML


        //======================================================
        //Privat: AddActualvaluesToXML
        //
        /// <summary>
        /// Erzeugt den XObject String für die Istwerte.
        /// </summary>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        private ReturnCode AddActualvaluesToXML(SubDevice oSubDevice,bool bAll)
        {
            // Missing actual values means no Actualvalues element, and success is returned.
            if (oSubDevice.oActualValues == null)
            {
                return ReturnCode.OK;
            }
            XElement oXElement;

            List<Param> listParam = GetParamList(oSubDevice, oSubDevice.oActualValues.listLink);
            if (listParam == null)
            {
                return ReturnCode.UNKNOWN;
            }

            try
            {
                oXElement = XElement.Parse(@"<Actualvalues " + "Links=\""
                + LinksToString(oSubDevice.oActualValues.listLink) + "\" " + @"> </Actualvalues>");

                if (bAll)
                {
                    oXElement = AddEntrys(oXElement, listParam, oSubDevice.oActualValues.listParamSetEntry);
                }
                else
                {
                    // Without bAll only the single newest entry, the last in the list, is written.
                    oXElement = AddEntrys(oXElement, listParam, oSubDevice.oActualValues.listParamSetEntry, 1);
                }

                m_oXElementSD.Add(oXElement);
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddActualvaluesToXML: " + e.Message);
                return ReturnCode.Exception;
            }

            oXElement = null;
            return ReturnCode.OK;
        }//Privat: AddActualvaluesToXML


        //======================================================
        //Privat: LinksToString
        //
        /// <summary>
        /// Erstellt einen String aus einer List<Link>
        /// </summary>
        /// <param name="listLink">
        /// Liste mit Links der Paramter die an Angezeigt werden sollen.
        /// </param>
        /// <returns>
        /// String der Links, zum Anzeigen in der Xdatei.
        /// </returns>
        private string LinksToString(List<Link> listLink)
        {
            bool bFlag;
            String strBuilder = "";
            bFlag = true;
            // Puts a semicolon before every link except the first. Example: three links give
            // "a;b;c", one link gives "a", and an empty list gives "".
            foreach (Link oLink in listLink)
            {
                if (bFlag)
                {
                    bFlag = false;
                }
                else
                {
                    strBuilder += ";";
                }
                strBuilder += oLink.GetString();
            }

            return strBuilder;
        }//Privat: LinksToString


        //======================================================
        //Privat: GetLinkToSubdevice
        //
        /// <summary>
        /// Ermittelt erstes Subdevice einer Location 
        /// </summary>
        /// <returns>
        /// Link
        /// </returns>
        private Link GetLinkToSubdevice(Location oLocation)
        {
            Link oLink = new Link(); 
            try
            {
                // First() throws on an empty group or instance list, and a null device also
                // throws. The catch turns every such case into a null return.
                GroupSubDevice oGroupSubDevice = oLocation.oDevice.listGroupSubDevice.First();
                oLink.uc1GroupSubDeviceID = oGroupSubDevice.ucGroupSubDeviceID;
                oLink.uc2SubDeviceInstance = oGroupSubDevice.listSubDevice.First().ucInstance;
            }
            catch 
            {
                return null;
            }

            return oLink;

        }//Privat: GetLinkToSubdevice


        //======================================================
        //Privat: AddEntrys
        //
        /// <summary>
        /// Fügt die Einträge in den XElement hinzu der Von, "Actualvalues" und "Datalogger".
        /// </summary>
        /// <param name="oXElement">
        /// XElement, das die Entrys beinhaltet.
        /// </param>
        /// <param name="listParam">
        /// Liste mit den Paramter die an Angezeigt werden sollen.
        /// </param>
        /// <param name="listParamSetEntry">
        /// Liste mit den Entris die in den Filestream geschrieben werden soll.
        /// </param>
        /// <returns>
        /// XElement mit den hinzugefügten Daten.
        /// </returns>
        private XElement AddEntrys(XElement oXElement, List<Param> listParam, List<ParamSetEntry> listParamSetEntry, int nAnzahl = -1)
        {
            int nEntry;
            
            // The window starts at nMax - nAnzahl only when nAnzahl is at least 1 and smaller than
            // the count. Example: 10 entries with nAnzahl 64 start at 0 and write all 10, and the
            // default -1 also writes all.
            int nMax = listParamSetEntry.Count();
            if (nAnzahl >= 1)
            {
                if (nMax > nAnzahl)
                {
                     nEntry = nMax - nAnzahl;
                }
                else
                {
                    nEntry = 0;
                }
            }
            else
            {
                nEntry = 0;
            }

            while (nEntry < nMax)
            {
                ParamSetEntry oParamSetEntry = listParamSetEntry[nEntry];
                String strXElement = @"<Entry ";
                strXElement += "Time=\"" + DateTimeToString(oParamSetEntry.oDateTime) + "\" ";
                strXElement += @"Data=""";
                
                bool bFlag = true;
                // Joins each value with semicolons in array order. Value i is formatted with
                // listParam[i]'s type, so listParam needs at least as many items as aulValue.
                // Otherwise the index throws and the calling section returns Exception.
                for (int i = 0; i < oParamSetEntry.aulValue.Length; i++)
                {
                    if (bFlag)
                    {
                        bFlag = false;
                    }
                    else
                    {
                        strXElement += ";";
                    }
                    strXElement += ValueToString(oParamSetEntry.aulValue[i], listParam[i].oProperty);
                }
                strXElement += @""" >";
                strXElement += @" </Entry>";

                oXElement.Add(XElement.Parse(strXElement));
                nEntry++;
            }
            return oXElement;
        }//Privat: AddEntrys


        //======================================================
        //Privat: AddChangeHistoryToXML
        //
        /// <summary>
        /// Erzeugt den XObject String für die ChangeHistory.
        /// </summary>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        private ReturnCode AddChangeHistoryToXML(SubDevice oSubDevice, bool bAll)
        {
            // No change history object means no ChangeHistory element and success.
            if (oSubDevice.oChangeHistory == null)
            {
                return ReturnCode.OK;
            }
            XElement oXElement;

            // A history object with a null entry list is treated as an error (UNKNOWN), which
            // aborts the sub-device in the caller.
            List<ParamChangeEntry> listParamChangeEntry = oSubDevice.oChangeHistory.listParamChangeEntry;
            if (listParamChangeEntry == null)
            {
                return ReturnCode.UNKNOWN;
            }

            try
            {
                oXElement = XElement.Parse(@"<ChangeHistory" + @"> </ChangeHistory>");
                if (bAll)
                {
                    oXElement = AddChangeHistoryEntrys(oXElement, listParamChangeEntry);
                }
                else
                {
                    // Without bAll only the newest change entry is exported.
                    oXElement = AddChangeHistoryEntrys(oXElement, listParamChangeEntry, 1);
                }
                m_oXElementSD.Add(oXElement);
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddChangeHistoryToXML: " + e.Message);
                return ReturnCode.Exception;
            }

            oXElement = null;
            return ReturnCode.OK;
        }//Privat: AddChangeHistoryToXML


        //======================================================
        //Privat: AddDiagramToXML
        //
        /// <summary>
        /// Erzeugt den XObject String für ein Digramm Einstellungen.
        /// </summary>
        /// <param name="oSubDevice">
        /// Daten des zu erstellendem SubDevice
        /// </param>
        /// <returns>
        /// Fehlercode; Fehlerursache
        /// </returns>
        private ReturnCode AddDiagramToXML(SubDevice oSubDevice,bool bAll)
        {
            if (oSubDevice.oDiagram == null)
            {
                return ReturnCode.OK;
            }
            String strXElement;
            XElement oXElement;

            try
            {
                strXElement = @"<Diagram ";

                // The two flags are written as "1" or "0". Example: Streaming true and FullGraph
                // false give Streaming="1" FullGraph="0".
                strXElement += "Streaming=\"";
                if (oSubDevice.oDiagram.oStreaming)
                {
                    strXElement += "1\" FullGraph=\"";

                }
                else
                {
                    strXElement += "0\" FullGraph=\"";
                }

                if (oSubDevice.oDiagram.oFullGraph)
                {
                    strXElement += "1\"";
                }
                else
                {
                    strXElement += "0\"";
                }
                strXElement += @"> </Diagram>";
                oXElement = XElement.Parse(strXElement);

                // Chart, axis and series errors are caught and logged inside the helpers, so the
                // Diagram element is still added and this method returns OK even when some charts
                // are missing.
                oXElement = AddChartEntrys(oXElement, oSubDevice.oDiagram);
                m_oXElementSD.Add(oXElement);
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddActualvaluesToXML: " + e.Message);
                return ReturnCode.Exception;
            }

            oXElement = null;
            return ReturnCode.OK;
        }//Privat: AddDiagramToXML


        //======================================================
        //Privat: AddChartEntrys
        //
        /// <summary>
        /// Erzeugt eine Liste mit den Chart Entrys in XElement.
        /// </summary>
        /// <param name="oXElement">
        /// XElement, an den Die Chart Entrys angehängt werden sollen.
        /// </param>
        /// <param name="oDiagram">
        /// Characteristics of a digram to store.
        /// </param>
        /// <returns>
        /// Xml Object with the Chart Entrys.
        /// </returns>
        private XElement AddChartEntrys(XElement oXElement, SavedDiagram oDiagram)
        {
            // Exactly three charts are written, indexes 0 to 2. Each iteration has its own try, so
            // a failing chart, for example because oCharts holds fewer than three items, is logged
            // and skipped while the others are still added.
            int nEntry = 3;
            String strXElement;
            XElement oXElementChart;
            for (int i = 0; i < nEntry; i++)
            {
                try
                {
                    strXElement = @"<Chart ";
                    strXElement += "No=\"" + oDiagram.oCharts[i].oNo.ToString() + "\" ";
                    if (oDiagram.oCharts[i].oVisible)
                    {
                        strXElement += @"Visible=""1"" ";
                    }
                    else
                    {
                        strXElement += @"Visible=""0"" ";
                    }
                    strXElement += @"> </Chart>";

                    oXElementChart = XElement.Parse(strXElement);

                    oXElementChart = AddAxisEntrys(oXElementChart, oDiagram.oCharts[i]);

                    oXElement.Add(oXElementChart);
                }
                catch (Exception e)
                {
                    m_oException = e;
                    GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddActualvaluesToXML: " + e.Message);
                }

            }

            return oXElement;
        }//Privat: AddChartEntrys


        //======================================================
        //Privat: AddAxisEntrys
        //
        /// <summary>
        /// Erzeugt eine Liste mit den Axsis und Serie Entrys in XElement.
        /// </summary>
        /// <param name="oXElement">
        /// XElement, an den Die Chart Entrys angehängt werden sollen.
        /// </param>
        /// <param name="oChart">
        /// Characteristics of a chart.
        /// </param>
        /// <returns>
        /// Xml Object with the Chart Entrys.
        /// </returns>
        private XElement AddAxisEntrys(XElement oXElement, SavedChart oChart)
        {
            // Two Y axes are written, then the X axis. One try covers all three, so an exception
            // on the first Y axis also skips the second and the X axis. Elements already added
            // stay.
            int nEntry = 2;
            String strXElement;
            XElement oXElementAxis;

            try
            {
                for (int i = 0; i < nEntry; i++)
                {
                    strXElement = @"<YAxis ";
                    strXElement += "No=\""               + oChart.oYAxis[i].oNo.ToString()          + "\" ";
                    strXElement += "CountSerie=\""       + oChart.oYAxis[i].oCountSerie.ToString()  + "\" ";
                    // With the null-conditional operator, a null limit makes the concatenation add
                    // an empty string, so the attribute is written as ActMin="" rather than being
                    // left out.
                    strXElement += "ActMin=\""           + oChart.oYAxis[i].oActMin?.ToString()     + "\" ";
                    strXElement += "ActMax=\""           + oChart.oYAxis[i].oActMax?.ToString()     + "\" ";
                    strXElement += "Min=\""              + oChart.oYAxis[i].oMin?.ToString()        + "\" ";
                    strXElement += "Max=\""              + oChart.oYAxis[i].oMax?.ToString()        + "\" ";
                    strXElement += "> </YAxis>";

                    oXElementAxis = XElement.Parse(strXElement);

                    // The return value is ignored because AddSerieEntrys adds the Serie children
                    // directly to the axis element it is given.
                    AddSerieEntrys(oXElementAxis, oChart.oYAxis[i]);

                    oXElement.Add(oXElementAxis);
                }

                strXElement = @"<XAxis ";
                strXElement += "No=\""               + oChart.oXAxis.oNo.ToString()         + "\" ";
                strXElement += "CountSerie=\""       + oChart.oXAxis.oCountSerie.ToString() + "\" ";
                strXElement += "ActMin=\""           + oChart.oXAxis.oActMin?.ToString()    + "\" ";
                strXElement += "ActMax=\""           + oChart.oXAxis.oActMax?.ToString()    + "\" ";
                strXElement += "Min=\""              + oChart.oXAxis.oMin?.ToString()       + "\" ";
                strXElement += "Max=\""              + oChart.oXAxis.oMax?.ToString()       + "\" ";
                strXElement += "> </XAxis>";
                oXElementAxis = XElement.Parse(strXElement);

                oXElement.Add(oXElementAxis);

            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddDiagramToXML: " + e.Message);
            }
            
            return oXElement;
        }//Privat: AddAxisEntrys


        //======================================================
        //Privat: AddSerieEntrys
        //
        /// <summary>
        /// Erzeugt eine Liste mit den Serie Entrys in XElement.
        /// </summary>
        /// <param name="oXElement">
        /// XElement, an den Die Chart Entrys angehängt werden sollen.
        /// </param>
        /// <param name="oAxis">
        /// Characteristics of a Axis in a saved diagram.
        /// </param>
        /// <returns>
        /// Xml Object with the Serie Entrys.
        /// </returns>
        private XElement AddSerieEntrys(XElement oXElement, SavedAxis oAxis)
        {
            try
            {
                String strXElement;
                // The loop runs to oCountSerie, not to the length of oSeries. If the count is
                // larger, the index throws, and the catch keeps the series already added and
                // stops.
                for (int i = 0; i < oAxis.oCountSerie; i++)
                {
                    strXElement = @"<Serie ";
                    strXElement += "PositionLegend=\"" + oAxis.oSeries[i].oPositionLegend.ToString() + "\" ";
                    strXElement += "Link=\"" + oAxis.oSeries[i].oLink.GetString() + "\" ";
                    strXElement += @"> </Serie>";
                    oXElement.Add(XElement.Parse(strXElement));
                }
            }
            catch (Exception e)
            {
                m_oException = e;
                GartarioWCFLibrary.HelperClass.Helper.ConsoleWriteLine("Exception XMLFileWrite.AddDiagramToXML: " + e.Message);
            }

            return oXElement;
        }//Privat: AddSerieEntrys


        //======================================================
        //Privat: AddChangeHistoryEntrys
        //
        /// <summary>
        /// Erzeugt eine Liste mit den Chang History Entrys in XElement.
        /// </summary>
        /// <param name="oXElement">
        /// XElement, an den Die Chart Entrys angehängt werden sollen.
        /// </param>
        /// <param name="listParamChangeEntry">
        /// List with the Param Entris.
        /// </param>
        /// <returns>
        /// Xml Object with the Change History Entrys.
        /// </returns>
        private XElement AddChangeHistoryEntrys(XElement oXElement, List<ParamChangeEntry> listParamChangeEntry, int nAnzahl = -1)
        {
            int nEntry;

            int nMax = listParamChangeEntry.Count();
            if (nAnzahl >= 1)
            {
                if (nMax > nAnzahl)
                {
                        nEntry = nMax - nAnzahl;
                }
                else
                {
                    nEntry = 0;
                }
            }
            else
            {
                nEntry = 0;
            }

            while (nEntry < nMax)
            {
                // Each Entry always carries the old parameter's full set of values. Only the
                // fields that changed are added as New* attributes.
                ParamChangeEntry oParamChangeEntry = listParamChangeEntry[nEntry];
                String strXElement = @"<Entry ";
                strXElement += "Time=\"" + DateTimeToString(oParamChangeEntry.oDateTime) + "\" ";

                strXElement += " id=\"" + oParamChangeEntry.oParamOld.oLink.GetString() + "\" ";
                strXElement += " Symbol=\"" + System.Security.SecurityElement.Escape(oParamChangeEntry.oParamOld.strSymbol) + "\" ";
                strXElement += " Value=\"" + ValueToString(oParamChangeEntry.oParamOld.ulValue, oParamChangeEntry.oParamOld.oProperty) + "\" ";
                strXElement += " Property=\"" + oParamChangeEntry.oParamOld.oProperty.ulProperty.ToString() + "\" ";
                strXElement += " Default=\"" + ValueToString(oParamChangeEntry.oParamOld.ulDefault, oParamChangeEntry.oParamOld.oProperty) + "\" ";
                strXElement += " Min=\"" + ValueToString(oParamChangeEntry.oParamOld.ulMin, oParamChangeEntry.oParamOld.oProperty, true) + "\" ";
                strXElement += " Max=\"" + ValueToString(oParamChangeEntry.oParamOld.ulMax, oParamChangeEntry.oParamOld.oProperty, true) + "\" ";

                // Each New* attribute appears only when the old and new values differ. Example:
                // old Value 5 and new Value 7, with everything else equal, adds just NewValue="7".
                // New values are formatted with the new parameter's Property.
                if (oParamChangeEntry.oParamOld.ulValue != oParamChangeEntry.oParamNew.ulValue)
                {
                    strXElement += " NewValue=\"" + ValueToString(oParamChangeEntry.oParamNew.ulValue, oParamChangeEntry.oParamNew.oProperty) + "\" ";
                }
                if (oParamChangeEntry.oParamOld.oProperty.ulProperty != oParamChangeEntry.oParamNew.oProperty.ulProperty)
                {
                   strXElement += " NewProperty=\"" + oParamChangeEntry.oParamNew.oProperty.ulProperty.ToString() + "\" ";
                }
                if (oParamChangeEntry.oParamOld.ulDefault != oParamChangeEntry.oParamNew.ulDefault)
                {
                   strXElement += " NewDefault=\"" + ValueToString(oParamChangeEntry.oParamNew.ulDefault, oParamChangeEntry.oParamNew.oProperty) + "\" ";
                }
                if (oParamChangeEntry.oParamOld.ulMin != oParamChangeEntry.oParamNew.ulMin)
                {
                   strXElement += " NewMin=\"" + ValueToString(oParamChangeEntry.oParamNew.ulMin, oParamChangeEntry.oParamNew.oProperty, true) + "\" ";
                }
                if (oParamChangeEntry.oParamOld.ulMax != oParamChangeEntry.oParamNew.ulMax)
                {
                   strXElement += " NewMax=\"" + ValueToString(oParamChangeEntry.oParamNew.ulMax, oParamChangeEntry.oParamNew.oProperty, true) + "\" ";
                }

                strXElement += @"> </Entry>";

                oXElement.Add(XElement.Parse(strXElement));
                nEntry++;
            }
            return oXElement;
        }//Privat: AddChangeHistoryEntrys


        //======================================================
        //Privat: ValueToString
        //
        /// <summary>
        /// Erteilt aus dem UlValue, abhängig vom Typ, einen String.
        /// </summary>
        /// <param name="ulValue">
        /// Daten des Paramter der Arichiviert werden soll.
        /// </param>
        /// <param name="oProperty">
        /// Daten des Property des Paramter der 
        /// Arichiviert werden soll mit dem Typ des Paramater.
        /// </param>
        /// <returns>
        /// Wert als String.
        /// </returns>
        private String ValueToString(ulong ulValue, Property oProperty, bool bMinMax = false)
        {
            // For Min and Max of a combo-unit parameter, the raw value is always written as an
            // unsigned 32-bit number, whatever the parameter's declared type.
            if ((bMinMax) && (oProperty.oUnit == PropertyUnit.COMBO))
            {
                return ((UInt32)ulValue).ToString()??"";
            }

            switch (oProperty.oTyp)
            {
                case PropertyTyp.U8:
                    // Each integer case keeps only the low bits of ulValue through an unchecked
                    // cast, and the signed types reinterpret them. Example: 0xFFFF is written as
                    // 65535 for U16 but as -1 for S16.
                    return ((byte)ulValue).ToString()??"";
                case PropertyTyp.S8:
                    return ((sbyte)ulValue).ToString()??"";
                case PropertyTyp.U16:
                    return ((UInt16)ulValue).ToString()??"";
                case PropertyTyp.S16:
                    return ((Int16)ulValue).ToString()??"";
                case PropertyTyp.U32:
                    return ((UInt32)ulValue).ToString()??"";
                case PropertyTyp.S32:
                    return ((Int32)ulValue).ToString()??"";

                case PropertyTyp.F32:
                    // The float types are first converted by DataType from the raw ulong.
                    // XmlConvert then formats them culture-invariantly, so the decimal separator
                    // is always a point.
                    return XmlConvert.ToString(DataType.GetF32(ulValue))??"";
                case PropertyTyp.F64:
                    return XmlConvert.ToString(DataType.GetF64(ulValue))??"";
            }
            // Types outside the switch fall back to the full 64-bit unsigned decimal value.
            return ulValue.ToString()??"";

        }//Privat: ValueToString


        //======================================================
        //Privat: GetChar
        //
        /// <summary>
        /// Erteilt aus dem UlValue, abhängig der Pos, einen String.
        /// </summary>
        /// <param name="ulValue">
        /// UlValue.
        /// </param>
        /// <param name="nPos">
        /// Pos des Chars im UlValue.
        /// </param>
        /// <returns>
        /// Char des String.
        /// </returns>
        private string GetChar(ulong ulValue, int nPos)
        {
            ulong ulNew;

            ulNew = ulValue;
            // Shifts right by 8 bits nPos times to bring byte nPos into the low byte. Example:
            // 0x1234 with nPos 1 shifts to 0x12, and masking keeps 0x12.
            for (int i = 0; i < nPos; i++)
            {
                ulNew = ulNew >> 8;
            }
            ulNew = ulNew & 0xFF;

            // A zero byte becomes an empty string, 0xFF becomes an underscore, and any other byte
            // becomes the char with that code.
            if (ulNew == 0)
            {
                return "";
            }
            if (ulNew == 0xFF)
            {
                return "_";
            }

            return ((char)ulNew).ToString()??"";
        }//Privat: GetChar



        #endregion

    }//Class: XMLFileWrite

}//NameSpace: GartarioWCFLibrary.ModelFile
