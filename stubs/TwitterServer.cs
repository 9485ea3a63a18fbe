// stands in for Twitter's API in the tests
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Web;

public class TwitterServer
{
    public Uri Uri;
    private string userName;
    private Dictionary<string, string> callbacks = new(), verifiers = new(), accessTokens = new();

    public TwitterServer(string userName)
    {
        this.userName = userName;
        TcpListener probe = TcpListener.Create(0);
        probe.Start();
        Uri = new("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
        probe.Stop();
        HttpListener listener = new();
        listener.Prefixes.Add(Uri.ToString());
        listener.Start();
        Task.Run(() => { while (true) Answer(listener.GetContext()); });
    }

    private void Answer(HttpListenerContext context)
    {
        // No OAuth signature, nonce or timestamp is checked here, unlike Twitter, which answers a
        // badly signed request with 401.
        var fields = HttpUtility.ParseQueryString(context.Request.Url.Query + "&" + new StreamReader(context.Request.InputStream).ReadToEnd() + "&" + context.Request.Headers["Authorization"]?[6..].Replace("\"", "").Replace(", ", "&"));
        string path = context.Request.Url.AbsolutePath, token = fields["oauth_token"] ?? "", issued = Guid.NewGuid().ToString();
        string reply = "oauth_token=" + issued + "&oauth_token_secret=" + Guid.NewGuid();
        if (path == "/oauth/request_token")
        {
            callbacks[issued] = fields["oauth_callback"];
        }
        else if (path == "/oauth/authenticate" && callbacks.ContainsKey(token))
        {
            // Redirects at once with a verifier, with no sign-in page, unlike Twitter.
            context.Response.Redirect(callbacks[token] + "?oauth_token=" + token + "&oauth_verifier=" + (verifiers[token] = issued));
        }
        else if (path == "/oauth/access_token" && verifiers.Remove(token, out string verifier) && verifier == fields["oauth_verifier"])
        {
            accessTokens[issued] = userName;
            reply += "&screen_name=" + userName;
        }
        else if (path == "/1/statuses/update.json" && accessTokens.ContainsKey(token))
        {
            reply = JsonSerializer.Serialize(new { text = fields["status"] });
        }
        else
        {
            context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
        }
        context.Response.Close(Encoding.UTF8.GetBytes(reply), false);
    }
}
