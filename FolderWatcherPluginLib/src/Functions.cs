/*
 * Runs one action on the file named by a file-system event: moving or copying it, sending it over
 * TCP, signing it for fiscalization, querying a verification service or printing an order ticket.
 * The event is given to the constructor and stored in FileArgs, and every action reads its path or
 * name from there. MneFiskalizacija picks the fiscal handler by file extension: .txt files get an
 * RSA-SHA256 hex signature, .xml and .offline files get an enveloped XML signature and are then
 * posted or saved, and .provera files trigger a verification query. Results and errors are written
 * as files into the output folder, next to entries made through Utility.WriteLog. RestoranPrint
 * stores the ticket data and sizes in fields before calling Print, because PrintingHandler and
 * PrintData read them from there while the page is drawn.
 */
using Newtonsoft.Json;
using Portable.DTO;
using PluginsLib;
using PluginsLib.Classes;
using FolderWatcherPluginLib.DTO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace FolderWatcherPluginLib
{
    public enum Operation
    {
        Copy = 0,
        Move = 1,
        Delete = 2,
        Rename = 3
    }

    /// <summary>
    /// Outcome of a verification query; WriteJIKRAnswer turns FISKALIZOVAN into an _DA file,
    /// NIJE_FISKALIZOVAN into an _NE file and ERROR into an _ERR file.
    /// </summary>
    public enum JIKRAnswerStatus
    {
        FISKALIZOVAN = 0,
        NIJE_FISKALIZOVAN = 1,
        ERROR = 2
    }

    public class Functions
    {
        /// <summary>
        /// The event every action works on; Move and Copy do nothing when it is null.
        /// </summary>
        public FileSystemEventArgs FileArgs;
        /// <summary>
        /// Files with this extension are signed and saved locally rather than posted, and
        /// SaveXMLToFile strips it from the output name.
        /// </summary>
        const string EXTENSION_FOR_OFFLINE = ".offline";

        public const string XML_SCHEMA_NS = "https://efi.tax.gov.me/fs/schema";
        /// <summary>
        /// Id of the element the signature covers; the reference below uses it as the URI
        /// "#Request".
        /// </summary>
        public const string XML_REQUEST_ID = "Request";
        /// <summary>
        /// Algorithm identifiers written into SignedInfo: the signature method for the RSA key and
        /// the digest method for the reference.
        /// </summary>
        public const string XML_SIG_METHOD = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        public const string XML_DIG_METHOD = "http://www.w3.org/2001/04/xmlenc#sha256";
        public Functions(FileSystemEventArgs pFileArgs)
        {
            FileArgs = pFileArgs;
        }
        /// <summary>
        /// Tries to open the file for read-write with no sharing; any IOException counts as locked,
        /// including FileNotFoundException, so callers check File.Exists first to keep a missing
        /// file from looping forever.
        /// </summary>
        private bool IsFileLocked(FileInfo file)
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
                // Closing at once releases the exclusive handle, so the caller's move or copy can
                // open the file right after the check.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Polls every 500 ms until the file can be opened exclusively, then moves it under the
        /// same name into DestinationFolder; File.Move throws if a file of that name already exists
        /// there, and the exception goes to the caller.
        /// </summary>
        public void Move(string DestinationFolder)
        {
            if (FileArgs != null)
            {
                string sourcePath = FileArgs.FullPath;
                string targetPath = Path.Combine(DestinationFolder, FileArgs.Name);
                FileInfo file = new FileInfo(sourcePath);
                //čeka se da se završi rad sa fajlom; a missing file is not waited for, the move or copy reports it
                while (File.Exists(sourcePath) && IsFileLocked(file))
                {
                    Thread.Sleep(500);
                }

                File.Move(sourcePath, targetPath);
                Utility.WriteLog("File: " + FileArgs.FullPath + " moved to " + targetPath, EventLogType.Information);
            }
        }

        /// <summary>
        /// Uses the same wait as Move but copies with overwrite on, so an existing file of the same
        /// name in DestinationFolder is replaced and the source stays where it is.
        /// </summary>
        public void Copy(string DestinationFolder)
        {
            if (FileArgs != null)
            {
                string sourcePath = FileArgs.FullPath;
                string targetPath = Path.Combine(DestinationFolder, FileArgs.Name);
                FileInfo file = new FileInfo(sourcePath);
                //čeka se da se završi rad sa fajlom; a missing file is not waited for, the move or copy reports it
                while (File.Exists(sourcePath) && IsFileLocked(file))
                {
                    Thread.Sleep(500);
                }

                File.Copy(sourcePath, targetPath, true);
                Utility.WriteLog("File: " + FileArgs.FullPath + " copied to " + targetPath, EventLogType.Information);
            }
        }

        /// <summary>
        /// Sends one frame: 4 bytes of path length, then the UTF-8 path, then the raw file bytes.
        /// There is no further framing, so the receiver has to read until the connection closes to
        /// know where the data ends.
        /// </summary>
        public void SendOverSocket(string IPAdress, string Port)
        {
            // Both strings are parsed here, so malformed address or port text throws
            // FormatException before the file is waited for or read.
            IPAddress address = IPAddress.Parse(IPAdress);
            IPEndPoint endPoint = new IPEndPoint(address, int.Parse(Port));

            string fileName = FileArgs.FullPath;
            FileInfo file = new FileInfo(fileName);
            Utility.WaitWhileFileIsLocked(file);

            // This is the full source path, not just the file name; UTF-8 keeps local letters.
            byte[] fileNameByte = Encoding.UTF8.GetBytes(fileName);
            byte[] fileData = File.ReadAllBytes(fileName);
            // BitConverter writes the length in the machine's byte order, so the receiver has to
            // decode the 4-byte prefix with that same order.
            byte[] fileNameLen = BitConverter.GetBytes(fileNameByte.Length);
            // Example: a 20-byte path and a 1000-byte file give a 1024-byte buffer, with the
            // length at bytes 0 to 3, the path at 4 to 23 and the file data from byte 24.
            byte[] clientData = new byte[4 + fileNameByte.Length + fileData.Length];
            fileNameLen.CopyTo(clientData, 0);
            fileNameByte.CopyTo(clientData, 4);
            fileData.CopyTo(clientData, 4 + fileNameByte.Length);
            // The socket is created for IPv4, so the parsed address must be an IPv4 address for
            // Connect to accept the endpoint.
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP))
            {
                socket.Connect(endPoint);
                socket.Send(clientData);
                socket.Close();
            }
        }

        /// <summary>
        /// Radi potpisivanje ili offline fiskalizaciju 
        /// </summary>
        /// <param name="CertificatePath"></param>
        /// <param name="CertificatePassword"></param>
        /// <param name="OutputFolder"></param>
        /// <param name="Sufix"></param>
        /// <param name="SendToURL"></param>
        /// <param name="SaveAsOffline"></param>
        public void SignAndSendMNE(string CertificatePath, string CertificatePassword, string OutputFolder, string Sufix, string SendToURL, bool SaveAsOffline = false)
        {
            // Failures in loading the certificate or document, signing or posting are caught
            // below; a server error answer is handled inside SendXMLHTTPS, and every other failure
            // is logged and its message written to a .txt error file.
            try
            {
                //ako sertifikat nije dodat u store već se zove putem path-a čeka se da se odblokira zbog greške na kasi
                if (File.Exists(CertificatePath))
                {
                    FileInfo file = new FileInfo(CertificatePath);
                    Utility.WaitWhileFileIsLocked(file, true);
                }
                // GetCertificate reads CertificatePath as a file when one exists, otherwise as
                // text to look for in store friendly names; the using disposes the certificate
                // once the document has been sent or saved.
                using (X509Certificate2 cert = GetCertificate(CertificatePath, CertificatePassword))
                {
                    AsymmetricAlgorithm key = cert.PrivateKey;

                    // Log file loaded
                    string fileName = FileArgs.FullPath;
                    Utility.WriteLog(fileName + " CERTIFICATE LOADED", EventLogType.Information);
                    //čeka se da se završi rad sa fajlom
                    FileInfo file2 = new FileInfo(fileName);
                    Utility.WaitWhileFileIsLocked(file2);

                    // Create a new XML document.
                    XmlDocument docXML = new XmlDocument();
                    // With no resolver, Load does not fetch external entities or DTDs named in the
                    // incoming file.
                    docXML.XmlResolver = null;
                    // Insignificant whitespace is dropped on load, so what gets signed and sent is
                    // the compact form of the document.
                    docXML.PreserveWhitespace = false;
                    docXML.Load(FileArgs.FullPath);

                    // The envelope is the first top-level element whose name contains "envelope"
                    // in any case, so prefixed names such as soap:Envelope also match.
                    XmlElement ERPRequestElement = null;

                    //tražim prvo envelope
                    for (int i = 0; i < docXML.ChildNodes.Count; i++)
                    {
                        XmlNode node = docXML.ChildNodes[i];
                        if (node.Name.ToLower().Contains("envelope"))
                        {
                            if (node is XmlElement)
                            {
                                ERPRequestElement = node as XmlElement;
                                break;
                            }
                        }
                    }
                    //pa onda traže se request id i request
                    XmlElement body = null;
                    // Inside the envelope, the first child element whose name contains "body" in
                    // any case becomes the body; the search relies on an envelope having been
                    // found above.
                    for (int i = 0; i < ERPRequestElement.ChildNodes.Count; i++)
                    {
                        XmlNode node = ERPRequestElement.ChildNodes[i];
                        if (node.Name.ToLower().Contains("body"))
                        {
                            if (node is XmlElement)
                            {
                                body = node as XmlElement;
                                break;

                            }
                        }
                    }

                    XmlElement element = null;
                    // The request is the first body child element that has an Id equal to
                    // "request" ignoring case, or whose name contains "request"; for example
                    // <RegisterInvoiceRequest Id="Request"> matches both ways.
                    for (int i = 0; i < body.ChildNodes.Count; i++)
                    {
                        XmlElement elem1 = null;
                        XmlNode node = body.ChildNodes[i];
                        if (node is XmlElement)
                        {
                            elem1 = node as XmlElement;
                            bool byId = false;
                            if (elem1.HasAttribute("Id"))
                            {
                                string id = elem1.GetAttribute("Id");
                                byId = id.ToLower().Equals("request");
                            }
                            bool byName = node.Name.ToLower().Contains("request");
                            if (byId || byName)
                            {
                                element = node as XmlElement;
                                break;
                            }
                        }
                    }

                    // Create a KeyInfo element that contains the certificate data.
                    KeyInfo keyInfo = new KeyInfo();
                    // The signer's certificate is embedded in KeyInfo as X509Data, so the signed
                    // document carries the public certificate needed to check it.
                    KeyInfoX509Data keyInfoData = new KeyInfoX509Data();
                    keyInfoData.AddCertificate(cert);
                    keyInfo.AddClause(keyInfoData);

                    // Create a reference pointing to the requestID element.
                    Reference reference = new Reference("");

                    // Add the transforms that we need.
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
                    reference.AddTransform(new XmlDsigExcC14NTransform(false));
                    reference.DigestMethod = XML_DIG_METHOD;
                    // The empty URI given to the constructor is replaced here, so the digest
                    // covers only the element with Id "Request" and not the whole document.
                    reference.Uri = "#"+ XML_REQUEST_ID;

                    // Create a SignedXml object
                    SignedXml signedXml = new SignedXml(element);
                    // SHA-256 signing needs the key prepared by GetCertificate, which moves a
                    // file-loaded key into a provider able to sign RSA-SHA256.
                    signedXml.SigningKey = key;

                    //Fiskalna promijenila uvjete
                    //SHA256 SignatureMethod (http://www.w3.org/2001/04/xmldsig-more#rsa-sha256).
                    //CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#"

                    signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;//"http://www.w3.org/2001/10/xml-exc-c14n#";

                    // Together with the digest method on the reference, both hashes in the
                    // signature are SHA-256.
                    signedXml.SignedInfo.SignatureMethod = XML_SIG_METHOD;

                    // Add the KeyInfo object
                    signedXml.KeyInfo = keyInfo;

                    // Add the reference
                    signedXml.AddReference(reference);

                    // Compute the signature
                    signedXml.ComputeSignature();

                    // Extract the signed part into its own XML document
                    XmlElement signatureXml = signedXml.GetXml();
                    // The Signature is appended as the last child of the very element it covers,
                    // which is why the reference carries the enveloped-signature transform: that
                    // transform leaves the Signature out when the digest is checked. From here on
                    // docXML holds the signed request.
                    element.AppendChild(signatureXml);

                    // Log signing
                    Utility.WriteLog(fileName + " SIGNED", EventLogType.Information);

                    // Offline mode writes the signed XML into OutputFolder; otherwise the document
                    // is posted and SendXMLHTTPS saves the service answer into OutputFolder.
                    if (SaveAsOffline)
                    {
                        SaveXMLToFile(docXML, OutputFolder, Sufix);
                    }
                    else
                    {
                        SendXMLHTTPS(SendToURL, docXML, OutputFolder, Sufix);
                    }
                }
            }
            catch (Exception ex)
            {
                //error pri potpisivanju
                Utility.WriteLog(FileArgs.FullPath + " SignAndSendMNE: " + ex.Message, EventLogType.Error);
                // The error file is <name><Sufix>_err.txt, for example "racun_sign_err.txt".
                string name = AddSufixToFile(FileArgs.Name, Sufix + "_err");
                name = Path.GetFileNameWithoutExtension(name) + ".txt";
                string outPath = Path.Combine(OutputFolder, name);
                // If this write throws too, for example because OutputFolder is missing, the
                // exception leaves this method and MneFiskalizacija logs it as a warning.
                File.WriteAllText(outPath, ex.Message);
            }
        }

        /// <summary>
        /// Metod koji čuva dokument u xml fajl
        /// </summary>
        /// <param name="doc">dokument korisitn kod offline fiskalizacije</param>
        /// <param name="OutputFolder"></param>
        /// <param name="Sufix"></param>
        private void SaveXMLToFile(XmlDocument doc, string OutputFolder, string Sufix)
        {
            // Builds the output name from the watched file name: a trailing .offline is dropped,
            // then Sufix goes before the remaining extension. Example: "racun.xml.offline" with
            // Sufix "_sign" becomes "racun.xml", then "racun_sign.xml".
            XmlWriterSettings settings = new XmlWriterSettings();
            // Indenting would add whitespace inside the signed element and break its signature.
            settings.Indent = false;

            string sourceFile = FileArgs.Name;
            if (sourceFile.EndsWith(EXTENSION_FOR_OFFLINE))
            {
                //potrebno je da se ukloni offline oznaka 
                sourceFile = Path.GetFileNameWithoutExtension(sourceFile);
            }

            // A null or empty Sufix keeps the name unchanged, for example "racun.xml".
            if (!string.IsNullOrEmpty(Sufix))
            {
                //ukoliko se sufix nije poslao przna je
                string name = Path.GetFileNameWithoutExtension(sourceFile);
                string ext = Path.GetExtension(sourceFile);
                name = name + Sufix + ext;

                sourceFile = name;
            }

            string path = Path.Combine(OutputFolder, sourceFile);
            // XmlWriter.Create replaces an existing file of that name, and disposing the writer
            // flushes and closes it before the method returns.
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                doc.Save(writer);
            }
        }

        /// <summary>
        /// Potpisuje text i time generiše potpis fiskalizacije
        /// </summary>
        /// <param name="CertificatePath"></param>
        /// <param name="CertificatePassword"></param>
        /// <param name="OutputFolder"></param>
        /// <param name="Sufix"></param>
        public void SignTxt(string CertificatePath, string CertificatePassword, string OutputFolder, string Sufix)
        {
            // Reads the whole text of the watched file, encodes it again as UTF-8, signs it with
            // RSA PKCS#1 v1.5 over SHA-256 and writes the signature as uppercase hex.
            try
            {
                //ako sertifikat nije dodat u store već se zove putem path-a čeka se da se odblokira zbog greške na kasi
                if (File.Exists(CertificatePath))
                {
                    FileInfo file = new FileInfo(CertificatePath);
                    Utility.WaitWhileFileIsLocked(file, true);
                }
                using (X509Certificate2 cert = GetCertificate(CertificatePath, CertificatePassword))
                {
                    string fileText = File.ReadAllText(FileArgs.FullPath);
                    RSA rsa = cert.PrivateKey as RSA;
                    byte[] txtBytes = Encoding.UTF8.GetBytes(fileText);
                    byte[] signedText = rsa.SignData(txtBytes,HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    // Example: the bytes 0x0A and 0xFF become "0A-FF" from BitConverter and "0AFF"
                    // once the dashes are removed; a 2048-bit key gives a 256-byte signature and
                    // so 512 hex characters.
                    string signedTextHex = BitConverter.ToString(signedText).Replace("-", string.Empty);

                    //kreiraj naziv fajla za generisani potpisan fajl
                    string name = Path.GetFileNameWithoutExtension(FileArgs.Name) + Sufix + Path.GetExtension(FileArgs.Name);
                    // The output keeps the input extension with Sufix before it, so "racun.txt"
                    // with "_sig" becomes "racun_sig.txt" in OutputFolder; an existing file there
                    // is overwritten.
                    string outFile = Path.Combine(OutputFolder, name);
                    //snimi fajl
                    File.WriteAllText(outFile, signedTextHex);
                    Utility.WriteLog(FileArgs.FullPath + " TEXT SIGNED", EventLogType.Information);
                }
            }
            catch (Exception ex)
            {
                //error pri potpisivanju txt-a
                Utility.WriteLog("SignText: " + ex.Message, EventLogType.Error);
                // The error file uses the same naming with "_err" added, for example
                // "racun_sig_err.txt", and holds only the exception message.
                string name = Path.GetFileNameWithoutExtension(FileArgs.Name) + Sufix + "_err" + Path.GetExtension(FileArgs.Name);
                string outFile = Path.Combine(OutputFolder, name);
                File.WriteAllText(outFile, ex.Message);
            }
        }

        /// <summary>
        /// Metoda koja ide preko tri smjera fiskalizacije
        /// </summary>
        /// <param name="CertificatePath"></param>
        /// <param name="CertificatePassword"></param>
        /// <param name="OutputFolder"></param>
        /// <param name="Sufix"></param>
        /// <param name="SendToURL"></param>
        public void MneFiskalizacija(string CertificatePath, string CertificatePassword, string OutputFolder, string Sufix, string SendToURL)
        {
            // The watched file's extension picks the handler, compared in lower case: .txt, .xml,
            // .provera or .offline. A name such as "racun.xml.offline" counts as .offline, and any
            // other extension does nothing. Exceptions that escape a handler are logged here as
            // warnings and go no further.
            try
            {
                string fileName = FileArgs.Name;
                string extension = Path.GetExtension(fileName);
                if (extension.ToLower().Equals(".txt"))
                {
                    //generacija potpisa za drop folder plugin - detaljna objava
                    SignTxt(CertificatePath, CertificatePassword, OutputFolder, Sufix);
                }
                else if (extension.ToLower().Equals(".xml"))
                {
                    //frontend slanje podataka radi online fiskalizacije
                    SignAndSendMNE(CertificatePath, CertificatePassword, OutputFolder, Sufix, SendToURL);
                }
                else if (extension.ToLower().Equals(".provera"))
                {
                    //frontend slanje upita za provjeru da li je računa fiskalizovan i vratit sve podataka od fiskalizovanog računa
                    ProveriJIKR(OutputFolder, Sufix, SendToURL);
                }
                else if (extension.ToLower().Equals(EXTENSION_FOR_OFFLINE))
                {
                    SignAndSendMNE(CertificatePath, CertificatePassword, OutputFolder, Sufix, SendToURL, true);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("MneFiskalizacija [" + FileArgs.Name + "]: " + ex.Message, EventLogType.Warning);
            }
        }

        /// <summary>
        /// Reads a JSON file holding iic, dateTimeCreated and tin, posts those values form-encoded
        /// to a fixed verification endpoint and always ends by writing one answer file: _DA holding
        /// the fic value, _NE when no fic is found, or _ERR holding the error message.
        /// </summary>
        private void ProveriJIKR(string pOutputFolder, string pSufix, string pSendToURL)
        {
            try
            {
                Utility.WriteLog("ProveriJIKR [" + FileArgs.Name + "]", EventLogType.Details);
                FileSystemEventArgs ev = this.FileArgs;
                string fileName = ev.FullPath;
                string ime = ev.Name;

                FileInfo file = new FileInfo(fileName);
                Utility.WaitWhileFileIsLocked(file);
                string fileText = File.ReadAllText(fileName);

                JIKRVerifyInvoice json = null;
                try
                {
                    // A malformed file and a JSON literal null both end in the same "format not
                    // valid" exception, which the outer catch turns into an _ERR file.
                    json = JsonConvert.DeserializeObject<JIKRVerifyInvoice>(fileText);
                }
                catch (Exception)
                {
                    throw new Exception("Format datoteke nije ispravan: " + ime);
                }
                if (json == null)
                {
                    throw new Exception("Format datoteke nije ispravan: " + ime);
                }
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("iic", json.iic);
                postData.Add("dateTimeCreated", json.dateTimeCreated);
                postData.Add("tin", json.tin);

                try
                {
                    // Matches "fic":"…" with exactly 36 characters between the quotes and no
                    // spaces around the colon; 36 is the length of a hyphenated GUID, 32 hex
                    // digits plus 4 hyphens.
                    string expr = "\"fic\":\".{36}\"";
                    Regex regex = new Regex(expr);
                    // In .NET Framework, ServicePointManager.SecurityProtocol is a process-wide
                    // setting, so the value set inside this block also applies to SendXMLHTTPS and
                    // to any other HTTPS use in the process.
                    using (HttpClient client = new HttpClient())
                    {
                        //https://en.wikipedia.org/wiki/Transport_Layer_Security#TLS_1.2
                        //Sve strane koje postižu fiskalizaciju preko tls 1.1 i 1.2 trebaju sami da se nose sa tim
                        //problem sa tls1.2 se rješava dodavanjem sljedeće linije
                        //neke SSL/TLS implementacije ne omogucavaju TLS 1.2
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11
                            | SecurityProtocolType.Tls12;

                        string server = "https://mapr.tax.gov.me";
                        string url = server + "/ic/api/verifyInvoice";
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        var content = new FormUrlEncodedContent(postData);

                        // .Result blocks the calling thread until the response and its body have
                        // arrived. The HTTP status is not checked, so an error page is judged only
                        // by whether the regex finds a fic in it.
                        var result = client.PostAsync(url, content).Result;
                        string serviceAnswer = result.Content.ReadAsStringAsync().Result;
                        //ispravan odgovor
                        //{
                        //"fic" :"516dbe47-57ca-43da-9e0a-689f13346e3f"
                        //}
                        if (string.IsNullOrWhiteSpace(serviceAnswer))
                        {
                            WriteJIKRAnswer(JIKRAnswerStatus.NIJE_FISKALIZOVAN, "", pOutputFolder, ev.Name);
                        }
                        else
                        {
                            var match = regex.Matches(serviceAnswer);
                            if (match.Count > 0)
                            {
                                Match m1 = match[0];
                                string value = m1.Value;
                                // Example: a match of the form "fic":"<value>" splits on ':' into
                                // two parts. The second part, "<value>" with its quotes, has those
                                // quotes turned into spaces, which Trim then removes; a GUID has
                                // no colon, so index 1 holds all of it.
                                string ficValue = value.Split(':')[1];
                                string ficFinal = ficValue.Replace('"', ' ').Trim();
                                WriteJIKRAnswer(JIKRAnswerStatus.FISKALIZOVAN, ficFinal, pOutputFolder, ime);
                            }
                            else
                            {
                                // An answer with no fic in it is logged in full and reported as
                                // not fiscalized, the same as an empty answer.
                                Utility.WriteLog("API Answer: " + serviceAnswer, EventLogType.Error);
                                WriteJIKRAnswer(JIKRAnswerStatus.NIJE_FISKALIZOVAN, "", pOutputFolder, ev.Name);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the input file, the request or the regex step, is
                // logged with its stack trace, while the _ERR file receives only the message.
                Utility.WriteLog("ProveriJIKR ERROR: " + ex.ToString(), EventLogType.Error);
                WriteJIKRAnswer(JIKRAnswerStatus.ERROR, ex.Message, pOutputFolder, this.FileArgs.Name);
            }
        }

        /// <summary>
        /// Logika za imse izlaznig fajlova za JIKR proveru
        /// </summary>
        /// <param name="pStatus">fiskalizovan ili ne fiskalizovan</param>
        /// <param name="pText">fic ili purazna</param>
        /// <param name="pOutput">output folder</param>
        /// <param name="pFileName">ime fajla provere</param>
        private void WriteJIKRAnswer(JIKRAnswerStatus pStatus, string pText, string pOutput, string pFileName)
        {
            try
            {
                // The status tag goes before the original extension, so "racun.provera" becomes
                // "racun_DA.provera", "racun_NE.provera" or "racun_ERR.provera" in the output
                // folder.
                string ext = Path.GetExtension(pFileName);
                string name = Path.GetFileNameWithoutExtension(pFileName);
                switch (pStatus)
                {
                    case JIKRAnswerStatus.FISKALIZOVAN:
                        string newName1 = name + "_DA" + ext;
                        string path1 = Path.Combine(pOutput, newName1);
                        // WriteAllText overwrites, so checking the same file again replaces an
                        // earlier answer that has the same status.
                        File.WriteAllText(path1, pText);
                        break;
                    case JIKRAnswerStatus.NIJE_FISKALIZOVAN:
                        string newName2 = name + "_NE" + ext;
                        string path2 = Path.Combine(pOutput, newName2);
                        File.WriteAllText(path2, pText);
                        break;
                    case JIKRAnswerStatus.ERROR:
                        string newName3 = name + "_ERR" + ext;
                        string path3 = Path.Combine(pOutput, newName3);
                        File.WriteAllText(path3, pText);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failed write is only logged, so no exception from here reaches ProveriJIKR's
                // catch blocks.
                Utility.WriteLog(pFileName + " WriteJIKRAnswer ERROR: " + ex.Message, EventLogType.Warning);
            }
        }

        /// <summary>
        /// Puts pSufix before the extension by replacing every occurrence of the extension text in
        /// the name; for example "racun.xml" with "_sign" becomes "racun_sign.xml".
        /// </summary>
        private string AddSufixToFile(string pFileName, string pSufix)
        {
            string path = "";
            string ext = Path.GetExtension(pFileName);
            path = pFileName.Replace(ext, pSufix + ext);
            return path;
        }

        /// <summary>
        /// Slanje http post zahtjeva
        /// </summary>
        /// <param name="pURL">url servisa</param>
	/// <param name="pXML">xml dokument koji se salje</param>
        private void SendXMLHTTPS(string pURL, XmlDocument pXML, string pAnswerPath, string pSufix)
        {
            // Posts the signed document as UTF-8 text/xml. A 200 answer body is saved under the
            // file name with pSufix, a body from an HTTP error status is saved under pSufix plus
            // "_err", and any other exception is rethrown to SignAndSendMNE.
            HttpWebResponse response = null;
            try
            {
                //https://en.wikipedia.org/wiki/Transport_Layer_Security#TLS_1.2
                //Sve strane koje postižu fiskalizaciju preko tls 1.1 i 1.2 trebaju sami da se nose sa tim
                //problem sa tls1.2 se rješava dodavanjem sljedeće linije
                //neke SSL/TLS implementacije ne omogucavaju TLS 1.2
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11
                    | SecurityProtocolType.Tls12;

                HttpWebRequest webRequest = WebRequest.Create(pURL) as HttpWebRequest;
                using (StringWriter swriter = new StringWriter())
                {
                    using (XmlTextWriter xtwriter = new XmlTextWriter(swriter))
                    {
                        // WriteTo writes the whole document, appended Signature included, and a
                        // default XmlTextWriter adds no indentation.
                        pXML.WriteTo(xtwriter);
                        byte[] soapData = Encoding.UTF8.GetBytes(swriter.ToString());

                        webRequest.ContentType = "text/xml; encoding='utf-8'";
                        // ContentLength is the UTF-8 byte count rather than the string length, so
                        // text with non-ASCII letters still matches the body written below.
                        webRequest.ContentLength = soapData.Length;
                        webRequest.Method = "POST";

                        Stream requestStream = webRequest.GetRequestStream();

                        requestStream.Write(soapData, 0, soapData.Length);
                        requestStream.Close();

                        // GetResponse throws WebException for 4xx and 5xx statuses, so those
                        // bodies are read in the catch; a success status other than 200 writes no
                        // file.
                        response = webRequest.GetResponse() as HttpWebResponse;


                        if (response.StatusCode == HttpStatusCode.OK)
                        {

                            Stream bodyStream = response.GetResponseStream();
                            string bodyAnswerText = new StreamReader(bodyStream).ReadToEnd();
                            string name = AddSufixToFile(FileArgs.Name, pSufix);
                            string outPath = Path.Combine(pAnswerPath, name);
                            File.WriteAllText(outPath, bodyAnswerText);

                            Utility.WriteLog(FileArgs.FullPath + " SUCCESSFULLY SENT TO " + pURL, EventLogType.Information);

                        }

                    }
                }



            }
            catch (Exception ex)
            {
                // ProtocolError means the server answered with an error status; its body is logged
                // and saved as <name><pSufix>_err<ext>, which keeps the .xml extension, unlike the
                // .txt error file in SignAndSendMNE.
                if (ex is WebException && ((WebException)ex).Status == WebExceptionStatus.ProtocolError)
                {
                    WebResponse resp = ((WebException)ex).Response;

                    using (var stream = resp.GetResponseStream())
                    {
                        string bodyErrorText = new StreamReader(stream).ReadToEnd();

                        Utility.WriteLog("SendXMLHTTPS: " + bodyErrorText, EventLogType.Error);
                        string name = AddSufixToFile(FileArgs.Name, pSufix + "_err");
                        string outPath = Path.Combine(pAnswerPath, name);
                        File.WriteAllText(outPath, bodyErrorText);
                    }
                }
                else
                {
                    // Timeouts, name resolution errors and refused connections are rethrown, so
                    // SignAndSendMNE writes its .txt error file for them.
                    throw ex;
                }

            }
            finally
            {
                // response is still null when GetResponse threw, so Close runs only for a response
                // that was actually received.
                response?.Close();
            }
        }

        /// <summary>
        /// Treats CertificatePath as a certificate file opened with the password when such a file
        /// exists; otherwise it treats it as text to search for in the friendly names of
        /// certificates in the system stores.
        /// </summary>
        private X509Certificate2 GetCertificate(string CertificatePath, string CertificatePassword)
        {
            X509Certificate2 result = null;

            if (File.Exists(CertificatePath))
            {
                // Exportable is needed because the private key is exported as XML just below.
                result = new X509Certificate2(CertificatePath, CertificatePassword, X509KeyStorageFlags.Exportable);
                //ovo je komlikacija tipa potrebno je eksportovati i opet importovati u sistem
                //u slucaju da se nekako drugacije postavi sertifikat ili ukljuci opet provjeri ostale http verzije i sve gdje je nešto izmjenjeno ostaviti 
                RSACryptoServiceProvider rsa = result.PrivateKey as RSACryptoServiceProvider;
                string key = rsa.ToXmlString(true);
                CspParameters cspp = new CspParameters
                {
                    ProviderType = 24, // The PROV_RSA_AES value is defined in wincrypt.h
                    ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider"
                };
                var rsa2 = new RSACryptoServiceProvider(cspp);
                rsa2.FromXmlString(key);
                try
                {
                    result.PrivateKey = rsa2;
                }
                catch (PlatformNotSupportedException)
                {
                    // Mono cannot set PrivateKey (nor copy one in); its key as loaded already signs RSA-SHA256.
                }
                return result;
            }
            else
            {
                // Walks every StoreLocation and, within each one, every StoreName. The first
                // certificate found with a private key and a non-empty friendly name containing
                // CertificatePath is returned, so a short search text returns whichever match
                // comes first.
                foreach (StoreLocation storeLocation in (StoreLocation[])Enum.GetValues(typeof(StoreLocation)))
                {
                    foreach (StoreName storeName in (StoreName[])Enum.GetValues(typeof(StoreName)))
                    {
                        X509Store x509Store = new X509Store(storeName, storeLocation);
                        try
                        {
                            // OpenExistingOnly makes a missing store throw CryptographicException
                            // rather than be created; the empty catch skips that store and the
                            // search goes on.
                            x509Store.Open(OpenFlags.OpenExistingOnly);
                            foreach (X509Certificate2 cert in x509Store.Certificates)
                            {
                                if (!string.IsNullOrEmpty(cert.FriendlyName))
                                {
                                    if (cert.HasPrivateKey)
                                    {
                                        if (cert.FriendlyName.Contains(CertificatePath))
                                        {
                                            try
                                            {
                                                result = cert;
                                                return result;
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (CryptographicException)
                        {
                        }
                    }
                }
                // Reached only when no store certificate matched, so the result is null here.
                return result;
            }
        }

        /// <summary>
        /// FontSize and BrojKaraktera are parsed as integers. The latter is the line width in
        /// characters used to wrap and pad the ticket. The input file is deleted once printed; a
        /// failure is logged and the file is kept.
        /// </summary>
        public void RestoranPrint(string FontSize = "10", string BrojKaraktera = "22")
        {
            try
            {
                using (StreamReader sr = System.IO.File.OpenText(FileArgs.FullPath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    // The ticket data is kept in a field because PrintingHandler, which runs
                    // inside Print, reads it from there and not from its event arguments.
                    objekatZaStampu = (XRestoranStampaDTO)serializer.Deserialize(sr, typeof(XRestoranStampaDTO));
                }

                // Both sizes must be set before Print, because PrintingHandler and PrintData read
                // them while the page is drawn; text that is not a number throws here and is
                // logged, and the file is kept.
                _FontSize = int.Parse(FontSize);
                _BrojKaraktera = int.Parse(BrojKaraktera);

                PrintDocument p = new PrintDocument();
                p.PrinterSettings.PrinterName = objekatZaStampu.ImePrintera;
                p.PrintPage += new PrintPageEventHandler(PrintingHandler);
                // Print raises PrintPage on the printer named in the file; PrintingHandler never
                // sets HasMorePages, so the whole ticket is drawn onto one page.
                p.Print();
                if (File.Exists(FileArgs.FullPath))
                {
                    File.Delete(FileArgs.FullPath);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("RestoranPrint [" + FileArgs.Name + "]: " + ex.Message, EventLogType.Error);
            }
        }

        /// <summary>
        /// Print state shared between RestoranPrint and the PrintPage handler; it is set again on
        /// each RestoranPrint call.
        /// </summary>
        XRestoranStampaDTO objekatZaStampu;
        private int _FontSize;
        private int _BrojKaraktera;
        /// <summary>
        /// Draws the header, the separators and a three-line block for each item from top to
        /// bottom, passing the running y position into each PrintData call and taking back the
        /// position below what it drew.
        /// </summary>
        private void PrintingHandler(object sender, PrintPageEventArgs e)
        {
            //printing handler
            Graphics g = e.Graphics;
            //cumulative y
            int cY = 20;

            string linija1 = "Porudzbina";
            cY = PrintData(linija1, cY, g);

            // Example: with a width of 22 the separator is 22 underscores, exactly one full line.
            string separator = "_".PadRight(_BrojKaraktera, '_');
            cY = PrintData(separator, cY, g);

            string linija2 = "Konobar: " + objekatZaStampu.ImeKonobara;
            cY = PrintData(linija2, cY, g);

            string linija3 = "Sto: " + objekatZaStampu.Sto;
            cY = PrintData(linija3, cY, g);

            string linija4 = "Broj ture: " + objekatZaStampu.BrojTure;
            cY = PrintData(linija4, cY, g);

            // Date and time are read when the page is drawn, not taken from the input file.
            DateTime dt = DateTime.Now;
            string linija5 = "Datum: " + dt.ToString("dd.M.yyyy.");
            cY = PrintData(linija5, cY, g);
            string linija6 = "Vreme: " + dt.ToString("HH:mm");
            cY = PrintData(linija6, cY, g);

            cY = PrintData(separator, cY, g);
            int brStavke = 1;
            foreach (XRestoranStavkaStampaDTO stavka in objekatZaStampu.ListaStavki)
            {

                string linija_prva1 = brStavke.ToString() + ". ";
                string linija_prva2 = stavka.Kolicina.ToString("0.00");
                // Builds the item line from the number, the code padded with spaces and the
                // quantity at the right edge. Example at width 22 for item 1 with quantity 2: "1.
                // " takes 3 characters and "2.00" takes 4, leaving 15 for the code padded with
                // spaces, so the line is exactly 22. A longer code is not cut here; PrintData
                // wraps it instead. The decimal separator follows the current culture.
                int razmaka = _BrojKaraktera - linija_prva2.Length - linija_prva1.Length;
                string linija_prva3 = (stavka.Sifra + " ").PadRight(razmaka, ' ');

                string linija_prva = linija_prva1 + linija_prva3 + linija_prva2;
                cY = PrintData(linija_prva, cY, g, true);

                // The code line and the name are bold and the description is regular; a null or
                // empty name or description prints nothing and takes no space.
                string linija_druga = stavka.Naziv;
                cY = PrintData(linija_druga, cY, g, true);

                string linija_treca = stavka.Opis;
                cY = PrintData(linija_treca, cY, g);

                brStavke++;
            }

            cY = PrintData(separator, cY, g);
        }

        private int PrintData(string pData, int pCurrentOffset, Graphics pGrafics, bool pBold = false)
        {
            // Null or empty text draws nothing and returns the offset unchanged, so optional
            // fields leave no blank line.
            if (string.IsNullOrEmpty(pData))
            {
                return pCurrentOffset;
            }

            //printing handler
            Graphics g = pGrafics;
            string font = "Courier New";
            int x = 0;
            int y = 0;
            //cumulative y
            int cY = pCurrentOffset;
            //and offset for each line;
            int yOffset = 20;

            string Data = pData;
            int brojac = _BrojKaraktera;
            while (Data.Length > 0)
            {
                string stavkaTekst;
                if (Data.Length > brojac)
                {
                    stavkaTekst = Data.Substring(0, brojac);
                    Data = Data.Substring(brojac);
                }
                else
                {
                    stavkaTekst = Data;
                    Data = "";
                }

                using (Font f = new Font(font, _FontSize + 2, pBold ? FontStyle.Bold : FontStyle.Regular))
                using (SolidBrush brush = new SolidBrush(Color.Black))
                    g.DrawString(stavkaTekst, f, brush, x, y + cY);
                cY = cY + yOffset;
            }

            return cY;
        }
    }
}

namespace FolderWatcherPluginLib.DTO
{
    /// <summary>
    /// Shape of a .provera file; its three values are posted as form fields named iic,
    /// dateTimeCreated and tin.
    /// </summary>
    public class JIKRVerifyInvoice
    {
        public string iic { get; set; }
        public string tin { get; set; }
        public string dateTimeCreated { get; set; }
    }
}
