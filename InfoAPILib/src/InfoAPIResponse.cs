/*
 * Defines the envelopes exchanged with the server and the result types built from reply data.
 * InfoAPIRequest adds credentials and client details to the shared envelope and signs its data.
 * InfoAPIResponse holds the reply's envelope fields, error state, an optional binary payload and
 * the Result object the handler deserializes from data. InfoAPIResult adds result error state,
 * paging count and execution time to the shared properties, with accessors for attachments, table
 * references and the attachment file extension; InfoAPIResultINFO lists the fields of an INFO
 * reply.
 */
using System;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    public class InfoAPIRequest : InfoAPIEnvelope
    {
        public string accept_encoding { get; internal set; }
        
        /// <summary>
        /// PrepareRequest fills username and password only when the handler has no session id.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string username { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string password { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string client_id { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string client_version { get; set; }
        
        /// <summary>
        /// Call after data and req_id are set, since the checksum covers both; the value is stored
        /// upper-cased.
        /// </summary>
        public void SetChecksum(string pPrivateKey)
        {
            this.checksum = this.GetChecksum(this.data, this.req_id, pPrivateKey).ToUpper();
        }
    }

    public class InfoAPIResult : InfoAPIProperties
    {
        public InfoAPIResponse ResponseEnvelope { get; set; }

        public const string ERROR_STATE_OK = "ok";

        /// <summary>
        /// The private setters mean these values arrive only through deserializing reply data.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string error_state { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public string error_message { get; protected set; }

        [DataMember(EmitDefaultValue = false)]
        public object error_data { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public int paging_rec_count { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime exec_date_time { get; private set; }

        public InfoAPIAttachments GetAttachments()
        {
            return this.Attachments;
        }

        public InfoAPITableReference GetTableReference(string pTableName)
        {
            return this.TableReferences.GetTableReference(pTableName);
        }
        
        /// <summary>
        /// Matching is case-sensitive: "SQLITE" gives "sqlite", while "sqlite" or any unknown
        /// format gives "dat".
        /// </summary>
        public string GetDatabaseFileExtension()
        {
            string mExtendDatabaseFileExtension = "";
            switch (this.database_format)
            {
                case "PLAIN_OBJ":
                    mExtendDatabaseFileExtension = "json";
                    break;
                case "SQLITE":
                    mExtendDatabaseFileExtension = "sqlite";
                    break;
                case "ZIPDBF":
                    mExtendDatabaseFileExtension = "zip";
                    break;
                default:
                    mExtendDatabaseFileExtension = "dat";
                    break;
            }

            return mExtendDatabaseFileExtension;
        }
    }



    /// <summary>
    /// Plain public fields, filled when reply data is deserialized into this object.
    /// </summary>
    public class InfoAPIResultINFO : InfoAPIResult
    {
        [DataMember(EmitDefaultValue = false)]
        public string developer;

        [DataMember(EmitDefaultValue = false)]
        public string username;

        [DataMember(EmitDefaultValue = false)]
        public string tip_kor;

        [DataMember(EmitDefaultValue = false)]
        public bool logedin;

        [DataMember(EmitDefaultValue = false)]
        public string referent;

        [DataMember(EmitDefaultValue = false)]
        public string disk;

        [DataMember(EmitDefaultValue = false)]
        public int poslovna_godina;

        [DataMember(EmitDefaultValue = false)]
        public string job;

        [DataMember(EmitDefaultValue = false)]
        public string pozicija;

        [DataMember(EmitDefaultValue = false)]
        public string sif_firme;

        [DataMember(EmitDefaultValue = false)]
        public string kd_rj;

        [DataMember(EmitDefaultValue = false)]
        public string sif_obj;

        [DataMember(EmitDefaultValue = false)]
        public string entry_name;

        [DataMember(EmitDefaultValue = false)]
        public string wentry_name;

        [DataMember(EmitDefaultValue = false)]
        public string putanja;

        [DataMember(EmitDefaultValue = false)]
        public string fullname;
    }

    public class InfoAPIResponse : InfoAPIEnvelope
    {
        public const string ERROR_STATE_OK = "ok";
        public const string ERROR_STATE_CARDINAL = "cardinal";
        
        [DataMember(EmitDefaultValue = false)]
        public string disk { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public string sif_firme { get; set; }
        
        [DataMember(EmitDefaultValue = false)]
        public string mesto { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string referent { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string error_state { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string error_message { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string result_error_state { get; set; }


        [DataMember(EmitDefaultValue = false)]
        public string result_error_message { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string debug_log { get; set; }

        /// <summary>
        /// Set by the JSON branch of the handler's PrepareResponse; binary replies leave it null.
        /// </summary>
        public InfoAPIResult Result { get; internal set; }

        [DataMember(EmitDefaultValue = false)]
        public string requested_accept_encoding { get; set; }

        /// <summary>
        /// Set by SetBinaryData and the handler's binary branch; while true, ValidateChecksum
        /// returns false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool is_binary_data { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string binary_data_type { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public byte[] binary_data { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string binary_data_file_name { get; set; }
        
        #region support methods 
        
        /// <summary>
        /// Binary replies always fail. The received checksum is lowered before comparison while
        /// GetChecksum's output is used as returned, so a match needs GetChecksum to yield lower
        /// case; SetChecksum upper-cases the same value when sending.
        /// </summary>
        public bool ValidateChecksum(string pPrivateKey)
        {
            return (!this.is_binary_data) && (this.checksum.ToLower() == this.GetChecksum(this.data, this.req_id, pPrivateKey));
        }

        /// <summary>
        /// Case-insensitive: "ok", "Ok" and the "OK" a binary reply takes from its HTTP status all
        /// pass.
        /// </summary>
        public bool isResultStateOK()
        {
            return (this.error_state.ToUpper() == "OK");
        }

        /// <summary>
        /// Sets the flag together with the bytes, so is_binary_data and binary_data stay in step.
        /// </summary>
        public void SetBinaryData(byte[] pData)
        {
            this.is_binary_data = true;
            this.binary_data = pData;
        }
        #endregion
    }
}
