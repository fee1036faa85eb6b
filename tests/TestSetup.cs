using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

// Test classes share one database file, the stand-in ports and timing-sensitive controls: run them one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestSetup
    {
        /// <summary>
        /// A loopback port no one listens on now, for a stand-in a test starts itself.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs act while a timer hands every open modal dialog to answer, as a user would answer it.
        /// </summary>
        public static void Answering(Action<Form> answer, Action act)
        {
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) answer(f); };
                timer.Start();
                act();
            }
        }

        /// <summary>
        /// The first control of type T in root (root included) that match accepts; any one without match.
        /// </summary>
        public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
        {
            return root is T && (match == null || match((T)root)) ? (T)root : root.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);
        }
    }
}
