// Stand-in for IIS's side of an ASP.NET request: carries one HttpListener request (method, url, headers, body)
// into HttpRuntime and its response (status, headers, body) back out.
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace SharePointHost
{
    class ListenerWorkerRequest : SimpleWorkerRequest
    {
        readonly HttpListenerContext mContext;
        readonly byte[] mBody;
        readonly MemoryStream mOutput = new MemoryStream();
        readonly string mFilePath;

        /// <summary>The file part of a path, up to the page or service (e.g. /_vti_bin/X/Service.svc); the rest is its path info.</summary>
        static readonly Regex mFilePattern = new Regex(@"^.*?\.(aspx|asmx|ashx|svc)(?=/|$)", RegexOptions.IgnoreCase);

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), null)
        {
            mContext = context;
            var match = mFilePattern.Match(context.Request.Url.AbsolutePath);
            mFilePath = match.Success ? match.Value : context.Request.Url.AbsolutePath;
            using (var body = new MemoryStream())
            {
                // The whole request body is read before the request starts, so ASP.NET always sees
                // it as preloaded, whereas IIS may hand over only part of it and let the rest be
                // read on demand.
                context.Request.InputStream.CopyTo(body);
                mBody = body.ToArray();
            }
        }

        public override string GetHttpVerbName() { return mContext.Request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + mContext.Request.ProtocolVersion; }
        public override string GetRawUrl() { return mContext.Request.RawUrl; }
        public override string GetUriPath() { return mContext.Request.Url.AbsolutePath; }
        public override string GetFilePath() { return mFilePath; }
        public override string GetFilePathTranslated() { return MapPath(mFilePath); }
        public override string GetPathInfo() { return GetUriPath().Substring(mFilePath.Length); }
        public override string GetServerName() { return mContext.Request.Url.Host; }
        public override int GetLocalPort() { return mContext.Request.LocalEndPoint.Port; }
        public override string GetRemoteAddress() { return mContext.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return mContext.Request.RemoteEndPoint.Port; }

        public override string GetKnownRequestHeader(int index)
        {
            return mContext.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return mContext.Request.Headers.AllKeys.Where(h => GetKnownRequestHeaderIndex(h) < 0)
                .Select(h => new[] { h, mContext.Request.Headers[h] }).ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return mBody; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            mContext.Response.StatusCode = statusCode;
            mContext.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentType) mContext.Response.ContentType = value;
            else if (index == HeaderLocation) mContext.Response.RedirectLocation = value;
            else if (index != HeaderContentLength && index != HeaderTransferEncoding && index != HeaderConnection) mContext.Response.AddHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value) { mContext.Response.AddHeader(name, value); }

        /// <summary>
        /// Nothing reaches the client until EndOfRequest, which sends the whole buffered body with
        /// its length, whereas IIS sends flushed output while the request is still running.
        /// </summary>
        public override void SendResponseFromMemory(byte[] data, int length) { mOutput.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Position = offset;
                var data = new byte[length < 0 ? file.Length - offset : length];
                file.Read(data, 0, data.Length);
                mOutput.Write(data, 0, data.Length);
            }
        }

        public override void EndOfRequest()
        {
            mContext.Response.ContentLength64 = mOutput.Length;
            mOutput.WriteTo(mContext.Response.OutputStream);
            mContext.Response.Close();
        }
    }
}
