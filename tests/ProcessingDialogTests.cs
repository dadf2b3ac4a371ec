/*
 * Drives ProcessingDialog from the test thread. Label and caption changes and Dispose are made on
 * a worker thread while the test pumps messages, and Cancel is clicked in code. The assertions
 * require the cross-thread calls to reach the dialog. They also require Cancel to set Canseled and
 * dispose the form, and a Dispose made off the UI thread to save settings on the UI thread.
 */
using System.Configuration;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GeigerMonitor.Tests
{
    // Every test that shows a dialog stays in this class: Mono's Windows Forms crashes when two
    // classes drive forms at the same time.
    public class ProcessingDialogTests
    {
        // Runs work on another thread while this one pumps the dialog's messages, so Invoke returns.
        static void OnWorker(ThreadStart work)
        {
            Thread worker = new Thread(work);
            worker.Start();
            while (worker.IsAlive) Application.DoEvents();
        }

        [Fact]
        public void MessagesFromWorkerThreadChangeLabelAndTitle()
        {
            using (ProcessingDialog dialog = new ProcessingDialog())
            {
                dialog.Show();
                OnWorker(() => { dialog.SetLabelText("CPM 12"); dialog.SetCaptionText("COM3"); });

                // Controls are looked up by their Name, so these lookups follow the dialog's
                // control names.
                Assert.Equal("CPM 12", dialog.Controls["lblMessage"].Text);
                Assert.Equal("COM3", dialog.Text);
            }
        }

        [Fact]
        public void CancelLeavesCanseledAndClosesDialog()
        {
            // Not wrapped in using, because clicking Cancel must dispose the dialog itself, as the
            // last assertion checks.
            ProcessingDialog dialog = new ProcessingDialog();
            dialog.Show();
            ((Button)dialog.Controls["btnCancel"]).PerformClick();

            Assert.True(dialog.Canseled);
            Assert.True(dialog.IsDisposed);
        }

        [Fact]
        public void DisposeFromWorkerThreadSavesSettingsOnUiThread()
        {
            // Reaches the settings singleton by its type name and its static Default property.
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(ProcessingDialog).Assembly
                .GetType("GeigerMonitor.Properties.Settings").GetProperty("Default").GetValue(null, null);
            // Stays -1 if no save happens, which fails the thread check below.
            int savedOn = -1;
            SettingsSavingEventHandler onSave = (s, e) => savedOn = Thread.CurrentThread.ManagedThreadId;
            ProcessingDialog dialog = new ProcessingDialog();
            dialog.Show();

            settings.SettingsSaving += onSave;
            // Dispose runs on a worker, and the pumping in OnWorker lets any work handed back to
            // this thread run before the checks.
            OnWorker(dialog.Dispose);
            settings.SettingsSaving -= onSave;

            Assert.Equal(Thread.CurrentThread.ManagedThreadId, savedOn);
            Assert.True(dialog.IsDisposed);
        }
    }
}
