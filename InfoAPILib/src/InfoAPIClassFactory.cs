/*
 * Creates an instance by class name within this factory's own namespace and returns null when no
 * such type exists; the type needs a public parameterless constructor.
 */
using System;

namespace InfoAPILib
{
    public class InfoAPIClassFactory : InfoAPIClassFactoryBase
    {
        public override object GetObject(string pClassName)
        {
            string _namespace = GetType().Namespace;
            string _classFullName = _namespace + "." + pClassName;
            object _classObject = null;
            // Without an assembly name, only the calling assembly and the core library are
            // searched.
            Type _classType = Type.GetType(_classFullName);
            if (_classType != null)
            {
                _classObject = Activator.CreateInstance(_classType);
            }
            return _classObject;
        }
    }
}
