using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Draderel.Common.Logging;

namespace Draderel.Logistican
{
    /// <summary>
    /// Small progress window for one label: send, pickup (receive), wawi import and print, each
    /// shown as waiting, done or failed. The callers run on worker threads without a message
    /// loop, so the window lives on a thread of its own and every call is passed to it.
    /// </summary>
    public class FormApiCommunication : Form
    {
        private static readonly object Lock = new object();
        private static FormApiCommunication instance;

        private readonly Label[] stateLabels = new Label[4];

        private FormApiCommunication()
        {
            Text = "Label wird erstellt";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            TopMost = true;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 150);

            var steps = new[] { "Label anfordern", "Abholung beauftragen", "In die Wawi übernehmen", "Label drucken" };
            for (var i = 0; i < steps.Length; i++)
            {
                Controls.Add(new Label { Text = steps[i], Location = new Point(20, 20 + i * 30), Size = new Size(180, 20) });
                stateLabels[i] = new Label { Text = string.Empty, Location = new Point(210, 20 + i * 30), Size = new Size(90, 20) };
                Controls.Add(stateLabels[i]);
            }
        }

        /// <summary>
        /// Opens the window unless it is open already; returns once it can take state changes.
        /// </summary>
        public static void ShowForm()
        {
            lock (Lock)
            {
                if (instance != null)
                    return;
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    try
                    {
                        var form = new FormApiCommunication();
                        form.HandleCreated += (s, e) => ready.Set();
                        form.FormClosed += (s, e) =>
                        {
                            lock (Lock)
                                if (instance == form)
                                    instance = null;
                        };
                        instance = form;
                        Application.Run(form);
                    }
                    catch (Exception exception)
                    {
                        // no desktop to show it on: the label is made without the window
                        Log.Warning(exception);
                        instance = null;
                        ready.Set();
                    }
                }) { IsBackground = true, Name = "FormApiCommunication" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne(10000);
            }
        }

        public static void CloseForm()
        {
            Invoke(form => form.Close());
        }

        public static void SetSendState(ActionState state) => SetState(0, state);

        public static void SetReceiveState(ActionState state) => SetState(1, state);

        public static void SetImportState(ActionState state) => SetState(2, state);

        public static void SetPrintState(ActionState state) => SetState(3, state);

        private static void SetState(int step, ActionState state)
        {
            Invoke(form =>
            {
                var label = form.stateLabels[step];
                switch (state)
                {
                    case ActionState.Wait:
                        label.Text = "läuft...";
                        label.ForeColor = Color.DarkOrange;
                        break;
                    case ActionState.Success:
                        label.Text = "OK";
                        label.ForeColor = Color.Green;
                        break;
                    default:
                        label.Text = "Fehler";
                        label.ForeColor = Color.Red;
                        break;
                }
            });
        }

        /// <summary>
        /// Runs the action on the window's thread and waits for it; does nothing when no window
        /// is open.
        /// </summary>
        private static void Invoke(Action<FormApiCommunication> action)
        {
            var form = instance;
            if (form == null || form.IsDisposed || !form.IsHandleCreated)
                return;
            try
            {
                form.Invoke(new MethodInvoker(() => action(form)));
            }
            catch (ObjectDisposedException)
            {
                // closed meanwhile
            }
            catch (InvalidOperationException)
            {
                // closed meanwhile
            }
        }
    }
}
