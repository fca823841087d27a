using System;
using System.Globalization;
using System.Windows.Data;

namespace WelriRix.Language
{
    /// <summary>
    /// Builds bindings that show the translation of a key and follow language changes
    /// (through LanguageConverter, which re-evaluates them when the language changes).
    /// </summary>
    public static class LanguageHelper
    {
        /// <summary>One converter for all bindings; it subscribes to LanguageChanged once.</summary>
        private static LanguageConverter s_oLanguageConverter;

        private static LanguageConverter oLanguageConverter
        {
            get
            {
                if (s_oLanguageConverter == null)
                    s_oLanguageConverter = new LanguageConverter();
                return s_oLanguageConverter;
            }
        }

        /// <summary>
        /// Binding to the translation of strKey
        /// </summary>
        public static BindingBase GetTranslatorBinding(string strKey)
        {
            LanguageConverter oConverter = oLanguageConverter;
            return new Binding("LanguageStringPath")
            {
                Source = oConverter,
                Converter = oConverter,
                ConverterParameter = strKey,
                Mode = BindingMode.OneWay
            };
        }

        /// <summary>
        /// Binding to the translations of the keys, joined by cSeparator
        /// </summary>
        public static MultiBinding GetTranslatorMultiBinding(string[] astrKeys, char cSeparator)
        {
            MultiBinding oMultiBinding = new MultiBinding();
            oMultiBinding.Mode = BindingMode.OneWay;
            oMultiBinding.Converter = new JoinConverter(cSeparator);
            foreach (string strKey in astrKeys)
            {
                oMultiBinding.Bindings.Add(GetTranslatorBinding(strKey));
            }
            return oMultiBinding;
        }

        /// <summary>
        /// Multi binding with the translation of the one key
        /// </summary>
        public static MultiBinding GetTranslatorMultiBinding(string strKey)
        {
            return GetTranslatorMultiBinding(new string[] { strKey }, ' ');
        }

        /// <summary>
        /// Joins the translated parts with a separator
        /// </summary>
        private class JoinConverter : IMultiValueConverter
        {
            private readonly char m_cSeparator;

            public JoinConverter(char cSeparator)
            {
                m_cSeparator = cSeparator;
            }

            public object Convert(object[] aoValues, Type targetType, object parameter, CultureInfo culture)
            {
                string[] astrParts = new string[aoValues.Length];
                for (int i = 0; i < aoValues.Length; i++)
                {
                    astrParts[i] = aoValues[i] == null ? "" : aoValues[i].ToString();
                }
                return string.Join(m_cSeparator.ToString(), astrParts);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException("This method should never be called");
            }
        }
    }
}
