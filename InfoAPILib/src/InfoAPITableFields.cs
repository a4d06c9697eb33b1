using System.Collections.Generic;
using System.Linq;

namespace InfoAPILib
{
    public class InfoAPITableFields : Dictionary<string, InfoAPITableField>
    {
        /// <summary>
        /// Creates new table fields from string array. Each string in array can have type specified in format NAME,TYPE
        /// </summary>
        /// <param name="pFields"></param>
        public InfoAPITableFields(string[] pFields)
        {
            foreach (string field in pFields)
            {
                InfoAPITableField _tableField = new InfoAPITableField(field);
                // Add throws on a duplicate name, so "A" and "A,N" together fail.
                Add(_tableField.Name, _tableField);
            }
        }
    }
}
