/*
 * Builds params and result objects by naming convention on top of the abstract GetObject. The
 * params name is "InfoAPIParams" plus the option as given, and the result name is "InfoAPIResult"
 * plus the option upper-cased, so option "abc" yields InfoAPIParamsabc and InfoAPIResultABC. A
 * null from GetObject passes through as null, while a found type of the wrong base makes the cast
 * throw.
 */
using System;

namespace InfoAPILib
{
    public abstract class InfoAPIClassFactoryBase : IInfoAPIClassFactory
    {
        public abstract object GetObject(string pClassName);

        public InfoAPIParams GetParamsObject(string pAppOption)
        {
            string _ParamsClassName = "InfoAPIParams" + pAppOption;
            InfoAPIParams _Params = (InfoAPIParams)GetObject(_ParamsClassName);
            return _Params;
        }

        public InfoAPIResult GetResultObject(string pAppOption)
        {
            string _ResultClassName = "InfoAPIResult" + pAppOption.ToUpper();
            InfoAPIResult _Result = (InfoAPIResult)GetObject(_ResultClassName);
            return _Result;
        }
    }
}
