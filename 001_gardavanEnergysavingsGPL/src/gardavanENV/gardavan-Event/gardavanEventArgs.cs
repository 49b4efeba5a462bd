/*
 * Carries any object as the payload for gardavanEvent handlers; since Message is settable, one
 * handler can change what later handlers see.
 */
using System;

namespace ixreVik
{
    public class gardavanEventArgs : EventArgs
    {
        private object msg;
        public gardavanEventArgs(object messageData)
        {
            msg = messageData;
        }

        public object Message
        {
            get { return msg; }
            set { msg = value; }
        }
    }
}
