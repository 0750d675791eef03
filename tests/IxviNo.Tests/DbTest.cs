using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace IxviNo.Tests
{
    /// <summary>
    /// Each test gets a new SQLite file made from the shipped schema through DBService.Init, as
    /// the program does at start. Tests that press a window's buttons answer the message boxes
    /// those buttons open and read their texts.
    /// </summary>
    [Collection("database")]
    public abstract class DbTest : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "ixvino-test-" + Guid.NewGuid().ToString("N") + ".db");

        protected DbTest()
        {
            // The program reads BaseDirectory + "config/…"; the test runner's BaseDirectory has no
            // trailing separator, so the shipped files are also put where that path points.
            string config = AppDomain.CurrentDomain.BaseDirectory + "config";
            if (!Directory.Exists(config))
            {
                Directory.CreateDirectory(config);
                foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config")))
                    File.Copy(file, Path.Combine(config, Path.GetFileName(file)));
            }
            AppOptions.ConnStr = "Data Source=" + path;
            DBService.Init();
        }

        public virtual void Dispose()
        {
            DBService.DBSessionFactory.Dispose();
            File.Delete(path);
        }

        /// <summary>
        /// Calls a window's private handler; every message box it opens is closed with answer and
        /// its text returned.
        /// </summary>
        protected static List<string> Click(object form, string handler, DialogResult answer = DialogResult.OK)
        {
            var shown = new List<string>();
            EventHandler idle = (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    var text = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text == null) continue;
                    shown.Add((string)text.GetValue(open));
                    open.DialogResult = answer;
                }
            };
            Application.Idle += idle;
            try
            {
                form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            finally
            {
                Application.Idle -= idle;
            }
            return shown;
        }

        /// <summary>Points the PDA service, which the main window starts, at a free loopback port.</summary>
        protected static void UseFreeApiPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            AppOptions.ApiPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        protected static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }
    }
}
