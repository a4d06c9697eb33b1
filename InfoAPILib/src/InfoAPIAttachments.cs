/*
 * A deserializable list of attachments with a count, looked up by exact, case-sensitive file name;
 * Get returns null when items is null or nothing matches.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    [DataContract]
    public class InfoAPIAttachments
    {

        [DataMember(EmitDefaultValue = false)]
        public int count { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string _class_name { get; set; }


        [DataMember(EmitDefaultValue = false)]
        public List<InfoAPIAttachment> items { get; set; }

        public InfoAPIAttachment Get(string pName)
        {
            return items?.Find(a => a.file_name == pName);
        }
    }
}
