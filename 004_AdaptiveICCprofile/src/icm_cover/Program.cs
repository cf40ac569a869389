/*
 * Writes a monitor ICC profile derived from the monitor's EDID. Main reads the EDID through WMI,
 * flattens it into the static EDID_e1 and builds an RGB-to-XYZ matrix from the EDID primaries. It
 * turns that matrix into XYZ rows for red, green, blue, white and black, then writes them with the
 * EDID gamma into a template profile and saves the result under the program folder. EDID_e1 is
 * shared state that xy2XYZ, SaveFile and CalcGain2MHC2tag read, so EDIDtransform must run before
 * them.
 */
using System;
using System.Management;
using System.Linq;
using Adaptive_ICC_profile;//引用
using System.IO;

namespace icm_cover
{
    class Program
    {
        static EDID_TRAN EDID_e1 = new EDID_TRAN();
		static float[,] nCIEXYZ = new float[5,3];

        private static byte[] ICCdata_original;

        public static byte[,] EDID_byte_bios()//讀取EDID
        {
            return new Adaptive_ICC_profile.EDID_READ2().EdidBlock();
        }

        /// <summary>
        /// Returns the same 256×256 shape as EdidBlock, with only row 0 filled from a local
        /// 256-byte buffer, so the result can go through EDIDtransform in place of the WMI
        /// reader's.
        /// </summary>
        public byte[,] EDID_byte()//抄底版EDID讀取器
        {
            byte[] EDID = new byte[256];

            byte[,] EDID_byte = new byte[256, 256];
            int s = EDID.Length;
            for (int i = 0; i < s; i++)
            {
                EDID_byte[0, i] = EDID[i];
            }
            return EDID_byte;
        }

        public static byte[] ReadBi(string path)//讀二進制檔
        {
            return File.ReadAllBytes(path);//第一種方式
        }

        public static byte[] ApplyIcc(byte[] ICCdata, float[,] nXYZ, float gamma)//套用ICC
        {
            // The template bytes and the five XYZ rows go into ICC_String2Binary, its TRC is set
            // to the single EDID gamma for all three channels, and cs() returns the new profile
            // bytes.
            Adaptive_ICC_profile.ICC_String2Binary ISB = new Adaptive_ICC_profile.ICC_String2Binary
            {
                bs = ICCdata,
                XYZ = nXYZ,
            };
            ISB.TRC = new float[3]{ gamma,gamma,gamma};
            return ISB.cs();
        }

        public byte[] ApplyMHC2Gain(byte[] ICCdata, double[] gain)
        {
            Adaptive_ICC_profile.ICC_String2BinaryMHC2Gain ISB = new Adaptive_ICC_profile.ICC_String2BinaryMHC2Gain
            {
                bs = ICCdata,
                Gain = gain,
            };
            return ISB.cs();
        }
        

        /// <summary>
        /// Unlike Color_matrix, this builds the matrix from the EDID white point. A target of x =
        /// 0.3127, y = 0.3290, Y = 1 is converted to XYZ and handed with XR to the object whose
        /// IGR, IGG and IGB results become the gain inputs. EDID_e1 must already be loaded.
        /// </summary>
        public double[] CalcGain2MHC2tag(byte[] IccData)
        {
            Adaptive_ICC_profile.Color_space_info Mx =
            new Adaptive_ICC_profile.Color_space_info();
            Mx.Rx = EDID_e1.Red_x();
            Mx.Ry = EDID_e1.Red_y();
            Mx.Gx = EDID_e1.Green_x();
            Mx.Gy = EDID_e1.Green_y();
            Mx.Bx = EDID_e1.Blue_x();
            Mx.By = EDID_e1.Blue_y();
            Mx.Wx = EDID_e1.White_x();
            Mx.Wy = EDID_e1.White_y();
            Mx.gamma = EDID_e1.Display_Gamma();

            Adaptive_ICC_profile.xy_XYZ XYZ = 
            new Adaptive_ICC_profile.xy_XYZ();
            Adaptive_ICC_profile.XYZ_RGB_EOTF2084 RGB =
            new Adaptive_ICC_profile.XYZ_RGB_EOTF2084();
            Adaptive_ICC_profile.ICC_Binary2StringMHC2Gain ISB = new Adaptive_ICC_profile.ICC_Binary2StringMHC2Gain
            { bs = IccData };
            Adaptive_ICC_profile.MHC2GAIN gain = new Adaptive_ICC_profile.MHC2GAIN();
            Adaptive_ICC_profile.MHC2WGAIN gainTag = new Adaptive_ICC_profile.MHC2WGAIN();

            RGB.XR11 = Mx.XR11();
            RGB.XR12 = Mx.XR12();
            RGB.XR13 = Mx.XR13();
            RGB.XR21 = Mx.XR21();
            RGB.XR22 = Mx.XR22();
            RGB.XR23 = Mx.XR23();
            RGB.XR31 = Mx.XR31();
            RGB.XR32 = Mx.XR32();
            RGB.XR33 = Mx.XR33();

            XYZ.x = 0.3127f;
            XYZ.y = 0.3290f;
            XYZ.Y = 1;

            RGB.X = XYZ.X();
            RGB.Y = XYZ.Y;
            RGB.Z = XYZ.Z();

            gain.CR = (float)RGB.IGR();
            gain.CG = (float)RGB.IGG();
            gain.CB = (float)RGB.IGB();
            gainTag.Gain = new double[3] { gain.R_gain(), gain.G_gain(), gain.B_gain() };
            return gainTag.Gain;
        }

