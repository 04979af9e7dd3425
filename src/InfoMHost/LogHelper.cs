/*
 * Appends diagnostic records to a fixed log file, one XML-like element per line, but only if that
 * file already existed when the class was first used. Creating the file later has no effect while
 * the process keeps running.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;

namespace InfoMHost
{
    public class LogHelper
    {
        static string _logPath = @"C:\infoscope.log";
        static bool _bLog = false;

        static LogHelper()
        {
            // Checked once, in the static constructor, so this flag gates every later write.
            _bLog = File.Exists(_logPath);
        }

        public LogHelper()
        {
        }

        public static void WRITE_RELEASE_ITER_LOG(string key, string value)
        {
            if (_bLog)
            {
                // OpenWrite does not truncate, so seeking to the end appends after earlier
                // records.
                FileStream oFs = File.OpenWrite(_logPath);
                oFs.Seek(0, SeekOrigin.End);
                StringBuilder oXmlLog = new StringBuilder();
                oXmlLog.Append("<log ");
                oXmlLog.Append(" time=\"");
                oXmlLog.Append(DateTime.Now.ToString("tt hh':'mm':'ss") + "\"");
                oXmlLog.Append(" date=\"");
                oXmlLog.Append(DateTime.Now.ToString("yyyy'-'MM'-'dd") + "\"");
                oXmlLog.Append(" computereUser=\"");
                oXmlLog.Append(Thread.CurrentPrincipal.Identity.Name + "\"");
                oXmlLog.Append(" key=\"");
                oXmlLog.Append(key + "\"");
                // A value containing a carriage return is written as element text instead of an
                // attribute, so "a\r\nb" yields <log ... >a\r\nb</log>.
                if (value.IndexOf("\r") == -1)
                {
                    oXmlLog.Append(" value=\"");
                    oXmlLog.Append(StringEx.ToXmlText(value) + "\"");
                    oXmlLog.Append(" />\r\n");
                }
                else
                    oXmlLog.Append(" >" + StringEx.ToXmlText(value) + "</log>\r\n");
                byte[] data = Encoding.Default.GetBytes(oXmlLog.ToString());
                oFs.Write(data, 0, data.Length);
                oFs.Close();
            }
        } // WRITE_RELEASE_ITER_LOG
    }
}
