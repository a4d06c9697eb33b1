using System;
using System.Linq;

namespace InfoAPILib
{
    public class InfoAPITableField
    {
        public string Name;
        public string Type;

        /// <summary>
        /// Creates new table field from string. Field can have type specified in format NAME,TYPE
        /// </summary>
        /// <param name="pField"></param>
        public InfoAPITableField(string pField)
        {
            // Only the first two comma parts are used, so "ID,N,x" gives Name ID and Type N.
            string[] _field = pField.Split(',');
            Name = _field[0];
            if (_field.Length > 1)
            {
                Type = _field[1];
            } else
            {
                Type = "C"; //String by default
            }
        }
    }
}
