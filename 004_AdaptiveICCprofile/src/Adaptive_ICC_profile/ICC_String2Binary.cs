/*
 * Reads and patches ICC profile bytes held in memory. Each parser class finds tags through two
 * header structures. The first is the big-endian tag count at byte 128. The second is the table of
 * 12-byte entries (signature, offset, size) that starts at byte 132. ICC_String2Binary writes XYZ
 * values and single-gamma curve values back into their tags. ICC_Binary2StringMHC2Gain reads the
 * MHC2 tag's luminances, matrix and per-channel gains, and ICC_String2BinaryMHC2Gain writes those
 * gains back at the same positions. The other classes compute inputs: XYZ-to-RGB matrix products
 * with a power-law gamma or the SMPTE ST 2084 curve, xyY-to-XYZ conversion, and channel gains
 * normalised to the largest channel. Assign bs before calling any tag method, because every tag
 * method reads the header from bs again on each call.
 */
using System;

namespace Adaptive_ICC_profile
{
    /// <summary>
    /// Patches the profile bytes from XYZ and TRC, so bs, XYZ and TRC must all be set before cs()
    /// runs.
    /// </summary>
    public class ICC_String2Binary
    {
        //ICCファイルのバイナリ
        public byte[] bs { get; set; }
        //XYZタグの3列4行のデータ
        public float[,] XYZ { get; set; }
        //TRCタグの4列1行のデータ(rTRC,gTRC,bTRC,グレー)
        public float[] TRC { get; set; }
        //タグの3列4行（= TagCount行12列）のデータが渡されてタグのあるタグにはデータを書き込みます。
        public byte[] cs()
        {
            // b refers to the same array as bs, so the writes change bs in place and the returned
            // array is that same object.
            byte[] b = bs;
            for (int i = 0; i < TagCount(); i++)
            {
                // Signatures map to indexes: 0–4 are XYZ rows (rXYZ, gXYZ, bXYZ, wtpt, bkpt) and
                // 5–7 are TRC entries 0–2. Any other tag gets 8 and is left untouched. XYZ
                // therefore needs five rows when a bkpt tag is present.
                int color = 8;
                if (TagSignature()[i] == "rXYZ") { color = 0; }
                if (TagSignature()[i] == "gXYZ") { color = 1; }
                if (TagSignature()[i] == "bXYZ") { color = 2; }
                if (TagSignature()[i] == "wtpt") { color = 3; }
                if (TagSignature()[i] == "bkpt") { color = 4; }
                if (TagSignature()[i] == "rTRC") { color = 5; }
                if (TagSignature()[i] == "gTRC") { color = 6; }
                if (TagSignature()[i] == "bTRC") { color = 7; }
                if (color < 5)
                {

                    for (int j = 0; j < 3; j++)
                    {
                        // A negative value is shifted up by 65536 so the bytes below come out in
                        // two's complement, e.g. -0.5 becomes 65535.5 and is written FF FF 80 00.
                        // The shifted value is stored back into XYZ, so the caller's array holds
                        // it afterwards.
                        if (XYZ[color, j] < 0) { XYZ[color, j] += 65536; }//負の値の場合補正＋65536
                        // Writes an s15Fixed16 number 8 bytes into the tag, after the type
                        // signature and reserved bytes. The order is integer high byte, integer
                        // low byte, then two fraction bytes. E.g. 0.9642 gives 0, 0, 246 (from
                        // 246.8) and 214 (63190.9 mod 256), i.e. 00 00 F6 D6 = 63190/65536.
                        b[TagOffset()[i] + j * 4 + 8] = (byte)(XYZ[color, j] / 256);
                        b[TagOffset()[i] + j * 4 + 9] = (byte)(XYZ[color, j] % 256);
                        b[TagOffset()[i] + j * 4 + 10] = (byte)(XYZ[color, j] * 256 % 256);
                        b[TagOffset()[i] + j * 4 + 11] = (byte)(XYZ[color, j] * 65536 % 256);
                    }
                }
                if (color >= 5 && color < 8)
                {
                    // Only the low byte of the 4-byte entry count at tag+8 is checked. A count of
                    // 1 means the curve is one u8Fixed8 gamma at tag+12, which is overwritten from
                    // TRC, e.g. 2.2 → 02 33 (2 + 51/256 ≈ 2.199). Other curve tags keep their
                    // bytes.
                    if (b[(TagOffset()[i] + 11)] == 1)//サイズが1このみ
                    {
                        b[TagOffset()[i] + 12] = (byte)(TRC[color - 5]);
                        b[TagOffset()[i] + 13] = (byte)(TRC[color - 5] * 256 % 256);
                    }
                }

            }
            return b;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数を返す
        public uint TagCount()
        {
            // Big-endian 32-bit read of bytes 128–131, done in uint so a high first byte does not
            // go negative.
            return (uint)bs[128] * (uint)16777216 + (uint)bs[129] * 65536 + (uint)bs[130] * 256 + (uint)bs[131];
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグ署名を返す.署名は文字
        public string[] TagSignature()
        {
            string[] ts = new string[TagCount()];
            int i = 132;
            for (int j = 0; j < TagCount(); j++)
            {
                // Each signature is the first four bytes of a 12-byte table entry, turned into
                // characters one byte each.
                ts[j] = ((char)bs[i + j * 12]).ToString() + ((char)bs[i + j * 12 + 1]).ToString() + ((char)bs[i + j * 12 + 2]).ToString() + ((char)bs[i + j * 12 + 3]).ToString();
            }
            return ts;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグオフセットを返す.
        public uint[] TagOffset()
        {
            uint[] to = new uint[TagCount()];
            // Offsets sit 4 bytes into each entry and count from the start of the profile, so they
            // index bs directly.
            int i = 132 + 4;
            for (int j = 0; j < TagCount(); j++)
            {
                to[j] = (uint)bs[i + j * 12] * (uint)16777216 + (uint)bs[i + j * 12 + 1] * 65536 + (uint)bs[i + j * 12 + 2] * 256 + (uint)bs[i + j * 12 + 3];
            }
            return to;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグサイズを返す.
        public uint[] TagSize()
        {
            uint[] ts = new uint[TagCount()];
            // Sizes sit 8 bytes into each entry.
            int i = 132 + 4 + 4;
            for (int j = 0; j < TagCount(); j++)
            {
                ts[j] = (uint)bs[i + j * 12] * (uint)16777216 + (uint)bs[i + j * 12 + 1] * 65536 + (uint)bs[i + j * 12 + 2] * 256 + (uint)bs[i + j * 12 + 3];
            }
            return ts;
        }
    }
    /// <summary>
    /// Reads a big-endian s15Fixed16 number at index num1 of bs.
    /// </summary>
    public class hex2float32
    {
        public uint num1 { get; set; }
        public byte[] bs { get; set; }
        public float output()
        {
            // Combines two integer bytes with two fraction bytes, e.g. 00 01 80 00 → 1 + 128/256 =
            // 1.5.
            float o = bs[num1] * 256 + bs[num1 + 1] + bs[num1 + 2] / 256f + bs[num1 + 3] / 65536f;
            // Values of 32768 or more have the sign bit set and are moved down by 65536, e.g. FF
            // FF 80 00 → 65535.5 − 65536 = −0.5.
            if (o >= 32768) { o -= 65536; }

            return o;
        }
    }
    public class hex2int32
    {
        public uint num1 { get; set; }
        public byte[] bs { get; set; }
        public int output()
        {

            // Big-endian 32-bit read. A first byte of 0x80 or more wraps into a negative int under
            // C#'s default unchecked arithmetic, and the callers cast the result back to uint.
            return (int)bs[num1] * 16777216 + (int)bs[num1 + 1] * 65536 + (int)bs[num1 + 2] * 256 + (int)bs[num1 + 3];

        }
    }
    public class MHC2
    {
        //最小輝度
        public float MinLuminance { get; set; }
        //　最大輝度
        public float MaxLuminance { get; set; }
        //　色空間変換行列
        public float[,] CSmatrix { get; set; }
    }
    /// <summary>
    /// Converts XYZ to RGB with the row-major 3×3 matrix XR11…XR33 and encodes each channel with a
    /// power-law gamma.
    /// </summary>
    public class XYZ_RGB
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double XR11 { get; set; }
        public double XR12 { get; set; }
        public double XR13 { get; set; }
        public double XR21 { get; set; }
        public double XR22 { get; set; }
        public double XR23 { get; set; }
        public double XR31 { get; set; }
        public double XR32 { get; set; }
        public double XR33 { get; set; }
        public double gamma { get; set; }
        /// <summary>
        /// Each channel is one matrix row multiplied by (X, Y, Z) and summed.
        /// </summary>
        public double CR() { return XR11 * X + XR12 * Y + XR13 * Z; }
        public double CG() { return XR21 * X + XR22 * Y + XR23 * Z; }
        public double CB() { return XR31 * X + XR32 * Y + XR33 * Z; }
        public double IGR()
        {
            // Gamma-encodes the channel to 0–255. A negative channel, out of gamut, counts as 0,
            // and the checks keep the result in that range.
            double tIGR = Math.Pow(Math.Max(CR(), 0), 1 / gamma) * 255;
            // E.g. CR 0.5 with gamma 2.2 gives 0.7297·255 ≈ 186.1; a CR above 1 goes past 255 and
            // is cut here.
            if (tIGR > 255) { tIGR = 255; }
            if (tIGR < 0) { tIGR = 0; }
            return tIGR;
        }
        public double IGG()
        {
            double tIGG = Math.Pow(Math.Max(CG(), 0), 1 / gamma) * 255;
            if (tIGG > 255) { tIGG = 255; }
            if (tIGG < 0) { tIGG = 0; }
            return tIGG;
        }
        public double IGB()
        {
            // The blue channel is scaled by 254 and raised by 1, so it spans 1–255: a channel of 0
            // gives 1 and a channel of 1 gives 255.
            double tIGB = Math.Pow(Math.Max(CB(), 0), 1 / gamma) * 254 + 1;
            if (tIGB > 255) { tIGB = 255; }
            if (tIGB < 0) { tIGB = 0; }
            return tIGB;
        }
    }
    /// <summary>
    /// Converts chromaticity x, y with luminance Y into X and Z. A y of 0 gives infinity or NaN
    /// through double division.
    /// </summary>
    public class xy_XYZ
    {
        public double x { get; set; }
        public double y { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// E.g. x 0.3127, y 0.3290, Y 1 gives X ≈ 0.9505 and Z ≈ 1.0891.
        /// </summary>
        public double X() { return Y / y * x; }
        public double Z() { return Y / y * (1 - x - y); }
    }
    /// <summary>
    /// Per-channel gains relative to the largest of CR, CG, CB, raised to 1/gamma and scaled by 256
    /// for the hex forms. If all three are zero, 0/0 gives a NaN gain.
    /// </summary>
    public class VCGT
    {
        public float CR { get; set; }
        public float CG { get; set; }
        public float CB { get; set; }
        public float gamma { get; set; }
        public double CRGB_max()
        {
            double tCRGB_max = Math.Max(CR, CG);
            tCRGB_max = Math.Max(CB, tCRGB_max);
            return tCRGB_max;
        }
        public float R_gain()
        {
            // E.g. CR 1, CG 0.8, CB 0.5 with gamma 2.2: G is 0.8^(1/2.2) ≈ 0.9036 plus 0.0001, and
            // the largest channel becomes 1.0001.
            return (float)(Math.Pow((float)(CR / CRGB_max()), 1 / gamma) + 0.0001);
        }
        public float G_gain()
        {
            return (float)(Math.Pow((float)(CG / CRGB_max()), 1 / gamma) + 0.0001);
        }
        public float B_gain()
        {
            return (float)(Math.Pow((float)(CB / CRGB_max()), 1 / gamma) + 0.0001);
        }
        public int R_gain_hex()
        {
            // The cast truncates: the largest channel gives 1.0001·256 = 256.03 → 256, and the G
            // example gives 0.9037·256 = 231.3 → 231.
            return (int)(R_gain() * 256);
        }
        public int G_gain_hex()
        {
            return (int)(G_gain() * 256);
        }
        public int B_gain_hex()
        {
            return (int)(B_gain() * 256);
        }
    }
    /// <summary>
    /// Reads the MHC2 tag, using the same tag-table helpers as the classes that write tags.
    /// </summary>
    public class ICC_Binary2StringMHC2Gain
    {
        //ICCファイルのバイナリ
        public byte[] bs { get; set; }
        //ヘッダー情報から、ファイル中に格納されているタグの個数を返す
        public uint TagCount()
        {
            return (uint)bs[128] * (uint)16777216 + (uint)bs[129] * 65536 + (uint)bs[130] * 256 + (uint)bs[131];
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグ署名を返す.署名は文字
        public string[] TagSignature()
        {
            string[] ts = new string[TagCount()];
            int i = 132;
            for (int j = 0; j < TagCount(); j++)
            {
                ts[j] = ((char)bs[i + j * 12]).ToString() + ((char)bs[i + j * 12 + 1]).ToString() + ((char)bs[i + j * 12 + 2]).ToString() + ((char)bs[i + j * 12 + 3]).ToString();
            }
            return ts;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグオフセットを返す.
        public uint[] TagOffset()
        {
            uint[] to = new uint[TagCount()];
            int i = 132 + 4;
            for (int j = 0; j < TagCount(); j++)
            {
                to[j] = (uint)bs[i + j * 12] * (uint)16777216 + (uint)bs[i + j * 12 + 1] * 65536 + (uint)bs[i + j * 12 + 2] * 256 + (uint)bs[i + j * 12 + 3];
            }
            return to;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグサイズを返す.
        public uint[] TagSize()
        {
            uint[] ts = new uint[TagCount()];
            int i = 132 + 4 + 4;
            for (int j = 0; j < TagCount(); j++)
            {
                ts[j] = (uint)bs[i + j * 12] * (uint)16777216 + (uint)bs[i + j * 12 + 1] * 65536 + (uint)bs[i + j * 12 + 2] * 256 + (uint)bs[i + j * 12 + 3];
            }
            return ts;
        }
        //全タグを16進数の文字列に変換したタグ数の文字配列
        public string[] TagStr()
        {
            // Each entry starts as null, which C# string concatenation treats as empty. A tag of
            // size 0 stays null; every other tag becomes uppercase hex, two characters per byte.
            string[] str = new string[TagCount()];
            for (int i = 0; i < TagCount(); i++)
            {
                for (int j = 0; j < TagSize()[i]; j++)
                {
                    str[i] += bs[TagOffset()[i] + j].ToString("X2");
                }
            }
            return str;
        }
        //MHC2タグから、MHC2構造体とガインを返す
        public MHC2WGAIN Mhc2tag()
        {
            // With no MHC2 tag the result keeps zero luminances and null CSmatrix and Gain. With
            // several MHC2 tags the last one wins, because each pass overwrites the fields.
            MHC2WGAIN mhc2tag = new MHC2WGAIN();

            hex2float32 fixedReader = new hex2float32();
            hex2int32 intReader = new hex2int32();
            fixedReader.bs = bs;
            intReader.bs = bs;
            for (int i = 0; i < TagCount(); i++)
            {
                if (TagSignature()[i] == "MHC2")
                {
                    // Minimum and maximum luminance are s15Fixed16 values at tag+12 and tag+16.
                    fixedReader.num1 = TagOffset()[i] + 12;
                    mhc2tag.MinLuminance = fixedReader.output();
                    fixedReader.num1 = TagOffset()[i] + 16;
                    mhc2tag.MaxLuminance = fixedReader.output();

                    float[,] CSM = new float[4, 3];
                    for (int l = 0; l < 4; l++)
                    {
                        for (int m = 0; m < 3; m++)
                        {
                            //オフセット位置取得
                            intReader.num1 = TagOffset()[i] + 20;
                            // The matrix position is a tag-relative offset stored at tag+20. It is
                            // read again on every pass but does not change.
                            uint Offset = (uint)intReader.output();

                            // The stored matrix is 3 rows of 4 values in row order. Element m·4 +
                            // l lands in CSM[l, m], which transposes it to 4×3. E.g. l 3, m 0
                            // reads element 3, the fourth value of the first row.
                            fixedReader.num1 = (uint)(TagOffset()[i] + Offset + ((m * 4) + l) * 4);
                            CSM[l, m] = fixedReader.output();
                        }
                        mhc2tag.CSmatrix = CSM;
                    }

                    // Tag+24, +28 and +32 hold the tag-relative offsets of the R, G and B
                    // sub-tables. Each gain is the fixed-point value 12 bytes into its sub-table.
                    double[] GAIN = new double[3];
                    for (int k = 0; k < 3; k++)
                    {
                        // R,G,B各tagオフセットを取得
                        intReader.num1 = TagOffset()[i] + 24 + (uint)k * 4;
                        uint tOffset = (uint)intReader.output();
                        fixedReader.num1 = TagOffset()[i] + tOffset + 12;
                        GAIN[k] = fixedReader.output();
                    }
                    mhc2tag.Gain = GAIN;
                }
            }
            return mhc2tag;
        }
    }
    public class ICC_String2BinaryMHC2Gain
    {
        //ICCファイルのバイナリ
        public byte[] bs { get; set; }
        //ガイン
        public double[] Gain { get; set; }
        //MHC2タグのR,G,B各tagにガインを書き込みます。
        public byte[] cs()
        {
            // As in ICC_String2Binary.cs(), b is bs itself, so the bytes change in place.
            byte[] b = bs;
            for (int i = 0; i < TagCount(); i++)
            {
                if (TagSignature()[i] == "MHC2")
                {
                    for (int j = 0; j < 3; j++) 
                    {
                        // Reads the same R, G and B sub-table offsets that Mhc2tag reads, so a
                        // gain written here reads back there from tag + offset + 12.
                        int toffset = (bs[TagOffset()[i] + 24 + j * 4] * 16777216 ) + (bs[TagOffset()[i] + 24 + j *4 + 1] * 65536) + (bs[TagOffset()[i] + 24 + j *4 + 2]*256) + (bs[TagOffset()[i] + 24 + j*4 +3]);
                        // Encodes Gain as s15Fixed16 in the same byte order, e.g. 0.9037 → 0, 0,
                        // 231, 88 (0.9037·65536 = 59224.9, minus 231·256 gives 88.9 → 88). Unlike
                        // ICC_String2Binary.cs(), negative values are not shifted first.
                        b[TagOffset()[i] + toffset + 12] = (byte)(Gain[j] / 256);
                        b[TagOffset()[i] + toffset + 13] = (byte)(Gain[j] % 256);
                        b[TagOffset()[i] + toffset + 14] = (byte)(Gain[j] * 256 % 256);
                        b[TagOffset()[i] + toffset + 15] = (byte)(Gain[j] * 65536 % 256);
                    }
                }
            }
            return b;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数を返す
        public uint TagCount()
        {
            return (uint)bs[128] * (uint)16777216 + (uint)bs[129] * 65536 + (uint)bs[130] * 256 + (uint)bs[131];
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグ署名を返す.署名は文字
        public string[] TagSignature()
        {
            string[] ts = new string[TagCount()];
            int i = 132;
            for (int j = 0; j < TagCount(); j++)
            {
                ts[j] = ((char)bs[i + j * 12]).ToString() + ((char)bs[i + j * 12 + 1]).ToString() + ((char)bs[i + j * 12 + 2]).ToString() + ((char)bs[i + j * 12 + 3]).ToString();
            }
            return ts;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグオフセットを返す.
        public uint[] TagOffset()
        {
            uint[] to = new uint[TagCount()];
            int i = 132 + 4;
            for (int j = 0; j < TagCount(); j++)
            {
                to[j] = (uint)bs[i + j * 12] * (uint)16777216 + (uint)bs[i + j * 12 + 1] * 65536 + (uint)bs[i + j * 12 + 2] * 256 + (uint)bs[i + j * 12 + 3];
            }
            return to;
        }
        //ヘッダー情報から、ファイル中に格納されているタグの個数分タグサイズを返す.
        public uint[] TagSize()
        {
            uint[] ts = new uint[TagCount()];
            int i = 132 + 4 + 4;
            for (int j = 0; j < TagCount(); j++)
            {
                ts[j] = (uint)bs[i + j * 12] * (uint)16777216 + (uint)bs[i + j * 12 + 1] * 65536 + (uint)bs[i + j * 12 + 2] * 256 + (uint)bs[i + j * 12 + 3];
            }
            return ts;
        }
    }
    /// <summary>
    /// Holds the result of Mhc2tag: the MHC2 fields plus Gain in R, G, B order.
    /// </summary>
    public class MHC2WGAIN
    {
        //最小輝度
        public float MinLuminance { get; set; }
        //　最大輝度
        public float MaxLuminance { get; set; }
        //　色空間変換行列
        public float[,] CSmatrix { get; set; }
        //　ガイン
        public double[] Gain { get; set; }
    }
    /// <summary>
    /// Encodes matrix-converted XYZ with the SMPTE ST 2084 (PQ) inverse EOTF, whose constants are
    /// m1, m2, c1, c2 and c3. Each channel is expected as that curve's normalised 0–1 luminance.
    /// </summary>
    public class XYZ_RGB_EOTF2084
    {
        public const double m1 = (2610d / 4096d / 4d);
        public const double m2 = (2523d / 4096d * 128d);
        public const double c1 = 0.835938;
        public const double c2 = (2413d / 4096d * 32d);
        public const double c3 = ((2392d / 4096d) * 32);
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double XR11 { get; set; }
        public double XR12 { get; set; }
        public double XR13 { get; set; }
        public double XR21 { get; set; }
        public double XR22 { get; set; }
        public double XR23 { get; set; }
        public double XR31 { get; set; }
        public double XR32 { get; set; }
        public double XR33 { get; set; }
        public double CR() { return XR11 * X + XR12 * Y + XR13 * Z; }
        public double CG() { return XR21 * X + XR22 * Y + XR23 * Z; }
        public double CB() { return XR31 * X + XR32 * Y + XR33 * Z; }
        public double IGR()
        {
            // Unlike XYZ_RGB there is no clamp: a negative channel makes Math.Pow return NaN, and
            // a channel above 1 gives more than 1019.
            double tIGR = Math.Pow(CR(), m1);
            tIGR = (c1 + c2 * tIGR) / (1 + c3 * tIGR);
            tIGR = Math.Pow(tIGR, m2);
            // At 1, (c1 + c2)/(1 + c3) = 19.6875/19.6875 = 1, so the result is 1019. At 0 the
            // result is c1^m2 ≈ 7.3e-7, times 1019 ≈ 0.0007.
            tIGR = tIGR * 1019;
            return tIGR;
        }
        public double IGG()
        {
            double tIGG = Math.Pow(CG(), m1);
            tIGG = (c1 + c2 * tIGG) / (1 + c3 * tIGG);
            tIGG = Math.Pow(tIGG, m2);
            tIGG = tIGG * 1019;
            return tIGG;
        }
        public double IGB()
        {
            double tIGB = Math.Pow(CB(), m1);
            tIGB = (c1 + c2 * tIGB) / (1 + c3 * tIGB);
            tIGB = Math.Pow(tIGB, m2);
            tIGB = tIGB * 1019;
            return tIGB;
        }
    }
    /// <summary>
    /// Linear channel gains relative to the largest of CR, CG, CB, with 16.16 hex forms. If all
    /// three are zero the gains are NaN.
    /// </summary>
    public class MHC2GAIN
    {
        public double CR { get; set; }
        public double CG { get; set; }
        public double CB { get; set; }
        public double CRGB_max()
        {
            double tCRGB_max = Math.Max(CR, CG);
            tCRGB_max = Math.Max(CB, tCRGB_max);
            return tCRGB_max;
        }
        public double R_gain()
        {
            // E.g. CR 1, CG 0.8, CB 0.5 gives gains of 1, 0.8 and 0.5.
            return CR / CRGB_max();
        }
        public double G_gain()
        {
            return CG / CRGB_max();
        }
        public double B_gain()
        {
            return CB / CRGB_max();
        }
        public int R_gain_hex()
        {
            // Scales by 65536 and truncates: 1 → 65536, and 0.8 → 52428.8 → 52428.
            return (int)(R_gain() * 65536);
        }
        public int G_gain_hex()
        {
            return (int)(G_gain() * 65536);
        }
        public int B_gain_hex()
        {
            return (int)(B_gain() * 65536);
        }
    }
}
