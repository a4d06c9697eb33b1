/*
 * Event data describing a failed call: an error state, a message and an arbitrary dynamic payload.
 */
using System;

namespace InfoAPILib
{
    public class InfoAPICallErrorEventArgs : EventArgs
    {
        public string error_state { get; set; }
        public string error_message { get; set; }
        public dynamic error_data { get; set; }
    }
}
