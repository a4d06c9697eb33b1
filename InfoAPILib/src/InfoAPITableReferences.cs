/*
 * Keeps named tables of row data for a request in two places: the items list that goes out in the
 * JSON, and a dictionary keyed by table name for lookup. Each Add builds one reference, fills its
 * data and stores it in both, so count, which reads items.Count, grows by one per call.
 */
using System.Collections.Generic;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    [DataContractAttribute]
    public class InfoAPITableReferences
    {
        /// <summary>
        /// The private setter discards any value assigned, so count always equals items.Count.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int count { get { return this.items.Count; } private set { } }

        [DataMember(EmitDefaultValue = false)]
        public string _class_name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<InfoAPITableReference> items { get; set; }
        
        /// <summary>
        /// Json.NET's ShouldSerialize naming rule means items is left out of the JSON when the list
        /// is empty.
        /// </summary>
        public bool ShouldSerializeitems()
        {
            return (this.items.Count > 0);
        }

        /// <summary>
        /// Kept next to items for lookup by name; Add fills both, so entries set directly on items
        /// are not found by GetTableReference.
        /// </summary>
        private Dictionary<string, InfoAPITableReference> ItemsDictionary;
        public InfoAPITableReferences()
        {
            this.items = new List<InfoAPITableReference>();
            this.ItemsDictionary = new Dictionary<string, InfoAPITableReference>();
        }

        public void Add(string pTableName, IEnumerable<object> pTableData)
        {
            InfoAPITableReference mTableReference = new InfoAPITableReference();
            mTableReference.table_name = pTableName;
            mTableReference.SetData(pTableData);
            // The dictionary is filled first, so a duplicate name throws before the list changes
            // and the two stay in step.
            this.ItemsDictionary.Add(pTableName, mTableReference);
            this.items.Add(mTableReference);
        }

        public void Add<T>(string pTableName, IEnumerable<object> pTableData)
        {
            InfoAPITableReference mTableReference = new InfoAPITableReference();
            mTableReference.table_name = pTableName;
            // This differs from the other Add only in passing T to SetData.
            mTableReference.SetData<T>(pTableData);
            this.ItemsDictionary.Add(pTableName, mTableReference);
            this.items.Add(mTableReference);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name rather than returning null.
        /// </summary>
        public InfoAPITableReference GetTableReference(string pTableName)
        {
            return this.ItemsDictionary[pTableName];
        }
    }


}
