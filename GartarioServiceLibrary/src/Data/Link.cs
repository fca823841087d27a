using System;

namespace GartarioServiceLibrary.Data
{
    /// <summary>
    /// stores link of Param in DeviceList structur (the service's side of the client's
    /// GartarioWCFLibrary.Model.Link, with the members the service uses)
    /// first Byte point onto GroupSubDevice
    /// second Byte provides information of the instance of the DeviceGroup
    /// third Byte point onto GroupParamAssemby
    /// forth Byte provides information to the instance of the GroupParamAssembly
    /// fifth Byte point onto Param in GroupParamAssembly
    /// 255 = unset
    /// </summary>
    [Serializable]
    public class Link
    {
        public byte uc1GroupSubDeviceID = 255;
        public byte uc2SubDeviceInstance = 255;
        public byte uc3GroupParamAssemblyID = 255;
        public byte uc4ParamAssemblyInstance = 255;
        public byte uc5ParamID = 255;

        public Link() { }

        public Link(byte ucGroup1ID)
        {
            uc1GroupSubDeviceID = ucGroup1ID;
        }

        /// <summary>
        /// string = "1_0_2_0_15"; missing or empty parts stay 255
        /// </summary>
        public Link(string strLink)
        {
            string[] astrParts = strLink.Trim().Split('_');
            byte[] aucLink = new byte[Math.Min(astrParts.Length, 5)];
            for (int ii = 0; ii < aucLink.Length; ii++)
            {
                aucLink[ii] = (astrParts[ii].Length < 1) ? (byte)255 : Convert.ToByte(astrParts[ii]);
            }
            CopyArray(aucLink);
        }

        public Link(Link oLink)
        {
            if (oLink != null)
            {
                CopyArray(oLink.GetArray());
            }
        }

        /// <param name="aucLink">
        /// array with a length from 1 - 5
        /// start with uc1GroupSubDeviceID then the next</param>
        public Link(byte[] aucLink)
        {
            CopyArray(aucLink);
        }

        private void CopyArray(byte[] aucLink)
        {
            if (aucLink == null)
                return;
            if (aucLink.Length > 0) uc1GroupSubDeviceID = aucLink[0];
            if (aucLink.Length > 1) uc2SubDeviceInstance = aucLink[1];
            if (aucLink.Length > 2) uc3GroupParamAssemblyID = aucLink[2];
            if (aucLink.Length > 3) uc4ParamAssemblyInstance = aucLink[3];
            if (aucLink.Length > 4) uc5ParamID = aucLink[4];
        }

        /// <summary>
        /// returns the different parts of the link in a byteArray
        /// </summary>
        public byte[] GetArray()
        {
            return new byte[] { uc1GroupSubDeviceID, uc2SubDeviceInstance, uc3GroupParamAssemblyID, uc4ParamAssemblyInstance, uc5ParamID };
        }

        /// <summary>
        /// Compare two links if they are the same: all members are the same
        /// </summary>
        public override bool Equals(object obj)
        {
            Link oLink = obj as Link;
            if (oLink == null)
                return false;
            return uc1GroupSubDeviceID == oLink.uc1GroupSubDeviceID
                && uc2SubDeviceInstance == oLink.uc2SubDeviceInstance
                && uc3GroupParamAssemblyID == oLink.uc3GroupParamAssemblyID
                && uc4ParamAssemblyInstance == oLink.uc4ParamAssemblyInstance
                && uc5ParamID == oLink.uc5ParamID;
        }

        public override int GetHashCode()
        {
            return BitConverter.ToInt32(GetArray(), 0) ^ uc5ParamID;
        }
    }

    /// <summary>
    /// Decodes a 64-bit property word (the service's side of the client's
    /// GartarioWCFLibrary.Model.Property): bit 4 actual value, bit 5 internal, bits 8-12 the type,
    /// bits 13-18 the unit.
    /// </summary>
    [Serializable]
    public class Property
    {
        private UInt64 m_ulProperty;

        public Property(UInt64 ulProperty)
        {
            m_ulProperty = ulProperty;
        }

        public UInt64 ulProperty
        {
            get { return m_ulProperty; }
        }

        public bool bActualValue
        {
            get { return ((m_ulProperty & 0x10UL) == 0x10UL); }
        }

        public bool bInternal
        {
            get { return ((m_ulProperty & 0x20UL) == 0x20UL); }
        }

        public PropertyTyp oTyp
        {
            get { return (PropertyTyp)(byte)((m_ulProperty >> 8) & 0x1F); }
        }

        public PropertyUnit oUnit
        {
            get { return (PropertyUnit)(byte)((m_ulProperty >> 13) & 0x3F); }
        }
    }
}
