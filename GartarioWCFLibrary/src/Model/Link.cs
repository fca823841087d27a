/*
 * Addresses a parameter inside a device tree with five bytes: group id, instance, assembly group
 * id, instance and parameter id. A value of 255 marks a level as unset, so a link that stops early
 * names a parent node rather than a parameter. Link converts between this form and byte arrays,
 * underscore strings such as "1_0_2_0_15" and resource keys such as "L1x2x15", and compares links
 * level by level for parent checks and ordering. LinkShort packs the same address into a 32-bit
 * integer and back. LinkReference walks a Device once per link kind in its constructor and caches
 * trees of LinkReferencePart nodes, filtered by the properties of each Param. Location classifies
 * a path, COM port or IP string and holds the Device and file stream that belong to it.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.GartarioServiceReference;

namespace GartarioWCFLibrary.Model
{
    //*************************************************************************
    //*************************************************************************
    /// <summary>
    /// stores link of Param in DeviceList structur
    /// first Byte point onto GroupSubDevice
    /// second Byte provides information of the instance of the DeviceGroup
    /// third Byte point onto GroupParamAssemby
    /// forth Byte provides information to the instance of the GroupParamAssembly
    /// fifth Byte point onto Param in GroupParamAssembly
    /// </summary>
    [Serializable]
    public class Link
    {
        //############################################
        #region public members

        public byte uc1GroupSubDeviceID = 255;
        /// <summary>
        /// Every field starts at 255, which the whole class reads as not set. GetLinkType,
        /// GetString, GetResourceString and the parent checks all stop or decide at the first 255,
        /// so a shorter link is built by leaving its trailing fields at 255.
        /// </summary>
        public byte uc2SubDeviceInstance = 255;
        public byte uc3GroupParamAssemblyID = 255;
        public byte uc4ParamAssemblyInstance = 255;
        public byte uc5ParamID = 255;
        #endregion

        //############################################
        #region Konstruktor

        public Link() { }

        /// <summary>
        /// Each positional constructor fills the leading fields in order and leaves the rest at
        /// 255. For example, Link(1, 0) gives GetString() "1_0" and GetLinkType() SubDevice.
        /// </summary>
        public Link(byte ucGroup1ID)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
        }

        public Link(byte ucGroup1ID, byte ucGroup1Instance)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
        }

        public Link(byte ucGroup1ID, byte ucGroup1Instance, byte ucGroup2ID)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
            uc3GroupParamAssemblyID = ucGroup2ID;
        }

        public Link(byte ucGroup1ID, byte ucGroup1Instance, byte ucGroup2ID, byte ucGroup2Instance)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
            uc3GroupParamAssemblyID = ucGroup2ID;
            uc4ParamAssemblyInstance = ucGroup2Instance;
        }

        public Link(byte ucGroup1ID, byte ucGroup1Instance, byte ucGroup2ID, byte ucGroup2Instance, byte ucParamID)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
            uc2SubDeviceInstance = ucGroup1Instance;
            uc3GroupParamAssemblyID = ucGroup2ID;
            uc4ParamAssemblyInstance = ucGroup2Instance;
            uc5ParamID = ucParamID;
        }

        /// <summary>
        /// string = "1_0_2_0_15"
        /// </summary>
        /// <param name="strLink"></param>
        public Link(string strLink)
        {
            // Accepts either the underscore form or the resource form. A null string leaves all
            // five fields at 255.
            CopyString(strLink);
        }

        public Link(Link oLink)
        {
            CopyLink(oLink);
        }

        public Link(Link oLink, string strLink)
        {
            // The copy comes first so the string can override it field by field. An "x" part or an
            // absent trailing part keeps the copied value: oLink 1_0_2_0_15 with "x_3" gives
            // 1_3_2_0_15.
            CopyLink(oLink);
            CopyString(strLink);
        }

        //*************************************************************************
        //*************************************************************************
        private byte String2Byte(string strValue)
        {
            // An empty part maps to 255, so "1__2" sets the instance field to unset instead of
            // keeping its previous value.
            if (strValue.Length < 1)
                return 255;
            try
            {                
                // The text is parsed as a 16-bit number and then cast to byte, so "-1" also ends
                // as 255. Text that is not a number or is outside the Int16 range throws, is
                // logged below and yields 255.
                return (byte)Convert.ToInt16(strValue);
            }
            catch
            {
                Helper.ConsoleWriteLine("Exception Link.String2Byte: String is not a Link '" + strValue + "'");
            }
            return 255;
        }

        //*************************************************************************
        //*************************************************************************
        /// <param name="aucLink">
        /// array with a length from 1 - 5
        /// start with uc1GroupSubDeviceID then the next</param>
        public Link(byte[] aucLink)
        {
            // Fills fields from the array in order and stops at its end. Null or empty leaves the
            // link fully unset, and elements after the fifth are ignored.
            if (aucLink == null || aucLink.Length < 1)
                return;
            uc1GroupSubDeviceID = aucLink[0];

            if (aucLink.Length < 2) 
                return;
            uc2SubDeviceInstance = aucLink[1];

            if (aucLink.Length < 3) 
                return;
            uc3GroupParamAssemblyID = aucLink[2];

            if (aucLink.Length < 4) 
                return;
            uc4ParamAssemblyInstance = aucLink[3];

            if (aucLink.Length < 5) 
                return;
            uc5ParamID = aucLink[4];

        }

        #endregion

        //############################################
        #region private methods

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// copy values of the link class
        /// </summary>
        /// <param name="oLink">the link to copy</param>
        private void CopyLink(Link oLink)
        {
            // A null source keeps the current values, which are all 255 when called from the copy
            // constructors.
            if (null == oLink)
                return;

            uc1GroupSubDeviceID = oLink.uc1GroupSubDeviceID;
            uc2SubDeviceInstance = oLink.uc2SubDeviceInstance;
            uc3GroupParamAssemblyID = oLink.uc3GroupParamAssemblyID;
            uc4ParamAssemblyInstance = oLink.uc4ParamAssemblyInstance;
            uc5ParamID = oLink.uc5ParamID;
        }

        #endregion

        //############################################
        #region public methods

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// copy values of the link class
        /// </summary>
        /// <param name="strLink">the string to copy</param>
        public void CopyString(string strLink)
        {
            if (null == strLink)
                return;
            // Surrounding whitespace and double quotes are removed first, so a quoted value parses
            // like the bare one.
            strLink = strLink.Trim();
            strLink = strLink.TrimEnd('\"');
            strLink = strLink.TrimStart('\"');

            string[] aValueStrings;
            // Any 'L' selects the resource form written by GetResourceString,
            // "L<group>x<assemblyGroup>x<param>". That form carries no instance numbers, so both
            // instance fields keep their current values.
            if(strLink.Contains('L')) //input is ResourceString
            {
                strLink = strLink.Replace("L", ""); // remove L
                // Everything from the first underscore on is a suffix such as "_Name" and is cut
                // off. With no underscore, or one at the very start, the whole string is used.
                // Example: "L1x2x15_Name" becomes "1x2x15" and sets fields one, three and five to
                // 1, 2 and 15.
                int iPos = strLink.IndexOf("_");
                if(iPos <1)
                    iPos = strLink.Length;
                aValueStrings = strLink.Substring(0, iPos).Split('x');
                if (aValueStrings.Count() < 1)
                    return;
                uc1GroupSubDeviceID = String2Byte(aValueStrings[0]);
                if (aValueStrings.Count() < 2)
                    return;
                uc3GroupParamAssemblyID = String2Byte(aValueStrings[1]);
                if (aValueStrings.Count() < 3)
                    return;
                uc5ParamID = String2Byte(aValueStrings[2]);
                return;
            }

            // Underscore form, as written by GetString or GetStringFull. Parts fill fields one to
            // five in order, an "x" part keeps the existing value, a shorter string leaves the
            // remaining fields unchanged, and parts after the fifth are ignored.
            aValueStrings = strLink.Split('_');
            if (aValueStrings.Count() < 1)
                return;
            if (!aValueStrings[0].Equals("x"))
                uc1GroupSubDeviceID = String2Byte(aValueStrings[0]);
            if (aValueStrings.Count() < 2)
                return;
            if (!aValueStrings[1].Equals("x"))
                uc2SubDeviceInstance = String2Byte(aValueStrings[1]);
            if (aValueStrings.Count() < 3)
                return;
            if (!aValueStrings[2].Equals("x"))
                uc3GroupParamAssemblyID = String2Byte(aValueStrings[2]);
            if (aValueStrings.Count() < 4)
                return;
            if (!aValueStrings[3].Equals("x"))
                uc4ParamAssemblyInstance = String2Byte(aValueStrings[3]);
            if (aValueStrings.Count() < 5)
                return;
            if (!aValueStrings[4].Equals("x"))
                uc5ParamID = String2Byte(aValueStrings[4]);
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// returns the different parts of the link in a byteArray
        /// </summary>
        /// <returns>byte array contains the linkparts </returns>
        public byte[] GetArray()
        {
            // Always returns five bytes, including any 255 values, in the order the byte[]
            // constructor reads. So new Link(l.GetArray()) equals l.
            return new byte[]{uc1GroupSubDeviceID
                ,uc2SubDeviceInstance
                ,uc3GroupParamAssemblyID
                ,uc4ParamAssemblyInstance
                ,uc5ParamID
            };
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// returns the type of the class from the link
        /// </summary>
        /// <returns>type of class</returns>
        public Type GetLinkType()
        {
            // Returns the level the link addresses, judged only by the first unset field. Nothing
            // set is the Device itself, a group id alone is a GroupSubDevice, 1_0 a SubDevice,
            // 1_0_2 a GroupParamAssembly, 1_0_2_0 a ParamAssembly, and all five set a Param.
            if (uc1GroupSubDeviceID == 255)
                return typeof(Device);
            if (uc2SubDeviceInstance == 255)
                return typeof(GroupSubDevice);
            if (uc3GroupParamAssemblyID == 255)
                return typeof(SubDevice);
            if (uc4ParamAssemblyInstance == 255)
                return typeof(GroupParamAssembly);
            if (uc5ParamID == 255)
                return typeof(ParamAssembly);
            return typeof(Param);
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// returns a string as reference from the link
        /// </summary>
        /// <returns>link as a string</returns>
        public string GetString()
        {
            // Stops at the first 255, so only the set prefix is written: Link(1, 0, 2) gives
            // "1_0_2". A field set after an unset one is dropped, and a fully unset link gives the
            // empty string.
            string strReturn = "";

            if (uc1GroupSubDeviceID == 255)
                return strReturn;
            strReturn += uc1GroupSubDeviceID.ToString();

            if (uc2SubDeviceInstance == 255)
                return strReturn;
            strReturn += "_" + uc2SubDeviceInstance.ToString();

            if (uc3GroupParamAssemblyID == 255)
                return strReturn;
            strReturn += "_" + uc3GroupParamAssemblyID.ToString();

            if (uc4ParamAssemblyInstance == 255)
                return strReturn;
            strReturn += "_" + uc4ParamAssemblyInstance.ToString();

            if (uc5ParamID == 255)
                return strReturn;
            strReturn += "_" + uc5ParamID.ToString();

            return strReturn;
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// returns a string as reference from the link
        /// </summary>
        /// <returns>link as a string</returns>
        public string GetStringFull()
        {
            // Writes all five fields, with 255 for unset levels, e.g. "1_0_2_255_255". CopyString
            // reads "255" back as 255, so this form round-trips exactly.
            return ""
                + uc1GroupSubDeviceID.ToString()
                + "_" + uc2SubDeviceInstance.ToString()
                + "_" + uc3GroupParamAssemblyID.ToString()
                + "_" + uc4ParamAssemblyInstance.ToString()
                + "_" + uc5ParamID.ToString();
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// returns a string as reference to the resource file from the link
        /// </summary>
        /// <returns>link as a string form ressource access</returns>
        public string GetResourceString()
        {
            // Uses only the three id fields and skips both instances, so every instance of the
            // same parameter shares one key: Link(1, 0, 2, 3, 15) gives "L1x2x15". It stops at the
            // first unset id, and an unset link gives just "L".
            string strReturn = "L";

            if (uc1GroupSubDeviceID == 255)
                return strReturn;
            strReturn += uc1GroupSubDeviceID.ToString();

            if (uc3GroupParamAssemblyID == 255)
                return strReturn;
            strReturn += "x" + uc3GroupParamAssemblyID.ToString();

            if (uc5ParamID == 255)
                return strReturn;
            strReturn += "x" + uc5ParamID.ToString();

            return strReturn;
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// true if oLink is a parent of this link, or the same link
        /// </summary>
        /// <param name="oLink">the link to compare</param>
        /// <returns>The check result</returns>
        public bool IsParrantLink(Link oLink)
        {
            // Walks the fields from the top; at the first difference, the answer is whether oLink
            // is unset there. With this = 1_0_2_0_15, oLink 1_0 first differs at field three where
            // it holds 255, so true. oLink 1_1 differs at field two with a set value, so false.
            // Identical links return true, and oLink must not be null.
            if (uc1GroupSubDeviceID != oLink.uc1GroupSubDeviceID)
                return oLink.uc1GroupSubDeviceID == 255;
            if (uc2SubDeviceInstance != oLink.uc2SubDeviceInstance)
                return oLink.uc2SubDeviceInstance == 255;
            if (uc3GroupParamAssemblyID != oLink.uc3GroupParamAssemblyID)
                return oLink.uc3GroupParamAssemblyID == 255;
            if (uc4ParamAssemblyInstance != oLink.uc4ParamAssemblyInstance)
                return oLink.uc4ParamAssemblyInstance == 255;
            if (uc5ParamID != oLink.uc5ParamID)
                return oLink.uc5ParamID == 255;
            return true;
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// true if oLink is a parent of this link and the Instances are equal. 255 == not equal
        /// </summary>
        /// <param name="oLink">the link to compare</param>
        /// <returns>The check result</returns>
        public bool IsParrantLinkSameInstance(Link oLink)
        {
            // Like IsParrantLink, but an instance field must match and be set in oLink; a
            // differing or unset instance gives false. With this = 1_0_2_0_15, oLink 1_0 and
            // 1_0_2_0 are parents, while 1 and 1_0_2 are not. A fully unset oLink still returns
            // true at the first field.
            if (uc1GroupSubDeviceID != oLink.uc1GroupSubDeviceID)
                return (oLink.uc1GroupSubDeviceID == 255);
            if (uc2SubDeviceInstance != oLink.uc2SubDeviceInstance)
                return false;
            if (oLink.uc2SubDeviceInstance == 255)
                return false;
            if (uc3GroupParamAssemblyID != oLink.uc3GroupParamAssemblyID)
                return (oLink.uc3GroupParamAssemblyID == 255);
            if (uc4ParamAssemblyInstance != oLink.uc4ParamAssemblyInstance)
                return false;
            if (oLink.uc4ParamAssemblyInstance == 255)
                return false;
            if (uc5ParamID != oLink.uc5ParamID)
                return (oLink.uc5ParamID == 255);
            return true;
        }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// Compare two links if they are the same
        /// </summary>
        /// <param name="obj">the second link</param>
        /// <returns>all members are the same</returns>
        public override bool Equals(object obj)
        {
            // Two links are equal when all five bytes match; null and any non-Link object are
            // unequal. A LinkShort and a Link with the same bytes compare equal.
            if (obj == null)
                return false;

            Link oLink = obj as Link;
            if (oLink == null)
                return false;
            return uc1GroupSubDeviceID == oLink.uc1GroupSubDeviceID
                && uc2SubDeviceInstance == oLink.uc2SubDeviceInstance
                && uc3GroupParamAssemblyID == oLink.uc3GroupParamAssemblyID
                && uc4ParamAssemblyInstance == oLink.uc4ParamAssemblyInstance
                && uc5ParamID == oLink.uc5ParamID;
        }

        /// <summary>
        /// Typed overload with the same five-byte comparison, chosen when the argument is
        /// statically a Link.
        /// </summary>
        public bool Equals(Link oLink)
        {
            if (oLink == null)
                return false;
            return uc1GroupSubDeviceID == oLink.uc1GroupSubDeviceID
                && uc2SubDeviceInstance == oLink.uc2SubDeviceInstance
                && uc3GroupParamAssemblyID == oLink.uc3GroupParamAssemblyID
                && uc4ParamAssemblyInstance == oLink.uc4ParamAssemblyInstance
                && uc5ParamID == oLink.uc5ParamID;
        }

        /// <summary>
        /// Computed from the five fields only, so links that Equals treats as equal get the same
        /// hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return uc1GroupSubDeviceID << 8 
                + uc2SubDeviceInstance << 8 
                + uc3GroupParamAssemblyID + uc4ParamAssemblyInstance ^ uc5ParamID;
        }

        /// <summary>
        /// Orders links field by field, with the first differing field deciding. Because unset is
        /// 255, a parent sorts after its children: 1_0, whose third field is 255, is greater than
        /// 1_0_2. A null operand throws.
        /// </summary>
        public static bool operator >(Link l1, Link l2)
        {
            if (l1.uc1GroupSubDeviceID != l2.uc1GroupSubDeviceID)
                return l1.uc1GroupSubDeviceID > l2.uc1GroupSubDeviceID;
            if (l1.uc2SubDeviceInstance != l2.uc2SubDeviceInstance)
                return l1.uc2SubDeviceInstance > l2.uc2SubDeviceInstance;
            if (l1.uc3GroupParamAssemblyID != l2.uc3GroupParamAssemblyID)
                return l1.uc3GroupParamAssemblyID > l2.uc3GroupParamAssemblyID;
            if (l1.uc4ParamAssemblyInstance != l2.uc4ParamAssemblyInstance)
                return l1.uc4ParamAssemblyInstance > l2.uc4ParamAssemblyInstance;
            return l1.uc5ParamID > l2.uc5ParamID;
        }

        /// <summary>
        /// Mirror of operator &gt;, using the same field order.
        /// </summary>
        public static bool operator < (Link l1, Link l2)
        {
            if (l1.uc1GroupSubDeviceID != l2.uc1GroupSubDeviceID)
                return l1.uc1GroupSubDeviceID < l2.uc1GroupSubDeviceID;
            if (l1.uc2SubDeviceInstance != l2.uc2SubDeviceInstance)
                return l1.uc2SubDeviceInstance < l2.uc2SubDeviceInstance;
            if (l1.uc3GroupParamAssemblyID != l2.uc3GroupParamAssemblyID)
                return l1.uc3GroupParamAssemblyID < l2.uc3GroupParamAssemblyID;
            if (l1.uc4ParamAssemblyInstance != l2.uc4ParamAssemblyInstance)
                return l1.uc4ParamAssemblyInstance < l2.uc4ParamAssemblyInstance;
            return l1.uc5ParamID < l2.uc5ParamID;
        }

        /// <summary>
        /// Earlier fields decide strictly, as in operator &gt;. Only the last field uses &gt;=, so
        /// two equal links return true.
        /// </summary>
        public static bool operator >= (Link l1, Link l2)
        {
            if (l1.uc1GroupSubDeviceID != l2.uc1GroupSubDeviceID)
                return l1.uc1GroupSubDeviceID > l2.uc1GroupSubDeviceID;
            if (l1.uc2SubDeviceInstance != l2.uc2SubDeviceInstance)
                return l1.uc2SubDeviceInstance > l2.uc2SubDeviceInstance;
            if (l1.uc3GroupParamAssemblyID != l2.uc3GroupParamAssemblyID)
                return l1.uc3GroupParamAssemblyID > l2.uc3GroupParamAssemblyID;
            if (l1.uc4ParamAssemblyInstance != l2.uc4ParamAssemblyInstance)
                return l1.uc4ParamAssemblyInstance > l2.uc4ParamAssemblyInstance;
            return l1.uc5ParamID >= l2.uc5ParamID;
        }

        /// <summary>
        /// Mirror of operator &gt;=: earlier fields decide strictly and only the last field uses
        /// &lt;=.
        /// </summary>
        public static bool operator <= (Link l1, Link l2)
        {
            if (l1.uc1GroupSubDeviceID != l2.uc1GroupSubDeviceID)
                return l1.uc1GroupSubDeviceID < l2.uc1GroupSubDeviceID;
            if (l1.uc2SubDeviceInstance != l2.uc2SubDeviceInstance)
                return l1.uc2SubDeviceInstance < l2.uc2SubDeviceInstance;
            if (l1.uc3GroupParamAssemblyID != l2.uc3GroupParamAssemblyID)
                return l1.uc3GroupParamAssemblyID < l2.uc3GroupParamAssemblyID;
            if (l1.uc4ParamAssemblyInstance != l2.uc4ParamAssemblyInstance)
                return l1.uc4ParamAssemblyInstance < l2.uc4ParamAssemblyInstance;
            return l1.uc5ParamID <= l2.uc5ParamID;
        }
        #endregion

    }

    /// <summary>
    /// Node of a reference tree: a display or resource text, the link it stands for, and a list of
    /// child nodes, which is null for leaves.
    /// </summary>
    public class LinkReferencePart
    {
	    public string m_strText;
	    public Link	m_oLink;
	    public List<LinkReferencePart> m_listStringAndID;

        /// <summary>
        /// Stores the given references as they are, so the node shares its link and child list with
        /// the caller.
        /// </summary>
        public LinkReferencePart(string strText, Link oLink, List<LinkReferencePart> listStringAndID)
	    {
		    m_strText = strText;
		    m_oLink = oLink;
		    m_listStringAndID = listStringAndID;
	    }
    }

    /// <summary>
    /// Caches, per link kind, a tree of the Params in one Device that suit that kind, and builds
    /// the name path of a single link on request.
    /// </summary>
    internal class LinkReference
    {
        private Device m_oDevice;
        /// <summary>
        /// One cached tree per link kind, built once in the constructor. GetLinkReference hands out
        /// these list objects themselves, so every caller shares them.
        /// </summary>
        private List<LinkReferencePart> m_listLinkReferncePart_P;
        private List<LinkReferencePart> m_listLinkReferncePart_P_AI;
        private List<LinkReferencePart> m_listLinkReferncePart_P_AVSEL;
        private List<LinkReferencePart> m_listLinkReferncePart_P_AVSEL_AI;
        private List<LinkReferencePart> m_listLinkReferncePart_AV;
	    private List<LinkReferencePart> m_listLinkReferncePart_P_AV;
	    private List<LinkReferencePart> m_listLinkReferncePart_Info;

        /// <summary>
        /// Link kind read by GetStringLinkSD, GetStringLinkPA and GetStringLinkP. It acts as a
        /// hidden argument, so it must be set before each build.
        /// </summary>
        private PropertyUnit m_oPropertyUnit = PropertyUnit.LINK_PUSH_P;


        /// <summary>
        /// Builds all seven trees up front. Each pair of lines sets the kind and then runs the
        /// builder that reads it, so the two statements must stay in that order. A null device
        /// yields seven empty lists.
        /// </summary>
        public LinkReference(Device oDevice)
	    {
		    m_oDevice = oDevice;

		    m_oPropertyUnit = PropertyUnit.LINK_PUSH_P;
		    m_listLinkReferncePart_P = GetStringLinkSD();
		    m_oPropertyUnit = PropertyUnit.LINK_PUSH_P_AI;
		    m_listLinkReferncePart_P_AI = GetStringLinkSD();

		    m_oPropertyUnit = PropertyUnit.LINK_PUSH_P_AVSEL;
		    m_listLinkReferncePart_P_AVSEL = GetStringLinkSD();
		    m_oPropertyUnit = PropertyUnit.LINK_PUSH_P_AVSEL_AI;
		    m_listLinkReferncePart_P_AVSEL_AI = GetStringLinkSD();


		    m_oPropertyUnit = PropertyUnit.LINK_PULL_AV;
		    m_listLinkReferncePart_AV = GetStringLinkSD();
		    m_oPropertyUnit = PropertyUnit.LINK_PULL_P_AV;
		    m_listLinkReferncePart_P_AV = GetStringLinkSD();

		    m_oPropertyUnit = PropertyUnit.LINK_INFO;
		    m_listLinkReferncePart_Info = GetStringLinkSD();
        }

        /// <summary>
        /// Returns the cached tree for the kind. LINK_PULL_P shares the tree built with the
        /// LINK_PUSH_P filter, and any other kind gives null.
        /// </summary>
        public List<LinkReferencePart>GetLinkReference(PropertyUnit oPropertyUnit)
        {
            switch (oPropertyUnit)
            {
                case PropertyUnit.LINK_PUSH_P:
                case PropertyUnit.LINK_PULL_P:
                    return m_listLinkReferncePart_P;
                case PropertyUnit.LINK_PUSH_P_AI:
                    return m_listLinkReferncePart_P_AI;
                case PropertyUnit.LINK_PUSH_P_AVSEL:
                    return m_listLinkReferncePart_P_AVSEL;
                case PropertyUnit.LINK_PUSH_P_AVSEL_AI:
                    return m_listLinkReferncePart_P_AVSEL_AI;
                case PropertyUnit.LINK_PULL_AV:
                    return m_listLinkReferncePart_AV;
                case PropertyUnit.LINK_PULL_P_AV:
                    return m_listLinkReferncePart_P_AV;
                case PropertyUnit.LINK_INFO:
                    return m_listLinkReferncePart_Info;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds one chain of up to three nodes for one link, outermost first: the SubDevice or
        /// its group holds the ParamAssembly or its group, which holds the Param. Each level is
        /// named by a resource key with a suffix or by the strResourceName of the node found in
        /// oDevice.
        /// </summary>
        public List<LinkReferencePart> GetLinkReference(PropertyUnit oPropertyUnit, LinkShort oLinkShort, Device oDevice)
	    {
		    List<LinkReferencePart> listLGroup1 = new List<LinkReferencePart>();
		    List<LinkReferencePart> listLGroup2 = new List<LinkReferencePart>();
            List<LinkReferencePart> listLGroup3 = new List<LinkReferencePart>();

	        // Works on a copy because lower fields are set to 255 as each level is emitted. The
	        // LinkShort copy constructor also turns an instance of 15 into 255.
	        LinkShort oLinkShortTemp = new LinkShort(oLinkShort);
		    if (oLinkShortTemp.uc1GroupSubDeviceID != 255)
		    {
			    if (oLinkShortTemp.uc3GroupParamAssemblyID != 255)
			    {
				    if (oLinkShortTemp.uc5ParamID != 255)
				    {
					    // Innermost node, keyed by the three ids plus "_Name", e.g.
					    // "L1x2x15_Name". It gets a fresh Link so that clearing the temporary
					    // afterwards does not change it.
					    listLGroup1.Add( new LinkReferencePart(oLinkShortTemp.GetResourceString() + "_Name", new Link(oLinkShortTemp), null));
					    oLinkShortTemp.uc5ParamID = 255;
				    }

				    // Without an assembly instance, the node names the assembly group through
				    // "_GroupName"; otherwise the ParamAssembly itself is looked up in the device.
				    if (oLinkShortTemp.uc4ParamAssemblyInstance == 255)
				    {
					    listLGroup2.Add( new LinkReferencePart(oLinkShortTemp.GetResourceString() + "_GroupName", new Link(oLinkShortTemp), listLGroup1));
				    }
				    else
				    {
					    Link oLinkTemp = new Link(oLinkShortTemp);
					    ParamAssembly oPA = oDevice.GetParamAssembly(oLinkTemp);
					    if (oPA == null)
					    {
						    // If the exact path finds nothing, the lookup is repeated with
						    // subdevice instance 0. If that also fails, the node gets empty text.
						    oLinkTemp.uc2SubDeviceInstance = 0;
						    oPA = oDevice.GetParamAssembly(oLinkTemp);
					    }

					    if (oPA != null)
						    listLGroup2.Add( new LinkReferencePart(oPA.strResourceName, new Link(oLinkShortTemp), listLGroup1));
					    else
						    listLGroup2.Add( new LinkReferencePart("", new Link(oLinkShortTemp), listLGroup1));
				    }

				    // Clears both assembly levels so the link and key below address the subdevice
				    // level only.
				    oLinkShortTemp.uc3GroupParamAssemblyID = 255;
				    oLinkShortTemp.uc4ParamAssemblyInstance = 255;
			    }

			    // Outermost node. It uses a key such as "L1_GroupName" when no subdevice instance
			    // is set, otherwise the SubDevice's resource name, or empty text if the device has
			    // no such subdevice. If the assembly id was unset, its child list stays empty.
			    if (oLinkShortTemp.uc2SubDeviceInstance == 255)
			    {
				    listLGroup3.Add( new LinkReferencePart(oLinkShortTemp.GetResourceString() + "_GroupName", new Link(oLinkShortTemp), listLGroup2));					
			    }
			    else
			    {
				    Link oLSD = new Link(oLinkShortTemp);
				    SubDevice oSD = oDevice.GetSubDevice(oLSD);
				    if (oSD != null)
					    listLGroup3.Add( new LinkReferencePart(oSD.strResourceName, new Link(oLinkShortTemp), listLGroup2));
				    else
					    listLGroup3.Add( new LinkReferencePart("", new Link(oLinkShortTemp), listLGroup2));
			    }

		    }

            // Holds zero or one node. LinkShort 1_0_2_0_15 gives SubDevice 1_0, holding
            // ParamAssembly 1_0_2_0, holding "L1x2x15_Name" with link 1_0_2_0_15. An unset group
            // id gives an empty list.
            return listLGroup3;
	    }

	    /// <summary>
	    /// Builds the tree for the current m_oPropertyUnit: one node per SubDevice that has at
	    /// least one matching Param, each holding the assembly nodes from GetStringLinkPA.
	    /// </summary>
	    private List<LinkReferencePart> GetStringLinkSD()
	    {
		    List<LinkReferencePart> listRet = new List<LinkReferencePart>();
		    if (m_oDevice == null)
			    return listRet;

		    foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
		    {
			    // For the two _AI kinds, a group with several subdevices also gets one node for
			    // the whole group. The flag is reset per group and cleared once used, so at most
			    // one such node is added per group.
			    bool bIOUnitI = (m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AI
			                     || m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AVSEL_AI);

			    foreach (SubDevice oSD in oGSD.listSubDevice)
			    {
				    List<LinkReferencePart> listLSBuffer = GetStringLinkPA(oSD);
				    if (listLSBuffer != null && listLSBuffer.Count > 0)
				    {
					    // The group node is built from the first subdevice that has matches and is
					    // added just before that subdevice's own node. Every copied link gets
					    // subdevice instance 255, and the copies go two levels deep: the assembly
					    // nodes and their Param leaves.
					    if (bIOUnitI && oGSD.listSubDevice.Count > 1)
					    {
						    bIOUnitI = false;
						    List<LinkReferencePart> listGroupStringAndID = new List<LinkReferencePart>();
						    foreach (LinkReferencePart oStruct in listLSBuffer)
						    {
							    List<LinkReferencePart> listString = new List<LinkReferencePart>();
							    foreach (LinkReferencePart oSL in oStruct.m_listStringAndID)
							    {
								    // New Link objects are needed because some of these links are
								    // the model's own Param and ParamAssembly link objects, which
								    // must keep their instance numbers.
								    Link oLink = new Link(oSL.m_oLink);
								    oLink.uc2SubDeviceInstance = 255;
								    listString.Add(new LinkReferencePart(oSL.m_strText, oLink, null));
							    }

							    Link oLinkTemp = new Link(oStruct.m_oLink);
							    oLinkTemp.uc2SubDeviceInstance = 255;
							    listGroupStringAndID.Add(new LinkReferencePart(oStruct.m_strText, oLinkTemp, listString));
						    }

						    Link oLinkGroup = new Link(oSD.oLink);
						    oLinkGroup.uc2SubDeviceInstance = 255;
						    listRet.Add(new LinkReferencePart(oGSD.strResourceName, oLinkGroup, listGroupStringAndID));
					    }

					    // The subdevice node keeps the model's own link and the unmodified list
					    // from GetStringLinkPA.
					    listRet.Add(new LinkReferencePart(oSD.strResourceName, oSD.oLink, listLSBuffer));
				    }
			    }
		    }
		    return listRet;
	    }

	    /// <summary>
	    /// Same pattern one level down. Each ParamAssembly with matching Params gets a node holding
	    /// the Param leaves. For the _AI kinds, a group of several assemblies also gets one group
	    /// node, placed before the first matching assembly, whose links have assembly instance 255.
	    /// </summary>
	    private List<LinkReferencePart> GetStringLinkPA(SubDevice oSD)
	    {
		    List<LinkReferencePart> listRet = new List<LinkReferencePart>();
		    if (oSD != null)
		    {
			    foreach (GroupParamAssembly oGPA in oSD.listGroupParamAssembly)
			    {
				    bool bIOUnitI = (m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AI 
				                     || m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AVSEL_AI);

				    foreach (ParamAssembly oPA in oGPA.listParamAssembly)
				    {
					    List<LinkReferencePart> listLSBuffer = GetStringLinkP(oPA);
					    if (listLSBuffer != null && listLSBuffer.Count > 0)
					    {
						    if (bIOUnitI && oGPA.listParamAssembly.Count > 1)
						    {
							    bIOUnitI = false;
							    List<LinkReferencePart> listString = new List<LinkReferencePart>();
							    foreach (LinkReferencePart oSL in listLSBuffer)
							    {
								    Link oLink = new Link(oSL.m_oLink);
								    oLink.uc4ParamAssemblyInstance = 255;
								    listString.Add(new LinkReferencePart(oSL.m_strText, oLink, null));
							    }

							    Link oLinkGroup = new Link(oPA.oLink);
							    oLinkGroup.uc4ParamAssemblyInstance = 255;
							    listRet.Add(new LinkReferencePart(oGPA.strResourceName, oLinkGroup, listString));
						    }

						    listRet.Add(new LinkReferencePart(oPA.strResourceName, oPA.oLink, listLSBuffer));
					    }
				    }
			    }
		    }
		    return listRet;
	    }

	    /// <summary>
	    /// Leaf list of one ParamAssembly. A Param is considered only if its type is below
	    /// CHAR_START and its unit is neither IP nor BITFIELD; the current link kind then filters
	    /// further. A continue inside the switch moves on to the next Param.
	    /// </summary>
	    private List<LinkReferencePart> GetStringLinkP(ParamAssembly oPA)
	    {
		    List<LinkReferencePart> listRet = new List<LinkReferencePart>();
		    if (oPA != null)
		    {
			    foreach (Param oP in oPA.listParam)
			    {
				    Property oProp = oP.oProperty;
				    if (oProp.oTyp < PropertyTyp.CHAR_START
				        && oProp.oUnit != PropertyUnit.IP
				        && oProp.oUnit != PropertyUnit.BITFIELD)
				    {
					    switch (m_oPropertyUnit)
					    {
						    case PropertyUnit.LINK_PUSH_P:
							    // Plain parameter kinds leave out actual values, password
							    // properties and internal properties.
							    if (oProp.bActualValue || oProp.bPassword || oProp.bInternal)
								    continue;
							    listRet.Add(new LinkReferencePart(oP.strResourceName, oP.oLink, null));
							    break;

						    case PropertyUnit.LINK_PUSH_P_AI:
						    case PropertyUnit.LINK_PULL_P:
							    // Same filter as LINK_PUSH_P, shared by the _AI push kind and
							    // LINK_PULL_P.
							    if (oProp.bActualValue || oProp.bPassword || oProp.bInternal)
								    continue;
							    listRet.Add(new LinkReferencePart(oP.strResourceName, oP.oLink, null));
							    break;

						    case PropertyUnit.LINK_PUSH_P_AVSEL:
						    case PropertyUnit.LINK_PUSH_P_AVSEL_AI:
							    // && binds tighter than ||, so an actual value is kept only when
							    // bPush_AVSel is set, and password or internal properties are
							    // always dropped.
							    if (oProp.bActualValue && !oProp.bPush_AVSel || oProp.bPassword || oProp.bInternal)
								    continue;
							    listRet.Add(new LinkReferencePart(oP.strResourceName, oP.oLink, null));
							    break;
							    	
						    case PropertyUnit.LINK_PULL_AV:
							    // Keeps only actual values, again without password or internal
							    // ones.
							    if (!oProp.bActualValue || oProp.bPassword || oProp.bInternal)
								    continue;
							    listRet.Add(new LinkReferencePart(oP.strResourceName, oP.oLink, null));
							    break;

						    case PropertyUnit.LINK_PULL_P_AV:
							    // Keeps parameters and actual values alike, minus password and
							    // internal properties.
							    if (oProp.bPassword || oProp.bInternal)
								    continue;
            				    listRet.Add(new LinkReferencePart(oP.strResourceName, oP.oLink, null));
							    break;

						    case PropertyUnit.LINK_INFO:
                                // Takes every Param that passed the type and unit test, including
                                // password and internal ones.
                                listRet.Add(new LinkReferencePart(oP.strResourceName, oP.oLink, null));
							    break;
						    default:
							    // Any other kind adds no leaves.
							    continue;
					    }
				    }
			    }
		    }
		    return listRet;
	    }

    }

    //*************************************************************************
    //*************************************************************************
    /// <summary>
    /// 12 Bit SubDevice, 8 Bit Param
    /// </summary>
    public class LinkShort : Link
    {
        /// <summary>
        /// Packs the link into 32 bits: group id in bits 24-31, subdevice instance in 20-23,
        /// assembly group id in 12-19, assembly instance in 8-11 and param id in 0-7. Instances get
        /// four bits, so 15 means unset, and any instance of 15 or more reads back as 255.
        /// </summary>
        public uint unLinkShort
        {
            get
            {
                uint unLinkShort = 0;
                // No group id gives all ones.
                if (uc1GroupSubDeviceID == 255)
                    return uint.MaxValue;
                unLinkShort = uc1GroupSubDeviceID;
                // From the first unset level on, all lower bits are set to one: group 1 with its
                // instance unset gives 0x01FFFFFF, which decodes back to 1 with the rest unset.
                if (uc2SubDeviceInstance >= 15)
                {
                    unLinkShort = unLinkShort << 24;
                    unLinkShort += 0xFFFFFF;
                    return unLinkShort;
                }
                unLinkShort = unLinkShort << 4;
                unLinkShort += uc2SubDeviceInstance >= 15 ? (uint)15 : uc2SubDeviceInstance;
                // Example 1_0: (1 << 4 | 0) << 20 plus 0xFFFFF gives 0x010FFFFF. The uint
                // constructor reads this back as 1_0 with the rest 255.
                if (uc3GroupParamAssemblyID == 255)
                {
                    unLinkShort = unLinkShort << 20;
                    unLinkShort += 0xFFFFF;
                    return unLinkShort;
                }
                // Full example 1_0_2_0_15: the running value goes 0x10, 0x1002, 0x10020 and
                // finally 0x0100200F. An unset param id needs no special case because 255 is
                // already 0xFF.
                unLinkShort = unLinkShort << 8;
                unLinkShort += uc3GroupParamAssemblyID;
                if (uc4ParamAssemblyInstance >= 15)
                {
                    unLinkShort = unLinkShort << 12;
                    unLinkShort += 0xFFF;
                    return unLinkShort;
                }
                unLinkShort = unLinkShort << 4;
                unLinkShort += uc4ParamAssemblyInstance >= 15 ? (uint)15 : uc4ParamAssemblyInstance;
                unLinkShort = unLinkShort << 8;
                unLinkShort += uc5ParamID;
                return unLinkShort;
            }
        }

        /// <summary>
        /// Same bit layout without the early exits: every field is packed as it is, unset ids as
        /// 0xFF and instances capped at 15. So 1_255_2_0_15 gives 0x01F0200F, where unLinkShort
        /// gives 0x01FFFFFF.
        /// </summary>
        public uint unLinkShortFull
        {
            get
            {
                  int iRet = uc1GroupSubDeviceID << 4;
                  iRet = (iRet + (uc2SubDeviceInstance >= 15 ? 15 : uc2SubDeviceInstance)) << 8;
                  iRet = (iRet + uc3GroupParamAssemblyID) << 4;
                  iRet = (iRet + (uc4ParamAssemblyInstance >= 15 ? 15 : uc4ParamAssemblyInstance)) << 8;
                  return (uint)(iRet + uc5ParamID);
            }
        }       

        #region Konstruktor
        /// <summary>
        /// da muss man dann ohne einen Inhalt anlegen
        /// </summary>
        public LinkShort() { }

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// string = "1_0_2_0_15"
        /// </summary>
        /// <param name="strLink"></param>
        public LinkShort(string strLink) : base(strLink) { }

        /// <summary>
        /// baut ein Klasse anhand des Integer auf
        /// </summary>
        /// <param name="unLinkShort"></param>
        public LinkShort(uint unLinkShort)
        {
            // Unpacks the unLinkShort layout and turns a four-bit instance of 15 into 255. So
            // 0x0100200F gives 1_0_2_0_15, and 0x010FFFFF gives 1_0 with the rest unset.
            uc1GroupSubDeviceID = (byte)((unLinkShort >> 24) & 0xff);   // byte1
            uc2SubDeviceInstance = (byte)((unLinkShort >> 20) & 0xf);  // byte2 >> 4
            uc3GroupParamAssemblyID = (byte)((unLinkShort >> 12) & 0xff);  // byte2 & 0x0F | byte3
            uc4ParamAssemblyInstance = (byte)((unLinkShort >> 8) & 0xf); // byte4
            uc5ParamID = (byte)(unLinkShort & 0xff);                    // byte5

            if (uc2SubDeviceInstance == 15)
                uc2SubDeviceInstance = 255;
            if (uc4ParamAssemblyInstance == 15)
                uc4ParamAssemblyInstance = 255;
        }

        /// <summary>
        /// Same decoding for a 64-bit value; bits above 31 play no part.
        /// </summary>
        public LinkShort(ulong ulLinkShort)
        {
            uc1GroupSubDeviceID = (byte)((ulLinkShort >> 24) & 0xff);   // byte1
            uc2SubDeviceInstance = (byte)((ulLinkShort >> 20) & 0xf);  // byte2 >> 4
            uc3GroupParamAssemblyID = (byte)((ulLinkShort >> 12) & 0xff);  // byte2 & 0x0F | byte3
            uc4ParamAssemblyInstance = (byte)((ulLinkShort >> 8) & 0xf); // byte4
            uc5ParamID = (byte)(ulLinkShort & 0xff);                    // byte5

            if (uc2SubDeviceInstance == 15)
                uc2SubDeviceInstance = 255;
            if (uc4ParamAssemblyInstance == 15)
                uc4ParamAssemblyInstance = 255;
        }

        /// <summary>
        /// Copies the five bytes and, like the integer constructors, reads an instance of 15 as
        /// unset.
        /// </summary>
        public LinkShort(LinkShort oLinkShort)
        {

            uc1GroupSubDeviceID = oLinkShort.uc1GroupSubDeviceID;
            uc2SubDeviceInstance = oLinkShort.uc2SubDeviceInstance;
            uc3GroupParamAssemblyID = oLinkShort.uc3GroupParamAssemblyID;
            uc4ParamAssemblyInstance = oLinkShort.uc4ParamAssemblyInstance;
            uc5ParamID = oLinkShort.uc5ParamID;

            if (uc2SubDeviceInstance == 15)
                uc2SubDeviceInstance = 255;
            if (uc4ParamAssemblyInstance == 15)
                uc4ParamAssemblyInstance = 255;
        }

        #endregion

        //*************************************************************************
        //*************************************************************************
        /// <summary>
        /// hat es den besagten parent Link ???
        /// </summary>
        /// <param name="oLinkShort">zu prüfender Link</param>
        /// <returns></returns>
        public bool IsParrantLink(LinkShort oLinkShort)
        {
            // Overload for LinkShort arguments, using the same field-by-field rule as
            // Link.IsParrantLink.
            return base.IsParrantLink(oLinkShort);
        }
    }

    /// <summary>
    /// Describes where a device's data comes from: a file path, COM port or IP address. It owns the
    /// Device loaded from there plus an optional open file stream, which Dispose closes.
    /// </summary>
    public class Location : IDisposable
    {
        //############################################
        #region private members
        private string  m_strLocation;
        private Device m_oDevice;
        private LocationType m_oLocationType;
        /// <summary>
        /// Internal, so other code in the assembly can assign it; CloseFile closes it and clears
        /// it.
        /// </summary>
        internal System.IO.FileStream m_oFileStream;
        #endregion

        #region public IsInfos
        /// <summary>
        /// the location string (file path, COM port or IP address)
        /// </summary>
        public string strLocation
        {
            get { return m_strLocation; }
        }

        /// <summary>
        /// The device in the file
        /// </summary>
        public Device oDevice
        {
            get { return m_oDevice; }
        }

        /// <summary>
        /// FILE2VIRTUAL and VIRTUAL count as files too, so bIsFile and bIsVirtual can both be true.
        /// </summary>
        public bool bIsFile
        {
            get { return (m_oLocationType == LocationType.FILE
                          || m_oLocationType == LocationType.FILE2VIRTUAL 
                          || m_oLocationType == LocationType.VIRTUAL); }
        }

        public bool bIsDevice
        {
            get { return (m_oLocationType == LocationType.COM 
                          || m_oLocationType == LocationType.IP); }
        }

        public LocationType oLocationType
        {
            get { return m_oLocationType; }
        }

        public bool bIsVirtual
        {
            get 
            { 
                return m_oLocationType == LocationType.VIRTUAL;
            }
        }

        /// <summary>
        /// Local changes are allowed only for a plain file. Together with bChangeRemote, this means
        /// a FILE2VIRTUAL location allows neither kind of change.
        /// </summary>
        public bool bChangeLocal
        {
            get
            {
                return m_oLocationType == LocationType.FILE;
            }
        }

        /// <summary>
        /// Remote changes are allowed for COM, IP and virtual locations.
        /// </summary>
        public bool bChangeRemote
        {
            get
            {
                return bIsDevice || bIsVirtual;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// set file to modus file
        /// </summary>
        /// <param name="strLocation"></param>
        public Location(string strLocation)
        {
            // The order of the checks matters. A backslash means a file even if the text also
            // contains "COM". Otherwise any "COM" in any letter case, as in "com3", means a serial
            // port. Otherwise the text must parse as an IP address, or the type is UNKNOWN. A path
            // written without backslashes is not recognised as a file.
            m_strLocation = strLocation;
            if (strLocation.Contains("\\"))
            {
                m_oLocationType = LocationType.FILE;
            }
            else //Device index exist
            {
                if (strLocation.ToUpper().Contains("COM"))
                    m_oLocationType = LocationType.COM;
                else
                {
                    System.Net.IPAddress oIPAdress;
                    try
                    {
                        oIPAdress = System.Net.IPAddress.Parse(strLocation);
                        m_oLocationType = LocationType.IP;
                    }
                    catch
                    {
                        m_oLocationType = LocationType.UNKNOWN;
                        return;
                    }
                }
            }
        }

        public void Dispose()
        {
            // CloseFile may be called repeatedly; once the stream is null it does nothing.
            CloseFile();
        }
        #endregion

        #region private/internal methods
        internal void CloseFile()
        {
            if (m_oFileStream != null)
            {
                try
                {
                    // The field is cleared whether Close succeeds or throws, so a later Dispose
                    // does not retry the same stream.
                    m_oFileStream.Close();
                    m_oFileStream = null;
                }
                catch (Exception ex)
                {
                    Helper.ConsoleWriteLine("Exception Location.CloseFile: " + ex.Message);
                    m_oFileStream = null;
                }
            }
        }

        /// <summary>
        /// The first call creates the Device. A later call only re-initialises the existing Device
        /// when the location is FILE2VIRTUAL, and the location then becomes VIRTUAL. Any other
        /// later call is ignored.
        /// </summary>
        internal void AddDevice(InfoDevice oInfo)
        {
            if (m_oDevice == null)
                m_oDevice = new Device(oInfo, this);
            else if (m_oLocationType == LocationType.FILE2VIRTUAL)
            {
                m_oDevice.InitAll(oInfo, this);
                m_oLocationType = LocationType.VIRTUAL;
            }
        }

        internal void RemoveDevice()
        {
            // A FILE2VIRTUAL location keeps its Device so that AddDevice can re-initialise it.
            if (m_oLocationType != LocationType.FILE2VIRTUAL)
                m_oDevice = null;
        }

        /// <summary>
        /// Only switches between FILE and FILE2VIRTUAL. Any other request, including asking for the
        /// current type, returns ERROR and changes nothing.
        /// </summary>
        public ReturnCode ChangeType(LocationType oLocationType)
        {
            if (oLocationType == LocationType.FILE
                && m_oLocationType == LocationType.FILE2VIRTUAL)
            {
                m_oLocationType = oLocationType;
                return ReturnCode.OK;
            }
            if (oLocationType == LocationType.FILE2VIRTUAL
                && m_oLocationType == LocationType.FILE)
            {
                m_oLocationType = oLocationType;
                return ReturnCode.OK;
            }
            return ReturnCode.ERROR;
        }
        #endregion
    }
}
