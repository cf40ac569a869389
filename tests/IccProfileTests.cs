/*
 * Builds synthetic EDID blocks, runs icm_cover.exe under Mono in a throwaway folder, and reads the
 * profile it writes back through ICC_Binary2String. It then checks the profile's XYZ rows and
 * curves against what EDID_TRAN decodes from the same bytes. The other facts test the pieces
 * alone: EDID decoding, loading base and extension blocks from the file named by WMI_MONITOR_EDID,
 * out-of-gamut RGB encoding, and write-then-read round trips of XYZ values and MHC2 gains.
 */
using System;
using System.Diagnostics;
using System.IO;
using Adaptive_ICC_profile;
using Xunit;

namespace Tests
{
    public class IccProfileTests
    {
        /// <summary>
        /// A 128-byte EDID base block with the given chromaticities, gamma byte 120 (2.2),
        /// manufacturer DEL and product code 1234.
        /// </summary>
        static byte[] Edid(double rx, double ry, double gx, double gy, double bx, double by, double wx, double wy)
        {
            var e = new byte[128];
            // The fixed eight-byte header that starts every EDID base block.
            new byte[] { 0, 255, 255, 255, 255, 255, 255, 0 }.CopyTo(e, 0);
            // Bytes 10-11 hold the product code low byte first, so 0x34, 0x12 is 0x1234, which the
            // decoder reports as the text 1234; byte 23 stores gamma as gamma × 100 − 100, so 120
            // means 2.2.
            e[8] = 0x10; e[9] = 0xAC; e[10] = 0x34; e[11] = 0x12; e[23] = 120;
            // Each chromaticity becomes a 10-bit fraction of 1024: red x 0.640 gives 655.36,
            // rounded to 655, and white x 0.3127 gives 320.
            var v = Array.ConvertAll(new[] { rx, ry, gx, gy, bx, by, wx, wy }, c => (int)Math.Round(c * 1024));
            // Bytes 25-26 take the low two bits of each value, two bits per value from the top
            // down, and bytes 27-34 take the high eight; for red x 655 that is 3 in bits 7-6 of
            // byte 25 and 163 in byte 27.
            e[25] = (byte)(((v[0] & 3) << 6) | ((v[1] & 3) << 4) | ((v[2] & 3) << 2) | (v[3] & 3));
            e[26] = (byte)(((v[4] & 3) << 6) | ((v[5] & 3) << 4) | ((v[6] & 3) << 2) | (v[7] & 3));
            for (int i = 0; i < 8; i++) e[27 + i] = (byte)(v[i] >> 2);
            return e;
        }

        static readonly byte[] SrgbEdid = Edid(0.640, 0.330, 0.300, 0.600, 0.150, 0.060, 0.3127, 0.3290);

