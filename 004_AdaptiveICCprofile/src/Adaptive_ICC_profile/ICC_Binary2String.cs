/*
 * Reads fields from an ICC profile held in bs: the 128-byte header, the tag table after it, and
 * the payloads of selected tags. Multibyte values are read big-endian, and four-byte signatures
 * become strings of one char per byte. Tags are found through the table at byte 128, which holds a
 * count followed by 12-byte entries of signature, offset and size. No result is cached: tag loops
 * call TagCount, TagSignature, TagOffset and TagSize again on every pass, and each call rebuilds
 * its whole array. Table offsets are used as absolute indexes into bs, so a short array or a bad
 * offset raises IndexOutOfRangeException.
 */
using System;

namespace Adaptive_ICC_profile
{
    public class ICC_Binary2String
    {
        public byte[] bs { get; set; }
        /// <summary>
        /// Length of the byte array, which can differ from the header's own size field that
        /// Profile_size2 reads.
        /// </summary>
        public UInt32 Profile_size()
        {
            return (UInt32)bs.Length;
        }
        public UInt32 Profile_size2()
        {
            // Big-endian, so bytes 00 00 02 30 give 0x230 = 560. A first byte of 0x80 or more
            // overflows the int product; in the default unchecked context it wraps, and the cast
            // to UInt32 restores the full value.
            return (UInt32)(bs[0] * 0x1000000 + bs[1] * 0x10000 + bs[2] * 0x100 + bs[3]);
        }
        public String CMM_type()
        {
            // Convert.ToChar maps each byte to the char with the same code, so spaces used as
            // padding are kept and a zero byte becomes '\0'.
            return "" + Convert.ToChar(bs[4]) + Convert.ToChar(bs[5]) + Convert.ToChar(bs[6]) + Convert.ToChar(bs[7]);
        }
        public uint Profile_version()
        {
            return (UInt32)(bs[8] * 0x1000000 + bs[9] * 0x10000 + bs[10] * 0x100 + bs[11]);//Uint32
        }
        public String Profile_Device_class()
        {
            return "" + Convert.ToChar(bs[12]) + Convert.ToChar(bs[13]) + Convert.ToChar(bs[14]) + Convert.ToChar(bs[15]);
        }
        public String Data_colour_space()
        {
            return "" + Convert.ToChar(bs[16]) + Convert.ToChar(bs[17]) + Convert.ToChar(bs[18]) + Convert.ToChar(bs[19]);
        }
        public String PCS()
        {
            return "" + Convert.ToChar(bs[20]) + Convert.ToChar(bs[21]) + Convert.ToChar(bs[22]) + Convert.ToChar(bs[23]);
        }
        public int Data_Time_YY()
        {
            // Date and time are six big-endian 16-bit fields from byte 24: year, month, day, hour,
            // minute and second.
            return (bs[24] * 0x100 + bs[25]);
        }
        public int Data_Time_MM()
        {
            return (bs[26] * 0x100 + bs[27]);
        }
        public int Data_Time_DD()
        {
            return (bs[28] * 0x100 + bs[29]);
        }
        public int Data_Time_hh()
        {
            return (bs[30] * 0x100 + bs[31]);
        }
        public int Data_Time_mm()
        {
            return (bs[32] * 0x100 + bs[33]);
        }
        public int Data_Time_ss()
        {
            return (bs[34] * 0x100 + bs[35]);
        }
        public String Profile_file_signature()
        {
            return "" + Convert.ToChar(bs[36]) + Convert.ToChar(bs[37]) + Convert.ToChar(bs[38]) + Convert.ToChar(bs[39]);
        }
        public String Primary_Platform()
        {
            return "" + Convert.ToChar(bs[40]) + Convert.ToChar(bs[41]) + Convert.ToChar(bs[42]) + Convert.ToChar(bs[43]);
        }
        public UInt32 Profile_flags()//Uint32
        {
            return (UInt32)(bs[44] * 0x1000000 + bs[45] * 0x10000 + bs[46] * 0x100 + bs[47]);
        }
        public String Device_manufacture()
        {
            return "" + Convert.ToChar(bs[48]) + Convert.ToChar(bs[49]) + Convert.ToChar(bs[50]) + Convert.ToChar(bs[51]);
        }
        public String Device_model()
        {
            return "" + Convert.ToChar(bs[52]) + Convert.ToChar(bs[53]) + Convert.ToChar(bs[54]) + Convert.ToChar(bs[55]);
        }
        public Byte Device_attribute_1()//Uint8
        {
            // Only the first byte of the device attributes is returned.
            return bs[56];//Byte
        }

