using System;
using System.IO;
using System.Text;
using Draderel.Utils;

namespace Draderel.Common.Logging {
    /// <summary>
    /// Writes only Exception and Wtf messages to the file. The file is opened on first use, not in
    /// the constructor.
    /// </summary>
    public class FileProvider : LogProvider {
        private readonly StringBuilder builder = new StringBuilder();
        private StreamWriter writer;
        private readonly string logfile;

        public FileProvider(string logFile) : base(false) {
            logfile = logFile;
        }

        public string LogFile {
            // Creates the directory when the path has one, then opens with OpenOrCreate. On
            // failure the writer stays null and the next message tries to open it again.
            set {
                lock (this) {
                    try {
                        string directory = Path.GetDirectoryName(value);
                        if (directory.HasContent()) {
                            if (!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
                        }

                        writer = new StreamWriter(new FileStream(value, FileMode.OpenOrCreate));
                        log.Verbose("Opened log file " + value);
                    }
                    catch (Exception e) {
                        log.Error("Could not open log file {0}", value);
                        log.Error(e);
                    }
                }
            }
        }

        protected override LogMessage OnHandle(LogMessage message, bool writeLive = false) {
            // Messages that mention ThreadAbortException in any letter case are never written to
            // the file.
            if (message.Level >= Log.LogLevel.Exception && !message.Message.ToLower().Contains("threadabortexception")) {
                string line = string.Format("{0} {1,-20} {2,-15} {3,-25} [{4}] {5}\r\n",
                    message.Level.ToString().Substring(0, 3),
                    message.Class,
                    message.Method,
                    message.Thread,
                    message.TimeStamp,
                    message.Message);
                lock (this) {
                    if (this.writer == null) this.LogFile = logfile;

                    if (this.writer != null) {
                        try {
                            // Lines buffered while the file could not be opened are written before
                            // the current line, which keeps their order.
                            if (this.builder.Length > 0) {
                                this.writer.Write(this.builder);
                                this.writer.Flush();
                                this.builder.Clear();
                            }

                            this.writer.Write(line);
                            this.writer.Flush();
                        }
                        catch (Exception e) {
                            // Dropping the writer makes the next message reopen the file through
                            // LogFile.
                            this.writer = null;
                            log.Error("Could not write to log file");
                            log.Error(e);
                        }
                    }
                    else {
                        this.builder.Append(line);
                        // The buffer keeps only its first 4096 characters. Once it is full, newer
                        // lines are dropped and older ones are kept.
                        if (this.builder.Length > 4096) {
                            var content = this.builder.ToString().Substring(0, 4096);
                            this.builder.Clear();
                            this.builder.Append(content);
                        }
                    }
                }
            }

            return message;
        }

        #region IDisposable Members
        public void Dispose() {
            if (this.writer != null) {
                try {
                    this.writer.Close();
                }
                catch {
                }

                this.writer.Dispose();
                this.writer = null;
            }
        }
        #endregion
    }
}
