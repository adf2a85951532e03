using System;
using System.Net;

namespace Module_DataManager.DownloadCode
{
    /// <summary>
    /// One request for Download.DownloadNow: where to go and with which cookies, and what came back
    /// </summary>
    public class DownloadObject
    {
        //================================================================== 
        public DownloadObject(int depth, Uri uri)
        {
            // IPAddress, Encoding and AllText start empty rather than null, so callers can call
            // Length or StartsWith on AllText without a null check. UserAgent, ReferrerString and
            // the other response fields stay null until something sets them.
            Uri = uri;
            IPAddress = string.Empty;
            Timeout = 10;
            Encoding = string.Empty;
            AllText = string.Empty;
        }

        public Uri Uri { get; set; }
        public string IPAddress { get; set; }
        public string UserAgent { get; set; }
        public string ReferrerString { get; set; }
        /// <summary>
        /// in seconds
        /// </summary>
        public int Timeout { get; set; }
        public CookieContainer AssociatedCookies { get; set; }

        public string ResponseUrl { get; set; }
        public string ResponseUrlHost { get; set; }
        public string StatusCode { get; set; }
        public string ResponseHeaderLocation { get; set; }
        public string ReturnCode { get; set; }
        public string ContentType { get; set; }
        public string Encoding { get; set; }
        public byte[] FullStreamBytes { get; set; }
        public bool Zipped { get; set; }
        public string AllText { get; set; }
        public long Length { get; set; }
        public long LengthReal { get; set; }

        /// <summary>
        /// The media type of ContentType, without its parameters (e.g. "text/plain" of "text/plain; charset=utf-8")
        /// </summary>
        public string MimeType
        {
            // A null ContentType becomes an empty string, and Split on an empty string returns one
            // empty element, so index 0 always exists.
            get { return (ContentType ?? string.Empty).Split(';')[0].Trim(); }
        }
    }
}
