/*
 * Performs one web request described by a DownloadObject and writes every result back into that
 * object: resolved IP addresses, final URL, status text, cookies, content type, raw body bytes
 * and, for text responses, the decoded string. DownloadNow first resolves the host, then builds
 * and sends the request, and maps the response or the failure to a status string. Only when a
 * response object was obtained does it read the body through GetByteStream. Failures in the
 * request and read steps are reported through StatusCode and console output rather than
 * exceptions, and the bool result is true only when a body was read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace Module_DataManager.DownloadCode
{
    /// <summary>
    /// Holds no per-request state; each call works on the DownloadObject passed in.
    /// </summary>
    public class Download
    {
        protected int prefRequestTimeout = 10;

        //================================================================== 
        public Download()
        {

        }

        /// <summary>
        /// Results go into downloadObject's properties. Returns true only after the body bytes, and
        /// for text bodies the decoded text, were read without error.
        /// </summary>
        public bool DownloadNow(ref DownloadObject downloadObject)
        {
            var _startDate = DateTime.Now.Ticks;
            bool _returnCode;
            //Here we will resolve the IP Address, if possible.
            try
            {
                // Each resolved address is appended after a space to the existing IPAddress value.
                // If the lookup fails, IPAddress holds the exception message instead, and the
                // download still goes ahead.
                var _ipHostList = Dns.GetHostAddresses(downloadObject.Uri.Host);
                foreach (var hostAddress in _ipHostList)
                {
                    downloadObject.IPAddress = downloadObject.IPAddress + " " + hostAddress.ToString();
                }
            }
            catch (Exception e)
            {
                downloadObject.IPAddress = e.Message;
            }

            var _httpRequest = (HttpWebRequest)WebRequest.Create(downloadObject.Uri.AbsoluteUri);
            _httpRequest.AllowAutoRedirect = true;
            _httpRequest.MaximumAutomaticRedirections = 3;
            _httpRequest.UserAgent = downloadObject.UserAgent;
            _httpRequest.Referer = downloadObject.ReferrerString;
            // Timeout is held in seconds while the request expects milliseconds, e.g. 10 becomes
            // 10000.
            _httpRequest.Timeout = downloadObject.Timeout * 1000;
            _httpRequest.CookieContainer = downloadObject.AssociatedCookies;
            _httpRequest.KeepAlive = true;

            // Advertises gzip and deflate. Automatic decompression is not enabled here, so the
            // body is decompressed by hand later according to the response's Content-Encoding.
            _httpRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
            // Uses the system proxy settings and authenticates with the current user's default
            // credentials.
            var _proxy = WebRequest.GetSystemWebProxy();
            _proxy.Credentials = CredentialCache.DefaultCredentials;
            if (_proxy != null)
            {
                _httpRequest.Proxy = _proxy;
            }

            
            //Here we will perform the actual HTTP/HTTPS request and capture ay WebExceptions along the way
            //for more information about what we know about web exceptions and their types[codes] visit the following url.
            //http://msdn.microsoft.com/en-us/library/system.net.webexceptionstatus.aspx

            HttpWebResponse _httpResponse = null;
            try
            {
                // Only a response that returns normally is assigned here; on every catch path
                // _httpResponse stays null, so the later block reports failure.
                _httpResponse = (HttpWebResponse)_httpRequest.GetResponse();

                
                downloadObject.ResponseUrl = _httpResponse.ResponseUri.ToString();
                downloadObject.ResponseUrlHost = _httpResponse.ResponseUri.Host;

                // Convert.ToString on the HttpStatusCode enum gives its member name, e.g. 200
                // becomes "OK" and 302 becomes "Found".
                downloadObject.StatusCode = Convert.ToString(_httpResponse.StatusCode);
                if (downloadObject.StatusCode != "OK")
                {
                    if (downloadObject.StatusCode == "Found")
                    {
                        // 302 responses are relabelled "Redirect" and keep their Location target
                        // for the caller.
                        downloadObject.StatusCode = "Redirect";

                        if (_httpResponse.Headers["Location"].ToString().Length > 0)
                        {
                            downloadObject.ResponseHeaderLocation = _httpResponse.Headers["Location"].ToString();
                        }
                        else
                        {
                            Console.WriteLine("How is this redirecting?");
                        }

                    }
                    else if (downloadObject.StatusCode == "MovedPermanently")
                    {
                        downloadObject.StatusCode = "MovedPermanently";

                        if (_httpResponse.Headers["Location"].ToString().Length > 0)
                        {
                            downloadObject.ResponseHeaderLocation = _httpResponse.Headers["Location"].ToString();
                        }
                        else
                        {
                            Console.WriteLine("How is this Moving Permanently?");
                        }

                    }
                    else
                    {
                        Console.WriteLine("unknown status code? - " + downloadObject.StatusCode);
                    }

                }

                // Set for any response that did not throw, whatever its status code.
                downloadObject.ReturnCode = "200";
            }
             
            #region exceptions
            catch (WebException _webException)
            {

            // Transport failures become status strings with a "we_" prefix, e.g. a timeout gives
            // "we_TimeOut".
            switch (_webException.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                        downloadObject.StatusCode = "we_ConnectFailure";
                    break;
                case WebExceptionStatus.ConnectionClosed:
                        downloadObject.StatusCode = "we_ConnectionClosed";
                        break;
                case WebExceptionStatus.KeepAliveFailure:
                        downloadObject.StatusCode = "we_KeepAliveFailure";
                        break;
                case WebExceptionStatus.MessageLengthLimitExceeded:
                        downloadObject.StatusCode = "we_MessageLengthLimitExceeded";
                        break;
                case WebExceptionStatus.NameResolutionFailure:
                        downloadObject.StatusCode = "we_NameResolutionFailure";
                        break;
                case WebExceptionStatus.Pending:
                        downloadObject.StatusCode = "we_Pending";
                        break;
                case WebExceptionStatus.PipelineFailure:
                        downloadObject.StatusCode = "we_PipelineFailure";
                        break;
                case WebExceptionStatus.ProtocolError:
                        // For an HTTP error status the status name is stored without a prefix,
                        // e.g. 404 gives "NotFound", which is the one status not logged. The error
                        // response is closed because its body is not read.
                        var _httpResponse1 = _webException.Response as HttpWebResponse;
                        downloadObject.StatusCode = Convert.ToString(_httpResponse1.StatusCode);
                        if (_httpResponse1.StatusCode != HttpStatusCode.NotFound)
                        {
                            Console.WriteLine("ProtocolError:," + (int)_httpResponse1.StatusCode + ": " + _httpResponse1.StatusCode + ", " + downloadObject.Uri.Host);
                        }
                        _httpResponse1.Close();

                    break;
                case WebExceptionStatus.ProxyNameResolutionFailure:
                        downloadObject.StatusCode = "we_ProxyNameResolutionFailure";
                    break;
                case WebExceptionStatus.ReceiveFailure:
                        downloadObject.StatusCode = "we_ReceiveFailure";
                    break;
                case WebExceptionStatus.RequestCanceled:
                        downloadObject.StatusCode = "we_RequestCanceled";
                    break;
                case WebExceptionStatus.SecureChannelFailure:
                        downloadObject.StatusCode = "we_SecureChannelFailure";
                    break;
                case WebExceptionStatus.SendFailure:
                        downloadObject.StatusCode = "we_SendFailure";
                    break;
                case WebExceptionStatus.ServerProtocolViolation:
                        downloadObject.StatusCode = "we_ServerProtocolViolation";
                    break;
                case WebExceptionStatus.Success:
                        downloadObject.StatusCode = "we_Success";
                    break;
                case WebExceptionStatus.Timeout:
                        downloadObject.StatusCode = "we_TimeOut";
                    break;
                case WebExceptionStatus.TrustFailure:
                        downloadObject.StatusCode = "we_TrustFailure";
                    break;
                case WebExceptionStatus.UnknownError:
                        downloadObject.StatusCode = "we_UnknownError";
                    break;
                default:
                        downloadObject.StatusCode = "we_UntrappedError";
                    break;
            }

            }
            catch (ProtocolViolationException _pe)
            {
                // The remaining catches only log; StatusCode keeps whatever value it had before.
                Console.WriteLine("Protocol Error:," + _pe.Message + "," + downloadObject.Uri.AbsoluteUri);

            }
            catch (UriFormatException _ufe)
            {
                Console.WriteLine("URI Format Error Error:," + _ufe.Message + "," + downloadObject.Uri.AbsoluteUri);

            }
            catch (NotSupportedException _nse)
            {
                Console.WriteLine("Unkown Protocol:," + _nse.Message + "," + downloadObject.Uri.AbsoluteUri);

            }
            catch (IOException _ioe)
            {
                Console.WriteLine("I/O Error:," + _ioe.Message + "," + downloadObject.Uri.AbsoluteUri);

            }
            catch (Exception _e)
            {
                Console.WriteLine("Unknown download error:," + _e.Message + "," + downloadObject.Uri.AbsoluteUri);

            }
            #endregion
            // Body handling runs only when a response was obtained.
            if (_httpResponse != null)
            {
                //merge returned cookies into the persistent cookies
                downloadObject.AssociatedCookies.Add(_httpResponse.Cookies);
                downloadObject.ContentType = _httpResponse.ContentType;


                // Bodies whose MimeType contains "text", in any letter case, are decoded to a
                // string; all others are kept as bytes only.
                if (downloadObject.MimeType.ToLowerInvariant().IndexOf("text") >= 0)
                {
                    //let's check the enocding.
                    //We need to catch charset=unicode;
                    //via http://www.faqs.org/rfcs/rfc3778.html - "adjacently labeled "UCS-2", which is described
                    //      as the obsolete 16-bit Universal Character Set [UCS] form"
                    //we'll replace UCS-2 with utf-16 [which is apparently UCS-2 or UTF-16]
                    var _encodingTemp = "utf-8";
                    // Charset priority is the response's charset, then any encoding already set on
                    // the object, then UTF-8 when that is empty.
                    if (!string.IsNullOrEmpty(_httpResponse.CharacterSet))
                    {
                        downloadObject.Encoding = _httpResponse.CharacterSet;
                    }
                    else
                    {
                        //stay with current encoding.
                        if (downloadObject.Encoding == string.Empty)
                        {
                            //default to UTF8.
                            downloadObject.Encoding = _encodingTemp;
                        }

                    }
                    try
                    {
                        
                        // The raw body is read in full first, so FullStreamBytes holds the bytes
                        // as sent, still compressed when Content-Encoding is gzip or deflate.
                        var _fullStreamBuffer = GetByteStream(_httpResponse.GetResponseStream());

                        downloadObject.FullStreamBytes = _fullStreamBuffer;
                        
                        
                        Stream _remoteStream = new MemoryStream(_fullStreamBuffer);
                        // The in-memory copy is wrapped in a decompressing stream chosen from
                        // Content-Encoding. Gzip is checked first, so a header naming both is
                        // treated as gzip.
                        if (_httpResponse.ContentEncoding.ToLowerInvariant().Contains("gzip"))
                        {
                            _remoteStream = new GZipStream(new MemoryStream(_fullStreamBuffer), CompressionMode.Decompress);

                        }
                        else if (_httpResponse.ContentEncoding.ToLowerInvariant().Contains("deflate"))
                        {
                            _remoteStream = new DeflateStream(new MemoryStream(_fullStreamBuffer), CompressionMode.Decompress);
                        }

                        StreamReader _streamReader;


                        // Zipped records that decompression was applied; both branches decode with
                        // the same encoding.
                        if (_httpResponse.ContentEncoding.ToLowerInvariant().Contains("gzip") ||
                            _httpResponse.ContentEncoding.ToLowerInvariant().Contains("deflate"))
                        {
                            downloadObject.Zipped = true;
                            //use the stated encoding.
                            _streamReader = new StreamReader(_remoteStream, Encoding.GetEncoding(downloadObject.Encoding));
                        }
                        else
                        {

                            //use the stated encoding.
                            _streamReader = new StreamReader(_remoteStream, Encoding.GetEncoding(downloadObject.Encoding));
                        }
                        // Decoded text is built up 256 characters at a time by string
                        // concatenation.
                        var _buffer = new char[256];
                        var _content = string.Empty;
                        var _count = _streamReader.Read(_buffer, 0, 256);
                        while (_count > 0)
                        {
                            _content += new string(_buffer, 0, _count);
                            _count = _streamReader.Read(_buffer, 0, 256);
                        }
                        downloadObject.AllText = _content;
                        _returnCode = true;
                        _streamReader.Close();

                    }
                    catch (Exception e)
                    {

                        Console.WriteLine("StreamReader error: - " + downloadObject.Uri +
                                          " (enc= " + downloadObject.Encoding + ",) - ErrorMsg = ," + e.Message);
                        Console.WriteLine(e.Message); Console.WriteLine(e.ToString());
                        // Any failure while reading or decoding is reported as "EncodingError",
                        // including an encoding name that Encoding.GetEncoding does not recognise.
                        downloadObject.StatusCode = "EncodingError";
                        _returnCode = false;

                    }
                    // The object's Uri is replaced by the final response URI, which reflects any
                    // redirects followed.
                    downloadObject.Uri = _httpResponse.ResponseUri;
                    // ContentLength is the header value (-1 when the server sent none), while
                    // LengthReal counts decoded characters, so the two differ for compressed or
                    // multi-byte bodies.
                    downloadObject.Length = _httpResponse.ContentLength;
                    downloadObject.LengthReal = downloadObject.AllText.Length;
                }
                else //NOT HTML or Text
                {
                    try
                    {
                        byte[] _buffer;

                        // Non-text bodies are stored raw, without decompression, even when the
                        // response was compressed.
                        _buffer = GetByteStream(_httpResponse.GetResponseStream()); 
                        downloadObject.FullStreamBytes = _buffer;
                        _returnCode = true;

                    }
                    catch (Exception _e)
                    {

                        Console.WriteLine("StreamReader error: - " + downloadObject.Uri +
                                          " (enc= " + downloadObject.Encoding + ") - ErrorMsg = " + _e.Message);
                        _returnCode = false;

                    }



                }
                // The response is closed on both the text and non-text paths once the body has
                // been handled.
                _httpResponse.Close();
            }
            else
            {
                // Reached after any exception above, with the result false.
                Console.WriteLine(downloadObject.Uri.Host + " returned null===================");
                _returnCode = false;
            }
            return _returnCode;

        }

        /// <summary>
        /// Reads the stream to its end and returns every byte in one array. Each pass reads up to
        /// 1024 bytes, allocates a new array of the running total, and copies the old bytes
        /// followed by the new chunk. For a 1500-byte body read as 1024 and then 476 bytes, the
        /// arrays are 1024 and then 1500 long, and the final read of 0 ends the loop after one more
        /// copy of the same 1500 bytes.
        /// </summary>
        private byte[] GetByteStream(Stream remoteStream)
        {
            var _fullBufferByte = new byte[1024];
            var _bufferByte = new byte[0];
            try
            {
                int _byteCount;
                var i = 0;

                do
                {
                    // A read that returns 0 marks the end of the stream and ends the loop; that
                    // last pass copies into an array of unchanged size.
                    _byteCount = remoteStream.Read(_fullBufferByte, 0, _fullBufferByte.Length);
                    i += _byteCount;
                    var _c = new byte[i];


                    Buffer.BlockCopy(_bufferByte, 0, _c, 0, _bufferByte.Length);
                    Buffer.BlockCopy(_fullBufferByte, 0, _c, _bufferByte.Length, _byteCount);

                    _bufferByte = _c;

                } while (_byteCount > 0);
            }
            catch (Exception _E)
            {
                // Any read error is rethrown as a plain Exception that carries only the original
                // message. DownloadNow catches it and returns false.
                throw new Exception("Custom Error in GetByteStream - " + _E.Message);
            }
            return _bufferByte;
        }

    }
}