        public UInt32 Rendering_intent()//Uint32
        {
            return (UInt32)(bs[64] * 0x1000000 + bs[65] * 0x10000 + bs[66] * 0x100 + bs[67]);
        }
        public float PCS_illuminant_X()
        {
            // Bytes 68–69 form the integer part and bytes 70–71 the fraction in 1/65536 steps, so
            // 00 00 F6 D6 gives about 0.9642.
            return (float)(bs[68] * 0x100 + bs[69] + bs[70] / (float)0x100 + bs[71] / (float)0x10000);
        }
        public float PCS_illuminant_Y()
        {
            return (float)(bs[72] * 0x100 + bs[73] + bs[74] / (float)0x100 + bs[75] / (float)0x10000);
        }
        public float PCS_illuminant_Z()
        {
            return (float)(bs[76] * 0x100 + bs[77] + bs[78] / (float)0x100 + bs[79] / (float)0x10000);
        }

        public String Profile_creator()
        {
            return "" + Convert.ToChar(bs[80]) + Convert.ToChar(bs[81]) + Convert.ToChar(bs[82]) + Convert.ToChar(bs[83]);
        }
        /// <summary>
        /// Profile_ID1 to Profile_ID4 split bytes 84–99 into four big-endian words.
        /// </summary>
        public UInt32 Profile_ID1()//Uint32
        {
            return (UInt32)(bs[84] * 0x1000000 + bs[85] * 0x10000 + bs[86] * 0x100 + bs[87]);
        }
        public UInt32 Profile_ID2()//Uint32
        {
            return (UInt32)(bs[88] * 0x1000000 + bs[89] * 0x10000 + bs[90] * 0x100 + bs[91]);
        }
        public UInt32 Profile_ID3()//Uint32
        {
            return (UInt32)(bs[92] * 0x1000000 + bs[93] * 0x10000 + bs[94] * 0x100 + bs[95]);
        }
        public UInt32 Profile_ID4()//Uint32
        {
            return (UInt32)(bs[96] * 0x1000000 + bs[97] * 0x10000 + bs[98] * 0x100 + bs[99]);
        }

