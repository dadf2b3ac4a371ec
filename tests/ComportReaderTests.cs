using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace GeigerMonitor.Tests
{
    // Needs stubs/serial-lines.so preloaded (see README) so that Mono opens a pty as a port. The reader
    // thread is static, so all reading stays in one test.
    public class ComportReaderTests
    {
        [Fact]
        public void ReadsFramedLinesAndStopsWhenAsked()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string port = Path.Combine(dir, "port"), counter = Path.Combine(dir, "counter");
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + counter);
            try
            {
                while (!File.Exists(port) || !File.Exists(counter)) Thread.Sleep(20);
                BlockingCollection<string> calls = new BlockingCollection<string>();
                ComportReader reader = new ComportReader(port);
                reader.SetCallBack((result, status, data) => calls.Add(result + " " + status + " " + data));

                using (FileStream far = new FileStream(counter, FileMode.Open, FileAccess.Write))
                {
                    reader.ReadStart();
                    Send(far, "\u0002cpm 12\u0003\r\ncpm 5\r\n\r\n\u0002cpm 31\u0003\r\n");
                    foreach (string expected in new[] { "0 1 CPM 12", "3 0 ", "-1 0 ", "0 1 CPM 31" })
                    {
                        string call;
                        Assert.True(calls.TryTake(out call, 5000), "no callback for " + expected);
                        Assert.Equal(expected, call);
                    }

                    reader.ReadStop();
                    Assert.False(reader.IsOpen);
                    Send(far, "\u0002cpm 40\u0003\r\n");
                    string late;
                    if (calls.TryTake(out late, 1000)) Assert.NotEqual("1", late.Split(' ')[1]);
                    Assert.False(calls.TryTake(out late, 500), "still reading after ReadStop: " + late);
                }
            }
            finally
            {
                socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        static void Send(FileStream far, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            far.Write(bytes, 0, bytes.Length);
            far.Flush();
        }

        [Fact]
        public void OpeningMissingPortThrowsToCaller()
        {
            ComportReader reader = new ComportReader(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Assert.ThrowsAny<IOException>(() => reader.Open());
        }
    }
}
