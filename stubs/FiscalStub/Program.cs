// Stand-in for the fiscal service and the invoice-verify service (they can't be had here): a small
// working replacement with only what Functions.SignAndSendMNE and ProveriJIKR send and read, over
// HTTPS with the given server certificate.
// - POST /ic/api/verifyInvoice (form fields iic, dateTimeCreated, tin): {"fic":"<FIC>"} for an IIC it
//   issued a FIC for, an empty body otherwise.
// - POST of an XML invoice to any other path: checks its signature (SignedXml with the certificate in
//   its KeyInfo, reference #Request); a valid one gets 200 with a new FIC recorded against the
//   invoice's IIC attribute, one that doesn't verify gets 500 with a fault text.
// Usage: mono FiscalStub.exe <server.pfx> <password> [port, default 443]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace FiscalStub
{
    static class Program
    {
        static X509Certificate2 ServerCertificate;
        static ConcurrentDictionary<string, string> IssuedFics = new ConcurrentDictionary<string, string>();

        static void Main(string[] args)
        {
            ServerCertificate = new X509Certificate2(args[0], args[1]);
            int port = args.Length > 2 ? int.Parse(args[2]) : 443;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Fiscal stand-in listening on https://127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient pClient)
        {
            try
            {
                using (pClient)
                using (SslStream ssl = new SslStream(pClient.GetStream()))
                {
                    ssl.AuthenticateAsServer(ServerCertificate, false, SslProtocols.Tls12, false);
                    string head = ReadHead(ssl);
                    string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string path = lines[0].Split(' ')[1];
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0)
                            headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                    }
                    if (headers.ContainsKey("Expect"))
                        Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    byte[] body = new byte[headers.ContainsKey("Content-Length") ? int.Parse(headers["Content-Length"]) : 0];
                    for (int read = 0; read < body.Length;)
                        read += ssl.Read(body, read, body.Length - read);
                    Console.WriteLine("POST " + path);

                    int status = 200;
                    string answer, type = "text/xml; charset=utf-8";
                    if (path.StartsWith("/ic/api/verifyInvoice"))
                    {
                        string fic;
                        string iic = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body))["iic"] ?? "";
                        answer = IssuedFics.TryGetValue(iic, out fic) ? "{\"fic\":\"" + fic + "\"}" : "";
                        type = "application/json";
                    }
                    else
                    {
                        answer = Register(Encoding.UTF8.GetString(body), ref status);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    Write(ssl, "HTTP/1.1 " + status + (status == 200 ? " OK" : " Internal Server Error") + "\r\nContent-Type: " + type + "\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(bytes);
                    ssl.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Verifies the request's signature; a valid one gets a new FIC recorded against its IIC.
        /// </summary>
        static string Register(string pXml, ref int pStatus)
        {
            try
            {
                XmlDocument doc = new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
                doc.LoadXml(pXml.TrimStart((char)0xFEFF));
                XmlElement signature = (XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
                SignedXml signedXml = new SignedXml(doc);
                signedXml.LoadXml(signature);
                if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "#Request" || !signedXml.CheckSignature())
                    throw new Exception("Signature is not valid");
                XmlElement invoice = (XmlElement)doc.SelectSingleNode("//*[@IIC]");
                if (invoice == null)
                    throw new Exception("Invoice has no IIC");
                string fic = Guid.NewGuid().ToString();
                IssuedFics[invoice.GetAttribute("IIC")] = fic;
                Console.WriteLine("FIC " + fic + " for IIC " + invoice.GetAttribute("IIC"));
                return "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\"><env:Body><RegisterInvoiceResponse><FIC>" + fic + "</FIC></RegisterInvoiceResponse></env:Body></env:Envelope>";
            }
            catch (Exception ex)
            {
                Console.WriteLine("Refused: " + ex.Message);
                pStatus = 500;
                return "<env:Envelope xmlns:env=\"http://schemas.xmlsoap.org/soap/envelope/\"><env:Body><env:Fault><faultcode>env:Client</faultcode><faultstring>" + System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></env:Fault></env:Body></env:Envelope>";
            }
        }

        static string ReadHead(Stream pStream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = pStream.ReadByte();
                if (b < 0)
                    break;
                head.Append((char)b);
            }
            return head.ToString().TrimEnd();
        }

        static void Write(Stream pStream, string pText)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(pText);
            pStream.Write(bytes, 0, bytes.Length);
        }
    }
}
