/*
 * Event-argument type for the point before a call, carrying no values of its own.
 */
using System;

namespace InfoAPILib
{
    public class InfoAPICallBeforeCallEventArgs : EventArgs
    {
    }
}
