/*
 * A WebClient that reads and writes strings as UTF-8 and can set a content-type header at
 * construction. It attaches one static CookieContainer to every HTTP request, so cookies from any
 * instance's responses are sent by later requests from all instances.
 */
using System;
using System.Text;
using System.Net;

namespace Lanravel.CloudUploadLibrary.Utility
{
    public class WebClientEx : WebClient
    {
        private const string CONTENT_TYPE = "content-type";
        public const string CONTENT_TYPE_JSON = @"application/json";

        public WebClientEx(string content_type = "")
            : base()
        {
            Encoding = System.Text.Encoding.UTF8;

            // The default empty argument leaves the header unset.
            if( content_type != "" )
            {
                Headers[CONTENT_TYPE] = content_type;
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest req = base.GetWebRequest(address);

            // Other request kinds, such as file URIs, get no cookies.
            if (req is HttpWebRequest)
            {
                (req as HttpWebRequest).CookieContainer = Cookie;
            }

            return req;
        }

        private static CookieContainer Cookie = new CookieContainer();

    }
}
