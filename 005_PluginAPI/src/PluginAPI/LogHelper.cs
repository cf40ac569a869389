/*
 * Appends timestamped lines to one file in the ProgramData logs folder. The LogEncryption
 * constructor resolves the file and the shared mode flag. Each Info or Error call then checks the
 * size limit, converts the text through EncryptionHelper and appends it under a per-instance lock.
 * LogHelper lazily creates one shared LogEncryption and forwards calls with the caller's file name
 * and line.
 */
using System;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace PluginAPI
{
    /// <summary>
    /// Writes one log file under %ProgramData%\Evritra\SmartEngine\logs. The mode flag is static,
    /// so it is shared by every instance and by EncryptionHelper.
    /// </summary>
    public class LogEncryption
    {

        /// <summary>
        /// Any nonzero value selects the inverted, length-prefixed form in EncryptionHelper, but
        /// the constructor picks the .logdat name only for exactly 1. Each constructor overwrites
        /// this value from the INI file.
        /// </summary>
        public static int g_evritra_log_encryped=1;

        public static string g_inconfig = @"C:\programdata\evritra\SmartEngine\config\config.ini";

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault,
            string lpFileName);

        private string logpath;

        /// <summary>
        /// Limit in bytes: the default maxSize of 1.0 gives 1,048,576, and 0.5 gives 524,288.
        /// </summary>
        private long logMaxCount;

        private Object locklog;

        /// <param name="logName">日志名称</param>
        /// <param name="maxSize"> MB</param>
        /// <param name="errorcode">
        /// INIT_OK           =0
        /// INIT_DIR_CREATE   = -1
        /// WRITE_LOG_FAIL    = -2
        /// NULLPARA          = -3
        /// SORT_TRACK_FAIL   = -4
        /// EXCEPTION         = -99</param>
        public LogEncryption(ref int errorcode, string logName = "Plugin", float maxSize = 1.0f)
        {
            
            // These defaults are set before the try. If a failure comes before the path is
            // assigned, the object still exists and its writes return -2.
            logpath = ""; logMaxCount = 1024*1024; locklog = new Object();
            try
            {
                logMaxCount = (long)(maxSize * 1024L * 1024L);
                
                var logbasedir = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("Programdata"),
                    "Evritra", "SmartEngine", "logs");

                if (!Directory.Exists(logbasedir))
                {
                    errorcode = -1;
                    Directory.CreateDirectory(logbasedir);
                }


                logpath = System.IO.Path.Combine(logbasedir, logName + ".logdat");
                var txtfile = System.IO.Path.Combine(logbasedir, logName + ".txt");

                // The current flag is passed as the default, so a missing key or INI file leaves
                // it unchanged.
                g_evritra_log_encryped = GetPrivateProfileInt("config", 
                                                            "g_evritra_log_encryped",
                                                            g_evritra_log_encryped,
                                                            g_inconfig);

                // With 1, a leftover .txt from plain mode is removed; any other value switches the
                // path to the .txt file.
                if (g_evritra_log_encryped == 1)
                {
                    //删除txt文件
                    if (File.Exists(txtfile)) { File.Delete(txtfile); }
                }
                else
                {
                    logpath = txtfile;
                }

                // Startup deletion uses a fixed 1 MB limit, while later writes compare against
                // logMaxCount.
                if (File.Exists(logpath) && new FileInfo(logpath).Length > 1024 * 1024)
                {
                    File.Delete(logpath);
                }
                // These header lines go through Info, so they get the same size check and format;
                // their return codes are ignored.
                this.Info("******************" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "******************");
                this.Info("*******************************************************");

                errorcode = 0;
            }
            catch
            {
                errorcode = -99;
            }

        }

        /// <summary>
        /// Returns -2 while no path is set. An over-limit file is deleted outright, so the next
        /// append starts a new file and the older lines are gone.
        /// </summary>
        private int ValidLogFile()
        {
            if (string.IsNullOrEmpty(logpath)) { return -2; }
            if (File.Exists(logpath) && new FileInfo(logpath).Length > (logMaxCount))
            {
                File.Delete(logpath);
            }
            return 0;
        }

        public string GetLogPath()
        {
            return logpath;
        }


        public int GetLogSize()
        {
            return (int)(logMaxCount / 1024 / 1024);
        }
        /// <summary>
        /// Returns -1 for empty text, -2 when no path is set, 0 after a write and -99 on an
        /// exception. Each line is a millisecond timestamp, the file name, the line number in
        /// parentheses, then the text.
        /// </summary>
        public int Info(string logString, int linenum = 0, string filename = null)
        {
            try
            {
                if (string.IsNullOrEmpty(logString)) { return -1; }

                int ret = ValidLogFile();

                if (ret != 0) return ret;

                logString = string.Format("{0} {1}({2})：{3}\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"), filename, linenum, logString);

                var bytes = EncryptionHelper.LogEncryptionToBytes(logString);

                lock (locklog)
                {
                    using (var fswrite = new FileStream(logpath, FileMode.Append))
                    {
                        fswrite.Write(bytes.Item2, 0, bytes.Item1);
                    };
                }

                return 0;
            }
            catch (Exception ex)
            {
                // The fallback appends plain text to the path with "1" added, e.g. Plugin.logdat1;
                // failures there are swallowed.
                try { System.IO.File.AppendAllText(logpath + 1, logString + ex.Message); } catch { }
                return -99;
            }
        }


        /// <summary>
        /// Same return codes as Info, but it writes the message line plus a stack-trace line and
        /// has no fallback file.
        /// </summary>
        public int Error(Exception ex, int linenum = 0, string filename = null)
        {
            try
            {
                if (ex == null) { return -1; }

                int ret = ValidLogFile();

                if (ret != 0) return ret;

                var sb = new StringBuilder();

                sb.Append(string.Format("{0}  {1}({2})：{3}\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"), filename, linenum, ex.Message));

                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "：" + ex.StackTrace + "\n");
                var bytes = EncryptionHelper.LogEncryptionToBytes(sb.ToString());

                lock (locklog)
                {
                    using (var fswrite = new FileStream(logpath, FileMode.Append))
                    {
                        fswrite.Write(bytes.Item2, 0, bytes.Item1);
                    };
                }

                return 0;
            }
            catch (Exception)
            {
                return -99;
            }
        }


        /// <summary>
        /// Static and writes no file. Returns the converted bytes of one timestamped line, with the
        /// length prefix when the flag is nonzero, or an empty array on empty input or failure.
        /// </summary>
        public static Byte[] LogToEncryption(string logString)
        {
            try
            {
                if (string.IsNullOrEmpty(logString)) { return new Byte[0]; }

                logString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "：" + logString + "\n";

                return EncryptionHelper.LogEncryptionToBytes(logString).Item2;
            }
            catch (Exception)
            {
                return new Byte[0];
            }

        }



    }


 
    public class LogHelper
    {
        /// <summary>
        /// Created once. The first init call fixes the log name for the process, and later
        /// InitLogWithName calls change nothing.
        /// </summary>
        private static LogEncryption _logHelper;
        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls create only
        /// one instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static int InitLog()
        {
            int errorcode = 0;
            if (_logHelper == null)
            {
                _logHelper = new LogEncryption(ref errorcode);
            }


            return errorcode;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static int InitLogWithName(string logName)
        {
            int errorcode = 0;
            if (_logHelper == null)
            {
                _logHelper = new LogEncryption(ref errorcode, logName);
            }

            return errorcode;
        }

        /// <summary>
        /// Creates the default Plugin log on first use, echoes the text to the console and cuts the
        /// caller's full path down to a file name; any exception yields 0.
        /// </summary>
        public static int WriteLog(string logString,
                                     [CallerLineNumber] int linenum = 0,
                                     [CallerFilePath] string filename = null)
        {
            try
            {
                if (_logHelper == null)
                {
                    InitLog();
                }
                Console.WriteLine(logString);

        
                if (filename != null)
                {
                    return _logHelper.Info(logString, linenum, Path.GetFileName(filename));
                }
                else
                {
                    return _logHelper.Info(logString);
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static int Error(Exception ex,
                                          [CallerLineNumber] int linenum = 0,
                                          [CallerFilePath] string filename = null)
        {
            // Does not initialise the log, so an exception logged before any WriteLog or init call
            // is dropped with -99.
            if (_logHelper == null) { return -99; }

            if (filename != null)
            {
                return _logHelper.Error(ex, linenum, Path.GetFileName(filename));
            }
            else
            {
                return _logHelper.Error(ex);
            }
        }
    }




}
