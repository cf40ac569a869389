/*
 * Reads raw EDID from attached monitors through the WMI class WmiMonitorDescriptorMethods. It
 * copies block 0 into row 0 and block 1 into row 1 of a 256×256 byte grid. Every monitor instance
 * writes into the same two rows, so a later monitor overwrites what an earlier one stored.
 */
using System;
using System.Management;

namespace Adaptive_ICC_profile
{
    public class EDID_READ2
    {
        public byte[,] EdidBlock()
        {
            byte[,] EDIDsegment = new byte[256,256];

            ManagementClass mc = new ManagementClass(string.Format("\\\\{0}\\root\\wmi:WmiMonitorDescriptorMethods", Environment.MachineName));
            foreach (ManagementObject mo in mc.GetInstances())
            {
                // Block ids 0 and 1 are requested in order. Any exception stops the requests for
                // the current monitor, so a monitor without block 1 leaves row 1 unchanged.
                for (int i = 0; i < 2; i++)
                {
                    ManagementBaseObject inPar = mo.GetMethodParameters("WmiGetMonitorRawEEdidV1Block");
                    inPar["BlockId"] = i;
                    ManagementBaseObject outPar = null;
                    try
                    {
                        outPar = mo.InvokeMethod("WmiGetMonitorRawEEdidV1Block", inPar, null);
                        Console.Out.WriteLine("Returned a block of type {0}, having a content of type {1} ", outPar["BlockType"], outPar["BlockContent"].GetType());
                        byte[] by = (byte[])outPar["BlockContent"];
                        // BlockContent holds the block's 128 bytes, which fill the start of row i.
                        for (int j = 0; j < by.Length; j++)
                        {
                            EDIDsegment[i, j] = by[j];
                        }
                    }
                    catch
                    {
                        break;
                    }
                }

            }
            return EDIDsegment;

        }
    }
}
