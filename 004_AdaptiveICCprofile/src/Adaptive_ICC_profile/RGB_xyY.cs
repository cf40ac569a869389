/*
 * Converts an 8-bit RGB triple to CIE XYZ and xy chromaticity. Each channel is divided by 255,
 * raised to gamma, and then multiplied by the RX matrix that the caller sets.
 */
using System;


namespace Adaptive_ICC_profile
{
    public class RGB_xyY
    {
        public float iR { get; set; }
        public float iG { get; set; }
        public float iB { get; set; }
        public float RX11 { get; set; }
        public float RX12 { get; set; }
        public float RX13 { get; set; }
        public float RX21 { get; set; }
        public float RX22 { get; set; }
        public float RX23 { get; set; }
        public float RX31 { get; set; }
        public float RX32 { get; set; }
        public float RX33 { get; set; }
        public float gamma { get; set; }

        public float R()
        {
            // iR is float, so this is not integer division. An input of 255 gives 1 and 0 gives 0
            // for any positive gamma, so a pure primary yields one column of the matrix.
            return ((float)Math.Pow(iR / 0xFF, gamma));
        }
        public float G()
        {
            return ((float)Math.Pow(iG / 0xFF, gamma));
        }
        public float B()
        {
            return ((float)Math.Pow(iB / 0xFF, gamma));
        }

        public float X()
        {
            return (RX11 * R() + RX12 * G() + RX13 * B());
        }
        public float Y()
        {
            return (RX21 * R() + RX22 * G() + RX23 * B());
        }
        public float Z()
        {
            return (RX31 * R() + RX32 * G() + RX33 * B());
        }


        public float sx()
        {
            // For black, X + Y + Z is 0 and 0/0 is NaN, so the result is forced to 0 instead.
            float data = X() / (X() + Y() + Z());
            if (float.IsNaN(data)) data = 0;
            return data;
        }
        public float sy()
        {
            float data = Y() / (X() + Y() + Z());
            if (float.IsNaN(data)) data = 0;
            return data;
        }
    }


}
