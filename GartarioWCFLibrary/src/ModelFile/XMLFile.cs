/*
 * Loads an XML device description, from an embedded resource or any stream, into an XDocument
 * whose root must be Device. It takes a culture from the root's lang attribute for formatting and
 * parsing values. Protected helpers turn ';'-separated link strings into Link objects, look those
 * up as Param objects in a SubDevice, and convert timestamps to and from text. Until ReadXML runs,
 * de-DE is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.HelperClass;
using System.Globalization;

namespace GartarioWCFLibrary.ModelFile
{
    class XMLFile
    {
        /// <summary>
        /// Null when loading failed or the root was not Device.
        /// </summary>
        protected XDocument m_oXDocument;
        /// <summary>
        /// The Device root element; null after a failed load.
        /// </summary>
        protected XElement m_oXElement;

        protected SubscriberWCF m_oSubscriberWCF = new SubscriberWCF();

        /// <summary>
        /// Culture used by DateTimeToString and the fallback parse; it is de-DE until ReadXML reads
        /// the lang attribute, and again whenever that fails.
        /// </summary>
        protected CultureInfo m_oCultureInfoFile = CultureInfo.CreateSpecificCulture("de-DE");

        public XMLFile()
        {
        }

        /// <summary>
        /// strFilePath is a manifest resource name in this assembly, not a file path; the stream is
        /// closed after parsing.
        /// </summary>
        protected void ReadXMLDefault(string strFilePath, string strLang)
        {
            Stream oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strFilePath);

            ReadXML(oStream, strLang);

            oStream.Close();
        }

        protected void ReadXML(Stream oStream, string strLang)
        {
            try
            {
                m_oXDocument = XDocument.Load(oStream);
                m_oXElement = m_oXDocument.Element("Device");

                // Any root other than Device discards the document, and m_oXElement is then null.
                if (m_oXElement == null)
                {
                    m_oXDocument = null;
                }
            }
            catch (System.Xml.XmlException xe)
            {
                Helper.ConsoleWriteLine("Exception XMLFile.ReadXML: " + xe.Message);
                m_oXDocument = null;
                m_oXElement = null;
            }
            catch (Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFile.ReadXML: " + e.Message);
                m_oXDocument = null;
                m_oXElement = null;
            }

            try
            {
                // A non-empty strLang overwrites the lang attribute in memory; with no element or
                // no lang attribute the exception is swallowed.
                if (strLang != null && !strLang.Equals(""))
                {
                    m_oXElement.Attribute("lang").Value = strLang;
                }
            }
            catch
            {
            }

            try
            {
                // Any failure (no element, no lang attribute, unknown culture name) falls back to
                // de-DE.
                string strName = m_oXElement.Attribute("lang").Value;
                m_oCultureInfoFile = CultureInfo.CreateSpecificCulture(strName);
            }
            catch
            {
                m_oCultureInfoFile = CultureInfo.CreateSpecificCulture("de-DE");
            }

        }

        //*****************************Parse helper*************************
        protected List<Link> StringToLinkList(string strLinks)
        {
            // Splits on ';' and skips empty pieces: "a;;b;" yields "a", "", "b", "", and only "a"
            // and "b" become Links. A null string throws.
            List<Link> listLink = new List<Link>();

            //Arrays
            string[] aLinks = strLinks.Split(';');

            //loop for link string list
            foreach (string strLink in aLinks)
            {
                //There is at least the length one char
                if (strLink.Length > 0)
                {
                    //Struct Length always 1 Byte + Number of Parts* 1 Byte
                    listLink.Add(new Link(strLink));
                }
            } //foreach(string strLink)

            return listLink;
        }

        /// <summary>
        /// All-or-nothing: null as soon as one link has no Param in the SubDevice; an empty link
        /// list gives an empty list.
        /// </summary>
        protected List<Param> GetParamList(SubDevice oSubDevice, List<Link> listLink)
        {
            List<Param> listParam = new List<Param>();
            Param param;

            foreach (Link link in listLink)
            {
                //Find Param
                param = oSubDevice.GetParam(link);
                //not found, return null
                if (param == null) return null;
                //add to list
                listParam.Add(param);
            }

            return listParam;
        }

        /// <summary>
        /// The fast path reads fixed positions of yyyy/MM/dd HH:mm:ss fff: year at 0, month 5, day
        /// 8, hour 11, minute 14, second 17, milliseconds at 20; separators are not checked. If a
        /// part is -1 or the DateTime constructor rejects the values, it falls back to ParseExact
        /// with four fraction digits, which throws FormatException on a mismatch.
        /// </summary>
        public DateTime StringToDateTime(string strDateTime)
        {
            int[] aiValue = new int[7];
            bool bAllParsed = true;
            try
            {
                aiValue[0] = StringToDateTimePart(strDateTime, 0, 4);
                aiValue[1] = StringToDateTimePart(strDateTime, 5, 2);
                aiValue[2] = StringToDateTimePart(strDateTime, 8, 2);
                aiValue[3] = StringToDateTimePart(strDateTime, 11, 2);
                aiValue[4] = StringToDateTimePart(strDateTime, 14, 2);
                aiValue[5] = StringToDateTimePart(strDateTime, 17, 2);
                aiValue[6] = StringToDateTimePart(strDateTime, 20, 3);
                foreach (int i in aiValue)
                {
                    if (i < 0)
                    {
                        bAllParsed = false;
                    }
                }
                if (bAllParsed)
                {
                    return new DateTime(aiValue[0], aiValue[1], aiValue[2], aiValue[3], aiValue[4], aiValue[5], aiValue[6]);
                }
            }
            catch
            {
            }

            return DateTime.ParseExact(strDateTime, "yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfoFile);
        }

        /// <summary>
        /// Returns the number at nStart..nStart+nLength-1 or -1. When at least two characters
        /// follow the field, the next character must not be a digit, so a longer number is
        /// rejected. A 24-character string from DateTimeToString skips that check for the fraction:
        /// digits 1234 give 123 ms.
        /// </summary>
        private int StringToDateTimePart(string strDateTime, int nStart, int nLength)
        {
            try
            {
                string strPart;
                if (strDateTime.Length > (nStart + nLength + 1))
                {
                    strPart = strDateTime.Substring(nStart + nLength, 1);
                    if (strPart.All(char.IsDigit))
                    {
                        return -1;
                    }
                }
                else if (strDateTime.Length < (nStart + nLength))
                {
                    return -1;
                }
                strPart = strDateTime.Substring(nStart, nLength);
                if (strPart.All(char.IsDigit))
                {
                    return int.Parse(strPart);
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// In a custom format, '/' and ':' stand for the culture's date and time separators, so
        /// de-DE writes '.' between the date parts.
        /// </summary>
        public string DateTimeToString(DateTime oDateTime)
        {
            return oDateTime.ToString("yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfoFile);
        }

    } //class XMLFile
} //namespace GartarioWCFLibrary.ModelFile
