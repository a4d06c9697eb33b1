/*
 * Gathers several table references into one attachment made of tables, each with field descriptors
 * and rows. Only references whose data is non-null become tables, and count rises once per table
 * added, so it matches items when starting from the constructor's empty state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    public class InfoAPIDatabaseAttachment
    {
        public int count { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string _class_name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<DatabaseAttachmentTable> items { get; set; }

        public InfoAPIDatabaseAttachment()
        {
            items = new List<DatabaseAttachmentTable>();
        }

        /// <summary>
        /// Load tables as database attachments from InfoAPI_TABLE_REFERENCES
        /// </summary>
        /// <param name="pTableReferences"></param>
        public void LoadFromTableReferences(InfoAPITableReferences pTableReferences)
        {
            // References with a count of zero or less are not iterated at all, even if their items
            // list holds entries.
            if (pTableReferences.count > 0)
            {
                foreach (InfoAPITableReference tr in pTableReferences.items)
                {
                    IEnumerable<dynamic> data = tr.GetData();
                    if (data != null)
                    {
                        this.count++;
                        DatabaseAttachmentTable table = new DatabaseAttachmentTable();
                        table.LoadFromTableReference(tr);
                        this.items.Add(table);
                    }
                }
            }
        }
    }
}
