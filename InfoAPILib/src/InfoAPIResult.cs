/*
 * InfoAPIResultUniversal is a result that forwards dynamic method calls to a private ExpandoObject
 * through DelegatingMetaObject. InfoAPIDynamicTable is a list of ExpandoObject rows built from
 * string arrays. SetFields defines names and one-letter type codes, and each AddRow then converts
 * its values by position to those types.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;

namespace InfoAPILib
{
    public class InfoAPIResultUniversal : InfoAPIResult, IDynamicMetaObjectProvider
    {
        private IDynamicMetaObjectProvider component = new ExpandoObject();

        public DynamicMetaObject GetMetaObject(Expression parameter)
        {
            // The name must match the private field, because the delegating object looks it up by
            // reflection.
            return new DelegatingMetaObject(parameter, this, "component");
        }
    }

    class DelegatingMetaObject : DynamicMetaObject
    {
        private readonly DynamicMetaObject innerMetaObject;

        public DelegatingMetaObject(Expression expression, object outerObject, string innerFieldName)
            : base(expression, BindingRestrictions.Empty, outerObject)
        {
            // GetField without FlattenHierarchy finds only non-public fields declared on the
            // runtime type itself, so the field must be declared on that exact class.
            var innerField = outerObject.GetType().GetField(innerFieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            var innerObject = innerField.GetValue(outerObject);
            var innerProvider = innerObject as IDynamicMetaObjectProvider;

            // The inner meta-object is built over an expression that reads the field from the
            // converted outer object, so bindings act on the current inner value.
            innerMetaObject = innerProvider.GetMetaObject(Expression.Field(Expression.Convert(this.Expression, this.LimitType), innerField));
        }

        public override DynamicMetaObject BindInvokeMember(InvokeMemberBinder binder, DynamicMetaObject[] args)
        {
            // The outer object's real members are tried first, and the inner binding is the
            // fallback result; only member invocations are redirected, while other dynamic
            // operations keep the base behaviour.
            return binder.FallbackInvokeMember(this, args, innerMetaObject.BindInvokeMember(binder, args));
        }
    }

    public class InfoAPIDynamicTable : List<dynamic>
    {
        /// <summary>
        /// Stays null until SetFields is called, and adding string rows before that throws.
        /// </summary>
        public InfoAPITableFields fields = null;
        public InfoAPIDynamicTable() : base()
        {

        }
        /// <summary>
        /// Sets fields for dynamic table. Type should be set in formar NAME,TYPE as described in DatabaseAttachmentTable Serialization
        /// </summary>
        /// <param name="pFields">Fields as string array</param>
        public void SetFields(string[] pFields)
        {
            this.fields = new InfoAPITableFields(pFields);
        }

        private void Add(object pRowData)
        {
            base.Add(pRowData);
        }

        /// <summary>
        /// With the fields "Qty,I" and "Name", AddRow(new[] {"3", "A"}) stores Qty as Int64 3 and
        /// Name as "A", since a field without a type is text.
        /// </summary>
        private void Add(string[] pRowData)
        {
            if (this.fields != null)
            {
                dynamic expando = new ExpandoObject();
                IDictionary<string, object> expandoDictionary = expando;
                int i = 0;
                // Values are read by position in the dictionary's enumeration order, so a row
                // shorter than the fields throws when indexed.
                foreach(var field in this.fields)
                {
                    if (pRowData != null)
                    {
                        var convertedValue = ConvertType(field.Value.Type, pRowData[i]);
                        if (field.Value.Type == MapType(convertedValue))
                        {
                            expandoDictionary.Add(field.Key, convertedValue);
                        } else
                        {
                            throw new Exception("Field " + field.Key + " type is " + field.Value.Type + ". " + convertedValue.GetType() + " cannot be assigned.");
                        }
                    } else
                    {
                        expandoDictionary.Add(field.Key, null);
                    }
                    i++;
                }

                // With a dynamic argument the call binds at run time and lands on the private
                // Add(object), which appends the row.
                Add(expando);
            } else
            {
                throw new Exception("You must set fields in InfoAPIDynamicTable before adding rows as string array!");
            }
            
        }


        /// <summary>
        /// Adds new row in InfoAPIDynamicTable. Values must be in the same order as fields.
        /// </summary>
        /// <param name="pRowData"></param>
        public void AddRow(string[] pRowData)
        {
            Add(pRowData);
        }

        /// <summary>
        /// Unlisted runtime types give "U", and pValue must not be null.
        /// </summary>
        public string MapType(object pValue)
        {
            string result = "U";
            Type valueType = pValue.GetType();
            switch (valueType.Name)
            {
                case "String":
                    result = "C"; break;
                case "Boolean":
                    result = "L"; break;
                case "Int32":
                case "UInt32":
                case "Int64":
                case "UInt64":
                case "Int16":
                case "UInt16":
                case "Byte":
                case "SByte":
                    result = "I"; break;
                case "Double":
                case "Decimal":
                case "Single":
                case "Float":
                    result = "N"; break;
                case "DateTime":
                case "Date":
                case "Time":
                    result = "D"; break;
                default:
                    result = "U"; break;
            }
            return result;
        }

        public object ConvertType(string pType, object pValue)
        {
            switch (pType)
            {
                case "C":
                    return Convert.ToString(pValue);
                case "L":
                    return Convert.ToBoolean(pValue);
                case "N":
                    return Convert.ToDouble(pValue);
                case "I":
                    return Convert.ToInt64(pValue);
                case "D":
                    return Convert.ToDateTime(pValue);
                default:
                    throw new Exception("Cannot convert value to field type " + pType + "!");
            }
        }
    }
}
