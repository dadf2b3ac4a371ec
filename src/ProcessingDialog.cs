using System;
using System.Windows.Forms;
using GeigerMonitor.Properties;

namespace GeigerMonitor
{
    /// <summary>
    /// Displaying the dialog to indiate that process is processing
    /// </summary>
    public partial class ProcessingDialog : Form
    {
        private delegate void DisplayLabelControlDelegate(string strData);
        private delegate void DisplayCaptionControlDelegate(string strData);
        private delegate void DisposeControlDelegate(bool disposing);

        /// <summary>
        /// Set only by the Cancel button or the Canseled setter; callers poll it to stop their
        /// work.
        /// </summary>
        private bool _procCansel;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessingDialog()
        {
            InitializeComponent();

            // Initialize private variable(s)
            _procCansel = false;

            // Reverse Topmost state
            this.TopMost = !this.TopMost;
        }

        /// <summary>
        /// Display message of the label
        /// </summary>
        /// <param name="text">Message to display</param>
        public void SetLabelText(string text)
        {
            // Check if invoking is required
            if (this.InvokeRequired)
            {
                // Calls from a worker thread are marshalled to the UI thread, and Invoke blocks
                // until the label is updated.
                DisplayLabelControlDelegate disp = DisplayLabel;
                Invoke(disp, new object[] { text });
            }
            else
            {
                lblMessage.Text = text;
            }
        }

        /// <summary>
        /// Set the Label Control text
        /// </summary>
        private void DisplayLabel(string mesg)
        {
            // Set the Label Control text
            lblMessage.Text = mesg;
        }

        /// <summary>
        /// Display title bar string
        /// </summary>
        /// <param name="text">String to display</param>
        public void SetCaptionText(string text)
        {
            // Check if invoking is required
            if (this.InvokeRequired)
            {
                // Same marshalling as SetLabelText, applied to the title bar.
                DisplayCaptionControlDelegate disp = DisplayCaption;
                Invoke(disp, new object[] { text });
            }
            else
            {
                this.Text = text;
            }
        }

        /// <summary>
        /// Set the string to title bar of ths form
        /// </summary>
        /// <param name="title">String to display</param>
        private void DisplayCaption(string title)
        {
            this.Text = title;
        }

        /// <summary>
        /// Clearnup method
        /// </summary>
        /// <param name="disposing">If disposing the generics or not</param>
        protected override void Dispose(bool disposing)
        {
            // Release managed resource
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Check if invoking is required
            if (this.InvokeRequired)
            {
                // Disposal from another thread is sent to the UI thread. Exceptions are swallowed,
                // for example when the handle is already gone.
                try
                {
                    DisposeControlDelegate disp = DisposeForm;
                    Invoke(disp, new object[] { disposing });
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }
            else
            {
                // Call Parent's class method
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// End this dialog
        /// </summary>
        private void DisposeForm(bool disposing)
        {
            // Save property settings which are configured in Settings.setings
            Settings.Default.Save();

            // Settings are saved only on this marshalled path, not when Dispose runs on the UI
            // thread.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Buttn Cancel Click
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The flag is set before Close so that a caller reacting to the close already sees the
            // cancellation.
            this._procCansel = true;
            Close();
        }

        /// <summary>
        /// Cansel Member Property, set operations.
        /// </summary>
        public bool Canseled
        {
            get { return this._procCansel; }
            set { this._procCansel = value; }
        }

    }
}
