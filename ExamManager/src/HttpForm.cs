/*
 * Builds a multipart/form-data body in memory from the text fields and files collected by the
 * chained SetValue and AttachFile calls, then sends it in one POST with HttpWebRequest. Fields go
 * first in the order they were added, then the files; each part opens with a boundary line and the
 * body ends with the boundary followed by two dashes. Submit turns every failure, from reading a
 * file to connecting or an error status, into a null result, so callers only learn whether a
 * response arrived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ExamManager
{
    /// <summary>
    /// A multipart/form-data POST built field by field.
    /// </summary>
    public class HttpForm
    {
        private readonly string url;
        /// <summary>
        /// These are lists of pairs, not dictionaries, so a name added twice is sent as two
        /// separate parts in the order added.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();

        public HttpForm(string url)
        {
            this.url = url;
        }

        public HttpForm AttachFile(string name, string path)
        {
            files.Add(new KeyValuePair<string, string>(name, path));
            return this;
        }

        public HttpForm SetValue(string name, string value)
        {
            values.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        /// <summary>
        /// Posts the form. Returns null when no answer came (no server or an error status).
        /// </summary>
        public HttpWebResponse Submit()
        {
            try
            {
                // A new GUID on each call gives a boundary that is unlikely to occur inside file
                // bytes; format "N" gives 32 hex digits with no dashes.
                string boundary = "----" + Guid.NewGuid().ToString("N");
                MemoryStream body = new MemoryStream();
                foreach (KeyValuePair<string, string> v in values)
                {
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + v.Key + "\"\r\n\r\n" + v.Value + "\r\n");
                }
                foreach (KeyValuePair<string, string> f in files)
                {
                    // A file that is gone is left out; the server then says which one it missed.
                    if (!File.Exists(f.Value))
                        continue;
                    byte[] data = File.ReadAllBytes(f.Value);
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"; filename=\"" + Path.GetFileName(f.Key) +
                        "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    body.Write(data, 0, data.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + boundary + "--\r\n");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.KeepAlive = false;
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // The whole body is buffered first so its exact length can be set before the
                // request stream is opened.
                request.ContentLength = body.Length;
                using (Stream s = request.GetRequestStream())
                {
                    body.WriteTo(s);
                }
                // GetResponse throws a WebException for an error status; the catch below turns
                // that into null.
                return (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Write(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