        private static EDID_TRAN EDIDtransform(byte[,] grid)
        {
            EDID_TRAN edid = new EDID_TRAN();
            // Cast<byte>() walks the 2-D array row by row, so row 0 fills indexes 0–255 and row 1
            // starts at 256. EDID_TRAN's indexes 8 to 126 therefore all read block 0.
            edid.raw = grid.Cast<byte>().ToArray(); return edid;
        }

        private static Color_space_info Color_matrix(EDID_TRAN e1)
        {
            // The white point is fixed at x = 0.3457, y = 0.3585 instead of being read from the
            // EDID, so the matrix maps full-scale RGB to that white with Y = 1.
            Adaptive_ICC_profile.Color_space_info Mx =
            new Adaptive_ICC_profile.Color_space_info
            {
                Rx = e1.Red_x(),
                Ry = e1.Red_y(),
                Gx = e1.Green_x(),
                Gy = e1.Green_y(),
                Bx = e1.Blue_x(),
                By = e1.Blue_y(),
                Wx = 0.3457f,//歐洲線
                Wy = 0.3585f,//歐洲線
                gamma = e1.Display_Gamma(),
            };
            return Mx;
        }

        private static float[,] xy2XYZ(Adaptive_ICC_profile.Color_space_info a1, EDID_TRAN e1)
        {
            Adaptive_ICC_profile.RGB_xyY rgb =
            new Adaptive_ICC_profile.RGB_xyY();
            float[,] X2YZ = new float[5, 3];

            rgb.RX11 = a1.RX11();
            rgb.RX12 = a1.RX12();
            rgb.RX13 = a1.RX13();
            rgb.RX21 = a1.RX21();
            rgb.RX22 = a1.RX22();
            rgb.RX23 = a1.RX23();
            rgb.RX31 = a1.RX31();
            rgb.RX32 = a1.RX32();
            rgb.RX33 = a1.RX33();

            rgb.gamma = a1.gamma;

            // Setting one channel to 255 and the others to 0 makes the row equal one column of RX.
            rgb.iR = 255;
            rgb.iG = 0;
            rgb.iB = 0;
            X2YZ[0, 0] = rgb.X();
            X2YZ[0, 1] = rgb.Y();
            X2YZ[0, 2] = rgb.Z();

            rgb.iR = 0;
            rgb.iG = 255;
            rgb.iB = 0;
            X2YZ[1, 0] = rgb.X();
            X2YZ[1, 1] = rgb.Y();
            X2YZ[1, 2] = rgb.Z();

            rgb.iR = 0;
            rgb.iG = 0;
            rgb.iB = 255;
            X2YZ[2, 0] = rgb.X();
            X2YZ[2, 1] = rgb.Y();
            X2YZ[2, 2] = rgb.Z();

            float x = e1.White_x();
            float y = e1.White_y();

            // This row uses the EDID white with Y = 1, not the fixed white the matrix was built
            // on. For x = 0.313 and y = 0.329 it is about 0.951, 1 and 1.088.
            X2YZ[3, 0] = x / y;
            X2YZ[3, 1] = 1;
            X2YZ[3, 2] = (1 - x - y) / y;

            rgb.iR = 0;
            rgb.iG = 0;
            rgb.iB = 0;
            // All channels at 0 raise 0 to a positive gamma, so the black row is all zeros.
            X2YZ[4, 0] = rgb.X();
            X2YZ[4, 1] = rgb.Y();
            X2YZ[4, 2] = rgb.Z();

            return X2YZ;
        }


        public static byte[] LoadFromFile()//從檔案讀取ICC
        {
            try
            {
                // Returns null when the template is missing, which makes Main skip writing. Any
                // exception is printed and rethrown.
                string templatePath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                templatePath = templatePath + @"configs\ColorManager\template.icm";
                if (File.Exists(templatePath))
                {
                    return Program.ReadBi(templatePath);//第一種方式
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public static void SaveFile(byte[] IccData)
        {
            // Nothing is written unless every EDID chromaticity passes check(), so an out-of-range
            // EDID leaves any earlier profile in place.
            if (EDID_e1.check())
            {
                string CurrentDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"configs\ColorManager";
                System.IO.Directory.CreateDirectory(CurrentDir);//如果de不存在他會去創一個新的
                string filename = CurrentDir + @"\sRGB_110.icm";
                // An existing profile is made writable before the write and read-only again after
                // it.
                if (File.Exists(filename))//🔓
                {
                    FileAttributes attributes1 = File.GetAttributes(filename);
                    attributes1 = attributes1 & ~FileAttributes.ReadOnly;
                    File.SetAttributes(filename, attributes1);
                }

                // FileMode.Create truncates an existing file, which is why the read-only flag is
                // cleared before this point.
                FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
                fs.Write(IccData, 0, IccData.Length);
                fs.Close();

                if (File.Exists(filename))//🔒
                {
                    FileAttributes attributes2 = File.GetAttributes(filename);
                    attributes2 = attributes2 | FileAttributes.ReadOnly;
                    File.SetAttributes(filename, attributes2);
                }
            
            }
        }

        static void Main(string[] args)
        {
            System.IO.Directory.SetCurrentDirectory(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
            // The order matters: EDID_e1 must be set here before xy2XYZ and SaveFile read it.
            EDID_e1 = EDIDtransform(EDID_byte_bios());
            nCIEXYZ = xy2XYZ(Color_matrix(EDID_e1), EDID_e1);
            ICCdata_original = LoadFromFile();
            if (ICCdata_original != null)
            {
                ICCdata_original = ApplyIcc(ICCdata_original, nCIEXYZ,EDID_e1.Display_Gamma());
                SaveFile(ICCdata_original);
            }
        }
    }
}
