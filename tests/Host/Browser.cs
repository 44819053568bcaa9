using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace Landetor.Tests.Host
{
    /// <summary>Opens the host's pages as a browser does: GET a page, then POST its own form to its action (hidden fields,
    /// enabled inputs, the clicked button; multipart, with an optional file), following redirects.
    /// Fields and buttons are named by control ID.</summary>
    class Browser
    {
        /// <summary>
        /// One client for every Browser, so cookies and connections are shared among them.
        /// </summary>
        static readonly HttpClient mClient = new HttpClient();

        public string Url, Html;

        public Browser Get(string url)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public Browser Post(string button, params string[] fields)
        {
            return Upload(button, null, null, fields);
        }

        public Browser Upload(string button, string fileInput, string fileContent, params string[] fields)
        {
            var form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
            {
                // Each input must have type and name in double quotes; otherwise the lookups below
                // throw.
                var attributes = Regex.Matches(input.Value, "(\\w+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(a => a.Groups[1].Value, a => WebUtility.HtmlDecode(a.Groups[2].Value));
                // Skips what a browser would not send: disabled inputs, buttons, file inputs and
                // unchecked checkboxes.
                if (attributes.ContainsKey("disabled") || attributes["type"] == "submit" || attributes["type"] == "button" || attributes["type"] == "image" || attributes["type"] == "file" || (attributes["type"] == "checkbox" && !attributes.ContainsKey("checked"))) continue;
                // A checked checkbox without a value sends "on", as browsers do.
                form[attributes["name"]] = attributes.ContainsKey("value") ? attributes["value"] : attributes["type"] == "checkbox" ? "on" : "";
            }
            foreach (var field in fields.Select(f => f.Split(new[] { '=' }, 2)))
            {
                // Fields come as "id=value", split on the first '=' so the value may contain more.
                // The __EVENTTARGET value is a control ID, turned into its form name as postbacks
                // expect.
                form[Name(field[0])] = field[0] == "__EVENTTARGET" ? Name(field[1]) : field[1];
            }
            if (button != null) form[Name(button)] = button;

            var boundary = "----LandetorTests";
            var body = new StringBuilder();
            foreach (var field in form)
            {
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            }
            if (fileInput != null)
            {
                // The file is always sent as licence.lic.
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + Name(fileInput) + "\"; filename=\"licence.lic\"\r\nContent-Type: application/octet-stream\r\n\r\n" + fileContent + "\r\n");
            }
            body.Append("--" + boundary + "--\r\n");
            var content = new StringContent(body.ToString());
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
            var action = Regex.Match(Html, "<form [^>]*action=\"([^\"]*)\"");
            // The action is HTML-decoded (e.g. &amp;) and resolved against the current URL. A form
            // without an action posts back to Url.
            return Send(new HttpRequestMessage(HttpMethod.Post, action.Success ? new Uri(new Uri(Url), WebUtility.HtmlDecode(action.Groups[1].Value)).ToString() : Url) { Content = content });
        }

        /// <summary>The form name of the control with this ID (e.g. ifsInstallLicense$filLicense for filLicense); a name
        /// no input has (an image button's x and y) as it is.</summary>
        string Name(string id)
        {
            var name = Regex.Match(Html, "name=\"([^\"]*\\$)?" + Regex.Escape(id) + "\"");
            // Names starting with "__" are kept as they are. Substring(6) drops the leading name="
            // and TrimEnd the closing quote: name="ifsInstallLicense$filLicense" gives
            // ifsInstallLicense$filLicense.
            return id.StartsWith("__") || !name.Success ? id : name.Value.Substring(6).TrimEnd('"');
        }

        /// <summary>POSTs a JSON body to a service operation; its answer is in Html.</summary>
        public Browser PostJson(string url, string json)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }

        Browser Send(HttpRequestMessage request)
        {
            var response = mClient.SendAsync(request).Result;
            // The response's request URI is the final one after redirects.
            Url = response.RequestMessage.RequestUri.ToString();
            Html = response.Content.ReadAsStringAsync().Result;
            // A failed status fails the test, with the page body as the message.
            Xunit.Assert.True(response.IsSuccessStatusCode, Html);
            return this;
        }
    }
}
