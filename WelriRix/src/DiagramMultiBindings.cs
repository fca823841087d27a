/*
 * Maps a Link to a localized WPF binding by turning four of its numeric fields into a text key and
 * looking that key up in a fixed table of extra resource names. The constructor fills the table
 * once, and getBindingByLink reads it for each request. On a hit, the parameter's own resource
 * name and the table's resource name go together into one translator multi-binding. On a miss,
 * only the parameter's resource name is used.
 */
using System.Collections;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Each instance holds its own copy of the lookup table. Nothing writes to the table after the
    /// constructor finishes, so lookups never change it.
    /// </summary>
    public class DiagramMultiBindings
    {
        /// <summary>
        /// Keys are strings in the form produced by buildCompareStringFromLink, and values are
        /// resource-name strings. Several keys share the same value, such as every "..._0_..."
        /// under group 130 mapping to MultiBindingContentL1.
        /// </summary>
        private Hashtable m_oHashtable;

        /// <summary>
        /// getBindingByLink reads m_oHashtable without a null check, so the table must be built
        /// here, before any lookup.
        /// </summary>
        public DiagramMultiBindings()
        {
            buildLinkList();
        }

        /// <summary>
        /// Returns a two-part multi-binding when the link's key is in the table and a
        /// single-resource binding otherwise. A null oParam throws when strResourceName is read,
        /// and a null oLink throws inside buildCompareStringFromLink.
        /// </summary>
        public System.Windows.Data.BindingBase getBindingByLink(Link oLink, Param oParam)
        {
            // For example, a Link with the four fields 0, 130, 1 and 0 gives the key
            // "0_x_130_1_0", which the table maps to "MultiBindingContentL2".
            string compareString = buildCompareStringFromLink(oLink);
            // The match is an exact, case-sensitive string comparison on the whole key. A value
            // that exists in the table but with a different last segment, such as "0_x_130_0_9",
            // is a miss and falls through to the single-name path.
            if (m_oHashtable.Contains(compareString))
            {
                // The parameter's resource name comes first and the table's name second, with a
                // space character passed as the separator argument. The stored value is already a
                // string, so ToString returns it unchanged.
                return LanguageHelper.GetTranslatorMultiBinding(new string[] { oParam.strResourceName, m_oHashtable[compareString].ToString() }, ' ');
            }
            // Fallback for every link whose key is not listed, so unlisted combinations still get
            // a translated binding without the extra part.
            return LanguageHelper.GetTranslatorMultiBinding(oParam.strResourceName);
        }

        /// <summary>
        /// Builds the lookup key from four fields in a fixed order. Changing the order or the
        /// separators would stop every key in buildLinkList from matching.
        /// </summary>
        private string buildCompareStringFromLink(Link currentLink)
        {
            // The second segment is always the literal "x", so only these four fields decide a
            // match. The first field is separated by "_x_" and the rest by a single "_".
            return currentLink.uc1GroupSubDeviceID.ToString()
                + "_x_" + currentLink.uc3GroupParamAssemblyID.ToString()
                + "_" + currentLink.uc4ParamAssemblyInstance.ToString()
                + "_" + currentLink.uc5ParamID.ToString();
        }

        /// <summary>
        /// Creates a new table each time it runs. Hashtable.Add throws ArgumentException on a
        /// repeated key, so adding a duplicate entry here makes the constructor fail.
        /// </summary>
        private void buildLinkList()
        {
            m_oHashtable = new Hashtable();

            // In group 130 the third key segment picks the suffix: 0 gives L1, 1 gives L2, and 2
            // gives L3. The blocks below repeat this three-way split for each fourth-segment value
            // listed.
            m_oHashtable.Add("0_x_130_0_0", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_0", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_0", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_1", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_1", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_1", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_2", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_2", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_2", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_3", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_3", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_3", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_4", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_4", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_4", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_5", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_5", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_5", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_6", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_6", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_6", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_7", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_7", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_7", "MultiBindingContentL3");

            m_oHashtable.Add("0_x_130_0_8", "MultiBindingContentL1");
            m_oHashtable.Add("0_x_130_1_8", "MultiBindingContentL2");
            m_oHashtable.Add("0_x_130_2_8", "MultiBindingContentL3");

            // Group 128 with zeros in the last two segments maps to the Total resource rather than
            // to a numbered one.
            m_oHashtable.Add("0_x_128_0_0", "MultiBindingContentTotal");

            // Groups 81 and 82 use only the third-segment values 0 and 1, mapped to the resources
            // ending in 1 and 2. Group 81 needs a fourth segment of 4, and group 82 needs 0.
            m_oHashtable.Add("0_x_81_0_4", "MultiBindingContent1");
            m_oHashtable.Add("0_x_81_1_4", "MultiBindingContent2");

            m_oHashtable.Add("0_x_82_0_0", "MultiBindingContent1");
            m_oHashtable.Add("0_x_82_1_0", "MultiBindingContent2");

            // Prefix 3 reuses the L1/L2/L3 pattern of group 130, but only for the fourth-segment
            // values 0, 1, 5, 9, 11 and 12.
            m_oHashtable.Add("3_x_130_0_0", "MultiBindingContentL1");
            m_oHashtable.Add("3_x_130_1_0", "MultiBindingContentL2");
            m_oHashtable.Add("3_x_130_2_0", "MultiBindingContentL3");

            m_oHashtable.Add("3_x_130_0_1", "MultiBindingContentL1");
            m_oHashtable.Add("3_x_130_1_1", "MultiBindingContentL2");
            m_oHashtable.Add("3_x_130_2_1", "MultiBindingContentL3");

            m_oHashtable.Add("3_x_130_0_5", "MultiBindingContentL1");
            m_oHashtable.Add("3_x_130_1_5", "MultiBindingContentL2");
            m_oHashtable.Add("3_x_130_2_5", "MultiBindingContentL3");

            m_oHashtable.Add("3_x_130_0_9", "MultiBindingContentL1");
            m_oHashtable.Add("3_x_130_1_9", "MultiBindingContentL2");
            m_oHashtable.Add("3_x_130_2_9", "MultiBindingContentL3");

            m_oHashtable.Add("3_x_130_0_11", "MultiBindingContentL1");
            m_oHashtable.Add("3_x_130_1_11", "MultiBindingContentL2");
            m_oHashtable.Add("3_x_130_2_11", "MultiBindingContentL3");

            m_oHashtable.Add("3_x_130_0_12", "MultiBindingContentL1");
            m_oHashtable.Add("3_x_130_1_12", "MultiBindingContentL2");
            m_oHashtable.Add("3_x_130_2_12", "MultiBindingContentL3");

            // As with prefix 0, group 128 at "_0_0" maps to Total.
            m_oHashtable.Add("3_x_128_0_0", "MultiBindingContentTotal");

            // Under group 128, a fourth segment of 1 or 2 maps to L1, not to L2 or L3.
            m_oHashtable.Add("3_x_128_0_1", "MultiBindingContentL1");
            m_oHashtable.Add("3_x_128_0_2", "MultiBindingContentL1");

            // Prefix 100, group 71: a third segment of 0 selects PulseOff, for each of the
            // fourth-segment values 2, 3 and 50.
            m_oHashtable.Add("100_x_71_0_2", "MultiBindingContentPulseOff");
            m_oHashtable.Add("100_x_71_0_3", "MultiBindingContentPulseOff");
            m_oHashtable.Add("100_x_71_0_50", "MultiBindingContentPulseOff");

            // A third segment of 1 selects PulseSwitchOff for the same three fourth-segment
            // values.
            m_oHashtable.Add("100_x_71_1_2", "MultiBindingContentPulseSwitchOff");
            m_oHashtable.Add("100_x_71_1_3", "MultiBindingContentPulseSwitchOff");
            m_oHashtable.Add("100_x_71_1_50", "MultiBindingContentPulseSwitchOff");

            // A third segment of 2 selects RegSuppressor, which completes the three-way split of
            // group 71.
            m_oHashtable.Add("100_x_71_2_2", "MultiBindingContentRegSuppressor");
            m_oHashtable.Add("100_x_71_2_3", "MultiBindingContentRegSuppressor");
            m_oHashtable.Add("100_x_71_2_50", "MultiBindingContentRegSuppressor");

            // Prefix 100 repeats the group 128 entries of prefix 3: Total at "_0_0" and L1 at
            // "_0_1" and "_0_2".
            m_oHashtable.Add("100_x_128_0_0", "MultiBindingContentTotal");

            m_oHashtable.Add("100_x_128_0_1", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_128_0_2", "MultiBindingContentL1");

            // Group 130 under prefix 100 covers the fourth-segment values 0 to 3, 5 to 7, 9 and 11
            // to 13. Value 4, 8 and 10 are not listed, so they fall back to the single-name
            // binding.
            m_oHashtable.Add("100_x_130_0_0", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_0", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_0", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_1", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_1", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_1", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_2", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_2", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_2", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_3", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_3", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_3", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_5", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_5", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_5", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_6", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_6", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_6", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_7", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_7", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_7", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_9", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_9", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_9", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_11", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_11", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_11", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_12", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_12", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_12", "MultiBindingContentL3");

            m_oHashtable.Add("100_x_130_0_13", "MultiBindingContentL1");
            m_oHashtable.Add("100_x_130_1_13", "MultiBindingContentL2");
            m_oHashtable.Add("100_x_130_2_13", "MultiBindingContentL3");

            // Prefix 101 has the same group 128 entries as prefixes 3 and 100.
            m_oHashtable.Add("101_x_128_0_0", "MultiBindingContentTotal");

            m_oHashtable.Add("101_x_128_0_1", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_128_0_2", "MultiBindingContentL1");

            // Group 130 under prefix 101 uses its own set of fourth-segment values, from 4 up to
            // 38, with the same L1/L2/L3 split on the third segment.
            m_oHashtable.Add("101_x_130_0_4", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_4", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_4", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_8", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_8", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_8", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_9", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_9", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_9", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_10", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_10", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_10", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_20", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_20", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_20", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_21", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_21", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_21", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_22", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_22", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_22", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_24", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_24", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_24", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_25", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_25", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_25", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_28", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_28", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_28", "MultiBindingContentL3");

            m_oHashtable.Add("101_x_130_0_38", "MultiBindingContentL1");
            m_oHashtable.Add("101_x_130_1_38", "MultiBindingContentL2");
            m_oHashtable.Add("101_x_130_2_38", "MultiBindingContentL3");

            // The third segment runs from 0 to 13 and gives two entries per LED number, red for
            // even values and green for odd ones. For example, 5 gives 5/2+1 = 3 and, being odd,
            // ends in "g", so the result is LED3g.
            m_oHashtable.Add("110_x_92_0_51", "MultiBindingContentLED1r");
            m_oHashtable.Add("110_x_92_1_51", "MultiBindingContentLED1g");
            m_oHashtable.Add("110_x_92_2_51", "MultiBindingContentLED2r");
            m_oHashtable.Add("110_x_92_3_51", "MultiBindingContentLED2g");
            m_oHashtable.Add("110_x_92_4_51", "MultiBindingContentLED3r");
            m_oHashtable.Add("110_x_92_5_51", "MultiBindingContentLED3g");
            m_oHashtable.Add("110_x_92_6_51", "MultiBindingContentLED4r");
            m_oHashtable.Add("110_x_92_7_51", "MultiBindingContentLED4g");
            m_oHashtable.Add("110_x_92_8_51", "MultiBindingContentLED5r");
            m_oHashtable.Add("110_x_92_9_51", "MultiBindingContentLED5g");
            m_oHashtable.Add("110_x_92_10_51", "MultiBindingContentLED6r");
            m_oHashtable.Add("110_x_92_11_51", "MultiBindingContentLED6g");
            m_oHashtable.Add("110_x_92_12_51", "MultiBindingContentLED7r");
            m_oHashtable.Add("110_x_92_13_51", "MultiBindingContentLED7g");

            // Group 93 maps third-segment values 0 to 2 to K1 to K3, only with a fourth segment of
            // 51.
            m_oHashtable.Add("110_x_93_0_51", "MultiBindingContentK1");
            m_oHashtable.Add("110_x_93_1_51", "MultiBindingContentK2");
            m_oHashtable.Add("110_x_93_2_51", "MultiBindingContentK3");

            // Group 96 maps 0 to 2 to the resources ending in 1 to 3, for both fourth-segment
            // values 10 and 11.
            m_oHashtable.Add("110_x_96_0_10", "MultiBindingContent1");
            m_oHashtable.Add("110_x_96_1_10", "MultiBindingContent2");
            m_oHashtable.Add("110_x_96_2_10", "MultiBindingContent3");

            m_oHashtable.Add("110_x_96_0_11", "MultiBindingContent1");
            m_oHashtable.Add("110_x_96_1_11", "MultiBindingContent2");
            m_oHashtable.Add("110_x_96_2_11", "MultiBindingContent3");

            // Group 97 under prefix 110 is listed only for fourth segment 11.
            m_oHashtable.Add("110_x_97_0_11", "MultiBindingContent1");
            m_oHashtable.Add("110_x_97_1_11", "MultiBindingContent2");
            m_oHashtable.Add("110_x_97_2_11", "MultiBindingContent3");

            // In group 98 the fourth segment changes the naming: with 10, the values 0 to 5 map to
            // DI1 to DI6.
            m_oHashtable.Add("110_x_98_0_10", "MultiBindingContentDI1");
            m_oHashtable.Add("110_x_98_1_10", "MultiBindingContentDI2");
            m_oHashtable.Add("110_x_98_2_10", "MultiBindingContentDI3");
            m_oHashtable.Add("110_x_98_3_10", "MultiBindingContentDI4");
            m_oHashtable.Add("110_x_98_4_10", "MultiBindingContentDI5");
            m_oHashtable.Add("110_x_98_5_10", "MultiBindingContentDI6");

            // With a fourth segment of 11, the same six third-segment values map to the plain
            // resources ending in 1 to 6.
            m_oHashtable.Add("110_x_98_0_11", "MultiBindingContent1");
            m_oHashtable.Add("110_x_98_1_11", "MultiBindingContent2");
            m_oHashtable.Add("110_x_98_2_11", "MultiBindingContent3");
            m_oHashtable.Add("110_x_98_3_11", "MultiBindingContent4");
            m_oHashtable.Add("110_x_98_4_11", "MultiBindingContent5");
            m_oHashtable.Add("110_x_98_5_11", "MultiBindingContent6");

            // Prefix 201 lists groups 97 and 98 only with fourth segment 11 and third segments 0
            // to 2, so group 98 there has three entries instead of the six under prefix 110.
            m_oHashtable.Add("201_x_97_0_11", "MultiBindingContent1");
            m_oHashtable.Add("201_x_97_1_11", "MultiBindingContent2");
            m_oHashtable.Add("201_x_97_2_11", "MultiBindingContent3");

            // A third segment of 3 to 5 under prefix 201, group 98 is not in the table and gets
            // the single-name fallback.
            m_oHashtable.Add("201_x_98_0_11", "MultiBindingContent1");
            m_oHashtable.Add("201_x_98_1_11", "MultiBindingContent2");
            m_oHashtable.Add("201_x_98_2_11", "MultiBindingContent3");
        }
    }
}
