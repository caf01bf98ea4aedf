using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Draderel.Common.Logging;
using Draderel.Utils;
using ICSharpCode.SharpZipLib.Zip;

namespace Draderel.Installer
{
    /// <summary>
    /// Small window shown while the language archive is unpacked. The caller waits on finished,
    /// so the unpacking runs on its own thread and sets finished at the end, also on failure.
    /// </summary>
    public class FormExtractor : Form
    {
        private readonly string zipFile;
        public volatile bool finished;

        public FormExtractor(string zipFile)
        {
            this.zipFile = zipFile;
            Text = "unicorn 2";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 70);
            Controls.Add(new Label {Text = "Extracting " + Path.GetFileName(zipFile) + " ...", Location = new Point(12, 12), AutoSize = true});
            Controls.Add(new ProgressBar {Style = ProgressBarStyle.Marquee, Location = new Point(12, 36), Size = new Size(296, 20)});
        }

        public void StartExtract(string path)
        {
            new Thread(() =>
            {
                try
                {
                    var zip = Zip.Open(zipFile);
                    ZipEntry zipEntry;
                    while ((zipEntry = zip.GetNextEntry()) != null)
                    {
                        Directory.CreateDirectory(Path.Combine(path, Path.GetDirectoryName(zipEntry.Name)));
                        if (zipEntry.IsFile)
                        {
                            Zip.ExtractFile(zip, Path.Combine(path, zipEntry.Name));
                        }
                    }
                    zip.Close();
                    Log.Info("Extracted archive {0}", zipFile);
                }
                catch (Exception e)
                {
                    Log.Info("Could not extract archive {0}: {1}", zipFile, e.Message);
                }
                finished = true;
            }) {IsBackground = true}.Start();
        }
    }
}