        /// <summary>
        /// Runs icm_cover.exe from a folder of its own, as a user would, on the given EDID file,
        /// and returns the profile path it writes to.
        /// </summary>
        static string RunIcmCover(byte[] edid)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(dir, "configs", "ColorManager"));
            string built = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in new[] { "icm_cover.exe", "Adaptive_ICC_profile.dll", "System.Management.dll", Path.Combine("configs", "ColorManager", "template.icm") })
            {
                File.Copy(Path.Combine(built, file), Path.Combine(dir, file));
            }
            File.WriteAllBytes(Path.Combine(dir, "monitor.edid"), edid);

            var start = new ProcessStartInfo("mono", "icm_cover.exe") { WorkingDirectory = dir, UseShellExecute = false };
            // MONO_IOMAP=all lets Mono match paths case-insensitively and accept backslashes, and
            // WMI_MONITOR_EDID points the child at the EDID file written above.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["WMI_MONITOR_EDID"] = Path.Combine(dir, "monitor.edid");
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            return Path.Combine(dir, "configs", "ColorManager", "sRGB_110.icm");
        }

        [Fact]
        public void IcmCoverWritesTheMonitorsProfile()
        {
            string profile = RunIcmCover(SrgbEdid);

            var icc = new ICC_Binary2String { bs = File.ReadAllBytes(profile) };
            float[,] xyz = icc.nCIEXYZ_XYZ();
            // D50 as Color_matrix fixes it: x 0.3457, y 0.3585, Y 1.
            float[] d50 = { 0.3457f / 0.3585f, 1.0f, (1 - 0.3457f - 0.3585f) / 0.3585f };
            // The three colorant rows must add up to D50: about 0.9643, 1 and 0.8251, compared to
            // three decimals.
            for (int c = 0; c < 3; c++)
            {
                Assert.Equal(d50[c], xyz[0, c] + xyz[1, c] + xyz[2, c], 3);
            }
            var edid = new EDID_TRAN { raw = SrgbEdid };
            float[,] primaries = { { edid.Red_x(), edid.Red_y() }, { edid.Green_x(), edid.Green_y() }, { edid.Blue_x(), edid.Blue_y() } };
            // Each colorant's X/(X+Y+Z) and Y/(X+Y+Z) must still equal the EDID primary, so
            // reaching D50 may scale a colorant but not move its chromaticity.
            for (int p = 0; p < 3; p++)
            {
                float sum = xyz[p, 0] + xyz[p, 1] + xyz[p, 2];
                Assert.Equal(primaries[p, 0], xyz[p, 0] / sum, 3);
                Assert.Equal(primaries[p, 1], xyz[p, 1] / sum, 3);
            }
            Assert.Equal(edid.White_x() / edid.White_y(), xyz[3, 0], 3);
            Assert.Equal(1f, xyz[3, 1], 3);
            Assert.Equal((1 - edid.White_x() - edid.White_y()) / edid.White_y(), xyz[3, 2], 3);
            // A single-gamma curve stores gamma as u8Fixed8, so 2.2 × 256 = 563.2 is kept as 563 =
            // 2 × 256 + 51 and reads back as 2.19921875, compared exactly.
            Assert.Equal(new[] { 2 + 51 / 256f, 2 + 51 / 256f, 2 + 51 / 256f }, icc.nCIEXYZ_TRC());
            Assert.True(File.GetAttributes(profile).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void IcmCoverWritesNothingForAnImplausibleEdid()
        {
            // Only the white point differs from SrgbEdid; the tool must still exit with 0 yet
            // write no profile.
            string profile = RunIcmCover(Edid(0.640, 0.330, 0.300, 0.600, 0.150, 0.060, 0.2, 0.2));

            Assert.False(File.Exists(profile));
        }

        [Fact]
        public void EdidTranDecodesIdentityAndChromaticity()
        {
            var edid = new EDID_TRAN { raw = SrgbEdid };

            Assert.Equal("DEL", edid.ID_Manufacturer_Name());
            Assert.Equal("1234", edid.ID_Product_Code());
            // Exact float comparisons work because the decoded fractions come back rounded:
            // 655/1024 ≈ 0.6396 is expected as 0.64, and 320/1024 = 0.3125 as 0.313.
            Assert.Equal(0.64f, edid.Red_x());
            Assert.Equal(0.33f, edid.Red_y());
            Assert.Equal(0.3f, edid.Green_x());
            Assert.Equal(0.6f, edid.Green_y());
            Assert.Equal(0.15f, edid.Blue_x());
            Assert.Equal(0.06f, edid.Blue_y());
            Assert.Equal(0.313f, edid.White_x());
            Assert.Equal(0.329f, edid.White_y());
            Assert.Equal(2.2f, edid.Display_Gamma());
            Assert.True(edid.check());
        }

        [Fact]
        public void EdidBlockReadsTheBaseAndExtensionBlocks()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".edid");
            var edid = new byte[256];
            SrgbEdid.CopyTo(edid, 0);
            // 0x02 is the tag byte of a CEA-861 extension block, so the file holds a base block
            // and one extension, the second row starting at file byte 128.
            edid[128] = 0x02;
            File.WriteAllBytes(file, edid);
            Environment.SetEnvironmentVariable("WMI_MONITOR_EDID", file);

            byte[,] blocks = new EDID_READ2().EdidBlock();

            Assert.Equal(SrgbEdid[10], blocks[0, 10]);
            Assert.Equal(0x02, blocks[1, 0]);
        }

        [Fact]
        public void OutOfGamutChannelEncodesAsZero()
        {
            var rgb = new XYZ_RGB { X = -0.5, Y = 0.5, Z = 1, XR11 = 1, XR22 = 1, XR33 = 1, gamma = 2.2 };

            Assert.Equal(0, rgb.IGR());
        }

        [Fact]
        public void NegativeXyzValueRoundTrips()
        {
            byte[] template = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configs", "ColorManager", "template.icm"));
            var xyz = new float[5, 3];
            xyz[0, 0] = -0.25f;
            xyz[0, 1] = 0.5f;

            // ICC XYZ numbers are s15Fixed16, so -0.25 is stored as -16384/65536 and 0.5 as
            // 32768/65536; both are exact, so the read-back needs no tolerance.
            byte[] written = new ICC_String2Binary { bs = template, XYZ = xyz, TRC = new[] { 1.8f, 1.8f, 1.8f } }.cs();

            float[,] read = new ICC_Binary2String { bs = written }.nCIEXYZ_XYZ();
            Assert.Equal(-0.25f, read[0, 0]);
            Assert.Equal(0.5f, read[0, 1]);
        }

        [Fact]
        public void Mhc2GainsRoundTrip()
        {
            // Header, one tag entry, then the MHC2 tag at 144: channel sub-blocks at +36, +52
            // and +68 (gain at their +12) and the 3x4 matrix at +84.
            var profile = new byte[144 + 132];
            // Header fields are big-endian, so each small value sits in the last byte of its four:
            // tag count 1 at 128, tag offset 144 at 136, tag size 132 at 140.
            profile[131] = 1;
            for (int i = 0; i < 4; i++) profile[132 + i] = (byte)"MHC2"[i];
            profile[139] = 144;
            profile[143] = 132;
            // The MHC2 tag's own offset fields at +20 to +32 are also big-endian and point at the
            // matrix and the three channel sub-blocks.
            profile[144 + 23] = 84;
            profile[144 + 27] = 36;
            profile[144 + 31] = 52;
            profile[144 + 35] = 68;

            // 1.0, 0.5 and 0.25 are powers of two, so fixed-point storage keeps them exactly and
            // doubles can be compared directly.
            byte[] written = new ICC_String2BinaryMHC2Gain { bs = profile, Gain = new[] { 1.0, 0.5, 0.25 } }.cs();

            Assert.Equal(new[] { 1.0, 0.5, 0.25 }, new ICC_Binary2StringMHC2Gain { bs = written }.Mhc2tag().Gain);
        }
    }
}
