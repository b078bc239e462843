/*
 * Intercepts every HTTP request sent through this handler, logs it, and adds an access token to
 * its address before passing it on. Logging happens first and uses the address as it arrived, so
 * the tokens inserted below are not part of the logged text.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace CyleRia.Helpers
{
   public class CustomHttpHandler : HttpClientHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            var url = request.RequestUri.ToString();
            // A request marked "&not_log" is logged without its query string, and the marker is
            // stripped from the address before it is sent.
            if (url.Contains("&not_log"))
            {
                request.RequestUri = new Uri(request.RequestUri.AbsoluteUri.Replace("&not_log", string.Empty));
                // Cuts at the last '?'; an address without one is logged whole.
                var endIndex = url.LastIndexOf("?", StringComparison.InvariantCulture);
                if (endIndex > -1)
                {
                    LogHelper.Debug(url.Substring(0, endIndex));
                }
                else
                {
                    LogHelper.Debug(url);
                }
            }
            else
            {
                LogHelper.Debug(url + " content: " + request.Content?.ReadAsStringAsync().Result);
            }
            
            // The literal text access_token_key is a slot filled with the URL-encoded private
            // token; such requests get no public token added.
            if (request.RequestUri.AbsoluteUri.Contains("access_token_key"))
            {
                request.RequestUri =
                    new Uri(request.RequestUri.AbsoluteUri.Replace("access_token_key",
                        HttpUtility.UrlEncode(Settings.PrivateAccessToken)));
                return base.SendAsync(request, cancellationToken);
            }

            // Otherwise the public token is added unless the address already names AccessToken:
            // a/b?id=3 becomes a/b?AccessToken=T&id=3, and a/b becomes a/b?AccessToken=T.
            if (!request.RequestUri.AbsoluteUri.Contains("AccessToken"))
            {
                var index = request.RequestUri.AbsoluteUri.IndexOf('?');
                if (index > -1)
                {
                    request.RequestUri =
                        new Uri(request.RequestUri.AbsoluteUri.Insert(index+1, $"AccessToken={ConstantHelper.PublicAccessToken}&"));
                }
                else
                {
                    request.RequestUri =
                        new Uri(request.RequestUri.AbsoluteUri + $"?AccessToken={ConstantHelper.PublicAccessToken}");    
                }
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
