/*
 * Decodes fields of a base EDID block held flat in raw: the manufacturer letters, the product
 * code, a name from a fixed byte range, the display gamma, and the ten-bit chromaticities of the
 * red, green, blue and white points. check() accepts the block only when all eight coordinates
 * fall inside fixed windows.
 */
using System;

namespace Adaptive_ICC_profile
{
    public class EDID_TRAN
    {
        public byte[] raw { get; set; }

        public string ID_Manufacturer_Name()
        {
            string s = null;
            // Three 5-bit letters are packed into bytes 8 and 9, and adding 0x40 maps 1 to 'A'.
            // Bytes 0x04 and 0x21 give 1, 1, 1, which is "AAA". Starting s at null works because
            // string concatenation treats null as empty.
            s = s + (Char)(raw[8] % 128 / 4 + 0x40);
            s = s + (Char)(raw[8] % 4 * 8 + raw[9] / 32 + 0x40);
            s = s + (Char)(raw[9] % 32 + 0x40);
            return s;
        }

        public string ID_Product_Code()
        {
            string s = null;
            // The code is stored low byte first, so raw[10] = 0x34 and raw[11] = 0x12 print as
            // "1234".
            s = s + raw[11].ToString("X2");
            s = s + raw[10].ToString("X2");
            return s;
        }

        public string Model_Name()
        {
            string s = null;
            // Takes exactly 13 bytes from fixed index 113, so the result is whatever sits there,
            // padding bytes included.
            for (int i = 113; i < 126; i++)
            {
                s = s + ((Char)raw[i]);
            }
            return s;
        }

        public float Display_Gamma()
        {
            // Gamma is stored as gamma × 100 − 100, so a byte of 120 gives 2.20.
            return ((float)(raw[23] + 100) / 100);
        }

        public float Red_x()
        {
            // Each coordinate has ten bits: the high eight come from its own byte and the low two
            // from a bit pair in byte 25 or 26. The value over 1024 is rounded to three decimals
            // by adding 0.0005 and truncating. For example, raw[27] = 163 and raw[25] = 0x80 give
            // 654 / 1024 = 0.63867, which becomes 0.639.
            return (int)((((raw[27] * 4) + (raw[25] / 64)) / 1024.0f + 0.0005)*1000)/(float)1000;
        }

        public float Red_y()
        {
            return (int)((((raw[28] * 4) + ((raw[25] % 64) / 16)) / 1024.0f + 0.0005)*1000)/(float)1000;
        }

        public float Green_x()
        {
            return (int)((((raw[29] * 4) + ((raw[25] % 16) / 4)) / 1024.0f + 0.0005)*1000) / (float)1000;
        }

        public float Green_y()
        {
            return (int)((((raw[30] * 4) + ((raw[25] % 4))) / 1024.0f + 0.0005)*1000)/(float)1000;
        }

        public float Blue_x()
        {
            return (int)((((raw[31] * 4) + (raw[26] / 64)) / 1024.0f + 0.0005) * 1000) / (float)1000;
        }

        public float Blue_y()
        {
            return (int)((((raw[32] * 4) + ((raw[26] % 64) / 16)) / 1024.0f + 0.0005) * 1000) / (float)1000;
        }

        public float White_x()
        {
            return (int)((((raw[33] * 4) + ((raw[26] % 16) / 4)) / 1024.0f + 0.0005) * 1000) / (float)1000;
        }

        public float White_y()
        {
            return (int)((((raw[34] * 4) + (raw[26] % 4)) / 1024.0f + 0.0005) * 1000) / (float)1000;
        }
		
        public bool check()
        {
            bool isPass = false;
            // Every bound is inclusive. The program's SaveFile writes a profile only when this
            // returns true.
            if (Red_x() >= 0.540F && Red_x() <= 0.740F && Red_y() >= 0.250F && Red_y() <= 0.370F && Green_x() >= 0.130F && Green_x() <= 0.370F && Green_y() >= 0.530F && Green_y() <= 0.840F && Blue_x() >= 0.100F && Blue_x() <= 0.190F && Blue_y() >= 0.030F && Blue_y() <= 0.160F && White_x() >= 0.283F && White_x() <= 0.380F && White_y() >= 0.299F && White_y() <= 0.390F) { isPass = true; }
            return isPass;
        }

    }
}
