using System;
using System.Runtime.InteropServices;

namespace GartarioServiceLibrary.HelperClass
{
    class DataType
    {
        /// <summary>
        /// All fields start at offset 0, so writing one field and reading another reinterprets the
        /// same bits.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct DataTypeConvert
        {
            [FieldOffset(0)]
            public ulong u64;
            [FieldOffset(0)]
            public float f32;
            [FieldOffset(0)]
            public double f64;
        }

        /// <summary>
        /// Gibt den Uint64 Wert eines Float Wertes als Float zurück
        /// </summary>
        /// <param name="fIn"></param>
        /// <returns></returns>
        public float GetU64(float fIn)
        {
            DataTypeConvert oTypeConvert;

            // u64 is zeroed first so the upper 4 bytes are 0 when only the 4-byte float is
            // written. The result is the bit pattern as a number, not the value. For example, 1.0f
            // has bits 0x3F800000, which gives 1065353216.0.
            oTypeConvert.u64 = 0;
            oTypeConvert.f32 = fIn;
            return (float)oTypeConvert.u64;
        }

        /// <summary>
        /// Gibt den Uint64 Wert eines Float Wertes als Float zurück
        /// </summary>
        /// <param name="dIn"></param>
        /// <returns></returns>
        public float GetU64(double dIn)
        {
            DataTypeConvert oTypeConvert;

            oTypeConvert.u64 = 0;
            oTypeConvert.f64 = dIn;
            // The 64-bit pattern is converted to float, so low bits of large patterns are rounded
            // away.
            return (float)oTypeConvert.u64;
        }

        /// <summary>
        /// Gibt den Float(4 Byte) Wert eines Uint64 Wertes zurück
        /// </summary>
        /// <param name="unIn"></param>
        /// <returns></returns>
        public float GetF32(ulong unIn)
        {
            DataTypeConvert oTypeConvert;

            // On little-endian machines, f32 reads only the low 4 bytes of unIn. The upper 32 bits
            // are ignored.
            oTypeConvert.f32 = 0;
            oTypeConvert.u64 = unIn;
            return oTypeConvert.f32;
        }

        /// <summary>
        /// Gibt den Float(8 Byte) Wert eines Uint64 Wertes zurück
        /// </summary>
        /// <param name="unIn"></param>
        /// <returns></returns>
        public double GetF64(ulong unIn)
        {
            DataTypeConvert oTypeConvert;

            // All 8 bytes of unIn form the double.
            oTypeConvert.f64 = 0;
            oTypeConvert.u64 = unIn;
            return oTypeConvert.f64;
        }

    }
}
