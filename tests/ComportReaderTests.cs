using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GeigerMonitor.Tests
{
    // Each test gets a real serial line: a socat pty pair whose "port" end the code opens and whose
    // "counter" end the test writes. Mono opens a pty as a port only with stubs/serial-lines.so
    // preloaded (see README). The reader thread is static, so all reading in this process stays in one
    // test; the start is tried as its own process.
    public class ComportReaderTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string port, counter;
        readonly Process socat;

        public ComportReaderTests()
        {
            Directory.CreateDirectory(dir);
            port = Path.Combine(dir, "port");
            counter = Path.Combine(dir, "counter");
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + counter);
            while (!File.Exists(port) || !File.Exists(counter)) Thread.Sleep(20);
        }

        public void Dispose()
        {
            socat.Kill();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReadsFramedLinesAndStopsWhenAsked()
        {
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

        [Fact]
        public async Task ProgramPrintsEachReading()
        {
            Process program = StartProgram(port);
            try
            {
                using (FileStream far = new FileStream(counter, FileMode.Open, FileAccess.Write))
                {
                    Task<string> line = program.StandardOutput.ReadLineAsync();
                    // The program opens the port only after making its dialog: send until it answers.
                    for (int tries = 0; await Task.WhenAny(line, Task.Delay(200)) != line; tries++)
                    {
                        Assert.True(tries < 50, "no reading printed");
                        Send(far, "\u0002cpm 31\u0003\r\n");
                    }
                    Assert.Equal("0 1 CPM 31", await line);
                }
            }
            finally
            {
                program.Kill();
            }
        }

        [Fact]
        public void MissingPortThrowsToCallerAndEndsProgramWithMessage()
        {
            string missing = Path.Combine(dir, "missing");
            IOException e = Assert.ThrowsAny<IOException>(() => new ComportReader(missing).Open());

            Process program = StartProgram(missing);
            Assert.True(program.WaitForExit(20000), "the program went on");
            Assert.Equal(e.Message + Environment.NewLine, program.StandardOutput.ReadToEnd());
        }

        static Process StartProgram(string portName)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GeigerMonitor.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + portName);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            return Process.Start(start);
        }

        static void Send(FileStream far, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            far.Write(bytes, 0, bytes.Length);
            far.Flush();
        }
    }
}