        public UInt32 TagCount()//Uint32
        {
            // The count sits directly after the 128-byte header, so an array without these four
            // bytes makes every tag accessor throw.
            return (UInt32)(bs[128] * 0x1000000 + bs[129] * 0x10000 + bs[130] * 0x100 + bs[131]);
        }
        public String[] TagSignature()
        {
            String[] TagSignature = new String[TagCount()];
            // Entry i's signature is at 132 + 12i, its offset at 136 + 12i and its size at 140 +
            // 12i, so entry 2's signature is at 156. A count of zero returns empty arrays.
            int start = 132;
            for (int i = 0; i < TagCount(); i++)
            {
                TagSignature[i] = "" + Convert.ToChar(bs[start + i * 12]) + Convert.ToChar(bs[start + i * 12 + 1]) +
                    Convert.ToChar(bs[start + i * 12 + 2]) + Convert.ToChar(bs[start + i * 12 + 3]);
            }
            return TagSignature;
        }
        public UInt32[] TagOffset()
        {
            UInt32[] TagOffset = new UInt32[TagCount()];
            int start = 136;
            for (int i = 0; i < TagCount(); i++)
            {
                TagOffset[i] = (UInt32)(bs[start + i * 12] * 0x1000000 + bs[start + i * 12 + 1] * 0x10000 + bs[start + i * 12 + 2] * 0x100 + bs[start + i * 12 + 3]);
            }
            return TagOffset;
        }
        public UInt32[] TagSize()
        {
            UInt32[] TagSize = new UInt32[TagCount()];
            int start = 140;
            for (int i = 0; i < TagCount(); i++)
            {
                TagSize[i] = (UInt32)(bs[start + i * 12] * 0x1000000 + bs[start + i * 12 + 1] * 0x10000 + bs[start + i * 12 + 2] * 0x100 + bs[start + i * 12 + 3]);
            }
            return TagSize;
        }
        public string[] TagStr()
        {
            // Hex dump of each tag's bytes, two digits per byte. Entries start as null and grow by
            // concatenation, so a tag of size zero keeps a null entry.
            string[] TagStr = new string[TagCount()];
            for (int j = 0; j < TagCount(); j++)
            {
                for (int i = 0; i < TagSize()[j]; i++)
                {
                    TagStr[j] = TagStr[j] + bs[(int)(TagOffset()[j] + i)].ToString("X2");
                }
            }
            return TagStr;
        }
        public string[] TagChar()
        {
            string[] TagStr = new string[TagCount()];
            for (int j = 0; j < TagCount(); j++)
            {
                // The first four bytes at the tag offset, written as hex, identify the tag's type.
                // For the one type matched below, the text starts 12 bytes in and its length is
                // the single byte at offset + 11, so at most 255 chars are read. Any other tag is
                // read whole as chars, including its type signature.
                string filtEr = bs[(int)(TagOffset()[j])].ToString("X2") + bs[(int)(TagOffset()[j] + 1)].ToString("X2") + bs[(int)(TagOffset()[j] + 2)].ToString("X2") + bs[(int)(TagOffset()[j] + 3)].ToString("X2");
                int s = 0;
                int number_filt = (int)(TagSize()[j]);
                if (filtEr == "64657363")
                {
                    s = 12;
                    number_filt = bs[(int)(TagOffset()[j]) + 11];
                }

                for (int i = 0; i < number_filt; i++)
                {
                    TagStr[j] = TagStr[j] + ((Char)bs[(int)(TagOffset()[j] + i + s)]);
                }
            }
            return TagStr;
        }
        public float[,] nCIEXYZ_XYZ()
        {
            
            // Rows 0 to 4 hold X, Y and Z for red, green, blue, the white point and the black
            // point. A missing tag leaves its row at zero, and a repeated tag overwrites the
            // earlier one.
            float[,] nCIEXYZ_field = new float[5, 3];
            for (int j = 0; j < TagCount(); j++)
            {
					int rgbwptMap = 5;
					if (TagSignature()[j] == "rXYZ")
					{
                        rgbwptMap = 0;
					}
					if (TagSignature()[j] == "gXYZ")
					{
                        rgbwptMap = 1;      
                    }
					if (TagSignature()[j] == "bXYZ")
					{
                        rgbwptMap = 2;
                    }
					if (TagSignature()[j] == "wtpt")
					{
                        rgbwptMap = 3;
					}
					if (TagSignature()[j] == "bkpt")
					{
                        rgbwptMap = 4;
                    }
					
					if (rgbwptMap < 5)
					{
						// Each value is a fixed-point number at offset + 8, + 12 and + 16, built
						// as integer part plus fraction. An integer part of 0x8000 or more stands
						// for a negative value, so 0x10000 is subtracted: bytes FF FF 80 00 give
						// 65535.5, which becomes −0.5.
						nCIEXYZ_field[rgbwptMap, 0] = bs[(int)(TagOffset()[j]) + 8] * 0x100 + bs[(int)(TagOffset()[j]) + 9] + (float)bs[(int)(TagOffset()[j]) + 10] / (float)0x100 + (float)bs[(int)(TagOffset()[j]) + 11] / (float)0x10000;
						if (nCIEXYZ_field[rgbwptMap, 0] >= 0x8000) nCIEXYZ_field[rgbwptMap, 0] = nCIEXYZ_field[rgbwptMap, 0] - 0x10000;
						nCIEXYZ_field[rgbwptMap, 1] = bs[(int)(TagOffset()[j]) + 12] * 0x100 + bs[(int)(TagOffset()[j]) + 13] + (float)bs[(int)(TagOffset()[j]) + 14] / (float)0x100 + (float)bs[(int)(TagOffset()[j]) + 15] / (float)0x10000;
						if (nCIEXYZ_field[rgbwptMap, 1] >= 0x8000) nCIEXYZ_field[rgbwptMap, 1] = nCIEXYZ_field[rgbwptMap, 1] - 0x10000;
						nCIEXYZ_field[rgbwptMap, 2] = bs[(int)(TagOffset()[j]) + 16] * 0x100 + bs[(int)(TagOffset()[j]) + 17] + (float)bs[(int)(TagOffset()[j]) + 18] / (float)0x100 + (float)bs[(int)(TagOffset()[j]) + 19] / (float)0x10000;
						if (nCIEXYZ_field[rgbwptMap, 2] >= 0x8000) nCIEXYZ_field[rgbwptMap, 2] = nCIEXYZ_field[rgbwptMap, 2] - 0x10000;
					}
            }

            return nCIEXYZ_field;
        }
        public float[] nCIEXYZ_TRC()
        {

            float[] nCIEXYZ_field = new float[3];
            for (int j = 0; j < TagCount(); j++)
            {
					int rgbMap = 3;
					if (TagSignature()[j] == "rTRC")
					{
                        rgbMap = 0;
					}
					if (TagSignature()[j] == "gTRC")
					{
                        rgbMap = 1;      
                    }
					if (TagSignature()[j] == "bTRC")
					{
                        rgbMap = 2;
                    }
					
					// A curve is read only when the low byte of its entry count, at offset + 11,
					// is 1. That single entry is an 8.8 fixed-point gamma, so bytes 02 33 give 2 +
					// 51/256 ≈ 2.199. Curves with any other count leave the channel at 0.
					if (rgbMap < 3 && bs[(int)(TagOffset()[j]) + 11] == 1)
					{
						nCIEXYZ_field[rgbMap] = bs[(int)(TagOffset()[j]) + 12] + (float)bs[(int)(TagOffset()[j]) + 13] / (float)0x100;
					}
            }

            return nCIEXYZ_field;
        }

