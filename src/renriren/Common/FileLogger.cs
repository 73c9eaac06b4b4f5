/*
 * Stores log entries as comma-separated lines in text files kept in a "Logs" folder beside the
 * executable. The constructor creates the folder, deletes the oldest files until fewer than five
 * remain, and picks the newest file, creating one if none exist. Each Log call moves to a new file
 * named by timestamp once the current one passes 1,000,000 bytes, and creating a file purges the
 * oldest again. Failures are reported through ApplicationLogger.Show, which displays but never
 * persists, so they cannot come back into this logger.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace renriren.Common
{
    /// <summary>
    /// Summary Description FileLogger
    /// </summary>
    public class FileLogger : IPersistanceLogger
    {
        protected readonly string LogPath;
        protected FileInfo logFile = null;
        public FileLogger()
        {
            try
            {
                string exeName = Application.ExecutablePath;
                exeName = Path.GetDirectoryName(exeName);
                this.LogPath = Path.Combine(exeName, "Logs");
                Directory.CreateDirectory(this.LogPath);
                // Each call deletes one file while five or more exist, so 7 files lose 3 and 4
                // remain.
                while (PurgeOldestLogFile()) { }
                logFile = GetLogFile();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Show(this, "", "Unable to initialise log", ex);
            }
        }


        public void Log(ErrorLevel level, string ClassName, string MethodName,
           string ItemID, string UserMessage, string exceptMessage)
        {
            DateTime now = DateTime.Now;

            // All three strings must not be null. Commas become semicolons so every line keeps
            // exactly seven columns.
            ItemID = ItemID.Replace(',', ';');
            UserMessage = UserMessage.Replace(',', ';');
            exceptMessage = exceptMessage.Replace(',', ';');
            try
            {
                // Passing by ref lets IsFileTooLarge put in a new file when reading the length
                // fails, and that file then receives this line.
                if (IsFileTooLarge(ref logFile)) logFile = GetNewLogFile();
                using (StreamWriter w = logFile.AppendText())
                {
                    // The columns are time, level, class, method, item, message and exception
                    // text.
                    string format = "{0},{1},{2},{3},{4},{5},{6}";
                    // HH is the 24-hour clock hour.
                    string str = string.Format(format, now.ToString("yy/MM/dd HH:mm:ss:ff"),
                        level.ToString(), ClassName, MethodName, ItemID, UserMessage, exceptMessage);
                    w.WriteLine(str);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Show(this, "", "Unable to log report", ex);
            }
        }
        protected FileInfo GetLogFile()
        {
            // Chooses the newest file by creation time, not by name, and that file becomes the
            // current target.
            string[] files = Directory.GetFiles(LogPath, "Log*.txt");
            if (files.Length == 0) return GetNewLogFile();
            DateTime newest = File.GetCreationTime(files[0]);
            string fileName = files[0];
            for (int i = 1; i < files.Length; i++)
            {
                DateTime ctime = File.GetCreationTime(files[i]);
                if (ctime.Ticks > newest.Ticks)
                {
                    newest = ctime;
                    fileName = files[i];
                }
            }
            return new FileInfo(fileName);
        }
        protected bool PurgeOldestLogFile()
        {
            string[] files = Directory.GetFiles(LogPath, "Log*.txt");
            // With fewer than five files nothing is deleted. Otherwise the single oldest file by
            // creation time is removed and true is returned.
            if (files.Length < 5) return false;
            DateTime oldest = File.GetCreationTime(files[0]);
            string fileName = files[0];
            for (int i = 1; i < files.Length; i++)
            {
                DateTime ctime = File.GetCreationTime(files[i]);
                if (ctime.Ticks < oldest.Ticks)
                {
                    oldest = ctime;
                    fileName = files[i];
                }
            }
            File.Delete(fileName);
            return true;
        }
        /// <summary>
        /// The name holds year, then month, day, hour, minute and second as two digits each. A
        /// second file made in the same second gets the same name. Writing a line creates the file
        /// at once so its creation time counts in the searches.
        /// </summary>
        protected FileInfo GetNewLogFile()
        {
            DateTime logTime = DateTime.Now;
            string format = "{0}" + Path.DirectorySeparatorChar + "Log{1}{2:00}{3:00}{4:00}{5:00}{6:00}.txt";
            string filePath = string.Format(format,
                this.LogPath, logTime.Year, logTime.Month,
                logTime.Day, logTime.Hour, logTime.Minute, logTime.Second);
            FileInfo LogFile = new FileInfo(filePath);
            using (StreamWriter w = LogFile.CreateText())
            {
                w.WriteLine(" ");
            }
            // The purge runs after the new file exists, so four older files plus the new one drop
            // back to four.
            PurgeOldestLogFile();
            return LogFile;
        }
        protected bool IsFileTooLarge(ref FileInfo LogFile)
        {
            try
            {
                // FileInfo.Length throws when the file is missing, and that case is handled by
                // starting a new file.
                return LogFile.Length > 1000000;
            }
            catch
            {
                LogFile = GetNewLogFile();
                return false;
            }
        }
    }
}
