/*
 * Carries the payload for the plugin window's events as a message string, a data string and an
 * arbitrary tag object. Message and Data start as empty strings and Tag starts null; the
 * constructors fill any combination of them directly, and each event decides which slot means
 * what.
 */
namespace Module_GoogleViewer.Controls
{
    using System;

    public class GEEventArgs : EventArgs
    {
        string message = string.Empty;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        string data = string.Empty;

        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        object tag;

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public GEEventArgs()
        {
        }

        public GEEventArgs(object tag)
        {
            this.Tag = tag;
        }

        public GEEventArgs(string message)
        {
            this.message = message;
        }

        public GEEventArgs(string message, string data)
        {
            this.message = message;
            this.data = data;
        }

        public GEEventArgs(string message, string data, object tag)
        {
            this.message = message;
            this.data = data;
            this.tag = tag;
        }
    }
}