        public Int32 Lumi()
        {
            Int32 lumi = 0;
            for (int j = 0; j < TagCount(); j++)
            {
                if (TagSignature()[j] == "lumi")
                {
                    // Reads the two bytes at offset + 12 as a big-endian unsigned value and
                    // ignores the bytes after them. The result is 0 without the tag, and the last
                    // one wins when there are several.
                    lumi = bs[(int)(TagOffset()[j]) + 12] * 0x100 + bs[(int)(TagOffset()[j]) + 13];
                }
            }
            return lumi;
        }
        public String dmdd()
        {
            String s = "";
            for (int j = 0; j < TagCount(); j++)
            {
                if (TagSignature()[j] == "dmdd")
                {
                    int o = 12;
                    // The length is the single byte at offset + 11 and the text starts at offset +
                    // 12. Text from every matching tag is appended to the same string.
                    int CharTextSize = bs[(int)(TagOffset()[j]) + 11];
                    for (int i = 0; i < CharTextSize; i++)
                    {
                        s += (Char)bs[(int)(TagOffset()[j] + i + o)];
                    }
                }
            }
            return s;
        }
        public String cprt()
        {
            String s = "";
            for (int j = 0; j < TagCount(); j++)
            {
                if (TagSignature()[j] == "cprt")
                {
                    int o = 8;
                    // The text is everything after the first 8 bytes of the tag, so a 40-byte tag
                    // yields 32 chars, trailing padding included.
                    int CharTextSize = (int)TagSize()[j] - 8;
                    for (int i = 0; i < CharTextSize; i++)
                    {
                        s += (Char)bs[(int)(TagOffset()[j] + i + o)];
                    }
                }
            }
            return s;
        }

        public MHC2 Mhc2tag()
        {
            MHC2 mhc2Value = new MHC2();
            // Both readers share bs and are positioned by setting num1 to an absolute index before
            // each output() call.
            hex2float32 fixedReader = new hex2float32();
            hex2int32 intReader = new hex2int32();
            fixedReader.bs = bs;
            intReader.bs = bs;
            for (int j = 0; j < TagCount(); j++)
            {
                if (TagSignature()[j] == "MHC2")
                {
                    // Minimum and maximum luminance are read at offset + 12 and + 16. The word at
                    // offset + 20 gives the matrix position relative to the tag start.
                    fixedReader.num1 = TagOffset()[j] + 12;
                    mhc2Value.MinLuminance = fixedReader.output();
                    fixedReader.num1 = TagOffset()[j] + 16;
                    mhc2Value.MaxLuminance = fixedReader.output();
                    float[,] MHC2CSmatrix = new float[4, 3];
                    for (int rgb = 0; rgb < 4; rgb++)
                    {
                        for (int xyz = 0; xyz < 3; xyz++)
                        {
                            intReader.num1 = TagOffset()[j] + 20;
                            UInt32 matrixOffset = (UInt32)intReader.output();
                            // The stored matrix is three rows of four values, row by row, while
                            // the result is indexed [rgb, xyz], so it ends up transposed. For
                            // example, rgb = 3 and xyz = 2 reads element 11, which is 44 bytes
                            // past the matrix start.
                            fixedReader.num1 = TagOffset()[j] + matrixOffset + (UInt32)((xyz * 4 + rgb) * 4);
                            MHC2CSmatrix[rgb, xyz] = fixedReader.output();
                        }
                        // The same array is assigned on every pass, so CSmatrix holds the complete
                        // matrix once the loops finish. Without an MHC2 tag it is not assigned
                        // here at all.
                        mhc2Value.CSmatrix = MHC2CSmatrix;
                    }
                }
            }
            return mhc2Value;
        }
        public Boolean mhc2_status()
        {
			Boolean tagstatus = false;
			// True when any table entry carries the signature; the comparison is whole-string and
			// case-sensitive.
			for (int j = 0; j < TagCount(); j++)
            {
                if (TagSignature()[j] == "MHC2")
                {
                    tagstatus = true;
                }
            }
			return tagstatus;
        }
        public Boolean dvb1_status()
        {
			Boolean tagstatus = false;
			for (int j = 0; j < TagCount(); j++)
            {
                if (TagSignature()[j] == "DVB1")
                {
                    tagstatus = true;
                }
            }
			return tagstatus;
        }
    }
}
