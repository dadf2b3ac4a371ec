using System;
using System.Windows.Forms;

namespace GeigerMonitor
{
    static class Program
    {
        /// <summary>
        /// Reads the counter on the port given (COM1 when none is) and shows each reading in the
        /// processing dialog until Cancel is clicked.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ComportReader reader = (args.Length > 0) ? new ComportReader(args[0]) : new ComportReader();
            ProcessingDialog dialog = new ProcessingDialog();

            // The callback is shared by every reader, so it is set before ReadStart starts the thread.
            reader.SetCallBack(delegate(int result, int status, string data)
            {
                Console.WriteLine(result + " " + status + " " + data);
                if (status == 1) dialog.SetLabelText(data);
            });

            try
            {
                reader.ReadStart();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Environment.ExitCode = 1;
                return;
            }

            dialog.SetCaptionText(reader.PortName);
            Application.Run(dialog);

            //--- Cancel closed the dialog
            reader.ReadStop();
        }
    }
}
