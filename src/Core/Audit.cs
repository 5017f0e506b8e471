/*
 * Stores audit material as files below a folder taken from the AuditPath app setting, resolved
 * against the application base directory. Named XML documents go to name.xml. Per-trace log lines
 * are appended to Logs/Log_traceId.txt. Each booking gets its own Bookings/fileBookingId folder,
 * holding a BookingDetail.xml and copies of that trace's files. Every file read, write and copy
 * runs under one shared lock, so threads of this process never interleave their file access.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Core
{
    // Keeps supplier requests, responses, logs and booking records as files under the AuditPath setting.
    public static class Audit
    {
        /// <summary>
        /// The lock only covers threads of this process, not other processes using the same folder.
        /// </summary>
        private static readonly object FileLock = new object();

        private static string AuditPath
        {
            // The setting is read on each access and combined with AppContext.BaseDirectory. A
            // relative value lands under the app folder. A rooted value replaces the base, since
            // Path.Combine keeps a rooted second argument.
            get { return Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["AuditPath"]); }
        }

        private static string XmlPath(string name)
        {
            return Path.Combine(AuditPath, name + ".xml");
        }

        private static string LogPath(string traceId)
        {
            // There is one log file per trace id: trace abc gives Logs/Log_abc.txt.
            // CopyLogsByTraceId builds the same path to pick the log up.
            return Path.Combine(AuditPath, "Logs", "Log_" + traceId + ".txt");
        }

        private static void Write(string path, string text, bool append)
        {
            lock (FileLock)
            {
                // The parent folder is created first, which does nothing if it exists. This lets
                // the first write into Logs or a new Bookings folder succeed.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Appending creates the file if it is missing. Otherwise the whole file is
                // replaced.
                if (append)
                    File.AppendAllText(path, text);
                else
                    File.WriteAllText(path, text);
            }
        }

        public static void SaveXml(string name, string xml)
        {
            Write(XmlPath(name), xml, false);
        }

        /// <summary>
        /// A name that was never saved gives an empty string rather than an exception.
        /// </summary>
        public static string FetchHotelXml(string name)
        {
            string path = XmlPath(name);
            lock (FileLock)
                return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public static bool IsExist(string name)
        {
            lock (FileLock)
                return File.Exists(XmlPath(name));
        }

        /// <summary>
        /// This writes every field, including the raw request and response bodies and the two
        /// counts, as one log line.
        /// </summary>
        public static void Add(string traceId, string eventType, string message, string detail, string supplier, bool success, string request, string response, int supplierCount, int parseCount)
        {
            Log(traceId, eventType, message, detail, supplier, success, request, response, supplierCount, parseCount);
        }

        public static void HotelBookingLog(string traceId, string eventType, string message, string detail, string supplier, bool success)
        {
            Log(traceId, eventType, message, detail, supplier, success);
        }

        private static void Log(string traceId, params object[] values)
        {
            // The line is the local time in sortable "s" form, then each value, all joined by
            // tabs. CR and LF are replaced by spaces so a multi-line request or response stays on
            // a single line.
            string line = DateTime.Now.ToString("s") + "\t" + string.Join("\t", values).Replace("\r", " ").Replace("\n", " ");
            Write(LogPath(traceId), line + Environment.NewLine, true);
        }

        public static void InsertBookingDetail(string fileBookingId, string traceId, string supplier, string userName, string status, string request, string response, string bookRequest, string bookResponse, string source)
        {
            XElement detail = new XElement("BookingDetail",
                new XElement("FileBookingId", fileBookingId), new XElement("TraceId", traceId), new XElement("Supplier", supplier),
                new XElement("UserName", userName), new XElement("Status", status), new XElement("Request", request),
                new XElement("Response", response), new XElement("BookRequest", bookRequest), new XElement("BookResponse", bookResponse),
                new XElement("Source", source));
            // This overwrites any earlier detail for the same booking id, which also serves as a
            // folder name.
            Write(Path.Combine(AuditPath, "Bookings", fileBookingId, "BookingDetail.xml"), detail.ToString(), false);
        }

        public static void CopyLogsByTraceId(string traceId, string fileBookingId, string supplier)
        {
            lock (FileLock)
            {
                // Searches the supplier's subfolder recursively for any file whose name contains
                // the trace id. Directory.GetFiles throws DirectoryNotFoundException if that
                // subfolder does not exist.
                string[] kept = Directory.GetFiles(Path.Combine(AuditPath, supplier), "*" + traceId + "*", SearchOption.AllDirectories);
                // The trace's log path is added to the list, and File.Exists drops it when nothing
                // was logged for the trace.
                foreach (string file in kept.Append(LogPath(traceId)).Where(File.Exists))
                {
                    // Copies keep their path relative to the audit root, so WHL/x/abc.xml lands at
                    // Bookings/id/WHL/x/abc.xml. Existing copies are overwritten.
                    string copy = Path.Combine(AuditPath, "Bookings", fileBookingId, Path.GetRelativePath(AuditPath, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy, true);
                }
            }
        }

        public static string SerializeError(string message, string traceId)
        {
            // Builds an Error element with TraceId and Message children and returns it as text.
            // Nothing is written to disk.
            return new XElement("Error", new XElement("TraceId", traceId), new XElement("Message", message)).ToString();
        }
    }
}
