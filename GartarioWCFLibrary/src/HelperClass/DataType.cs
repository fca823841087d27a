using GartarioWCFLibrary.Model;

namespace GartarioWCFLibrary.HelperClass
{
    /// <summary>
    /// Reinterprets raw bits between float, double and ulong through one overlapping struct, with
    /// no numeric conversion, so values survive a round trip through a 64-bit field unchanged.
    /// </summary>
    public static class DataType
    {
        /// <summary>
        /// Returns the bit pattern of a float value as ulong
        /// </summary>
        /// <param name="fIn">float value </param>
        /// <returns>ulong value</returns>
        public static ulong GetU64(float fIn)
        {
            DataTypeConvert tumDataType = new DataTypeConvert();

            // Zeroing the whole ulong first matters because a float only fills the low four bytes,
            // so the upper 32 bits of the result are always 0.
            tumDataType.u64 = 0L;
            tumDataType.f32 = fIn;
            return tumDataType.u64;
        }

        /// <summary>
        /// Returns the bit pattern of a double value as ulong
        /// </summary>
        /// <param name="dIn">double value </param>
        /// <returns>ulong value</returns>
        public static ulong GetU64(double dIn)
        {
            DataTypeConvert tumDataType = new DataTypeConvert();

            tumDataType.u64 = 0L;
            tumDataType.f64 = dIn;
            return tumDataType.u64;
        }

        /// <summary>
        /// Returns a float value from the bit pattern in a ulong value 
        /// </summary>
        /// <param name="unIn">ulong value </param>
        /// <returns>float value</returns>
        public static float GetF32(ulong unIn)
        {
            DataTypeConvert tumDataType = new DataTypeConvert();

            // Only the low four bytes of the ulong reach the float, so the upper 32 bits of unIn
            // are ignored.
            tumDataType.f32 = 0f;
            tumDataType.u64 = unIn;
            return tumDataType.f32;
        }

        /// <summary>
        /// Returns a double value from the bit pattern in a ulong value 
        /// </summary>
        /// <param name="unIn">ulong value </param>
        /// <returns>double value</returns>
        public static double GetF64(ulong unIn)
        {
            DataTypeConvert tumDataType = new DataTypeConvert();

            tumDataType.f64 = 0;
            tumDataType.u64 = unIn;
            return tumDataType.f64;
        }


        /// <summary>
        /// All three fields share offset 0, so writing one field and reading another gives its bit
        /// pattern. Any new field must also sit at offset 0.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct DataTypeConvert
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public ulong u64;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public float f32;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public double f64;
        };
    }
}
