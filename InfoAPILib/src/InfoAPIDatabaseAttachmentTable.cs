/*
 * Converts in-memory table data into a serializable attachment and back. A table holds field
 * descriptors, each a name plus a one-letter type code, and rows kept as dynamic objects.
 * LoadFromTableReference fills both from an InfoAPITableReference, taking fields from the element
 * type's properties or, failing that, from the first row's keys. Populate goes the other way,
 * turning each row, expected to be a JSON object, into an instance of a caller's list element
 * type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    public class DatabaseAttachmentTable
    {
        [DataMember(EmitDefaultValue = false)]
        public DatabaseAttachmentFields fields { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DatabaseAttachmentRows rows { get; set; }
        /// <summary>
        /// Json.NET calls ShouldSerialize plus the property name to decide whether to write that
        /// property, so rows are left out when there are none; rows must not be null here.
        /// </summary>
        public bool ShouldSerializerows()
        {
            return (this.rows.items.Count > 0);
        }
        [DataMember(EmitDefaultValue = false)]
        public string table_name { get; set; }

        public DatabaseAttachmentTable()
        {
            this.fields = new DatabaseAttachmentFields();
            this.rows = new DatabaseAttachmentRows();
        }


        /// <summary>
        /// Populates list with data from InfoAPI response using dynamic datatypes. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pDestinationTable">Data will be populated to this object.</param>
        public void Populate<T>(IList<T> pDestinationTable)
        {
            Type listType = pDestinationTable.GetType();
            // For List<Order> the element type is its own generic argument; for a class deriving
            // from List<Order> it comes from the base type instead.
            Type objectType = listType.IsGenericType ?
                    listType.GetGenericArguments()[0] :
                    listType.BaseType.GetGenericArguments()[0];

            // An element type that is itself a List is refused, since each row maps to one object,
            // not to a nested list.
            if (objectType.IsGenericType &&
                objectType.GetGenericTypeDefinition() == typeof(List<>))
            {
                throw new Exception("Not proper table structure: " + listType + ". List can not contain List");
            }

            foreach(object row in this.rows.items)
            {
                // Each row must be a JObject, as rows are after Json.NET reads them into dynamic
                // items; any other row type makes this cast throw.
                string jsonData = ((JObject)row).ToString();
                object destinationClassInstance = Activator.CreateInstance(objectType);
                // The row's JSON text is deserialized straight into the element type, matching
                // JSON keys to its members.
                destinationClassInstance = JsonConvert.DeserializeObject(jsonData, objectType);
                pDestinationTable.Add((T)destinationClassInstance);
            }
        }

        public void LoadFromTableReference(InfoAPITableReference pTableReference)
        {
            IEnumerable<dynamic> data = pTableReference.GetData();
            this.table_name = pTableReference.table_name;
            // Fields are rebuilt from scratch on each call, but rows below are appended, so
            // loading twice keeps the first rows as well.
            CreateFields(pTableReference);

            if (data != null)
            {
                if (data.Count() > 0)
                {
                    // Rows are the source objects themselves, added without conversion.
                    this.rows.items.AddRange(pTableReference.data);
                }
            }
        }

        private void CreateFields(InfoAPITableReference pTableReference)
        {
            this.fields.CreateFields(pTableReference);
        }
    }

    public class DatabaseAttachmentRows
    {
        [DataMember(EmitDefaultValue = false)]
        public int count
        {
            // The count is always the live number of rows; any value assigned, such as by a
            // deserializer, is discarded.
            get { return this.items.Count; }
            private set { }
        }
        [DataMember(EmitDefaultValue = false)]
        public List<dynamic> items { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string keysort { get; set; }

        public DatabaseAttachmentRows()
        {
            items = new List<dynamic>();
        }
    }

    public class DatabaseAttachmentFields
    {
        /// <summary>
        /// As for rows, the count is derived from items and incoming values are discarded.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int count
        {
            get
            {
                return items.Count;
            }
            private set { }
        }
        [DataMember(EmitDefaultValue = false)]
        public List<DatabaseAttachmentField> items { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string keysort { get; set; }

        public DatabaseAttachmentFields()
        {
            items = new List<DatabaseAttachmentField>();
        }

        /// <summary>
        /// Translates a CLR type to a one-letter code, unwrapping nullable types first, so int?
        /// gives "I" and bool? gives "L". Types not listed, such as Guid, give an empty string.
        /// </summary>
        public string MapPropertyType(Type pType)
        {
            string propertyType = "";
            switch((Nullable.GetUnderlyingType(pType) ?? pType).Name)
            {
                case "String":
                case "Char":
                    propertyType = "C"; break;
                case "Int32":
                case "UInt32":
                case "Int64":
                case "UInt64":
                case "Int16":
                case "UInt16":
                case "Byte":
                case "SByte":
                    propertyType = "I"; break;
                case "Decimal":
                case "Double":
                case "Single":
                case "Float":
                    propertyType = "N"; break;
                case "DateTime":
                    propertyType = "D"; break;
                case "Boolean":
                    propertyType = "L"; break;
            }
            return propertyType;
        }

        public void AddField(string pName, string pType)
        {
            DatabaseAttachmentField field = new DatabaseAttachmentField(pName, pType);
            this.items.Add(field);
        }

        public void AddField(string pName, Type pType)
        {
            string propertyType = MapPropertyType(pType);
            AddField(pName, propertyType);
        }

        public void AddField(PropertyInfo pProperty)
        {
            AddField(pProperty.Name, pProperty.PropertyType);
        }

        /// <summary>
        /// Rebuilds the field list for a reference from the element type's public instance
        /// properties. If none qualify, the entries of the first data row are used instead.
        /// </summary>
        public void CreateFields(InfoAPITableReference pTableReference)
        {
            IEnumerable<dynamic> data = pTableReference.GetData();
            this.items.Clear();
            Type dataStructure = pTableReference.GetDataType();
            bool isDataContract = dataStructure.GetCustomAttributes(typeof(DataContractAttribute), true).Any();

            PropertyInfo[] TableProperties = dataStructure.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo property in TableProperties)
            {
                bool isDataMember = property.GetCustomAttributes(typeof(DataMemberAttribute), true).Any();
                bool isIgnoreMember = property.GetCustomAttributes(typeof(IgnoreDataMemberAttribute), true).Any();
                // On a [DataContract] type only properties marked [DataMember] count; on any other
                // type every public property counts unless it is marked [IgnoreDataMember].
                if ((isDataContract && isDataMember) || (!isDataContract && !isIgnoreMember)) {
                    AddField(property);
                }
            }

            //Create fields if data provided, but data structure is generic and not set to a specific data object
            if (this.items.Count == 0)
            {
                if (data != null)
                {
                    if (data.Count() > 0)
                    {
                        // Only the first row is inspected, and it must be usable as
                        // IDictionary<string, object>, as an ExpandoObject is. A row with Name "A"
                        // and Qty 3 gives the fields Name "C" and Qty "I".
                        dynamic dataItem = data.First();
                        IDictionary<string, object> dataItemProperties = dataItem;
                        foreach (KeyValuePair<string, object> item in dataItemProperties)
                        {
                            // A null value gives no type; it is taken as text.
                            AddField(item.Key, item.Value?.GetType() ?? typeof(string));
                        }
                    }
                }
            }

        }
    }

    public class DatabaseAttachmentField
    {
        [DataMember(EmitDefaultValue = false)]
        public string name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string type { get; set; }

        /// <summary>
        /// Parameterless constructor for deserializers; the other constructor sets name and type
        /// code together.
        /// </summary>
        public DatabaseAttachmentField()
        {

        }
        public DatabaseAttachmentField(string pName, string pType)
        {
            this.name = pName;
            this.type = pType;
        }
    }
}
