/*
 * Signs a user in to Twitter by OAuth 1.0a and posts status updates. GetSignInUri gets a request
 * token and gives the page to visit, and SignIn trades that token and the callback's verifier for
 * an access token kept in the shared Context. Tweet posts with that Context and clears it on a 401
 * answer. Every request goes through Post, which signs it and hands back the body or error by
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace WindowsPhoneApp
{
    public class TwitterContext
    {
        public string UserName, AccessToken, AccessTokenSecret;

        /// <summary>
        /// Only the user name decides this; the tokens are not checked.
        /// </summary>
        public bool IsSignedIn
        {
            get { return !string.IsNullOrEmpty(UserName); }
        }
    }

    public static class Twitter
    {
        /// <summary>
        /// Paths are appended directly, so ApiUri must end with a slash.
        /// </summary>
        public static string ApiUri = "https://api.twitter.com/", ConsumerKey = "", ConsumerSecret = "";
        public static TwitterContext Context = new TwitterContext();

        // the browser cancels it
        private const string CallbackUri = "http://localhost/twitter";
        /// <summary>
        /// Set by GetSignInUri and read by SignIn, so SignIn must follow a successful GetSignInUri.
        /// </summary>
        private static string requestToken, requestTokenSecret;

        public static void GetSignInUri(Action<Uri> onSuccess, Action<Exception> onError)
        {
            // There is no token secret yet, so the signing key ends in a bare ampersand.
            Post("oauth/request_token", "", "", (string data) =>
            {
                requestToken = Value(data, "oauth_token");
                requestTokenSecret = Value(data, "oauth_token_secret");
                onSuccess(new Uri(ApiUri + "oauth/authenticate?oauth_token=" + requestToken));
            }, onError, "oauth_callback=" + Encode(CallbackUri));
        }

        public static bool IsCallbackUri(Uri uri)
        {
            return uri.AbsoluteUri.StartsWith(CallbackUri);
        }

        public static void SignIn(Uri callbackUri, Action<string> onSuccess, Action<Exception> onError)
        {
            Post("oauth/access_token", requestTokenSecret, "", (string data) =>
            {
                // The whole Context is replaced, so earlier tokens are dropped, and a missing
                // field becomes an empty string.
                Context = new TwitterContext { UserName = Value(data, "screen_name"), AccessToken = Value(data, "oauth_token"), AccessTokenSecret = Value(data, "oauth_token_secret") };
                onSuccess(data);
            }, onError, "oauth_token=" + Encode(requestToken), "oauth_verifier=" + Encode(Value(callbackUri.Query, "oauth_verifier")));
        }

        public static void Tweet(string text, Action<string> onSuccess, Action<Exception> onError)
        {
            Post("1/statuses/update.json", Context.AccessTokenSecret, "status=" + Encode(text), onSuccess, (Exception ex) =>
            {
                HttpWebResponse response = ex is WebException ? ((WebException)ex).Response as HttpWebResponse : null;
                // Only a 401 answer signs the user out; other failures keep the tokens.
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    SignOut();
                }
                onError(ex);
            }, "oauth_token=" + Encode(Context.AccessToken));
        }

        public static void SignOut()
        {
            Context = new TwitterContext();
        }

        public static void ReportException(Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }

        // signs by OAuth 1.0a with HMAC-SHA1
        private static void Post(string path, string tokenSecret, string body, Action<string> onSuccess, Action<Exception> onError, params string[] oauth)
        {
            // The oauth values passed in arrive already encoded; the timestamp is whole seconds,
            // from the tick count minus a fixed offset.
            List<string> pairs = new List<string>(oauth) { "oauth_consumer_key=" + Encode(ConsumerKey), "oauth_nonce=" + Guid.NewGuid(), "oauth_signature_method=HMAC-SHA1", "oauth_timestamp=" + (DateTime.UtcNow.Ticks - 621355968000000000) / TimeSpan.TicksPerSecond };
            // Built before the body is added, so the status is signed but kept out of the header;
            // turning each = into =" quotes the values, so oauth_nonce=x becomes oauth_nonce="x".
            // This works because Encode escapes any = inside a value.
            string header = "OAuth " + string.Join("\", ", pairs.ToArray()).Replace("=", "=\"") + "\", oauth_signature=\"";
            if (body != "")
            {
                pairs.Add(body);
            }
            // no name starts another
            pairs.Sort(string.CompareOrdinal);
            // The key is the encoded consumer secret, an ampersand and the encoded token secret;
            // the joined pairs, already encoded, are encoded again into the base string.
            byte[] signature = new HMACSHA1(Encoding.UTF8.GetBytes(Encode(ConsumerSecret) + "&" + Encode(tokenSecret))).ComputeHash(Encoding.UTF8.GetBytes("POST&" + Encode(ApiUri + path) + "&" + Encode(string.Join("&", pairs.ToArray()))));

            WebClient client = new WebClient();
            // Base64 may contain +, / and =, so the signature is percent-encoded.
            client.Headers["Authorization"] = header + Encode(Convert.ToBase64String(signature)) + "\"";
            client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += (object sender, UploadStringCompletedEventArgs e) =>
            {
                if (e.Error != null)
                {
                    onError(e.Error);
                }
                else
                {
                    onSuccess(e.Result);
                }
            };
            // Returns at once; exactly one of the two callbacks runs when the upload completes.
            client.UploadStringAsync(new Uri(ApiUri + path), "POST", body);
        }

        // RFC 3986: the phone's EscapeDataString keeps !*'()
        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value).Replace("!", "%21").Replace("*", "%2A").Replace("'", "%27").Replace("(", "%28").Replace(")", "%29");
        }

        private static string Value(string data, string name)
        {
            // The \b stops a match inside a longer name, and the trailing = keeps oauth_token from
            // matching oauth_token_secret; an absent name gives an empty string.
            return Uri.UnescapeDataString(Regex.Match(data, "\\b" + name + "=([^&]*)").Groups[1].Value);
        }
    }
}
