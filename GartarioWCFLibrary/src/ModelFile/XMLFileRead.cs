/*
 * Loads a saved device description from an XML file and replays it to a WCF subscriber as a
 * sequence of Information messages and entry calls. ReadDeviceFromXML opens or reuses a file
 * stream, parses it through the base class, then hands each SubDevice element to
 * ReadSubDeviceFromXML by storing it in m_oXElementSD. That method sends the sub-device headers
 * and then runs, in fixed order, the readers for parameters, datalogger, actual values, change
 * history and diagram, stopping at the first non-OK result. StringToValue turns every text value
 * into a ulong according to the parameter's Property, and most readers depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.GartarioServiceReference;

namespace GartarioWCFLibrary.ModelFile
{
	/// <summary>
	/// Reader half of the XML file model; it relies on m_oXElement, m_oXDocument, m_oSubscriberWCF
	/// and m_oCultureInfoFile from XMLFile, and it is not safe to run two loads at once on one
	/// instance because they share m_oXElementSD.
	/// </summary>
	class XMLFileRead : XMLFile
	{
		/// <summary>
		/// The SubDevice element currently being read; ReadDeviceFromXML sets it before each
		/// ReadSubDeviceFromXML call, and every Add* reader reads from it, so it must be set before
		/// any of them run.
		/// </summary>
		private XElement m_oXElementSD;
		public XMLFileRead()
			: base()
		{
		}

		#region Read from File

		/// <summary>
		/// Returns OK when every sub-device is replayed. With strTempLocation null the file at
		/// strLocation is opened and its stream is stored on the location afterwards. Otherwise the
		/// already open stream of location strLocation is rewound and reused, and strTempLocation
		/// becomes the path reported to the subscriber and used for lookups.
		/// </summary>
		internal ReturnCode ReadDeviceFromXML(string strLocation, string strTempLocation = null)
		{
			GartarioWCFLibrary.GartarioServiceReference.Information oInformation;
			System.IO.FileStream oFileStream;
			GartarioWCFLibrary.Model.Location oLocation;
			string strFilePath = strLocation;
            try
            {
                if (strTempLocation == null)
                {
                    // Opens read/write with the default sharing, so a file held open elsewhere or
                    // marked read-only fails here and is handled by the HRESULT checks below.
                    oFileStream = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open);
                }
                else
                {
                    strFilePath = strTempLocation;
                    // The existing location is looked up by the real path, while the temp path
                    // only names the messages; an unknown location ends the call before anything
                    // is parsed.
                    oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    if (oLocation == null)
                    {
                        return ReturnCode.Unknown_Location;
                    }
                    oFileStream = oLocation.m_oFileStream;
                    // The stored stream was left at its end by the previous load, so it must be
                    // rewound or ReadXML would see no content.
                    oFileStream.Seek(0, System.IO.SeekOrigin.Begin);
                }
            }
            catch (Exception oP_Ex)
			{
                // Cleared so the fall-through check can tell whether the read-only retry produced
                // a usable stream.
                oFileStream = null;
                //STG_X is locked.
                if (Marshal.GetHRForException(oP_Ex) == -2147024864)
                {
                    Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + oP_Ex.Message);
                    return ReturnCode.Exception;
                }
                //Access to STG_X denied.
                else if (Marshal.GetHRForException(oP_Ex) == -2147024891)
                {
                    // The file is reopened read-only after access is denied, and the load goes on
                    // with that stream.
                    try
                    {
                        // Retried on the same path without write access; on success the catch
                        // falls through and the load continues with this read-only stream.
                        oFileStream = new System.IO.FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    }
                    catch (Exception oE_Ex)
                    {
                        Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + oE_Ex.Message);
                        return ReturnCode.Exception;
                    }
                }
                // Reached for the read-only retry and for any other failure; the message is logged
                // in both cases, but only a null stream ends the load.
                Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + oP_Ex.Message);
                if (oFileStream == null)
                {
                    return ReturnCode.Exception;
                }
			}
			// An empty second argument is passed to the base parser; afterwards m_oXElement and
			// m_oXDocument hold the parsed root.
			ReadXML(oFileStream, string.Empty);
			if (m_oXElement == null)
			{
				// Nothing has been sent to the subscriber yet at this point, so a parse failure
				// reports no PORT_CLOSE.
				return ReturnCode.UNKNOWN;
			}

			try
			{
                // The value is not used further, but a root without a Version attribute makes
                // Attribute return null and the .Value access throws, so such a file ends in the
                // catch below.
                string ver = m_oXElement.Attribute("Version").Value;
                foreach (XElement oXElementDB in m_oXDocument.Element("Device").Elements("SubDevice"))
				{
					// Must be set before the call below, which reads the current SubDevice only
					// through this field.
					m_oXElementSD = oXElementDB;
					// strFilePath is the temp path when one was given, so every message for the
					// sub-device carries that name.
					if (ReadSubDeviceFromXML(strFilePath) != ReturnCode.OK)
					{
						throw new Exception("ReadDeviceFromXML error!");
					}
				}

                // The location for the reported path must exist once all sub-devices are read;
                // otherwise the load is treated as failed and the stream is closed.
                if (AllData.m_oLocationList.GetLocation(strFilePath) == null)
                {
                    throw new System.Exception("Location not exist!");
                }
                if (strTempLocation == null)
                {
                    // Storing the stream keeps the file open for later reloads that pass a temp
                    // location and rewind this same stream.
                    AllData.m_oLocationList.GetLocation(strFilePath).m_oFileStream = oFileStream; 
                    
                    oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
                    oInformation.m_strPortName = strFilePath;
                    // DeviceRefresh is sent only for a fresh open, after all sub-device data has
                    // been delivered.
                    oInformation.m_unInfoTyp = (uint)GartarioWCFLibrary.ParsingCode.InformationTyp.DeviceRefresh;
                    oInformation.m_oObject = null;
                    m_oSubscriberWCF.NewInformation(oInformation);
                }
            }
            catch (Exception ex)
			{
                Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + ex.Message);
				// A failed load is signalled to the client with PORT_CLOSE for this path before
				// the stream is closed.
				oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
				// The client receives PORT_CLOSE even after some sub-device data was already sent,
				// so it can discard the partial device.
				oInformation.m_unInfoTyp = (uint)InfoLevel.PORT_CLOSE;
				oInformation.m_strPortName = strFilePath;
				oInformation.m_oObject = null;
				m_oSubscriberWCF.NewInformation(oInformation);
                // This also closes a stream reused from the location when a temp location was
                // given.
                oFileStream.Close();
				return ReturnCode.Exception;
			}
			// Parsed state is cleared only on success, so the next load starts without leftovers
			// from this document.
			m_oXElement = null;
			m_oXDocument = null;
			m_oXElementSD = null;
			return ReturnCode.OK;
		}

		/// <summary>
		/// Sends one sub-device to the subscriber and returns the first non-OK code of the Add*
		/// readers, or Exception when an attribute is missing or a link cannot be built.
		/// </summary>
		internal ReturnCode ReadSubDeviceFromXML(string strLocation)
		{
			try
			{
				// DeviceID, GSDN and SDIN are required: a missing one throws and is reported as an
				// Exception information.
				string Device_ID = m_oXElementSD.Attribute("DeviceID").Value;
                string sGSDN = m_oXElementSD.Attribute("GSDN").Value;
                string sSDIN = m_oXElementSD.Attribute("SDIN").Value;

                IEnumerable<XElement> Params = m_oXElementSD.Elements("Params");
                IEnumerable<XElement> AssemblySDs = Params.Elements("Assembly");
				// The first Assembly below Params supplies the base link; First throws when there
				// is none, so a SubDevice without an Assembly fails.
				String scAssemblyLink = AssemblySDs.First().Attribute("id").Value;
                Link oLinkBase = new Link(scAssemblyLink);
                // Keeps only the sub-device group ID and instance from the assembly link, so
                // oLinkBase identifies the sub-device and not a single assembly.
                oLinkBase = new Link(oLinkBase.uc1GroupSubDeviceID, oLinkBase.uc2SubDeviceInstance);
                // One Information object is reused for the four header messages; fields set for
                // one message, such as m_aucLink, stay set for the next.
                GartarioWCFLibrary.GartarioServiceReference.Information oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
				oInformation.m_unInfoTyp = (uint)Information.Typ.GSDN;
				oInformation.m_strPortName = strLocation;
				// The GSDN message carries only the type and port name, with no link or object.
				m_oSubscriberWCF.NewInformation(oInformation);

				GartarioWCFLibrary.GartarioServiceReference.InfoDevice oInfoDevice = new GartarioWCFLibrary.GartarioServiceReference.InfoDevice();
				oInformation.m_unInfoTyp = (uint)Information.Typ.Device;
				oInfoDevice.aucDeviceNumber = null;
				oInformation.m_oObject = oInfoDevice;
				m_oSubscriberWCF.NewInformation(oInformation);

                GartarioWCFLibrary.GartarioServiceReference.InfoGroupSubDevice oInfoGroupSubDevice = new GartarioWCFLibrary.GartarioServiceReference.InfoGroupSubDevice();
                oInformation.m_unInfoTyp = (uint)Information.Typ.GroupSubDevice;
                oInfoGroupSubDevice.strGroupSubDeviceName = sGSDN;
				oInfoGroupSubDevice.ucGroupSubDeviceID = oLinkBase.uc1GroupSubDeviceID;
				// The link is set here and not reset, so the SubDevice message below carries the
				// same link.
				oInformation.m_aucLink = oLinkBase.GetArray();
                oInformation.m_oObject = oInfoGroupSubDevice;
                m_oSubscriberWCF.NewInformation(oInformation);

                GartarioWCFLibrary.GartarioServiceReference.InfoSubDevice oInfoSubDevice = new GartarioWCFLibrary.GartarioServiceReference.InfoSubDevice();
                oInformation.m_unInfoTyp = (uint)Information.Typ.SubDevice;
                oInfoSubDevice.strInstanceName = sSDIN;
				oInfoSubDevice.ucInstance = oLinkBase.uc2SubDeviceInstance;
                oInformation.m_oObject = oInfoSubDevice;
                m_oSubscriberWCF.NewInformation(oInformation);

                // The readers run in this order and the first failure skips all later ones, so for
                // example a bad parameter means no datalogger or diagram is loaded.
                ReturnCode oReturnCode = ReturnCode.OK;
                oReturnCode = AddParamToSubDevice(strLocation, oLinkBase);
				if (oReturnCode != ReturnCode.OK)
				{
					return oReturnCode;
				}
                oReturnCode = AddDataloggerToSubDevice(strLocation, oLinkBase);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }
                oReturnCode = AddActualvaluesToSubDevice(strLocation, oLinkBase);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }
                oReturnCode = AddChangeHistoryToSubDevice(strLocation, oLinkBase);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }
                oReturnCode = AddDiagramToSubDevice(strLocation, oLinkBase);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }
			}
            catch (Exception oE)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.ReadSubDeviceFromXML: " + oE.Message);
                GartarioWCFLibrary.GartarioServiceReference.Information oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
                // The subscriber gets an Exception information for this path; the caller then also
                // sends PORT_CLOSE because a non-OK result throws there.
                oInformation.m_unInfoTyp = (uint)Information.Typ.Exception;
                oInformation.m_strPortName = strLocation;
                oInformation.m_oObject = null;
                m_oSubscriberWCF.NewInformation(oInformation);
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
		}

		/// <summary>
		/// Sends group, assembly and parameter messages for every child of Params. Each child's id
		/// must share the group ID and instance of oLinkBase, otherwise the reader fails.
		/// </summary>
		private ReturnCode AddParamToSubDevice(string strFilePath, Link oLinkBase)
		{
			GartarioWCFLibrary.GartarioServiceReference.Information oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
			oInformation.m_strPortName = strFilePath;

			// Holds the group key of the previous assembly; it starts as a default Link so the
			// first assembly normally opens a group.
			Link oLinkParamAssembly = new Link();
			Link oLink_Compare = new Link();
			IEnumerable<XElement> ParamAssemblyElements = null;

            IEnumerable<XElement> ParamIDs = null;
			Link oLinkParam;
			try
			{
				// Takes every child of Params, not only Assembly elements, so any child element
				// must carry a valid id and Name.
				ParamAssemblyElements = m_oXElementSD.Elements("Params").Elements();
				if (ParamAssemblyElements != null)
				{
					foreach (XElement ParamAssemblyElement in ParamAssemblyElements)
					{
                        oLink_Compare = new Link(ParamAssemblyElement.Attribute("id").Value);
						if ((oLink_Compare.uc1GroupSubDeviceID != oLinkBase.uc1GroupSubDeviceID) || (oLink_Compare.uc2SubDeviceInstance != oLinkBase.uc2SubDeviceInstance))
						{
							throw new Exception("Assembly-Link not same!");
						}
						Link oLink_Value = new Link(oLink_Compare);
						// Setting the assembly instance to 255 turns the link into a group key,
						// and assemblies that differ only in instance share it.
						oLink_Value.uc4ParamAssemblyInstance = 255;
						// A group message is sent only when the key changes from the previous
						// element. For example, ids in group 3 with instances 0 and 1 give one
						// GroupParamAssembly and two ParamAssembly messages, while an unrelated
						// group between them would send group 3 again.
						if (!oLinkParamAssembly.Equals(oLink_Value))
						{
							oLinkParamAssembly = oLink_Value;
							GartarioWCFLibrary.GartarioServiceReference.InfoGroupParamAssembly oInfoGroupParamAssembly = new GartarioWCFLibrary.GartarioServiceReference.InfoGroupParamAssembly();
							oInformation.m_unInfoTyp = (uint)Information.Typ.GroupParamAssembly;
							oInformation.m_aucLink = oLinkParamAssembly.GetArray();
							// The file stores no group name, so the group goes out with an empty
							// name.
							oInfoGroupParamAssembly.strGroupParamAssemblyName = string.Empty;
							oInfoGroupParamAssembly.ucGroupParamAssemblyID = oLink_Compare.uc3GroupParamAssemblyID;
							oInformation.m_oObject = oInfoGroupParamAssembly;
							m_oSubscriberWCF.NewInformation(oInformation);
						}

						GartarioWCFLibrary.GartarioServiceReference.InfoParamAssembly oInfoParamAssembly = new GartarioWCFLibrary.GartarioServiceReference.InfoParamAssembly();
						oInformation.m_unInfoTyp = (uint)Information.Typ.ParamAssembly;
						oInformation.m_aucLink = oLink_Compare.GetArray();
                        oInfoParamAssembly.strInstanceName = ParamAssemblyElement.Attribute("Name").Value;
						oInfoParamAssembly.ucInstance = oLink_Compare.uc4ParamAssemblyInstance;
						oInformation.m_oObject = oInfoParamAssembly;
						m_oSubscriberWCF.NewInformation(oInformation);
                        ParamIDs = ParamAssemblyElement.Elements("Param");
                        if (ParamAssemblyElements != null)
                        {
                            foreach (XElement ParamElement in ParamIDs)
                            {
                                try
                                {
                                    oLinkParam = new Link(ParamElement.Attribute("id").Value);
                                    oLink_Value = new Link(oLinkParam);
                                    // With the ParamID set to 255 the parameter link must equal
                                    // its assembly's link, so a Param placed under the wrong
                                    // assembly is rejected.
                                    oLink_Value.uc5ParamID = 255;
                                    if (!oLink_Value.Equals(oLink_Compare))
                                    {
                                        throw new Exception("Param-Link not same!");
                                    }
                                    GartarioWCFLibrary.GartarioServiceReference.InfoParam oInfoParam = new GartarioWCFLibrary.GartarioServiceReference.InfoParam();
                                    oInformation.m_unInfoTyp = (uint)Information.Typ.Param;
                                    oInformation.m_aucLink = oLinkParam.GetArray();
                                    oInfoParam.ucParamID = oLinkParam.uc5ParamID;
                                    oInfoParam.strSymbol = ParamElement.Attribute("Symbol").Value;
                                    // Property is parsed first because it decides how Value,
                                    // Default, Min and Max are converted.
                                    oInfoParam.ulProperty = System.Convert.ToUInt64(ParamElement.Attribute("Property").Value);
                                    Property oProperty = new Property(oInfoParam.ulProperty);
                                    oInfoParam.ulValue = StringToValue(ParamElement.Attribute("Value").Value, oProperty);
                                    oInfoParam.ulDefault = StringToValue(ParamElement.Attribute("Default").Value, oProperty);
                                    // Min and Max pass true so a COMBO unit reads them as plain
                                    // unsigned numbers whatever the data type.
                                    oInfoParam.ulMin = StringToValue(ParamElement.Attribute("Min").Value, oProperty, true);
                                    oInfoParam.ulMax = StringToValue(ParamElement.Attribute("Max").Value, oProperty, true);
                                    // Parameters loaded from a file start as unchanged.
                                    oInfoParam.bChanged = false;
                                    oInformation.m_oObject = oInfoParam;
                                    m_oSubscriberWCF.NewInformation(oInformation);

                                }
                                catch (Exception oEx)
                                {
                                    Helper.ConsoleWriteLine("Exception XMLFileRead.AddParamToSubDevice: " + oEx.Message);
                                    // Returns at the first bad parameter, so the ones after it in
                                    // this and later assemblies are not sent.
                                    return ReturnCode.Exception;
                                }
                            }
                        }
                    }
				}
			}
			catch (Exception oE)
			{
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddParamToSubDevice: " + oE.Message);
                return ReturnCode.Exception;
            }
			return ReturnCode.OK;
		}

		/// <summary>
		/// Replays an optional Datalogger element: at most one is allowed and none returns OK. The
		/// Links attribute is sent first as a link list, then each Entry is sent as a timestamped
		/// value list decoded with the sub-device's parameter properties.
		/// </summary>
		private ReturnCode AddDataloggerToSubDevice(string strFilePath, Link oLinkBase)
		{
            XElement XDatalogger;
			List<Param> listParam;
            SubDevice oSubDevice;
            List<Link> listLinks;

            GartarioWCFLibrary.GartarioServiceReference.Information oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
            // Every message from this reader carries the sub-device link and path.
            oInformation.m_aucLink = oLinkBase.GetArray();
            oInformation.m_strPortName = strFilePath;

            IEnumerable<XElement> DataloggerParams = null;
            IEnumerable<XElement> DataloggerEntries = null;

			try
			{
                DataloggerParams = m_oXElementSD.Elements("Datalogger");
                if (DataloggerParams != null)
                {
                    // Count enumerates the elements again on each call; two or more Datalogger
                    // elements fail the sub-device.
                    if (DataloggerParams.Count() > 1)
                    {
                        throw new Exception("Datalogger exist twice!");
                    }
                    else if (DataloggerParams.Count() == 0)
                    {
                        return ReturnCode.OK;
                    }
                    XDatalogger = DataloggerParams.First();
                    // The link list is parsed by StringToLinkList from the base class; a missing
                    // Links attribute throws and ends in the catch.
                    listLinks = StringToLinkList(XDatalogger.Attribute("Links").Value);

                    oInformation.m_unInfoTyp = (uint)Information.Typ.DataloggerParamLinkList;
                    oInformation.m_oObject = LinksToParamLinkList(listLinks);
                    m_oSubscriberWCF.NewInformation(oInformation);

                    // Param Liste des SubDevice zum vergleich holen
                    oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oLinkBase);
                    if (oSubDevice == null)
                    {
                        return ReturnCode.Unknown_Device;
                    }
                    // listParam gives, for each position in the link list, the parameter whose
                    // Property decodes the value at the same position in an entry's Data.
                    listParam = GetParamList(oSubDevice, listLinks);
                    if (listParam == null)
                    {
                        return ReturnCode.UNKNOWN;
                    }

                    DataloggerEntries = XDatalogger.Elements("Entry");
                    if (DataloggerEntries != null)
                    {
                        // Set once before the loop; each entry replaces only m_oObject and is sent
                        // separately.
                        oInformation.m_unInfoTyp = (uint)Information.Typ.DataloggerParamValueList;
                        foreach (XElement Entry in DataloggerEntries)
                        {
                            string strDateTime = Entry.Attribute("Time").Value;
                            string strData = Entry.Attribute("Data").Value;
                            oInformation.m_oObject = EntryToParamValueList(strDateTime, listParam, strData);
                            m_oSubscriberWCF.NewInformation(oInformation);
                        }
                    }
                }
			}
			catch (Exception oE)
			{
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddDataloggerToSubDevice: " + oE.Message);
				return ReturnCode.Exception;
			}
			return ReturnCode.OK;
		}

        /// <summary>
        /// Mirrors the datalogger reader for the optional Actualvalues element, using the
        /// ActualParamLinkList and ActualParamValueList types: at most one element, none returns
        /// OK, and each Entry is decoded by position with the parameter properties of the links.
        /// </summary>
        private ReturnCode AddActualvaluesToSubDevice(string strFilePath, Link oLinkBase)
        {
            XElement XActualvalues;
            List<Param> listParam;
            SubDevice oSubDevice;
            List<Link> listLinks;

            GartarioWCFLibrary.GartarioServiceReference.Information oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
            oInformation.m_aucLink = oLinkBase.GetArray();
            oInformation.m_strPortName = strFilePath;

            IEnumerable<XElement> ActualvaluesParams = null;
            IEnumerable<XElement> ActualvaluesEntries = null;

            try
            {
                ActualvaluesParams = m_oXElementSD.Elements("Actualvalues");
                if (ActualvaluesParams != null)
                {
                    // Two or more Actualvalues elements are an error; zero is not.
                    if (ActualvaluesParams.Count() > 1)
                    {
                        throw new Exception("Actualvalues exist twice!");
                    }
                    else if (ActualvaluesParams.Count() == 0)
                    {
                        return ReturnCode.OK;
                    }
                    XActualvalues = ActualvaluesParams.First();
                    listLinks = StringToLinkList(XActualvalues.Attribute("Links").Value);

                    oInformation.m_unInfoTyp = (uint)Information.Typ.ActualParamLinkList;
                    oInformation.m_oObject = LinksToParamLinkList(listLinks);
                    m_oSubscriberWCF.NewInformation(oInformation);

                    // Param Liste des SubDevice zum vergleich holen
                    oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oLinkBase);
                    // The sub-device must already be known in the location list under this path,
                    // or the reader stops with Unknown_Device after the link list was sent.
                    if (oSubDevice == null)
                    {
                        return ReturnCode.Unknown_Device;
                    }
                    listParam = GetParamList(oSubDevice, listLinks);
                    if (listParam == null)
                    {
                        return ReturnCode.UNKNOWN;
                    }

                    ActualvaluesEntries = XActualvalues.Elements("Entry");
                    if (ActualvaluesEntries != null)
                    {
                        // All entries share this type; the Time attribute becomes the entry's
                        // timestamp and Data its semicolon-separated values.
                        oInformation.m_unInfoTyp = (uint)Information.Typ.ActualParamValueList;
                        foreach (XElement Entry in ActualvaluesEntries)
                        {
                            string strDateTime = Entry.Attribute("Time").Value;
                            string strData = Entry.Attribute("Data").Value;
                            oInformation.m_oObject = EntryToParamValueList(strDateTime, listParam, strData);
                            m_oSubscriberWCF.NewInformation(oInformation);
                        }
                    }
                }
            }
            catch (Exception oE)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddActualvaluesToSubDevice: " + oE.Message);
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }

		/// <summary>
		/// Rebuilds each ChangeHistory entry as an old and a new parameter and hands the pair with
		/// its timestamp to the subscriber. At most one ChangeHistory element is allowed, and a
		/// missing one returns OK.
		/// </summary>
		private ReturnCode AddChangeHistoryToSubDevice(string strFilePath, Link oLinkBase)
		{
			IEnumerable<XElement> ChangeHistoryElements = null;
			IEnumerable<XElement> ChangeHistoryEntries = null;
			Link oLinkChangeHistory;
            Property oProperty;
            IEnumerable<XAttribute> Data;

			try
			{
				ChangeHistoryElements = m_oXElementSD.Elements("ChangeHistory");
				if (ChangeHistoryElements != null)
				{
					if (ChangeHistoryElements.Count() > 1)
					{
						throw new Exception("ChangeHistory exist twice!");
					}
					else if (ChangeHistoryElements.Count() > 0)
					{
                        ChangeHistoryEntries = ChangeHistoryElements.First().Elements("Entry");
						if (ChangeHistoryEntries != null)
						{
							foreach (XElement ChangeHistoryEntry in ChangeHistoryEntries)
							{
								string strDateTime = ChangeHistoryEntry.Attribute("Time").Value;
								oLinkChangeHistory = new Link(ChangeHistoryEntry.Attribute("id").Value);
								Link oLink_Value = new Link(oLinkChangeHistory);
								// Masking the group, instance and parameter fields to 255 leaves
								// only the sub-device part, which must equal oLinkBase.
								oLink_Value.uc3GroupParamAssemblyID = 255;
								oLink_Value.uc4ParamAssemblyInstance = 255;
								oLink_Value.uc5ParamID = 255;
								if (!oLink_Value.Equals(oLinkBase))
								{
									throw new Exception("ChangeHistory-Link not same!");
								}

								// alten Wert einlesen
								GartarioWCFLibrary.GartarioServiceReference.InfoParam oInfoParamOld = new GartarioWCFLibrary.GartarioServiceReference.InfoParam();
								// The old state comes from the plain Symbol, Property, Value,
								// Default, Min and Max attributes, all required.
								oInfoParamOld.ucParamID = oLinkChangeHistory.uc5ParamID;
								oInfoParamOld.strSymbol = ChangeHistoryEntry.Attribute("Symbol").Value;
								oInfoParamOld.ulProperty = System.Convert.ToUInt64(ChangeHistoryEntry.Attribute("Property").Value);
								oProperty = new Property(oInfoParamOld.ulProperty);
                                oInfoParamOld.ulValue = StringToValue(ChangeHistoryEntry.Attribute("Value").Value, oProperty);
                                oInfoParamOld.ulDefault = StringToValue(ChangeHistoryEntry.Attribute("Default").Value, oProperty);
                                oInfoParamOld.ulMin = StringToValue(ChangeHistoryEntry.Attribute("Min").Value, oProperty, true);
                                oInfoParamOld.ulMax = StringToValue(ChangeHistoryEntry.Attribute("Max").Value, oProperty, true);
								oInfoParamOld.bChanged = false;
								GartarioWCFLibrary.Model.Param oParamOld = new GartarioWCFLibrary.Model.Param(oInfoParamOld, oLinkChangeHistory);

								// neuen Wert einlesen
								GartarioWCFLibrary.GartarioServiceReference.InfoParam oInfoParamNew = oInfoParamOld;
								try
								{
                                    // The New* attributes are optional; each one present overrides
                                    // the matching field, and a NewProperty changes the Property
                                    // used to convert the New values after it.
                                    Data = ChangeHistoryEntry.Attributes("NewProperty");
                                    if (Data.Count() == 1)
                                    {
                                        oInfoParamNew.ulProperty = System.Convert.ToUInt64(Data.First().Value);
                                        oProperty = new Property(oInfoParamNew.ulProperty);
                                    }
                                    Data = ChangeHistoryEntry.Attributes("NewValue");
                                    if (Data.Count() == 1)
                                    {
                                        oInfoParamNew.ulValue = StringToValue(Data.First().Value, oProperty);
                                    }
                                    Data = ChangeHistoryEntry.Attributes("NewDefault");
                                    if (Data.Count() == 1)
                                    {
                                        oInfoParamNew.ulDefault = StringToValue(Data.First().Value, oProperty);
									}
                                    Data = ChangeHistoryEntry.Attributes("NewMin");
                                    if (Data.Count() == 1)
                                    {
                                        oInfoParamNew.ulMin = StringToValue(Data.First().Value, oProperty, true);
									}
                                    Data = ChangeHistoryEntry.Attributes("NewMax");
                                    if (Data.Count() == 1)
                                    {
                                        oInfoParamNew.ulMax = StringToValue(Data.First().Value, oProperty, true);
									}
								}
								catch
								{
								};
								// A failed conversion in the New* attributes is ignored by the
								// empty catch, so the new parameter keeps whatever was applied
								// before the failure.
								GartarioWCFLibrary.Model.Param oParamNew = new GartarioWCFLibrary.Model.Param(oInfoParamNew, oLinkChangeHistory);

								// Wert als Eintrag hinzufügen
								DateTime oDateTime = StringToDateTime(strDateTime);
								m_oSubscriberWCF.AddChangeHistoryEntry(strFilePath, oDateTime, oParamOld, oParamNew);
							}
						}
					}
				}
			}
			catch (Exception oE)
			{
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddChangeHistoryToSubDevice: " + oE.Message);
				return ReturnCode.Exception;
			}
			return ReturnCode.OK;
		}

		/// <summary>
		/// Replays an optional Diagram element chart by chart: each YAxis with its series, then the
		/// XAxis, then the chart's visibility, and last the diagram's Streaming and FullGraph
		/// flags. Values not given in the file keep what the previous chart or axis set, because
		/// the locals are not reset between iterations.
		/// </summary>
		private ReturnCode AddDiagramToSubDevice(string strFilePath, Link oLinkBase)
		{
			Link oLink = null;
            int nPositionLegend = 0;
			IEnumerable<XElement> Diagrams = null;
			IEnumerable<XElement> DiagramCharts = null;
			IEnumerable<XElement> XYAxis = null;
			IEnumerable<XElement> Series = null;
			IEnumerable<XAttribute> Data = null;
			int iNoChart = 0;
			int iNoAxis = 0;
			int iNoSerie = 0;
			// Defaults to 1 and, like the other axis values, carries over to later axes that lack
			// the attribute.
			int iCountSerie = 1;			
			// Axis bounds are held as the raw attribute strings inside IComparable; they start as
			// the integer 0 until an attribute supplies text.
			IComparable oActMin = 0;
			IComparable oActMax = 0;
			IComparable oMin = 0;
			IComparable oMax = 0;
			bool bChartVisible = false;
			bool bStreaming = false;
			bool bFullGraph = false;
			// Collects the series of one axis; it is cleared after each AddYAxisEntry so the next
			// axis starts empty.
			List<SavedSerie> listSerie = new List<SavedSerie>();
			try
			{
				Diagrams = m_oXElementSD.Elements("Diagram");
				if (Diagrams != null)
				{
					if (Diagrams.Count() > 1)
					{
						throw new Exception("Diagram exist twice!");
					}
					else if (Diagrams.Count() > 0)
					{
						XElement Diagram = Diagrams.First();
						DiagramCharts = Diagram.Elements("Chart");
						if (DiagramCharts != null)
						{
							foreach (XElement DiagramChart in DiagramCharts)
							{
								Data = DiagramChart.Attributes("No");
								if (Data.Count() == 1)
								{
									// A chart without No reuses the number of the chart before it,
									// or 0 for the first chart.
									iNoChart = System.Convert.ToInt32(Data.First().Value);
								}
								XYAxis = DiagramChart.Elements("YAxis");
								if (XYAxis != null)
								{
									foreach (XElement _YAxis in XYAxis)
									{
										Data = _YAxis.Attributes("No");
										if (Data.Count() == 1)
										{
											iNoAxis = System.Convert.ToInt32(Data.First().Value);
										}
										Data = _YAxis.Attributes("CountSerie");
										if (Data.Count() == 1)
										{
											iCountSerie = System.Convert.ToInt32(Data.First().Value);
										}

										Series = _YAxis.Elements("Serie");
										// Reset for each axis, unlike the other counters.
										iNoSerie = 0;
										if (Series != null)
										{
											foreach (XElement Serie in Series)
											{
												Data = Serie.Attributes("PositionLegend");
                                                if (Data.Count() == 1)
                                                {
                                                    nPositionLegend = System.Convert.ToInt32(Data.First().Value);
                                                }
                                                Data = Serie.Attributes("Link");
                                                if (Data.Count() == 1)
                                                {
                                                    // Only the first link in the attribute is used;
                                                    // oLink then stays set and is also passed to the X
                                                    // axis, chart and diagram entries below.
                                                    oLink = StringToLinkList(Data.First().Value)[0];

                                                }
                                                // A series without PositionLegend or Link gets the
                                                // values left from the previous series.
                                                listSerie.Add(new SavedSerie(nPositionLegend, oLink));
												iNoSerie++;
											}
										}
										Data = _YAxis.Attributes("ActMin");
										if (Data.Count() == 1)
										{
											oActMin = Data.First().Value;
										}
										Data = _YAxis.Attributes("ActMax");
										if (Data.Count() == 1)
										{
											oActMax = Data.First().Value;
										}
										Data = _YAxis.Attributes("Min");
										if (Data.Count() == 1)
										{
											oMin = Data.First().Value;
										}
										Data = _YAxis.Attributes("Max");
										if (Data.Count() == 1)
										{
											oMax = Data.First().Value;
										}

										// alles von einer Tabelle eintragen
										m_oSubscriberWCF.AddYAxisEntry(strFilePath, iNoChart, iNoAxis, iCountSerie, oActMin, oActMax, oMin, oMax, listSerie, oLink);
										listSerie.Clear();
									}
								}
								XYAxis = DiagramChart.Elements("XAxis");
								// First throws when a chart has no XAxis, which ends the whole
								// diagram with Exception.
								XElement _XAxis = XYAxis.First();
                                // X axis bounds start from whatever the last Y axis left and are
                                // overwritten only where the attribute is present.
                                Data = _XAxis.Attributes("ActMin");
								if (Data.Count() == 1)
								{
									oActMin = Data.First().Value;
								}
								Data = _XAxis.Attributes("ActMax");
								if (Data.Count() == 1)
								{
									oActMax = Data.First().Value;
								}
								Data = _XAxis.Attributes("Min");
								if (Data.Count() == 1)
								{
									oMin = Data.First().Value;
								}
								Data = _XAxis.Attributes("Max");
								if (Data.Count() == 1)
								{
									oMax = Data.First().Value;
								}
								if (XYAxis != null)
								{
									m_oSubscriberWCF.AddXAxisEntry(strFilePath, iNoChart, oActMin, oActMax, oMin, oMax, oLink);
								}

								Data = DiagramChart.Attributes("Visible");
								if (Data.Count() == 1)
								{
									// Any integer other than 0 means visible; a non-numeric value
									// throws, and a missing attribute keeps the previous chart's
									// setting.
									if (System.Convert.ToInt32(Data.First().Value) == 0)
									{
										bChartVisible = false;
									}
									else
									{
										bChartVisible = true;
									}
								}
                                m_oSubscriberWCF.AddChartEntry(strFilePath, iNoChart, bChartVisible, oLink);
							}						
						}
                        // Streaming and FullGraph follow the same rule: 0 is false, any other
                        // integer is true, and a missing attribute leaves false.
                        Data = Diagram.Attributes("Streaming");
						if (Data.Count() == 1)
						{
							if (System.Convert.ToInt32(Data.First().Value) == 0)
							{
								bStreaming = false;
							}
							else
							{
								bStreaming = true;
							}
						}
                        Data = Diagram.Attributes("FullGraph");
						if (Data.Count() == 1)
						{
							if (System.Convert.ToInt32(Data.First().Value) == 0)
							{
								bFullGraph = false;
							}
							else
							{
								bFullGraph = true;
							}
						}
						m_oSubscriberWCF.AddDiagramEntry(strFilePath, bStreaming, bFullGraph, oLink);
					}
				}
			}
			catch (Exception oE)
			{
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddDiagramToSubDevice: " + oE.Message);
				return ReturnCode.Exception;
			}
			return ReturnCode.OK;
		}
		#endregion

		#region Help

		/// <summary>
		/// Turns links into the byte-array form the service expects, one array per link in list
		/// order; an empty list gives an empty array.
		/// </summary>
		private InfoParamLinkList LinksToParamLinkList(List<Link> listLink)
		{
			GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList oInfoParamLinkList = new GartarioWCFLibrary.GartarioServiceReference.InfoParamLinkList();
			byte[][] aucValue;

			aucValue = new byte[listLink.Count()][];
			int i = 0;
			foreach (Link oLink in listLink)
			{
				// Each link is copied before GetArray, so the caller's Link objects are not used
				// directly.
				aucValue[i++] = new Link(oLink).GetArray();
			}
			oInfoParamLinkList.aucValue = aucValue;
			return (oInfoParamLinkList);
		}

		/// <summary>
		/// Splits a semicolon-separated Data string and converts each value with the Property of
		/// the parameter at the same index. For example "12;x;7" with three U8 parameters gives 12,
		/// 0, 7, because a failed conversion leaves that slot at 0.
		/// </summary>
		private InfoParamValueList EntryToParamValueList(string strDateTime, List<Param> listParam, string strValues)
		{
			InfoParamValueList oInfoParamValueList = new InfoParamValueList();
			oInfoParamValueList.oDateTime = StringToDateTime(strDateTime);
			string[] strListValues = strValues.Split(new char[1] { ';' });
            // The array is sized by the number of values, not parameters; extra values beyond
            // listParam fail the index lookup and stay 0.
            ulong[] aulValue = new ulong[strListValues.Count()];
			int i = 0;
			foreach (string strValue in strListValues)
			{
				try
				{
					aulValue[i] = StringToValue(strValue, listParam[i].oProperty);
				}
				catch
				{
				}
				i++;
			}
			oInfoParamValueList.aulValue = aulValue;
			return (oInfoParamValueList);
		}

		/// <summary>
		/// Sends only a ParamValue message for every Param below Params, using the same link checks
		/// as AddParamToSubDevice but without group or assembly messages. Any bad element ends the
		/// whole method with Exception.
		/// </summary>
		private ReturnCode ParamValuesToSubDevice(string strFilePath, Link oLinkBase)
		{
            Link oLink;
			Link oLinkParam;
            Property oProperty;

			GartarioWCFLibrary.GartarioServiceReference.Information oInformation = new GartarioWCFLibrary.GartarioServiceReference.Information();
			oInformation.m_strPortName = strFilePath;

			Link oLinkTemp = new Link();
			oLink = new Link();
			IEnumerable<XElement> ParamAssemblyElements = null;
            IEnumerable<XElement> ParamIDs = null;
			try
			{
				ParamAssemblyElements = m_oXElementSD.Elements("Params").Elements();
				if (ParamAssemblyElements != null)
				{
					foreach (XElement ParamAssemblyElement in ParamAssemblyElements)
					{
                        oLink = new Link(ParamAssemblyElement.Attribute("id").Value);
						if ((oLink.uc1GroupSubDeviceID != oLinkBase.uc1GroupSubDeviceID) || (oLink.uc2SubDeviceInstance != oLinkBase.uc2SubDeviceInstance))
						{
							throw new Exception("Assembly-Link not same!");
						}
						Link oLink_Value = new Link(oLink);
						// This copy is overwritten by each parameter below and is not used for
						// comparison.
						oLink_Value.uc4ParamAssemblyInstance = 255;

                        ParamIDs = ParamAssemblyElement.Elements("Param");
						if (ParamAssemblyElements != null)
						{
							foreach (XElement ParamElement in ParamIDs)
							{
                                oLinkParam = new Link(ParamElement.Attribute("id").Value);
                                oLink_Value = new Link(oLinkParam);
								oLink_Value.uc5ParamID = 255;
								// The parameter link with its ParamID masked to 255 must equal the
								// full assembly link.
								if (!oLink_Value.Equals(oLink))
								{
									throw new Exception("Param-Link not same!");
								}
								GartarioWCFLibrary.GartarioServiceReference.InfoParamValue oInfoParamValue = new GartarioWCFLibrary.GartarioServiceReference.InfoParamValue();
								oInformation.m_unInfoTyp = (uint)Information.Typ.ParamValue;
								oInformation.m_aucLink = oLinkParam.GetArray();
                                // Only Property and Value are read, so Symbol, Default, Min and
                                // Max are not needed here.
                                oProperty = new Property(System.Convert.ToUInt64(ParamElement.Attribute("Property").Value));
                                oInfoParamValue.ulValue = StringToValue(ParamElement.Attribute("Value").Value, oProperty);
								oInfoParamValue.bChanged = false;
								oInformation.m_oObject = oInfoParamValue;
								m_oSubscriberWCF.NewInformation(oInformation);
							}
						}
					}
				}
			}
			catch (Exception oE)
			{
                Helper.ConsoleWriteLine("Exception XMLFileRead.ParamValuesToSubDevice: " + oE.Message);
				return ReturnCode.Exception;
			}
			return ReturnCode.OK;
		}

		/// <summary>
		/// Converts text to the ulong the service uses for every value type. Integer types are
		/// parsed at their own width, so "300" as U8 throws OverflowException to the caller. Signed
		/// types are sign-extended: S8 "-1" becomes 18446744073709551615.
		/// </summary>
		private ulong StringToValue(string strValue, Property oProperty, bool bMinMax = false)
		{
            ulong ulValue = 0;
            // For COMBO parameters Min and Max are plain counts, so they are read as 32-bit
            // unsigned numbers before the type switch.
            if (bMinMax && oProperty.oUnit == GartarioWCFLibrary.Model.PropertyUnit.COMBO)
            {
                return (System.Convert.ToUInt32(strValue));
            }

			switch (oProperty.oTyp)
			{
				case PropertyTyp.U8:
				    return (System.Convert.ToByte(strValue));
			    case PropertyTyp.S8:
				    return (ulong)(System.Convert.ToSByte(strValue));
			    case PropertyTyp.U16:
				    return (System.Convert.ToUInt16(strValue));
			    case PropertyTyp.S16:
				    return (ulong)(System.Convert.ToInt16(strValue));
			    case PropertyTyp.U32:
				    return (System.Convert.ToUInt32(strValue));
			    case PropertyTyp.S32:
				    return (ulong)(System.Convert.ToInt32(strValue));
			    case PropertyTyp.F32:
					// The lowercased copy is used only to detect the special words; the original
					// text is what gets parsed.
					string strValForTest = strValue.ToLower();
					if (strValForTest.Equals("n. def.") || strValForTest.Equals("nan"))
					{
						// F32 marks undefined with the all-ones 32-bit value, while F64 below uses
						// the all-ones 64-bit value.
						return 4294967295;
					}
					// The infinity checks run before parsing so both the symbol and words starting
					// with "inf" are accepted.
					if (strValForTest.Equals("-∞") || strValForTest.StartsWith("-inf"))
					{
						return DataType.GetU64(float.NegativeInfinity);
					}
					if (strValForTest.Equals("∞") || strValForTest.StartsWith("inf"))
					{
						return DataType.GetU64(float.PositiveInfinity);
					}
					try
					{
                        // XmlConvert parses culture-independent text with '.' as the decimal
                        // separator.
                        ulValue = DataType.GetU64(System.Xml.XmlConvert.ToSingle(strValue));
					}
					catch
					{
						// A value with exactly one comma is retried with '.' in its place, so
						// "1,5" becomes 1.5; "1.234,5" also has one comma but fails as "1.234.5"
						// and falls to the file's culture.
						if (strValue.Split(new char[1] { ',' }).Length == 2)
						{
							try
							{
                                ulValue = DataType.GetU64(System.Xml.XmlConvert.ToSingle(strValue.Replace(',', '.')));
							}
							catch
							{
                                ulValue = DataType.GetU64(System.Convert.ToSingle(strValue, m_oCultureInfoFile));
							}
						}
						else
						{
                            // Text with no comma or several commas is parsed with the file's
                            // culture; a failure here propagates to the caller.
                            ulValue = DataType.GetU64(System.Convert.ToSingle(strValue, m_oCultureInfoFile));
						}
					}
                    return ulValue;
			    case PropertyTyp.F64:
					string strValueForTest_2 = strValue.ToLower();
					if (strValueForTest_2.Equals("n. def.") || strValueForTest_2.Equals("nan"))
					{
						return System.UInt64.MaxValue;
					}
					if (strValueForTest_2.Equals("-∞") || strValueForTest_2.StartsWith("-inf"))
					{
						return DataType.GetU64(double.NegativeInfinity);
					}
					if (strValueForTest_2.Equals("∞") || strValueForTest_2.StartsWith("inf"))
					{
						return DataType.GetU64(double.PositiveInfinity);
					}
                    // F64 has no comma or culture fallback, so a value that XmlConvert rejects
                    // throws to the caller.
                    ulValue = DataType.GetU64(System.Xml.XmlConvert.ToDouble(strValue));
					return (ulValue);
			    default:
				    // Every other type, including unsigned 64-bit, is parsed as an unsigned 64-bit
				    // number.
				    return (System.Convert.ToUInt64(strValue));
			}
		}

		/// <summary>
		/// Returns 0 when strValue has fewer than nPos + 1 characters; otherwise the first
		/// character, with codes from 255 up replaced by '_', shifted left by nPos bits. For
		/// example "A" with nPos 0 gives 65, and with nPos 8 gives 16640.
		/// </summary>
		private UInt64 GetChar(string strValue, int nPos)
		{
			char[] Chars = strValue.ToCharArray();
			if (strValue.Length < nPos + 1)
			{
				return 0;
			}
			// The character read is Chars[0] whatever nPos is; nPos affects only the length check
			// and the shift.
			char c = Chars[0];
			if (c >= 255)
			{
				// "_" if unknown
				c = '_';
			}
			return ((UInt64)c) << nPos;
		}
		#endregion
	}
}
