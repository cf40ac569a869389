/*
 * Turns a log line into the bytes written to disk. When the shared flag is 0 these are plain UTF-8
 * bytes. Otherwise they are a 4-byte length prefix followed by every UTF-8 byte bit-inverted.
 */
using System;
using System.Linq;
using System.Text;

namespace PluginAPI
{
    internal class EncryptionHelper
    {
        /// <summary>
        /// Little-endian order: 300 (0x12C) becomes 2C 01 00 00.
        /// </summary>
        private static Byte[] IntConvertBytes(int length)
        {
            var lengthBytes = new byte[4] { 0, 0, 0, 0 };

            // length: 0x A2 FF 45  2B 

            lengthBytes[3] = (byte)((length >> 24) & 0xFF); //0x A2
            lengthBytes[2] = (byte)((length >> 16) & 0xFF); //0x FF
            lengthBytes[1] = (byte)((length >> 8) & 0xFF); //0x 45
            lengthBytes[0] = (byte)((length >> 0) & 0xFF); //0x 2B
            return lengthBytes;

        }
        internal static Tuple<int, byte[]> LogEncryptionToBytes(string log)
        {
            var dataBytes = Encoding.UTF8.GetBytes(log);
            if (LogEncryption.g_evritra_log_encryped == 0)
            {
                return new Tuple<int, byte[]>(dataBytes.Length, dataBytes);
            }

            // The prefix counts payload bytes only, and Item1 adds 4 so callers write both.
            // Example: "A" (0x41) becomes 01 00 00 00 BE, with length 5.
            int count = dataBytes.Length;

            var countbytes = IntConvertBytes(count);

            for (int i = 0; i < count; i++)
            {
                dataBytes[i] = (byte)~dataBytes[i];
            }

            var bytes = countbytes.Concat(dataBytes).ToArray();
            return new Tuple<int, byte[]>(count + 4, bytes);

        }
    }
}
