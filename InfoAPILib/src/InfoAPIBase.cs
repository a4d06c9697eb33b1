/*
 * Common base for request and response objects: serialization goes through whatever Formatter is
 * assigned, so Formatter must be set before Serialize or Deserialize is called.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace InfoAPILib
{
    [DataContract]
    public class InfoAPIBase
    {
        public IInfoAPIFormatter Formatter;

        internal string __class_name = "";
        [DataMember(EmitDefaultValue = false)]
        public string _class_name
        {
            // With no explicit name stored, the runtime type's name is reported, so each subclass
            // serializes its own class name.
            get { if (String.IsNullOrEmpty(this.__class_name))
                {
                    return this.GetType().Name;
                }
                else
                {
                    return this.__class_name;
                }
            }
            internal set { this.__class_name = value; }
        }


        private string _app_option = null;
        [DataMember(EmitDefaultValue = false)]
        public string app_option
        {
            get { return this._app_option; }
            set
            {
                // Null is rejected, but an empty string is accepted.
                if (value != null)
                {
                    this._app_option = value;
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
        }

        public string Serialize()
        {
            return Serialize(false);
        }
        public string Serialize(Boolean pIndented)
        {
            return this.Formatter.Serialize(this);
        }
        public void Deserialize(string pSerializedInput)
        {
            // Fills this existing instance in place rather than returning a new object.
            this.Formatter.Deserialize(pSerializedInput, this);
        }
    }
}
