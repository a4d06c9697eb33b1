/*
 * Event data for a completed call, carrying the response given to the constructor; both properties
 * can only be set inside the class.
 */
using System;

namespace InfoAPILib
{
    public class InfoAPICallCompletedEventArgs : EventArgs
    {
        public InfoAPIResponse InfoAPIResponse { get; private set; }
        public InfoAPIParams InfoAPIParams { get; private set; }

        public InfoAPICallCompletedEventArgs(InfoAPIResponse pInfoAPIResponse)
        {
            this.InfoAPIResponse = pInfoAPIResponse;
        }
    }
}
