/*
 * Builds the 3×3 matrix that takes linear RGB to CIE XYZ from the xy chromaticities of three
 * primaries and a white point, and also builds its inverse. Each point's z is 1 − x − y. M is the
 * inverse of the primaries matrix, whose columns are (x, y, z) for R, G and B. N is the white
 * point's XYZ with Y = 1, and T = M·N gives one scale per primary. RX is the primaries matrix with
 * each column multiplied by its scale, and XR is RX inverted. Nothing is cached: every public call
 * recomputes the whole chain from the current properties, so all of them must be set first.
 */
namespace Adaptive_ICC_profile
{
    public class Color_space_info
    {
        public float Wx { get; set; }
        public float Wy { get; set; }
        public float Rx { get; set; }
        public float Ry { get; set; }
        public float Gx { get; set; }
        public float Gy { get; set; }
        public float Bx { get; set; }
        public float By { get; set; }
        public float gamma { get; set; }

        private float Wz()
        {
            return 1 - Wx - Wy;
        }
        private float Rz()
        {
            return 1 - Rx - Ry;
        }
        private float Gz()
        {
            return 1 - Gx - Gy;
        }
        private float Bz()
        {
            return 1 - Bx - By;
        }

        /// <summary>
        /// Determinant of the primaries matrix, by the rule of Sarrus. It is zero when the three
        /// primaries lie on one line in the xy plane. Float division by it then yields infinities
        /// or NaN instead of throwing, and these spread into every M, T, RX and XR value.
        /// </summary>
        private float detA()
        {
            return Rx * Gy * Bz() + Gx * By * Rz() + Bx * Ry * Gz() - Bx * Rz() * Gy - Gx * Bz() * Ry - Rx * Gz() * By;
        }

        /// <summary>
        /// M11 to M33 are the adjugate of the primaries matrix divided by detA, which is its
        /// inverse, with Mij in row i and column j.
        /// </summary>
        private float M11()
        {
            return (Gy * Bz() - By * Gz()) / detA();
        }
        private float M12()
        {
            return (Gz() * Bx - Bz() * Gx) / detA();
        }
        private float M13()
        {
            return (Gx * By - Bx * Gy) / detA();
        }
        private float M21()
        {
            return (By * Rz() - Ry * Bz()) / detA();
        }
        private float M22()
        {
            return (Bz() * Rx - Rz() * Bx) / detA();
        }
        private float M23()
        {
            return (Bx * Ry - Rx * By) / detA();
        }
        private float M31()
        {
            return (Ry * Gz() - Gy * Rz()) / detA();
        }
        private float M32()
        {
            return (Rz() * Gx - Gz() * Rx) / detA();
        }
        private float M33()
        {
            return (Rx * Gy - Gx * Ry) / detA();
        }


        /// <summary>
        /// N1, N2 and N3 are the white point's XYZ with Y fixed at 1, so X = x / y and Z = z / y.
        /// For x = 0.313 and y = 0.329 that is about 0.951, 1 and 1.088. A Wy of zero makes N1 and
        /// N3 infinite.
        /// </summary>
        private float N1()
        {
            return Wx / Wy;
        }
        private float N2()
        {
            return 1;
        }
        private float N3()
        {
            return (Wz()) / Wy;
        }



        /// <summary>
        /// TR, TG and TB solve P·T = N, so the scaled primaries add up to the white point.
        /// </summary>
        private float TR()
        {
            return M11() * N1() + M12() * N2() + M13() * N3();
        }
        private float TG()
        {
            return M21() * N1() + M22() * N2() + M23() * N3();
        }
        private float TB()
        {
            return M31() * N1() + M32() * N2() + M33() * N3();
        }

        /// <summary>
        /// RX11 to RX33 form the RGB-to-XYZ matrix: column j is primary j's (x, y, z) times its
        /// scale. Because the scales solve P·T = N, RX21 + RX22 + RX23 equals 1, so full-scale R =
        /// G = B maps to the white point with Y = 1.
        /// </summary>
        public float RX11()
        {
            return Rx * TR();
        }
        public float RX12()
        {
            return Gx * TG();
        }
        public float RX13()
        {
            return Bx * TB();
        }
        public float RX21()
        {
            return Ry * TR();
        }
        public float RX22()
        {
            return Gy * TG();
        }
        public float RX23()
        {
            return By * TB();
        }
        public float RX31()
        {
            return Rz() * TR();
        }
        public float RX32()
        {
            return Gz() * TG();
        }
        public float RX33()
        {
            return Bz() * TB();
        }

        /// <summary>
        /// Determinant of RX, held in double although the RX entries it multiplies are float.
        /// </summary>
        private double detRX()
        {
            return (RX11() * RX22() * RX33() + RX12() * RX23() * RX31() +
                RX13() * RX21() * RX32() - RX11() * RX32() *
                RX23() - RX12() * RX33() * RX21() - RX13() * RX31() * RX22());
        }

        /// <summary>
        /// XR11 to XR33 invert RX the same way M inverts the primaries matrix, giving the
        /// XYZ-to-linear-RGB matrix.
        /// </summary>
        public double XR11()
        {
            return ((RX22() * RX33() - RX23() * RX32()) / detRX());
        }
        public double XR12()
        {
            return ((RX13() * RX32() - RX12() * RX33()) / detRX());
        }
        public double XR13()
        {
            return ((RX12() * RX23() - RX13() * RX22()) / detRX());
        }
        public double XR21()
        {
            return ((RX23() * RX31() - RX21() * RX33()) / detRX());
        }
        public double XR22()
        {
            return ((RX11() * RX33() - RX13() * RX31()) / detRX());
        }
        public double XR23()
        {
            return ((RX13() * RX21() - RX23() * RX11()) / detRX());
        }
        public double XR31()
        {
            return ((RX21() * RX32() - RX22() * RX31()) / detRX());
        }
        public double XR32()
        {
            return ((RX12() * RX31() - RX32() * RX11()) / detRX());
        }
        public double XR33()
        {
            return ((RX11() * RX22() - RX12() * RX21()) / detRX());
        }
    }
}
