/*
 * Event data carrying a title and a message string. Both are set once by the constructor through
 * private setters, so they cannot change afterwards.
 */
using System;
using System.Diagnostics;

namespace VHelper
{
    public sealed class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// The first argument becomes the title, the second the message.
        /// </summary>
        public MessageEventArgs(string vTN, string chartingData)
        {
            this.Title(vTN);
            this.Message(chartingData);
        }

        public string Title()
        {
            return this.title;
        }

        private void Title(string value)
        {
            this.title = value;
        }

        public string Message()
        {
            return this.message;
        }

        private void Message(string value)
        {
            this.message = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string title;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string message;
    }
}
