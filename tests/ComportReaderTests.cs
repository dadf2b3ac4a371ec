/*
 * Tests ComportReader and the built program against real serial lines. Each test instance makes
 * two socat pty pairs and opens the "counter" end of one as a file. It writes framed text there
 * and collects the reader's callbacks in a BlockingCollection, so it can wait for each one with a
 * timeout. The expected strings fix what is reported for framed, unframed and empty lines, and the
 * stop tests check that callbacks end after ReadStop or Dispose. The program tests start
 * GeigerMonitor.exe under mono with a port name and read its standard output.
 */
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
    // preloaded (see README). The callback is static, so each test that reads ends its reader threads
    // before it returns; the start is tried as its own process.
    public class ComportReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own random temp
        /// directory and its own two line pairs.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string port, counter, port2, counter2;
        readonly Process socat, socat2;

        public ComportReaderTests()
        {
            Directory.CreateDirectory(dir);
            port = Path.Combine(dir, "port");
            counter = Path.Combine(dir, "counter");
            socat = StartLine(port, counter);
            port2 = Path.Combine(dir, "port2");
            counter2 = Path.Combine(dir, "counter2");
            socat2 = StartLine(port2, counter2);
        }

        public void Dispose()
        {
            // Ends both pty pairs, then deletes the directory holding their link files.
            socat.Kill();
            socat2.Kill();
            Directory.Delete(dir, true);
        }

        static Process StartLine(string port, string counter)
        {
            // raw and echo=0 pass each byte through unchanged and keep the line from echoing what
            // the test writes back to the reader.
            Process line = Process.Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + counter);
            while (!File.Exists(port) || !File.Exists(counter)) Thread.Sleep(20);
            // Returned only once socat has made both links, so callers can open them at once.
            return line;
        }

        [Fact]
        public void ReadsFramedLinesAndStopsWhenAsked()
        {
            BlockingCollection<string> calls = new BlockingCollection<string>();
            ComportReader reader = new ComportReader(port);
            // Formats each callback as "result status data", the form the expected strings below
            // use.
            reader.SetCallBack((result, status, data) => calls.Add(result + " " + status + " " + data));

            using (FileStream far = new FileStream(counter, FileMode.Open, FileAccess.Write))
            {
                reader.ReadStart();
                // One write carries four lines: a framed reading, the same text without the
                // framing bytes, an empty line and a second framed reading.
                Send(far, "\u0002cpm 12\u0003\r\ncpm 5\r\n\r\n\u0002cpm 31\u0003\r\n");
                // One callback is expected per line, in order. Framed text comes back upper-cased
                // with status 1. The unframed line gives result 3 and the empty one result -1,
                // both with status 0 and no data.
                foreach (string expected in new[] { "0 1 CPM 12", "3 0 ", "-1 0 ", "0 1 CPM 31" })
                {
                    string call;
                    Assert.True(calls.TryTake(out call, 5000), "no callback for " + expected);
                    Assert.Equal(expected, call);
                }

                reader.ReadStop();
                // ReadStop must leave the port closed.
                Assert.False(reader.IsOpen);
                Send(far, "\u0002cpm 40\u0003\r\n");
                string late;
                // A callback already under way may still arrive within a second, but it must not
                // carry a reading (status 1).
                if (calls.TryTake(out late, 1000)) Assert.NotEqual("1", late.Split(' ')[1]);
                // After that, nothing more may come in half a second.
                Assert.False(calls.TryTake(out late, 500), "still reading after ReadStop: " + late);
            }
        }

        [Fact]
        public void EachReaderReadsItsOwnPortUntilDisposed()
        {
            BlockingCollection<string> calls = new BlockingCollection<string>();
            ComportReader first = new ComportReader(port), second = new ComportReader(port2);
            // Only the first reader sets a callback, yet the reading sent to the second port must
            // arrive through it.
            first.SetCallBack((result, status, data) => calls.Add(result + " " + status + " " + data));

            using (FileStream far = new FileStream(counter, FileMode.Open, FileAccess.Write))
            using (FileStream far2 = new FileStream(counter2, FileMode.Open, FileAccess.Write))
            {
                first.ReadStart();
                second.ReadStart();
                Send(far2, "\u0002cpm 7\u0003\r\n");
                string call;
                Assert.True(calls.TryTake(out call, 5000), "the second port is not read");
                Assert.Equal("0 1 CPM 7", call);

                // Ports closed by Dispose, not ReadStop: each thread reports the closed port and ends. The
                // lines wake the reads that Mono leaves blocked (the first callback is then result 1).
                first.Dispose();
                second.Dispose();
                Send(far, "\u0002cpm 8\u0003\r\n");
                Send(far2, "\u0002cpm 9\u0003\r\n");
                // Up to four callbacks may still arrive, each within 500 ms of the last. A fifth
                // fails the test, and the loop ends once half a second passes quietly.
                for (int n = 0; calls.TryTake(out call, 500); n++)
                    Assert.True(n < 4, "still reading after Dispose: " + call);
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
                    // Started once before the loop, so every pass waits on the same pending read
                    // of the first output line.
                    Task<string> line = program.StandardOutput.ReadLineAsync();
                    // The program opens the port only after making its dialog: send until it answers.
                    for (int tries = 0; await Task.WhenAny(line, Task.Delay(200)) != line; tries++)
                    {
                        // Fifty waits of 200 ms give the program about ten seconds to open the
                        // port.
                        Assert.True(tries < 50, "no reading printed");
                        Send(far, "\u0002cpm 31\u0003\r\n");
                    }
                    // The program prints the same "result status data" line that the reader passes
                    // to its callback.
                    Assert.Equal("0 1 CPM 31", await line);
                }
            }
            finally
            {
                // The program runs until its dialog is closed, so it is killed here whatever the
                // outcome.
                program.Kill();
            }
        }

        [Fact]
        public void MissingPortThrowsToCallerAndEndsProgramWithMessage()
        {
            string missing = Path.Combine(dir, "missing");
            // Opening the missing path directly gives the exception whose message the program must
            // print.
            IOException e = Assert.ThrowsAny<IOException>(() => new ComportReader(missing).Open());

            Process program = StartProgram(missing);
            Assert.True(program.WaitForExit(20000), "the program went on");
            // The program's only output is that message and a newline, and its exit code is 1.
            Assert.Equal(e.Message + Environment.NewLine, program.StandardOutput.ReadToEnd());
            Assert.Equal(1, program.ExitCode);
        }

        static Process StartProgram(string portName)
        {
            // The built program is expected next to the test assembly. Its path is quoted for
            // mono, and the port name is passed as the only argument.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GeigerMonitor.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + portName);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            return Process.Start(start);
        }

        static void Send(FileStream far, string text)
        {
            // ASCII keeps each control character as one byte, and Flush pushes the bytes onto the
            // line at once.
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            far.Write(bytes, 0, bytes.Length);
            far.Flush();
        }
    }
}
