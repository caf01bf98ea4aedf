using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Draderel.Utils;

namespace Draderel.Common.Logging {
    /// <summary>
    /// Writes each message as one JSON line to a file per day and program: FileNameBase\yyyy-MM\yyyy-MM-dd-Core.log
    /// (Core, Updater, UserInterface for the installer, Unknown for the rest). Update and above go to the program's
    /// file; with live logging on, every message also goes to the day's -Live.log. The per-start files of
    /// FileProvider lie directly in InstanceBase.
    /// </summary>
    public class JsonTxtProvider : LogProvider {
        private static readonly object FileLock = new object();
        private static readonly Lazy<string> Instance = new Lazy<string>(() => UnicornInstance.GetInstanceNameOrElse(UnicornEnvironment.LocalFolder));

        /// <summary>
        /// Root folder of the logs (the LogPath setting); the common application data folder until Log sets it.
        /// </summary>
        public static string LogPath { get; set; }

        /// <summary>
        /// Folder of this instance's logs: LogPath\telmevik software\unicorn 2\instance name.
        /// </summary>
        public static string InstanceBase => Path.Combine(LogPath ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "telmevik software", "unicorn 2", Instance.Value);

        /// <summary>
        /// Folder the month folders of the day files lie in.
        /// </summary>
        public static string FileNameBase => InstanceBase;

        public JsonTxtProvider() : base(false) {
        }

        /// <returns>The month folder, relative to FileNameBase: yyyy-MM</returns>
        public static string GetMonthPath(DateTime month) {
            return month.ToString("yyyy-MM");
        }

        /// <returns>The day's file name without the program suffix, relative to FileNameBase: yyyy-MM\yyyy-MM-dd</returns>
        public static string GetDatePath(DateTime day) {
            return Path.Combine(GetMonthPath(day), day.ToString("yyyy-MM-dd"));
        }

        private static string GetFile(DateTime day, string program) {
            return Path.Combine(FileNameBase, string.Format("{0}-{1}.log", GetDatePath(day), program));
        }

        private static string Program {
            get {
                string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? string.Empty);
                if (name == "Core" || name == "Updater") return name;
                return name == "Installer" ? "UserInterface" : "Unknown";
            }
        }

        protected override LogMessage OnHandle(LogMessage message, bool writeLive = false) {
            string line = JsonConvert.SerializeObject(message) + Environment.NewLine;
            if (message.Level >= Log.LogLevel.Update) Append(GetFile(message.TimeStamp, Program), line);
            if (writeLive) Append(GetFile(message.TimeStamp, "Live"), line);
            return message;
        }

        private static void Append(string file, string line) {
            lock (FileLock) {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Other processes of the same program write the same file, so it is opened shared and only for this line.
                using (var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) {
                    byte[] bytes = Encoding.UTF8.GetBytes(line);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Reads the messages of every day from the day of <paramref name="from" /> to the day of <paramref name="to" />,
        /// from the files of all programs when <paramref name="allPrograms" /> is set, otherwise from this program's file only
        /// (the Live file repeats their lines and is not read).
        /// Lines that are not a message are skipped; missing files count as empty.
        /// </summary>
        public static List<LogMessage> Read(DateTime from, DateTime to, bool allPrograms) {
            var messages = new List<LogMessage>();
            string[] programs = allPrograms ? new[] { "Core", "Updater", "UserInterface", "Unknown" } : new[] { Program };
            for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1)) {
                foreach (string program in programs) {
                    string file = GetFile(day, program);
                    if (!File.Exists(file)) continue;
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))) {
                        string line;
                        while ((line = reader.ReadLine()) != null) {
                            try {
                                LogMessage message = JsonConvert.DeserializeObject<LogMessage>(line);
                                if (message != null) messages.Add(message);
                            } catch (JsonException) {
                            }
                        }
                    }
                }
            }

            return messages;
        }
    }
}
