/*
 * Starts helper programs as child processes for integration tests and blocks until each accepts
 * TCP connections on its port. Standard output and error are both appended to one buffer from
 * event handlers that run off the test thread, so every access to the buffer takes its lock.
 * FreePort picks a port to pass in, and Dispose kills the process if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// A stand-in run as its own process (the reporting service, the SMTP receiver), with what it prints.
    /// </summary>
    sealed class RunningProcess : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public RunningProcess(string pFile, string pArguments, int pPort)
        {
            // Redirecting standard output and error requires UseShellExecute to be false.
            process = new Process { StartInfo = new ProcessStartInfo(pFile, pArguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The constructor returns once a connection to the port succeeds, or once
            // Helpers.WaitFor gives up.
            WaitForPort(pPort);
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public static bool WaitForPort(int pPort)
        {
            // Each probe opens a connection and closes it at once. A refused connection counts as
            // not ready yet.
            return Helpers.WaitFor(() => { try { new TcpClient("127.0.0.1", pPort).Close(); return true; } catch (SocketException) { return false; } });
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the operating system choose a free port, which is read back before the
            // listener is released.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The InfoAPI stand-in with user info/apipass and client DEMO/demokey, serving the given rows and files.
        /// </summary>
        public static RunningProcess InfoAPIStub(int pPort, string pRowsJson, string pFilesFolder)
        {
            string dir = Helpers.NewDir("infoapi");
            File.WriteAllText(Path.Combine(dir, "rows.json"), pRowsJson);
            // The config gives the listening prefix on the chosen port, the accepted user and
            // client, the rows file and the folder of files to serve.
            File.WriteAllText(Path.Combine(dir, "stub.json"), "{ \"Prefix\": \"http://127.0.0.1:" + pPort + "/\", \"Users\": [ { \"username\": \"info\", \"password\": \"apipass\", \"fullname\": \"Info\" } ], \"Clients\": { \"DEMO\": \"demokey\" }, \"DataFile\": \"" + dir + "/rows.json\", \"FilesFolder\": \"" + pFilesFolder + "\" }");
            return new RunningProcess("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoAPIStub.exe") + " " + Path.Combine(dir, "stub.json"), pPort);
        }

        public static RunningProcess SmtpReceiver(int pPort)
        {
            // The -u flag makes Python write its output unbuffered, so lines reach Output as they
            // are printed.
            return new RunningProcess("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + pPort, pPort);
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            // Waiting for exit means the process and its port are gone before the next test
            // starts.
            process.WaitForExit();
        }
    }
}
