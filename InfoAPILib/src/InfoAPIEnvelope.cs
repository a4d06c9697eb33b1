/*
 * Request envelope fields sent with a call, including a lazily created request id and a checksum
 * that only this class or its subclasses can set. GetChecksum hashes the payload, request id and
 * key together with MD5.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace InfoAPILib
{
    public class InfoAPIEnvelope : InfoAPIBase
    {
        private string _req_id = "";

        [DataMember(EmitDefaultValue = false)]
        public string req_id { get {
                // An empty id is replaced on first read with a new GUID in "N" form, 32 hex digits
                // with no dashes; assigning "" makes the next read generate a fresh one.
                if (_req_id == "")
                {
                    ResetReqId();
                }
                return _req_id;
            } set { _req_id = value; } }
        public string ResetReqId()
        {
            this._req_id = System.Guid.NewGuid().ToString("N");
            return this._req_id;
        }

        [DataMember(EmitDefaultValue = false)]
        public string session_id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string instance_id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string encoding { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string data { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string api_version { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string poslovna_godina { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string job { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string pozicija { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string checksum { get; protected set; }

        public InfoAPIEnvelope() { }

        public string GetChecksum(string pData, string pRequestId, string pPrivatekey)
        {
            MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            // The three strings are joined with no separator before UTF-8 encoding, so their order
            // matters and the boundaries between them are not marked.
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(pData + pRequestId + pPrivatekey));
            // Lower-case hex without dashes gives a 32-character string.
            string strOut = BitConverter.ToString(data).Replace("-", "").ToLower();
            return strOut;
        }
    }
}
