/*
 * Turns a WebException into readable text: the body of the server's error response when one came
 * back, otherwise the exception's own message. A body that is read is also written to the console.
 */
using System;
using System.Net;
using System.IO;

namespace Module_DataManager.HelperCode
{
    public class ErrorHandling
    {
        public static string ErrorDecode(WebException wEx)
        {
            if (wEx.Response == null)
                return wEx.Message;

            string message;
            Stream respStream = wEx.Response.GetResponseStream();

            using (global::System.IO.StreamReader sr = new global::System.IO.StreamReader(respStream))
            {
                message = sr.ReadToEnd();
            }
            Console.WriteLine(message);
            return message;
        }

    }
}
