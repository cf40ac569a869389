/*
 * Sends analytics events through the native DataPlugin wrapper. Init sets the app key and
 * initialises the library once per process. Each public event method fixes a category and passes
 * up to three key/value pairs to a shared sender, which reports on a background task. The event
 * methods do not check that Init has run.
 */
using System;
using System.Threading.Tasks;

namespace PluginAPI
{
    public class BDataMethod
    {
        #region 初始化大数据
        /// <summary>
        /// Sent as the event label on every tracked event.
        /// </summary>
        private static  string _dm = "SmartEngine";
        static bool isInit = false;
        /// <summary>
        /// Sets the app key on every call but calls LM_Init only while not yet initialised, so once
        /// initialised, later calls return -1. Any result other than -1 marks the library
        /// initialised. An exception, such as the native DLL failing to load, is logged and
        /// returned as 0.
        /// </summary>
        public static int Init()
        {
            try
            {
                BDataSdk.LM_SetAppKey("YOUR_APP_KEY");
                int result = -1;
                if (!isInit)
                {
                    result = BDataSdk.LM_Init();
                }

                if (result != -1)
                {
                    isInit = true;
                }

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                return 0;
            }

        }
        #endregion 初始化大数据

        #region 传递大数据
        /// <summary>
        /// Member names are sent as the event category through ToString, so renaming a member
        /// changes the category string.
        /// </summary>
        public enum BigDataEvritraDriverMgrCategory
        {
            Launch,
            Click,
            Business,
            Show,
            Hover,
            Report,
        }
        /// <summary>
        /// Returns 0 at once in every case. The native result is never seen, because the send runs
        /// on a started Task and errors there are only logged.
        /// </summary>
        private static uint _commonEvent(BigDataEvritraDriverMgrCategory type, string eventName, string key, string value, string key2 = null, string value2 = null, string key3 = null, string value3 = null)
        {
            LogHelper.WriteLog("BigData-> :" + type.ToString() + eventName);
            // Names starting with NB are logged and dropped without being sent. A null eventName
            // throws here, before any task starts, and the exception is not caught.
            if (eventName.StartsWith("NB"))
            {
                LogHelper.WriteLog("NB Return :" + eventName);

                return 0;
            }

            new Task(() =>
            {
                try
                {
                    ParamPair[] paramPair;

                    // The last non-empty key sets the pair count, and earlier pairs are included
                    // even when empty: key3 set with key2 null gives three pairs, the middle one
                    // with a null key.
                    if (!string.IsNullOrEmpty(key3))
                    {
                        paramPair = new ParamPair[]
                        {
                            new ParamPair() { Key=key,Value=value },
                            new ParamPair() { Key=key2,Value=value2 },
                            new ParamPair() { Key=key3,Value=value3 },
                        };
                    }
                    else if (!string.IsNullOrEmpty(key2))
                    {
                        paramPair = new ParamPair[]
                        {
                            new ParamPair() { Key=key,Value=value },
                            new ParamPair() { Key=key2,Value=value2 },
                        };
                    }
                    else if (!string.IsNullOrEmpty(key))
                    {
                        paramPair = new ParamPair[] { new ParamPair() { Key = key, Value = value } };
                    }
                    else
                    {
                        paramPair = new ParamPair[] { };
                    }
                    // The pair count is taken from the array, so it always matches the pairs
                    // passed; the label value is fixed at 1.
                    BDataSdk.LM_TrackEvent(type.ToString(), eventName, _dm, 1, paramPair.Length, paramPair);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }
            ).Start();
            return 0;
        }

        public static uint clickEvent(string eventName, string key = null, string value = null, string key2 = null, string value2 = null, string key3 = null, string value3 = null)
        {
            return _commonEvent(BigDataEvritraDriverMgrCategory.Click, eventName, key, value, key2, value2, key3, value3);
        }
        public static uint reportEvent(string eventName, string key = null, string value = null, string key2 = null, string value2 = null, string key3 = null, string value3 = null)
        {
            return _commonEvent(BigDataEvritraDriverMgrCategory.Report, eventName, key, value, key2, value2, key3, value3);
        }
        public static uint hoverEvent(string eventName, string key = null, string value = null, string key2 = null, string value2 = null, string key3 = null, string value3 = null)
        {
            return _commonEvent(BigDataEvritraDriverMgrCategory.Hover, eventName, key, value, key2, value2, key3, value3);
        }
        public static uint businessEvent(string eventName, string key = null, string value = null, string key2 = null, string value2 = null, string key3 = null, string value3 = null)
        {
            return _commonEvent(BigDataEvritraDriverMgrCategory.Business, eventName, key, value, key2, value2, key3, value3);
        }
        public static uint showEvent(string eventName, string key = null, string value = null, string key2 = null, string value2 = null, string key3 = null, string value3 = null)
        {
            return _commonEvent(BigDataEvritraDriverMgrCategory.Show, eventName, key, value, key2, value2, key3, value3);
        }
        #endregion 传递大数据
    }
}
