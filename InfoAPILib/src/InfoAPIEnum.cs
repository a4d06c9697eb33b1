/*
 * Reads a typed item from an object array by index: for a two-item array, index 2 returns the
 * default.
 */
using System;
using System.Collections.Generic;

namespace InfoAPILib
{
    public static class InfoAPIEnum
    {
        public static T GetItem<T>(object[] pSource, int pIndex, T pDefaultValue)
        {
            T item;
            // When T is an array type, index and default are ignored, and the whole source is
            // copied into a new array of T's element type.
            if (typeof(T).IsArray)
            {
                Type elementType = typeof(T).GetElementType();
                Array newArray = Array.CreateInstance(elementType, pSource.Length);
                pSource.CopyTo(newArray, 0);
                T dArr = (T)(object)newArray;
                return dArr;
            }
            else
            {
                if (pSource.Length > pIndex)
                {
                    item = (T)pSource[pIndex];
                }
                else
                {
                    item = pDefaultValue;
                }
                return item;
            }
        }
    }
}
