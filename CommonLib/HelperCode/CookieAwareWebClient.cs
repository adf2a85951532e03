using System;
using System.Net;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// A WebClient that sends the cookies in CookiesRequest and keeps the cookies each response sets in CookiesResponse.
    /// </summary>
#pragma warning disable SYSLIB0014 // WebClient is what the licence manager uses
    public class CookieAwareWebClient : WebClient
    {
        private readonly CookieCollection _cookiesRequest = new CookieCollection();
        private CookieCollection _cookiesResponse = new CookieCollection();

        public CookieCollection CookiesRequest
        {
            get { return _cookiesRequest; }
        }

        public CookieCollection CookiesResponse
        {
            get { return _cookiesResponse; }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.CookieContainer = new CookieContainer();
                foreach (Cookie cookie in _cookiesRequest)
                {
                    httpRequest.CookieContainer.Add(address, new Cookie(cookie.Name, cookie.Value));
                }
            }
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            KeepCookies(response);
            return response;
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            WebResponse response = base.GetWebResponse(request, result);
            KeepCookies(response);
            return response;
        }

        private void KeepCookies(WebResponse response)
        {
            HttpWebResponse httpResponse = response as HttpWebResponse;
            if (httpResponse != null)
            {
                _cookiesResponse = httpResponse.Cookies;
            }
        }
    }
#pragma warning restore SYSLIB0014
}
