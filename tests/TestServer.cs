using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ROAHelper;
using ROAHelper.Model;
using ROAHelper.Utils;
using SetUp.IPPAPIs;

/// <summary>One answer of a FixedServer.</summary>
public class Reply
{
    public Reply(string body, int status = 200, string contentType = "application/xml")
    {
        Body = body;
        Status = status;
        ContentType = contentType;
    }

    public string Body, ContentType;
    public int Status;

    /// <summary>The consumer key and secret that InitEndPoint hands out.</summary>
    public static readonly Reply Consumer = new Reply("oauth_consumer_key=k&oauth_consumer_secret=s", 200, "application/x-www-form-urlencoded");
}

/// <summary>A request that a FixedServer received.</summary>
public class Hit
{
    public string Name, Method, Query, Body;
    public NameValueCollection Headers;
}

/// <summary>
/// A tiny local HTTP server for one test: it answers each request from a function of the endpoint
/// name (the path without its leading '/'), records the requests, and points SERVICES_URL at
/// itself until it is disposed.
/// </summary>
public sealed class FixedServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Func<string, Reply> answer;
    private readonly string previousUrl = Environment.GetEnvironmentVariable("SERVICES_URL");
    private readonly List<Hit> hits = new List<Hit>();

    public FixedServer(Func<string, Reply> answer)
    {
        this.answer = answer;
        Url = FreeLocalUrl();
        listener.Prefixes.Add(Url);
        listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("SERVICES_URL", Url);
    }

    /// <summary>Answers InitEndPoint with a consumer key and every other endpoint with body.</summary>
    public FixedServer(string body) : this(name => name == "InitEndPoint" ? Reply.Consumer : new Reply(body))
    {
    }

    public string Url { get; private set; }

    /// <summary>An http://127.0.0.1 address on a port that is free now.</summary>
    public static string FreeLocalUrl()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    public Hit[] Hits
    {
        get { lock (hits) return hits.ToArray(); }
    }

    public int Count(string name)
    {
        return Hits.Count(h => h.Name == name);
    }

    private void Listen()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            var request = context.Request;
            string raw = request.RawUrl;
            var hit = new Hit
            {
                Name = request.Url.AbsolutePath.TrimStart('/'),
                Method = request.HttpMethod,
                Query = raw.Contains("?") ? raw.Substring(raw.IndexOf('?') + 1) : "",
                Headers = new NameValueCollection(request.Headers)
            };
            using (var reader = new StreamReader(request.InputStream))
                hit.Body = reader.ReadToEnd();
            lock (hits)
                hits.Add(hit);
            Reply reply = answer(hit.Name);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply.Body);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SERVICES_URL", previousUrl);
        listener.Close();
    }
}

/// <summary>The sign-in widget stand-in, joined to SetUp the way the program's LoginUIV2.SaveOAuth does.</summary>
public static class Widget
{
    /// <summary>Signs an existing account in through the widget and returns the credentials it handed over.</summary>
    public static OAuthCredentials SignIn(string email)
    {
        OAuthCredentials given = null;
        IUSWPFWidgetAPI.ExecuteIUSWorkflowWindow(new IUSOptions(email), (sender, creds) =>
        {
            given = creds;
            IPPOperationMgr.IPPinstance.SaveOAuth(sender, creds);
            return IUSStatusCode.OPERATION_COMPLETE;
        });
        return given;
    }

    /// <summary>The widget's OAuth 2 bearer token for email, null when not signed in.</summary>
    public static string Bearer(string email)
    {
        var header = IUSHelper.GetOAuth2Header(new IUSOptions(email));
        return header == null ? null : header[HttpRequestHeader.Authorization].Substring("Bearer ".Length);
    }
}
