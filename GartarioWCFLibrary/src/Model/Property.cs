using System;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// Decodes a 64-bit property word: bits 0-7 are single flags, bits 8-12 the type, bits 13-18
    /// the unit, and bits 20-22 further flags.
    /// </summary>
    [System.Serializable]
    public class Property
    {
        #region Memberattribute

        private UInt64 m_ulProperty;

        #endregion

        #region Properties
        public UInt64 ulProperty
        {
            get { return m_ulProperty; }
        }

        public bool bException
        {
            get { return ((m_ulProperty & 0x01UL) == 0x01UL); }
        }

        public bool bDisplayEth
        {
            get { return ((m_ulProperty & 0x02UL) == 0x02UL); }
        }

        public bool bDisplayLCD
        {
            get { return ((m_ulProperty & 0x04UL) == 0x04UL); }
        }

        public bool bCanWrite
        {
            get { return ((m_ulProperty & 0x08UL) == 0x08UL); }
        }

        public bool bActualValue
        {
            get { return ((m_ulProperty & 0x10UL) == 0x10UL); }
        }

        public bool bInternal
        {
            get { return ((m_ulProperty & 0x20UL) == 0x20UL); }
        }

        public bool bPassword
        {
            get { return ((m_ulProperty & 0x40UL) == 0x40UL); }
        }

        public bool bNotFromDevice
        {
            get { return ((m_ulProperty & 0x80UL) == 0x80UL); }
        }

        public PropertyTyp oTyp
        {
            // Five bits give type values 0-31. Example: 0x0300 yields (0x0300 >> 8) & 0x1F = 3.
            get { return (PropertyTyp)((m_ulProperty >> 8) & 0x1F); }
        }

        public PropertyUnit oUnit
        {
            // Six bits give unit values 0-63. Example: 0x4000 yields (0x4000 >> 13) & 0x3F = 2.
            get { return (PropertyUnit)((m_ulProperty >> 13) & 0x3F); }
        }

        /// <summary>
        /// Property PushAccessLevel Select (PAL Select - besser PAV Select) Flag
        /// Ist dieses Flag gesetzt, wird eine Änderung einer AV ohne Rückfrage auf
        /// dem TUNER gesetzt. Ansonsten muss der Anwender erst zustimmen.
        /// </summary>
        public Boolean bPush_AVSel
        {
            get { return ((m_ulProperty & 0x100000UL) == 0x100000UL); }
        }
        /// <summary>
        /// Property Accesslevel not in LBA (AV_Not_In_LBA) Flag
        /// Ist dieses Flag gesetzt, wird diese AV vom TUNER nicht als Felerbit in LBA to PC ausgegeben.
        /// </summary>
        public Boolean bAV_Not_In_LBA
        {
            get { return ((m_ulProperty & 0x200000UL) == 0x200000UL); }
        }
        /// <summary>
        /// Property read only in file (Read_Only_In_File) Flag
        /// Ist dieses Flag gesetzt, wird der Wert der AV NICHT in den TUNER geschrieben. Es wird AUSSCHLIESSLICH
        /// der Wert aus der Datei Referenzdatei verwendet.
        /// </summary>
        public Boolean bRead_Only_In_File { get { return ((m_ulProperty & 0x400000UL) == 0x400000UL); } }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Erzeugt eine Property mit dem Inhalt eines ulongs
        /// </summary>
        public Property(UInt64 ulProperty)
        {
            m_ulProperty = ulProperty;
        }

        #endregion

        #region Bool Funktionen

        public Boolean IsPropertyUnitInSpecialGroup()
        {
            return IsPropertyUnitInSpecialGroup(oUnit);
        }

        /// <summary>
        /// Prüft eine enum marked in der SpeciclaPropertyUnit-Enum 
        /// ( True, wenn eine enum markiert ist, ansonsten false ). 
        /// </summary>
        /// <param name="myPropertyUnit">Die zu prüfende Propertyunit</param>
        /// <returns>True, wenn die übergebene Propertyunit in der Special Enum markiert ist ( Set, True, On, Ok, Error, On/Off, No/Yes..) , ansonsten false.</returns>
        public Boolean IsPropertyUnitInSpecialGroup(PropertyUnit myPropertyUnit)
        {
            // Compares by enum member name rather than numeric value, so a unit counts as special
            // only if SpecialPropertyUnit has a member with the same name. An unnamed unit value
            // becomes a digit string, which Enum.IsDefined checks against SpecialPropertyUnit's
            // numeric values, not its names.
            if (Enum.IsDefined(typeof(SpecialPropertyUnit), myPropertyUnit.ToString()))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Casting

        /// <summary>
        /// Holt den PropertyTyp der Property-Klasseninstanz und gibt den dazugehörigen Typ GetType() des PropertyTyps zurück.
        /// </summary>
        public Type GetCastingTypeOfPropertyType()
        {
            return GetCastingTypeOfPropertyType(oTyp);
        }


        /// <summary>
        /// Erzeugt anhand des myType enums den typ und gibt diesen typ anhand von GetType() zurück.
        /// </summary>
        /// <returns>Typ : GetType() vom myType PropertyTypeEnum</returns>
        public Type GetCastingTypeOfPropertyType(PropertyTyp myType)
        {
            // Every character-segment type maps to char[]; any type value not listed falls back to
            // String.
            switch (myType)
            {
                case PropertyTyp.U8:
                    return typeof(byte);

                case PropertyTyp.U16:
                    return typeof(UInt16);

                case PropertyTyp.U32:
                    return typeof(UInt32);

                case PropertyTyp.U64:
                    return typeof(UInt64);

                case PropertyTyp.S8:
                    return typeof(SByte);

                case PropertyTyp.S16:
                    return typeof(Int16);

                case PropertyTyp.S32:
                    return typeof(Int32);

                case PropertyTyp.S64:
                    return typeof(Int64);

                case PropertyTyp.F32:
                    return typeof(Single);

                case PropertyTyp.F64:
                    return typeof(Double);

                case PropertyTyp.LINK_SHORT:
                    return typeof(LinkShort);

                case PropertyTyp.LINK:
                    return typeof(Link);


                //MIDDLE und END sind eigentlich im Cast gleich


                case PropertyTyp.CHAR_START:
                    return typeof(char[]);

                case PropertyTyp.CHAR_MIDDLE:
                    return typeof(char[]);

                case PropertyTyp.CHAR_END:
                    return typeof(char[]);

                default:
                    return typeof(String);
            }
        }

        #endregion


    }
}
