/*
 * Checks image file saving and the Twitter sign-in flow against a local fake server. Wait makes a
 * callback-style call blocking: either callback completes a TaskCompletionSource, and reading
 * Result wraps any error in an AggregateException, hence ThrowsAny.
 */
using System.Text.Json;
using WindowsPhoneApp;
using Xunit;

public class Tests
{
    private static T Wait<T>(Action<Action<T>, Action<Exception>> call)
    {
        TaskCompletionSource<T> done = new();
        call(done.SetResult, done.SetException);
        return done.Task.Result;
    }

    [Fact]
    public void SavesLoadsAndDeletesAFile()
    {
        byte[] bytes = { 1, 2, 3 };
        // At position 1 only the bytes 2 and 3 remain to be saved.
        ImageFileHelper.SaveFile("a.jpg", new MemoryStream(bytes) { Position = 1 });
        Assert.Equal(bytes[1..], ImageFileHelper.LoadFile("a.jpg").Bytes);
        ImageFileHelper.DeleteFile("a.jpg");
        Assert.ThrowsAny<Exception>(() => ImageFileHelper.LoadFile("a.jpg"));
    }

    [Fact]
    public void SignsInTweetsAndSignsOutWhenUnauthorized()
    {
        Twitter.ApiUri = new TwitterServer("player").Uri.ToString();
        // Redirects are not followed, so the callback address the server sends back can be read
        // from Location.
        Uri callback = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(Wait<Uri>(Twitter.GetSignInUri)).Result.Headers.Location;
        Assert.True(Twitter.IsCallbackUri(callback));
        Wait<string>((Action<string> ok, Action<Exception> fail) => Twitter.SignIn(callback, ok, fail));
        Assert.Equal("player", Twitter.Context.UserName);
        Func<string> tweet = () => Wait<string>((Action<string> ok, Action<Exception> fail) => Twitter.Tweet("100% & more!  ok", ok, fail));
        Assert.Contains(JsonSerializer.Serialize("100% & more!  ok"), tweet());
        Twitter.Context.AccessToken = "forged";
        // The forged token gets a 401, so Tweet signs out before failing.
        Assert.ThrowsAny<Exception>(tweet);
        Assert.False(Twitter.Context.IsSignedIn);
    }
}
