/*
 * Stand-in for the HttpServer web-server library (IHttpRequest, IHttpResponse, HttpServer): only the
 * members the Local Com Server calls, doing the work on the framework's HttpListener.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace HttpServer
{
    public interface IHttpRequest
    {
        string Method { get; }
        string UriPath { get; }
        HttpInput QueryString { get; }
        NameValueCollection Headers { get; }
        IPEndPoint RemoteEndPoint { get; }
        Stream Body { get; }
    }

    public interface IHttpResponse
    {
        HttpStatusCode Status { get; set; }
        string ContentType { get; set; }
        Stream Body { get; }
        bool Sent { get; }
        void AddHeader(string name, string value);
        void Send();
    }

    public class HttpInputItem
    {
        public HttpInputItem(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class HttpInput
    {
        private readonly NameValueCollection items;

        public HttpInput(NameValueCollection items)
        {
            this.items = items;
        }

        public HttpInputItem this[string name] => new HttpInputItem(items[name]);
    }

    public class RequestEventArgs : EventArgs
    {
        public RequestEventArgs(IHttpRequest request, IHttpResponse response)
        {
            Request = request;
            Response = response;
        }

        public IHttpRequest Request { get; }
        public IHttpResponse Response { get; }
    }

    /// <summary>Listens on one address and port (a loopback address also as localhost) and raises RequestReceived for each request on a pool thread.</summary>
    public class HttpServer
    {
        private HttpListener listener;

        public event EventHandler<RequestEventArgs> RequestReceived;

        public void Start(IPAddress address, int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://{address}:{port}/");
            if (IPAddress.IsLoopback(address))
            {
                listener.Prefixes.Add($"http://localhost:{port}/");
            }
            listener.Start();
            listener.BeginGetContext(OnContext, listener);
        }

        public void Stop()
        {
            listener?.Close();
        }

        private void OnContext(IAsyncResult result)
        {
            var current = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = current.EndGetContext(result);
            }
            catch (Exception) when (!current.IsListening)
            {
                return;
            }
            current.BeginGetContext(OnContext, current);

            var response = new ListenerResponse(context.Response);
            try
            {
                RequestReceived?.Invoke(this, new RequestEventArgs(new ListenerRequest(context.Request), response));
            }
            finally
            {
                if (!response.Sent)
                {
                    response.Send();
                }
            }
        }

        private class ListenerRequest : IHttpRequest
        {
            private readonly HttpListenerRequest request;

            public ListenerRequest(HttpListenerRequest request)
            {
                this.request = request;
                QueryString = new HttpInput(request.QueryString);
            }

            public string Method => request.HttpMethod;
            public string UriPath => request.Url.AbsolutePath;
            public HttpInput QueryString { get; }
            public NameValueCollection Headers => request.Headers;
            public IPEndPoint RemoteEndPoint => request.RemoteEndPoint;
            public Stream Body => request.InputStream;
        }

        private class ListenerResponse : IHttpResponse
        {
            private readonly HttpListenerResponse response;

            public ListenerResponse(HttpListenerResponse response)
            {
                this.response = response;
                Status = HttpStatusCode.OK;
            }

            public HttpStatusCode Status { get; set; }
            public string ContentType { get; set; }
            public Stream Body { get; } = new MemoryStream();
            public bool Sent { get; private set; }

            public void AddHeader(string name, string value) => response.AddHeader(name, value);

            public void Send()
            {
                Sent = true;
                var body = ((MemoryStream)Body).ToArray();
                response.StatusCode = (int)Status;
                response.ContentType = ContentType;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }
    }
}
