/*
 * Builds a small fixed-size dialog with a waiting label and a cancel button. Cancelling asks the
 * given background worker to stop and closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WeldeRia.MK.Ocr.Proxy.Scanye
{
    /// <summary>
    /// Shown while ScanyeApi.Integration waits for the browser; cancelling stops the polling.
    /// </summary>
    public class IntegrationForm : Form
    {
        public IntegrationForm(BackgroundWorker backgroundWorker)
        {
            var label = new Label
            {
                Text = "Oczekiwanie na dane z przeglądarki...",
                AutoSize = true,
                Location = new Point(12, 15)
            };

            var cancel = new Button
            {
                Text = "Anuluj",
                Location = new Point(112, 50),
                Size = new Size(100, 28)
            };
            cancel.Click += (sender, e) =>
            {
                // CancelAsync only raises CancellationPending, and it throws unless the worker has
                // WorkerSupportsCancellation set. The worker has to check the flag itself.
                backgroundWorker.CancelAsync();
                this.Close();
            };

            this.Text = "Scanye";
            this.ClientSize = new Size(324, 90);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // The dialog is centred on its owner only when it is shown with one.
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // Pressing Escape clicks this button, so it also cancels the worker.
            this.CancelButton = cancel;
            this.Controls.Add(label);
            this.Controls.Add(cancel);
        }
    }
}
