/*
 * A TCP listener on the configured IPv4 address and port that saves each incoming file, in the
 * layout written by Functions.SendOverSocket, into the destination folder. Start binds
 * synchronously and then runs the accept loop on a background task. Each client is handed to its
 * own task together with a sequence number used to make file names unique. RecieveFile buffers the
 * whole stream in memory, checks the length prefix and the name, and writes the content. Stop
 * closes the listening socket, which makes the blocked Accept throw and so ends the loop.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using PluginsLib.Classes;
using System.Threading.Tasks;
using PluginsLib.Forms;
using PluginsLib.Settings;
using System;
using System.IO;
using static System.Environment;
using System.Linq;

namespace PluginsLib.Plugin
{
    public  class SocketRecievePlugin : PluginBase
    {
        SocketRecieveSettings Settings;
        /// <summary>
        /// Buffer size in KiB: 50000 × 1024 = 51,200,000 bytes per connection. Once the buffer is
        /// full, Receive is asked for 0 bytes and returns 0, so the loop stops and any remaining
        /// data is not stored.
        /// </summary>
        int FileSize = 50000;

        public SocketRecievePlugin(string pSettingsPath, string pPluginName) : base(pSettingsPath, pPluginName)
        {
            Settings = new SocketRecieveSettings(SettingsPath, PluginName);
            Settings = (SocketRecieveSettings)Settings.ReadFromJSON();
        }

        public override UserControl GetForm()
        {
            return new SocketRecieveForm(Settings);
        }

        Socket serverSocket;
        public override void Start()
        {
            Settings = (SocketRecieveSettings)Settings.ReadFromJSON();
            // Bound here, so a port in use or a bad address fails Start itself.
            IPAddress ipAddress = IPAddress.Parse(Settings.IPAdress);
            IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, int.Parse(Settings.Port));
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            serverSocket.Bind(ipEndPoint);
            serverSocket.Listen(int.Parse(Settings.Port));
            // The loop has no exit of its own; only an exception from Accept, such as the one Stop
            // causes, ends it.
            new Task(() =>
            {
                int counter = 0;

                while (true)
                {
                    counter++;
                    Socket clientSocket = serverSocket.Accept();
                    // A separate string per iteration, so each client task keeps its own number
                    // even as the counter moves on.
                    string clientCounter = Convert.ToString(counter);
                    Task.Run(() =>
                    {
                        // The using statement disposes the socket even if RecieveFile throws.
                        // Exceptions inside this task are not logged.
                        using (clientSocket)
                            RecieveFile(clientSocket, clientCounter);
                    });
                }
            }).Start();
        }
        public void RecieveFile(Socket clientSocket, string counter)
        {
            byte[] clientData = new byte[1024 * FileSize];
            // The sender closes the connection after the file, so read until then.
            int receivedBytesLen = 0, read;
            while ((read = clientSocket.Receive(clientData, receivedBytesLen, clientData.Length - receivedBytesLen, SocketFlags.None)) > 0)
                receivedBytesLen += read;

            // Fewer than 4 bytes cannot hold the length prefix, so the connection is dropped
            // without a log entry.
            if (receivedBytesLen < 4)
            {
                clientSocket.Close();
                return;
            }

            int fileNameLen = BitConverter.ToInt32(clientData, 0);
            // The name must fit inside what arrived. For example, with 10 bytes received, a length
            // of 7 is rejected because only 6 bytes follow the prefix.
            if (fileNameLen <= 0 || fileNameLen > receivedBytesLen - 4)
            {
                Utility.WriteLog(PluginName + " : invalid file name length received", EventLogType.Warning);
                clientSocket.Close();
                return;
            }

            string fileName = Encoding.UTF8.GetString(clientData, 4, fileNameLen);
            if (!Directory.Exists(Settings.DestinationFolder))
            {
                Directory.CreateDirectory(Settings.DestinationFolder);
            }
            // Both backslashes and the system's separators are stripped, so "C:\in\a.txt" becomes
            // "a.txt". Empty, "." and ".." names are rejected below.
            string fileNameWthtPath = Path.GetFileName(fileName.Split('\\').Last());
            if (string.IsNullOrEmpty(fileNameWthtPath) || fileNameWthtPath == "." || fileNameWthtPath == "..")
            {
                Utility.WriteLog(PluginName + " : invalid file name received", EventLogType.Warning);
                clientSocket.Close();
                return;
            }
            string fileLocation = Path.Combine(Settings.DestinationFolder, fileNameWthtPath);
            // On a clash the counter is appended after the extension: "a.txt" from client 3
            // becomes "a.txt3". If that name also exists, FileMode.Create overwrites it.
            if (File.Exists(fileLocation))
            {
                fileLocation += counter;
            }


            using (BinaryWriter writer = new BinaryWriter(File.Open(fileLocation, FileMode.Create)))
            {
                // The content is everything after the prefix and name. A 112-byte package with an
                // 8-byte name writes 100 bytes, starting at offset 12.
                writer.Write(clientData, 4 + fileNameLen, receivedBytesLen - 4 - fileNameLen);

                writer.Close();
            }
            clientSocket.Close();
        }

        public override void Stop()
        {
            // Closing the listener unblocks the pending Accept in the loop task with an exception,
            // which ends that task. Connections already accepted continue in their own tasks.
            serverSocket.Close();
        }
    }
}
