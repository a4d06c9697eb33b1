/*
 * Runs the MneFiskalizacija branches through both Functions classes with test certificates: text
 * is signed to hex, XML is signed and sent to a local fiscal service started for the test, offline
 * XML is only signed and saved, and bad input or a wrong password yields error files. Fiscalize
 * writes the input and calls the job, and each test then reads the output folder. The certificate
 * folder must already hold kasa.pfx, kasa.crt and server.pfx.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using FolderWatcherPluginLib;
using Xunit;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// MneFiskalizacija's branches as the plugin invokes them, with the test certificates that
    /// stubs/FiscalStub/setup-run.sh makes in /tmp/iws-certs (and the fiscal stand-in for .xml).
    /// </summary>
    public class FiscalTests
    {
        const string Certs = "/tmp/iws-certs";
        readonly string input = Helpers.NewDir("fisk-in");
        readonly string output = Helpers.NewDir("fisk-out");
        /// <summary>
        /// One invoice in a SOAP envelope; the IIC value reappears in the service's output and the
        /// offline file.
        /// </summary>
        const string Invoice = @"<?xml version=""1.0"" encoding=""utf-8""?>
<soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"">
  <soapenv:Body>
    <RegisterInvoiceRequest xmlns=""https://efi.tax.gov.me/fs/schema"" Id=""Request"">
      <Invoice IIC=""0123456789ABCDEF0123456789ABCDEF"" TotPrice=""12.10"" />
    </RegisterInvoiceRequest>
  </soapenv:Body>
</soapenv:Envelope>";

        Functions For(string pName, string pText)
        {
            File.WriteAllText(Path.Combine(input, pName), pText);
            return new Functions(new FileSystemEventArgs(WatcherChangeTypes.Created, input, pName));
        }

        /// <summary>
        /// The default URL points at port 1, where none of these tests runs a receiver, so it
        /// serves branches that must not reach a service.
        /// </summary>
        void Fiscalize(string pName, string pText, string pUrl = "https://localhost:1/fs", string pPassword = "test")
        {
            For(pName, pText).MneFiskalizacija(Path.Combine(Certs, "kasa.pfx"), pPassword, output, "_sign", pUrl);
        }

        static bool SignatureVerifies(string pFile)
        {
            // Whitespace is preserved because any change to the signed text makes the digest check
            // fail.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(pFile);
            SignedXml signed = new SignedXml(doc);
            // Checks the first Signature element in the XML-DSig namespace against the key it
            // carries.
            signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            return signed.CheckSignature();
        }

        [Fact]
        public void TxtGivesHexSignatureThatVerifies()
        {
            // Outputs take the suffix before the extension, so racun.txt gives racun_sign.txt.
            Fiscalize("racun.txt", "IIC=ABČ|2026");

            string hex = File.ReadAllText(Path.Combine(output, "racun_sign.txt"));
            // Two hex digits make one byte, so "0A1F" gives the bytes 10 and 31.
            byte[] signature = new byte[hex.Length / 2];
            for (int i = 0; i < signature.Length; i++)
                signature[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            RSA key = (RSA)new X509Certificate2(Path.Combine(Certs, "kasa.crt")).PublicKey.Key;
            // Verifying over the UTF-8 bytes with SHA-256 and PKCS#1 shows the non-ASCII letter
            // was signed as UTF-8.
            Assert.True(key.VerifyData(Encoding.UTF8.GetBytes("IIC=ABČ|2026"), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void XmlIsSignedAndSentAndAnswerHoldsFic()
        {
            int port = RunningProcess.FreePort();
            using (RunningProcess stub = new RunningProcess("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FiscalStub.exe") + " " + Path.Combine(Certs, "server.pfx") + " test " + port, port))
            {
                Fiscalize("racun.xml", Invoice, "https://localhost:" + port + "/fs");

                string answer = File.ReadAllText(Path.Combine(output, "racun_sign.xml"));
                // Captures exactly 36 characters between the FIC tags; with no match the group
                // value is empty, which the next line rejects.
                string fic = Regex.Match(answer, "<FIC>(.{36})</FIC>").Groups[1].Value;
                Assert.NotEqual("", fic);
                // The service prints the FIC next to the invoice's IIC, proving it got this
                // invoice.
                Assert.Contains("FIC " + fic + " for IIC 0123456789ABCDEF0123456789ABCDEF", stub.Output);
            }
        }

        [Fact]
        public void PluginsLibFunctionsSendXmlWithLocalLettersAsSigned()
        {
            int port = RunningProcess.FreePort();
            using (new RunningProcess("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FiscalStub.exe") + " " + Path.Combine(Certs, "server.pfx") + " test " + port, port))
            {
                // Adds an attribute with a non-ASCII letter before TotPrice to show such text
                // still signs and is accepted.
                File.WriteAllText(Path.Combine(input, "kupac.xml"), Invoice.Replace("TotPrice", "Kupac=\"Čović\" TotPrice"));
                PluginsLib.Plugin.Functions.FileArgs = new FileSystemEventArgs(WatcherChangeTypes.Created, input, "kupac.xml");
                PluginsLib.Plugin.Functions.MneFiskalizacija(Path.Combine(Certs, "kasa.pfx"), "test", output, "_sign", "https://localhost:" + port + "/fs");

                Assert.Matches("<FIC>.{36}</FIC>", File.ReadAllText(Path.Combine(output, "kupac_sign.xml")));
            }
        }

        [Fact]
        public void OfflineSavesSignedXmlWithoutOfflineExtension()
        {
            // The .offline extension is dropped from the output name, leaving racun_sign.xml.
            Fiscalize("racun.xml.offline", Invoice);

            string saved = Path.Combine(output, "racun_sign.xml");
            Assert.True(SignatureVerifies(saved));
            Assert.Contains("0123456789ABCDEF0123456789ABCDEF", File.ReadAllText(saved));
        }

        [Fact]
        public void ProveraThatIsNotJsonGivesErr()
        {
            Fiscalize("upit.provera", "not json");

            // The error file takes _ERR before the extension and names the input file.
            Assert.Contains("upit.provera", File.ReadAllText(Path.Combine(output, "upit_ERR.provera")));
        }

        [Fact]
        public void WrongCertificatePasswordGivesErrorFiles()
        {
            Fiscalize("racun.txt", "IIC=ABC", pPassword: "wrong");
            Fiscalize("racun2.xml", Invoice, pPassword: "wrong");

            // With a wrong password the signed output is absent and an _err file takes its place,
            // for text and XML alike.
            Assert.True(File.Exists(Path.Combine(output, "racun_sign_err.txt")));
            Assert.False(File.Exists(Path.Combine(output, "racun_sign.txt")));
            Assert.NotEqual("", File.ReadAllText(Path.Combine(output, "racun2_sign_err.txt")));
        }
    }
}
