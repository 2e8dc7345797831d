/*
 * Writes a debug log for the authorization flow, one new timestamped file per process, when
 * logging is enabled in the global configuration. The first Log call runs SetupLog, which creates
 * the folder, prunes old log files, picks the new file path and writes a session header. Every
 * later Log call reopens that shared path in append mode, writes one line stamped with time,
 * process, thread and calling method, then closes it. The typed overloads only build message text
 * and pass it on with a deeper stack frame. All write failures are swallowed, so logging never
 * throws into the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;

namespace AppLimit.CloudComputing.SharpBox
{
    // Log manager to debug the auth flow, just for internal use
    internal class LogManager
    {
        /// <summary>
        /// Set only after setup fully succeeds, so a failed setup is retried on the next Log call.
        /// </summary>
        private static bool bSetupLog = false;
        /// <summary>
        /// Path shared by every Log call; it stays empty until SetupLog has succeeded once.
        /// </summary>
        private static string logFilePath = "";

        // file name prefix of the log file
        private static readonly String LogPrefix = "cloudlog.";

        // how many log files to keep
        private static readonly int KeepLogCount = 20;

        // parse log file name and get created coordinated universal time
        private static DateTime ParseDateTimeFromFileName(string filePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // The prefix is removed wherever it occurs, leaving the timestamp part, for example
            // "cloudlog.<17 digits>" becomes "<17 digits>".
            fileName = fileName.Replace(LogPrefix, ""); //remove prefix
            try
            {
                return DateTime.ParseExact(fileName, "yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            // An unparseable name gets the current time, so it sorts as newest and falls among the
            // kept files rather than the deleted ones.
            return DateTime.Now; // invalid time
        }

        /// <summary>
        /// For a static method this locks on the type, so concurrent first calls cannot both run
        /// setup.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static bool SetupLog()
        {
            StreamWriter sw = null;
            if (!bSetupLog)
            {
                try
                {
                    // we need to create this folder for log
                    if (!Directory.Exists(Global.Configuration.LogFolderPath))
                    {
                        Directory.CreateDirectory(Global.Configuration.LogFolderPath);
                    }

                    // delete other logs if there are too many
                    // get all log files
                    var logFiles = Directory.EnumerateFiles(Global.Configuration.LogFolderPath, LogPrefix + "*")
                        .Select(f => new
                        {
                            f,
                            createdTime = ParseDateTimeFromFileName(f)
                        })
                        .OrderByDescending(e => e.createdTime)
                        .Select(e => new
                        {
                            logFilePath = e.f,
                            createdTime = e.createdTime
                        });
                    // Files are sorted newest first, so positions 1 to 20 survive and position 21
                    // onward are deleted. The new file is added after pruning, so up to 21 files
                    // can exist.
                    int count = 0;

                    // 1. delete log files
                    foreach (var item in logFiles)
                    {
                        count++;
                        if (count > KeepLogCount)
                        {
                            try
                            {
                                // A file that cannot be deleted, for example because it is open
                                // elsewhere, is skipped and does not stop setup.
                                File.Delete(item.logFilePath);
                            }
                            catch { }
                        }
                    }

                    // Millisecond precision in the name keeps files from separate runs distinct,
                    // and it matches the pattern parsed above.
                    logFilePath = Path.Combine(Global.Configuration.LogFolderPath,
                        LogPrefix + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".log");

                    sw = new StreamWriter(logFilePath, true);
                    // record log header here for further debug.
                    var entryAssem = System.Reflection.Assembly.GetEntryAssembly();
                    var execAssem = System.Reflection.Assembly.GetExecutingAssembly();
                    string sessionStart = "Session Start:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine +
                          "###osInfo:" + Environment.OSVersion.ToString() + Environment.NewLine;
                    // The entry assembly can be null, for example when the library is loaded from
                    // unmanaged code, so that line is optional.
                    if (entryAssem != null)
                    {
                        sessionStart += "###appInfo:<" + entryAssem.Location + ">FullName:[" + entryAssem.FullName + "]" + Environment.NewLine;
                    }
                    sessionStart += "###DllInfo:<" + execAssem.Location + ">FullName:[" + execAssem.FullName + "]";
                    // Width 6 right-aligns the tags: process id 1234 becomes " P1234".
                    string info = String.Format(@"{0}{1,6}{2,6} {3}",
                                DateTime.Now.ToString("HH:mm:ss.fff"),
                                "P" + Process.GetCurrentProcess().Id.ToString(),
                                "T" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(),
                                sessionStart
                                );
                    sw.WriteLine(info);
                }
                catch (Exception)
                {
                    // Returning false makes Log skip this message, and bSetupLog stays false.
                    return false;
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
                bSetupLog = true;
            }
            return true;
        }

        public static void Log(string msg, int stackFrames = 1)
        {
            // The flag is read on every call, so turning logging off takes effect at once.
            if (!Global.Configuration.LogEnable)
            {
                return;
            }
            // we must ensure log folder exist
            if (!SetupLog())
            {
                return;
            } 


            StreamWriter sw = null;
            try
            {

                // The file is opened and closed per message, so nothing holds it open between
                // calls.
                sw = new StreamWriter(logFilePath, true);
                // Frame 1 is the method that called Log. The overloads pass 2: for Foo calling
                // Log(ex), frame 0 is this method, frame 1 is Log(Exception), and frame 2 is Foo.
                StackFrame sf = new StackFrame(stackFrames, true);
                string method = sf.GetMethod().Name;
                string className = sf.GetMethod().DeclaringType.Name;
                string info = String.Format(@"{0}{1,6}{2,6}  {3}      {4}",
                            DateTime.Now.ToString("HH:mm:ss.fff"),
                            "P" + Process.GetCurrentProcess().Id.ToString(),
                            "T" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(),
                            className + ":" + method,
                            msg
                            );
                sw.WriteLine(info);
            }
            catch (Exception)
            {
                // Any failure, including a frame with no method, drops the message silently.
                return;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

        }

        /// <summary>
        /// The level is not used; every message is written regardless.
        /// </summary>
        public static void Log(string msg, LogLevel level)
        {
            Log(msg, 2);
        }

        public static void Log(string msg, LogVerbosity verbosity)
        {
            // The verbosity is ignored in the same way.
            Log(msg, 2);
        }

        public static void Log(HttpListenerRequest request)
        {
            // A missing query parameter concatenates as empty text.
            Log("HttpListenerRequest:"+Environment.NewLine+
                    "state:"+request.QueryString["state"]+Environment.NewLine+
                    "code:"+request.QueryString["code"]+Environment.NewLine+
                    "error:"+request.QueryString["error"],2);
        }

        public static void Log(WebRequest request)
        {
            string msg = "WebRequest:" + Environment.NewLine +
                    "RequestUrl:" + request.RequestUri.ToString() + Environment.NewLine;
            // The base WebRequest.ContentType throws NotImplementedException, so the failure is
            // caught and written as text instead.
            try { msg +="ContenType:"+request.ContentType +Environment.NewLine; }
            catch (Exception) { msg += "ContenType: not implemented"; }
            msg +="TimeOut:"+ request.Timeout;
            Log(msg,2);
        }

        public static void Log(WebResponse response)
        {
             string msg="WebResponse:"+Environment.NewLine+
                "ResponseUri:"+response.ResponseUri+Environment.NewLine;

             try { msg += "ContenType:" + response.ContentType + Environment.NewLine; }
             catch (Exception) { msg += "ContenType: not implemented"; }

             // Only HTTP and FTP responses expose a status code; other response types log none.
             if (response is HttpWebResponse)
             {
                 msg += "StatusCode:" + ((HttpWebResponse)response).StatusCode.ToString();
             }else if (response is FtpWebResponse){
                 msg += "StatusCode:" + ((FtpWebResponse)response).StatusCode.ToString();
             }
            Log(msg,2);
        }

        public static void Log(WebResponse response, string content)
        {
            string msg = "WebResponse:" + Environment.NewLine +
               "ResponseUri:" + response.ResponseUri + Environment.NewLine;

            try { msg += "ContenType:"+response.ContentType + Environment.NewLine; }
            catch (Exception) { msg += "ContenType: not implemented"; }

            if (response is HttpWebResponse)
            {
                msg += "StatusCode:" + ((HttpWebResponse)response).StatusCode.ToString();
            }
            else if (response is FtpWebResponse)
            {
                msg += "StatusCode:" + ((FtpWebResponse)response).StatusCode.ToString();
            }

            // The body is added only in verbose mode.
            if (Global.Configuration.VerboseLog)
            {
                msg +=Environment.NewLine+"Content:" + content;
            }

            Log(msg,2);
        }

        public static void Log(Exception ex)
        {
            // Only the message is logged, not the stack trace or inner exceptions.
            Log("An exception occured" + Environment.NewLine + " Exception:" + ex.Message,2);
        }

        public static void Log(HttpException ex)
        {
            Log("An HttpException occured" + Environment.NewLine + " Exception:" + ex.Message + Environment.NewLine + " Status:"+ex.GetHttpCode().ToString(),2);
        }

        public static void Log(Exception ex,string additionalMessage)
        {
            // An empty additional message is omitted. Null is not equal to "", so null still adds
            // the label with nothing after it.
            Log("An exception occured" + Environment.NewLine + " Exception:" + ex.Message + (additionalMessage==""?"":Environment.NewLine+" Additional message:"+additionalMessage),2);
        }
    }


}
