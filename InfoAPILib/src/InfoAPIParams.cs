/*
 * Defines the parameter side of a call and the data properties it shares with results.
 * InfoAPIProperties carries the serialized fields, table references and a database attachment that
 * can be built from the table references, unpacked into tables, or loaded from and saved to a
 * file. InfoAPIParams adds result format settings and the link to its request envelope. Serialize
 * builds the attachment only when none exists, using Formatter, which the handler sets before
 * serializing params.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    #region Params 
    [DataContractAttribute]
    public class InfoAPIParams : InfoAPIProperties
    {
        private InfoAPIRequest _RequestEnvelope;
        public InfoAPIRequest RequestEnvelope
        {
            get { return _RequestEnvelope; }
            // Assigning the envelope copies app_option onto it at that moment; a later change to
            // app_option is not carried over.
            set
            {
                _RequestEnvelope = value;
                _RequestEnvelope.app_option = app_option;
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string result_database_format { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string default_result_database_format { get; protected set; }

        /// <summary>
        /// Table references feed PrepareDatabaseAttachment and are sent as tablereferences only
        /// when at least one exists.
        /// </summary>
        public void AddTableReference(string pTableName, IEnumerable<object> pTableData)
        {
            this.TableReferences.Add(pTableName, pTableData);
        }

        public void AddTableReference<T>(string pTableName, IEnumerable<object> pTableData)
        {
            this.TableReferences.Add<T>(pTableName, pTableData);
        }
    }

    /// <summary>
    /// Fixes app_option to "INFO" in the constructor, so such a call needs no further setup.
    /// </summary>
    public class InfoAPIParamsINFO : InfoAPIParams
    {
        public InfoAPIParamsINFO()
        {
            this.app_option = "INFO";
        }
    }

    public class InfoAPIProperties : InfoAPIBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string database_format { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool remove_empty_table_fields { get; set; }

        [DataMember(EmitDefaultValue = false, Name = "databaseattachment")]
        public string DataBaseAttachment { get; protected set; }

        /// <summary>
        /// Starts as an empty object; PrepareDatabaseAttachment fills it and
        /// UnpackDatabaseAttachment replaces it, possibly with null.
        /// </summary>
        public InfoAPIDatabaseAttachment DataBaseAttachmentUnpacked { get; private set; }

        /// <summary>
        /// Json.NET calls ShouldSerialize plus a member name to decide whether to write that
        /// member, so an empty reference list is left out of the payload.
        /// </summary>
        public bool ShouldSerializeTableReferences()
        {
            return (this.TableReferences.items.Count > 0);
        }

        [DataMember(EmitDefaultValue = false, Name = "tablereferences")]
        protected InfoAPITableReferences TableReferences = new InfoAPITableReferences();

        [DataMember(EmitDefaultValue = false)]
        protected InfoAPIAttachments Attachments = new InfoAPIAttachments();
        
        [DataMember(EmitDefaultValue = false)]
        public string paging_sort_exp { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int paging_selected_page { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int paging_page_len { get; set; }

        /// <summary>
        /// Formats in this list, here only PLAIN_OBJ, get their attachment built from table
        /// references as serialized text.
        /// </summary>
        private List<string> ObjDatabaseFormats;
        public InfoAPIProperties()
        {
            this.ObjDatabaseFormats = new List<string>() { "PLAIN_OBJ"};
            this.database_format = "PLAIN_OBJ";
            this.DataBaseAttachmentUnpacked = new InfoAPIDatabaseAttachment();
        }

        /// <summary>
        /// The format test ignores case here, while UnpackDatabaseAttachment matches "PLAIN_OBJ"
        /// exactly; the return value is whatever InfoAPIFile.ByteArrayToFile reports.
        /// </summary>
        public bool SaveDataBaseAttachmentToFile(string pFilePathName)
        {
            byte[] mByteArray;

            // Any format except PLAIN_OBJ is expected to hold base64; PLAIN_OBJ text is written as
            // UTF-8.
            if (this.database_format.ToUpper()!="PLAIN_OBJ")
            {
                mByteArray = System.Convert.FromBase64String(this.DataBaseAttachment);
            }
            else
            {
                mByteArray = Encoding.UTF8.GetBytes(this.DataBaseAttachment);
            }
            
            bool mIsSaved = InfoAPIFile.ByteArrayToFile(pFilePathName, mByteArray);
            return mIsSaved;
        }

        /// <summary>
        /// Always stores base64 whatever database_format is, so saving this data back as the same
        /// bytes needs a format other than PLAIN_OBJ.
        /// </summary>
        public void LoadDatabaseAttachmentFromFile(string pFilePathName)
        {
            byte[] mFileData = System.IO.File.ReadAllBytes(pFilePathName);
            string mBase64String = System.Convert.ToBase64String(mFileData);

            this.DataBaseAttachment = mBase64String;
        }

        public void PrepareDatabaseAttachment()
        {
            // Without table references, or with a format outside the list, nothing happens and
            // DataBaseAttachment keeps its value, possibly null.
            if (this.TableReferences.count>0 && this.ObjDatabaseFormats.Contains(this.database_format))
            {
                this.DataBaseAttachmentUnpacked.LoadFromTableReferences(this.TableReferences);
                this.DataBaseAttachment = Formatter.Serialize<InfoAPIDatabaseAttachment>(this.DataBaseAttachmentUnpacked);
            }
        }

        /// <summary>
        /// Only PLAIN_OBJ is unpacked; for other formats the previous unpacked value is left as is.
        /// No attachment unpacks to null.
        /// </summary>
        public void UnpackDatabaseAttachment()
        {
            if (this.database_format=="PLAIN_OBJ")
            {
                this.DataBaseAttachmentUnpacked = this.DataBaseAttachment == null ? null : JsonConvert.DeserializeObject<InfoAPIDatabaseAttachment>(this.DataBaseAttachment);
            }
        }
        
        /// <summary>
        /// Unpacks afresh on each call; returns null when no table has the name, and
        /// SingleOrDefault throws when two tables share it.
        /// </summary>
        public DatabaseAttachmentTable GetDatabaseAttachmentTable(string pTableName)
        {
            DatabaseAttachmentTable mDbTable = null;

            this.UnpackDatabaseAttachment();
            if (this.DataBaseAttachmentUnpacked!=null)
            {
                mDbTable = this.DataBaseAttachmentUnpacked.items.Where(e => e.table_name == pTableName).SingleOrDefault();
            }
            
            return mDbTable;
        }

        /// <summary>
        /// An absent table leaves the destination list untouched.
        /// </summary>
        public void ReadTable<T>(string pTableName, IList<T> pDestinationTable)
        {
            DatabaseAttachmentTable mDbTable = this.GetDatabaseAttachmentTable(pTableName);
            if (mDbTable!=null)
            {
                mDbTable.Populate<T>(pDestinationTable);
            }
        }

        public string Serialize()
        {
            // An attachment already loaded or built is reused rather than rebuilt from table
            // references.
            if (this.DataBaseAttachment == null)
            {
                this.PrepareDatabaseAttachment();
            }

            return this.Serialize(false);
        }
    }
    #endregion
}
