// Stand-in for the company's CRM that EnvironmentVariables.ZohoFunctions talks to. It is a
// loopback HTTP server: POST <prefix>AddLicenseKey (email, key) stores a key against its
// contact's e-mail address, POST <prefix>SetActivationDate (key, start, end) stores an activation
// period against a key it holds (404 for any other key), GET <prefix> lists what it stores. The
// store is a tab-separated file (key, e-mail, start, end), read at start and rewritten on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace RegistrationServer
{
    public static class CrmStandIn
    {
        private const string HEADER = "LicenseKey\tEmail\tActivationStart\tActivationEnd";

        /// <summary>
        /// Starts listening on the prefix (e.g. "http://127.0.0.1:8734/crm/") and returns; the
        /// requests are answered on a background thread.
        /// </summary>
        public static void Start(string prefix, string storeFile)
        {
            Dictionary<string, string[]> store = new Dictionary<string, string[]>();
            if (File.Exists(storeFile))
            {
                foreach (string line in File.ReadAllLines(storeFile).Skip(1))
                    store[line.Split('\t')[0]] = line.Split('\t');
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    lock (store)
                        answer(context, store, storeFile);
                }
            }) { IsBackground = true }.Start();
        }

        private static string decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private static void answer(HttpListenerContext context, Dictionary<string, string[]> store, string storeFile)
        {
            int status = 200;
            string text = "OK";
            string function = context.Request.Url.Segments.Last();
            // The body is a url-encoded form: name=value pairs joined by '&'.
            Dictionary<string, string> form = new StreamReader(context.Request.InputStream).ReadToEnd().Split('&').Where(pair => pair.Contains('='))
                .ToDictionary(pair => decode(pair.Split('=')[0]), pair => decode(pair.Split('=')[1]));
            if (context.Request.HttpMethod == "GET")
            {
                text = HEADER + "\n" + String.Join("", store.Values.Select(row => String.Join("\t", row) + "\n"));
            }
            else if (function == "AddLicenseKey" && form.ContainsKey("key") && form.ContainsKey("email"))
            {
                string[] old;
                store.TryGetValue(form["key"], out old);
                store[form["key"]] = new[] { form["key"], form["email"], old == null ? "" : old[2], old == null ? "" : old[3] };
            }
            else if (function == "SetActivationDate" && form.ContainsKey("start") && form.ContainsKey("end") && form.ContainsKey("key") && store.ContainsKey(form["key"]))
            {
                store[form["key"]][2] = form["start"];
                store[form["key"]][3] = form["end"];
            }
            else
            {
                status = 404;
                text = "No such key or function";
            }
            if (status == 200 && context.Request.HttpMethod == "POST")
                File.WriteAllLines(storeFile, new[] { HEADER }.Concat(store.Values.Select(row => String.Join("\t", row))));
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
