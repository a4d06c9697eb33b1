/*
 * Event-argument type for the point after a call, carrying no values of its own.
 */
using System;

namespace InfoAPILib
{
    public class InfoAPICallAfterCallEventArgs : EventArgs
    {
    }
}
