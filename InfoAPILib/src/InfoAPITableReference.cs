using System.Collections.Generic;
using System.Runtime.Serialization;
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace InfoAPILib
{
    [DataContract]
    public class InfoAPITableReference
    {
        public IEnumerable<dynamic> data;
        Type DataType;

        [DataMember(EmitDefaultValue = false)]
        public string table_name { get; set; }

        public InfoAPITableReference()
        {
            data = null;
            DataType = null;
        }

        public void SetData(IEnumerable<dynamic> pData)
        {
            data = pData;
            DataType = null;
        }

        public void SetData<T>(IEnumerable<dynamic> pData)
        {
            data = pData;
            DataType = typeof(T);
        }

        public IEnumerable<dynamic> GetData()
        {
            return data;
        }

        /// <summary>
        /// Gets type of class list. For example, if List<TestClass> is set in SetData, method will return class TestClass type.
        /// </summary>
        /// <returns></returns>
        public Type GetDataType()
        {
            if (DataType != null)
            {
                return DataType;
            }
            else
            {
                if (data != null)
                {
                    // The element type of the IEnumerable<T> it implements: a list, an array or a
                    // projection such as Select.
                    Type listType = data.GetType();
                    return listType.GetInterface("IEnumerable`1").GetGenericArguments()[0];
                }
                else
                    return null;
            }
        }
    }
}
