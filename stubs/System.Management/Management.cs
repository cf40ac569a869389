// Stand-in for Windows' WMI (System.Management), used off Windows. It knows one class,
// root\wmi:WmiMonitorDescriptorMethods, whose instances are monitors read from EDID files: the
// files named in the environment variable WMI_MONITOR_EDID (several split by the path separator),
// else each non-empty /sys/class/drm/*/edid. Only the members the project calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }
    }

    public class InvokeMethodOptions
    {
    }

    /// <summary>
    /// One monitor, backed by its EDID file.
    /// </summary>
    public class ManagementObject : ManagementBaseObject
    {
        private readonly string edidPath;

        internal ManagementObject(string edidPath)
        {
            this.edidPath = edidPath;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        /// <summary>
        /// WmiGetMonitorRawEEdidV1Block answers block BlockId as its 128 bytes of the EDID, and
        /// fails, as WMI does, for a block the EDID does not hold.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (methodName != "WmiGetMonitorRawEEdidV1Block")
            {
                throw new NotSupportedException(methodName);
            }
            int blockId = Convert.ToInt32(inParameters["BlockId"]);
            byte[] edid = File.ReadAllBytes(edidPath);
            if (blockId < 0 || edid.Length < (blockId + 1) * 128)
            {
                throw new ArgumentOutOfRangeException("BlockId", blockId, "The monitor's EDID has no such block.");
            }
            var outParameters = new ManagementBaseObject();
            outParameters["BlockType"] = (byte)(blockId == 0 ? 1 : 255);
            outParameters["BlockContent"] = edid.Skip(blockId * 128).Take(128).ToArray();
            return outParameters;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base(null)
        {
            if (!path.EndsWith(":WmiMonitorDescriptorMethods"))
            {
                throw new NotSupportedException(path);
            }
        }

        public ManagementObjectCollection GetInstances()
        {
            string named = Environment.GetEnvironmentVariable("WMI_MONITOR_EDID");
            IEnumerable<string> files = new string[0];
            if (!string.IsNullOrEmpty(named))
            {
                files = named.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            }
            else if (Directory.Exists("/sys/class/drm"))
            {
                files = Directory.GetDirectories("/sys/class/drm").Select(d => Path.Combine(d, "edid"))
                    .Where(f => File.Exists(f) && File.ReadAllBytes(f).Length > 0);
            }
            return new ManagementObjectCollection(files.Select(f => new ManagementObject(f)).ToList());
        }
    }
}
