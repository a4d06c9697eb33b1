/*
 * Static actions that the folder watcher calls by name: move, copy, send over TCP, and sign text
 * or XML files with a certificate's RSA key, with signed XML posted over HTTPS. Each action reads
 * the triggering file from the static FileArgs field, so the caller must set it first. Move and
 * Copy do nothing when it is null, while the other actions would throw. Most actions wait in 500
 * ms steps while the file is locked, with no upper limit. MneFiskalizacija dispatches by extension
 * to SignTxt or SignAndSendMNE, and both write their results and error messages as files in the
 * output folder, named with the given suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PluginsLib.Classes;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

namespace PluginsLib.Plugin
{
    public static class Functions
    {
        /// <summary>
        /// Set by the caller before each invocation; all actions read the file path and name from
        /// here.
        /// </summary>
        public static FileSystemEventArgs FileArgs;
        /// <summary>
        /// XML_REQUEST_ID becomes the "#Request" fragment of the signature reference. The two
        /// method strings below are the XML signature identifiers for RSA with SHA-256 and for a
        /// SHA-256 digest.
        /// </summary>
        public const string XML_SCHEMA_NS = "https://efi.tax.gov.me/fs/schema";
        public const string XML_REQUEST_ID = "Request";
        public const string XML_SIG_METHOD = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        public const string XML_DIG_METHOD = "http://www.w3.org/2001/04/xmlenc#sha256";

        /// <summary>
        /// Used by Move and Copy; the other actions call Utility.IsFileLocked instead. Opening with
        /// FileShare.None fails while any other handle is open. An UnauthorizedAccessException, for
        /// example on a read-only file, is not an IOException and propagates to the caller.
        /// </summary>
        private static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// The destination is the folder plus the event's file name. File.Move throws if a file of
        /// that name already exists there.
        /// </summary>
        public static void Move(string DestinationFolder)
        {
            if (FileArgs != null)
            {
                var source = FileArgs.FullPath;
                var destination = Path.Combine(DestinationFolder, FileArgs.Name);
                FileInfo fileInfo = new FileInfo(source);

                // The wait ends once the file is free or gone. If it is gone, File.Move then
                // throws because the source is missing.
                while (File.Exists(source) && IsFileLocked(fileInfo))
                {
                    Thread.Sleep(500);
                }
                File.Move(source, destination);

                Utility.WriteLog("File: " + FileArgs.FullPath + " moved to " + destination, EventLogType.Details);
            }
        }

        public static void Copy(string DestinationFolder)
        {
            if (FileArgs != null)
            {
                var source = FileArgs.FullPath;
                var destination = Path.Combine(DestinationFolder, FileArgs.Name);
                FileInfo fileInfo = new FileInfo(source);

                while (File.Exists(source) && IsFileLocked(fileInfo))
                {
                    Thread.Sleep(500);
                }
                // Overwrite is true, so an earlier copy of the same name is replaced.
                File.Copy(source, destination, true);
                Utility.WriteLog("File: " + FileArgs.FullPath + " copied to "+destination, EventLogType.Details);
            }
        }

        /// <summary>
        /// Sends one package of a 4-byte length, the UTF-8 bytes of the full path, then the file
        /// bytes. This is the layout that SocketRecievePlugin.RecieveFile reads. For example, path
        /// "C:\a.txt" (8 bytes) and a 100-byte file give a 112-byte package with content starting
        /// at offset 12. An invalid address or a non-numeric port throws from Parse before any I/O.
        /// </summary>
        public static void SendOverSocket(string IPAdress, string Port)
        {
            IPAddress ipAddress = IPAddress.Parse(IPAdress);
            IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, int.Parse(Port));
            var path = FileArgs.FullPath;
            FileInfo fileInfo = new FileInfo(path);

            while (File.Exists(path) && Utility.IsFileLocked(fileInfo))
            {
                Thread.Sleep(500);
            }

            // The whole path is sent, not just the name; the receiver keeps only the last segment.
            byte[] bFileName = Encoding.UTF8.GetBytes(path);
            // BitConverter uses the machine's byte order, and the receiver decodes the length with
            // BitConverter as well.
            byte[] bFileNameLength = BitConverter.GetBytes(bFileName.Length);
            byte[] bFileContent = File.ReadAllBytes(path);
            byte[] package = new byte[4 + bFileName.Length + bFileContent.Length];

            bFileNameLength.CopyTo(package, 0);
            bFileName.CopyTo(package, 4);
            bFileContent.CopyTo(package, 4 + bFileName.Length);

            using (Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP))
            {
                clientSocket.Connect(ipEndPoint);
                clientSocket.Send(package);
                // Closing ends the stream, and that end is how the receiver knows the file is
                // complete.
                clientSocket.Close();
            }
        }

        /// <summary>
        /// Signs the request element of a SOAP-style XML file with an enveloped XML signature and
        /// posts the whole document. Any failure, including null results from the element searches
        /// below, ends in the catch, which writes the message to an error file.
        /// </summary>
        public static void SignAndSendMNE(string CertificatePath, string CertificatePassword, string OutputFolder,string Sufix ,string SendToURL)
        {
            try
            {
                // Exportable is needed because the private key is exported below with
                // ToXmlString(true).
                using (X509Certificate2 certificate = new X509Certificate2(CertificatePath, CertificatePassword, X509KeyStorageFlags.Exportable))
                {
                    RSACryptoServiceProvider oldRsaProvider = (certificate.PrivateKey as RSACryptoServiceProvider);
                    var xmlPrivateKey = oldRsaProvider.ToXmlString(true);
                    var newCsp = new CspParameters() { ProviderType = 24, ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider" };
                    var newRsaProvider = new RSACryptoServiceProvider(newCsp);
                    // The exported key parameters are imported into a new provider built from the
                    // CspParameters above, and that copy is the key that signs. A certificate
                    // whose PrivateKey is not an RSACryptoServiceProvider leaves oldRsaProvider
                    // null, and the call above then throws.
                    newRsaProvider.FromXmlString(xmlPrivateKey);

                    AsymmetricAlgorithm key = newRsaProvider;


                    var path = FileArgs.FullPath;
                    FileInfo fileInfo = new FileInfo(path);

                    while (File.Exists(path) && Utility.IsFileLocked(fileInfo))
                    {
                        Thread.Sleep(500);
                    }


                    XmlDocument zahtjevRoot = new XmlDocument();

                    // Important! Dont preserve white spaces.
                    // Otherwise it cant verify signature
                    zahtjevRoot.PreserveWhitespace = false;
                    zahtjevRoot.Load(FileArgs.FullPath);

                    // The envelope is the first top-level element whose name contains "envelope"
                    // in any case, e.g. "soap:Envelope". The body is found the same way among its
                    // children.
                    XmlElement Envelope = null;
                    for (int i = 0; i < zahtjevRoot.ChildNodes.Count; i++)
                    {
                        XmlNode child = zahtjevRoot.ChildNodes[i];
                        if (child.Name.ToLower().Contains("envelope") && child is XmlElement)
                        {
                            Envelope = child as XmlElement;
                            break;
                        }
                    }

                    XmlElement Body = null;
                    for (int i = 0; i < Envelope.ChildNodes.Count; i++)
                    {
                        XmlNode child = Envelope.ChildNodes[i];
                        if (child.Name.ToLower().Contains("body") && child is XmlElement)
                        {
                            Body = child as XmlElement;
                            break;
                        }
                    }

                    // The request is the first element in the body that has Id "request" in any
                    // case, or whose name contains "request".
                    XmlElement zahtev = null;
                    for (int i = 0; i < Body.ChildNodes.Count; i++)
                    {
                        XmlElement childElement = null;
                        XmlNode child = Body.ChildNodes[i];
                        if (child is XmlElement)
                        {
                            childElement = child as XmlElement;

                            bool byId = false;
                            if (childElement.HasAttribute("Id"))
                            {
                                string id = childElement.GetAttribute("Id");
                                byId = id.ToLower().Equals("request");
                            }
                            bool byName = child.Name.ToLower().Contains("request");

                            if (byId || byName)
                            {
                                zahtev = child as XmlElement;
                                break;
                            }
                        }

                    }

                    KeyInfo keyInfo = new KeyInfo();
                    KeyInfoX509Data certificateData = new KeyInfoX509Data();
                    certificateData.AddCertificate(certificate);
                    keyInfo.AddClause(certificateData);

                    // The reference points at the element whose Id is "Request". The enveloped
                    // transform removes the signature from the digested content, and exclusive
                    // canonicalization then normalizes what remains.
                    Reference reference = new Reference(string.Empty); 
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
                    reference.AddTransform(new XmlDsigExcC14NTransform(false));
                    reference.DigestMethod = XML_DIG_METHOD;
                    reference.Uri = "#" + XML_REQUEST_ID;


                    SignedXml signedXml = new SignedXml(zahtev);


                    signedXml.SigningKey = key;
                    signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                    signedXml.SignedInfo.SignatureMethod = XML_SIG_METHOD;
                    signedXml.KeyInfo = keyInfo;
                    signedXml.AddReference(reference);
                    signedXml.ComputeSignature();

                    var signatureElement = signedXml.GetXml();
                    // The signature becomes the last child of the request element, inside the
                    // content it signs; this is why the enveloped transform is needed.
                    zahtev.AppendChild(signatureElement);

                    // The whole document, envelope included, is posted. Non-HTTP failures from
                    // there come back to the catch below.
                    SendXMLHTTPS(SendToURL, zahtjevRoot, OutputFolder, Sufix);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("SignAndSendMNE: " + ex.Message, EventLogType.Warning);
                // Example: "123.xml" with suffix "_res" becomes "123_res_err.xml", and then
                // "123_res_err.txt" below.
                var name = AddSufixToFile(FileArgs.Name, Sufix + "_err");

                name = Path.GetFileNameWithoutExtension(name) + ".txt";

                var outPath = Path.Combine(OutputFolder, name);
                File.WriteAllText(outPath, ex.Message);
            }
        }

        /// <summary>
        /// Reads the file as text, re-encodes it as UTF-8 and signs it with SHA-256 and PKCS#1 v1.5
        /// padding. The signature is written as uppercase hex to
        /// "&lt;name&gt;&lt;Sufix&gt;&lt;ext&gt;" in the output folder, e.g. "123.txt" with "_sign"
        /// gives "123_sign.txt". A 2048-bit key yields 256 bytes, which is 512 hex characters.
        /// </summary>
        public static void SignTxt(string CertificatePath, string CertificatePassword, string OutputFolder, string Sufix)
        {
            try
            {
                using (X509Certificate2 certificate = new X509Certificate2(CertificatePath, CertificatePassword, X509KeyStorageFlags.Exportable))
                {
                    RSACryptoServiceProvider oldRsaProvider = (certificate.PrivateKey as RSACryptoServiceProvider);
                    var xmlPrivateKey = oldRsaProvider.ToXmlString(true);
                    var newCsp = new CspParameters() { ProviderType = 24, ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider" };
                    var newRsaProvider = new RSACryptoServiceProvider(newCsp);
                    newRsaProvider.FromXmlString(xmlPrivateKey);

                    string fileText = File.ReadAllText(FileArgs.FullPath);

                    byte[] signedData = newRsaProvider.SignData(
                        Encoding.UTF8.GetBytes(fileText),
                            HashAlgorithmName.SHA256,
                            RSASignaturePadding.Pkcs1);

                    // BitConverter gives "0A-1F-..."; removing the dashes leaves "0A1F...".
                    string signedString = BitConverter.ToString(signedData).Replace("-", string.Empty);

                    string txtSignedFileName = Path.GetFileNameWithoutExtension(FileArgs.Name) + Sufix + Path.GetExtension(FileArgs.Name);
                    string txtSignedFile = Path.Combine(OutputFolder, txtSignedFileName);

                    File.WriteAllText(txtSignedFile, signedString);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("SignText: " + ex.Message, EventLogType.Warning);
                // Example: "123.txt" with "_sign" gives "123_sign_err.txt", which holds the
                // exception message.
                var name = Path.GetFileNameWithoutExtension(FileArgs.Name) + Sufix + "_err" + Path.GetExtension(FileArgs.Name);

                var outPath = Path.Combine(OutputFolder, name);
                File.WriteAllText(outPath, ex.Message);
            }
        }

        /// <summary>
        /// Dispatches on the extension, ignoring case. Files that are neither .txt nor .xml are
        /// left untouched without a log line, and SendToURL is used only for XML.
        /// </summary>
        public static void MneFiskalizacija(string CertificatePath, string CertificatePassword, string OutputFolder, string Sufix, string SendToURL)
        {
            try
            {
                string fileName = FileArgs.Name;
                var extension = Path.GetExtension(fileName);
                if (extension.ToLower().Equals(".txt"))
                {
                    SignTxt(CertificatePath, CertificatePassword,OutputFolder,Sufix);
                }
                else if (extension.ToLower().Equals(".xml"))
                {
                    // XML koji se potpisuje i salje u spoljni sistem
                    SignAndSendMNE(CertificatePath, CertificatePassword, OutputFolder, Sufix,SendToURL);
                }
               
            }
            catch (Exception ex)
            {
                Utility.WriteLog("MneFiskalizacija: " + ex.Message, EventLogType.Error);
            }
        }
        /// <summary>
        /// String.Replace changes every occurrence of the extension text, not just the end. So
        /// "a.xml.xml" with "_s" becomes "a_s.xml_s.xml". A name with no extension gives an empty
        /// search string, on which Replace throws.
        /// </summary>
        private static string AddSufixToFile(string pFileName, string pSufix)
        {
            string fileName = "";
            string fileExt = Path.GetExtension(pFileName);
            // 123_res.txt -> 123_res_sign.txt
            fileName = pFileName.Replace(fileExt, pSufix + fileExt);

            return fileName;

        }
        /// <summary>
        /// Posts the document and saves a 200 response as "&lt;name&gt;&lt;suffix&gt;&lt;ext&gt;"
        /// in pAnswerPath. Any other success status writes nothing.
        /// </summary>
        private static void SendXMLHTTPS(string pURL,XmlDocument pXML, string pAnswerPath, string pSufix)
        {
            HttpWebResponse webResponse = null;
            try
            {
                // This setting applies process-wide, to every later request made through
                // ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(pURL);
                StringWriter sw = new StringWriter();
                XmlTextWriter xtw = new XmlTextWriter(sw);
                pXML.WriteTo(xtw);
                byte[] soapData = Encoding.UTF8.GetBytes(sw.ToString());

                request.ContentType = "text/xml; encoding='utf-8'";
                // The length is the UTF-8 byte count, not the character count, so multibyte text
                // is still sized correctly.
                request.ContentLength = soapData.Length;
                request.Method = "POST";
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(soapData, 0, soapData.Length);
                requestStream.Close();



                webResponse = (HttpWebResponse)request.GetResponse();
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    Stream responseStream = webResponse.GetResponseStream();
                    string resultXML = new StreamReader(responseStream).ReadToEnd();

                    var name = AddSufixToFile(FileArgs.Name, pSufix);

                    var outPath = Path.Combine(pAnswerPath, name);
                    File.WriteAllText(outPath, resultXML);

                    Utility.WriteLog("SUCCESS SendXMLHTTPS: " + resultXML, EventLogType.Details);
                }
            }
            catch (Exception ex)
            {
                // A protocol error means the server answered with an HTTP error status. Its body
                // is logged and saved as an "_err" file, and every other exception goes to the
                // caller.
                if (ex is WebException && ((WebException)ex).Status == WebExceptionStatus.ProtocolError)
                {
                    var errResponse = ((WebException)ex).Response;
                    using (var rd = errResponse.GetResponseStream())
                    {
                        var sr = new StreamReader(rd);
                        var msg = sr.ReadToEnd();
                        Utility.WriteLog("SendXMLHTTPS: " + msg, EventLogType.Warning);

                        var name = AddSufixToFile(FileArgs.Name, pSufix + "_err");

                        var outPath = Path.Combine(pAnswerPath, name);
                        File.WriteAllText(outPath, msg);
                    }
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // Runs on every path, so a response obtained before a failure is still closed.
                webResponse?.Close();
            }
        }
    }
}
