/*
 * Test helpers: the service stand-in started once on 127.0.0.1:8797 (the port tests/App.config points
 * every setting at), and a closer for the modal message boxes a test reaches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ServiceStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Service
    {
        static Server server;
        public static readonly Uri Base = new Uri("http://127.0.0.1:8797/");

        public static Server Start()
        {
            lock (Base)
            {
                if (server == null)
                {
                    server = new Server(Base.Port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
                    server.Start();
                }
                return server;
            }
        }
    }

    /// <summary>While in use, answers each message box that opens with the given button and records "title: text".</summary>
    sealed class MessageBoxes : IDisposable
    {
        public readonly List<string> Shown = new List<string>();
        readonly Timer timer = new Timer { Interval = 50 };

        public MessageBoxes(string answer = "OK")
        {
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name != "MessageBoxForm" || !form.Visible) continue;
                    Shown.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form));
                    foreach (Control control in form.Controls)
                        if (control is Button && control.Text.Replace("&", "") == answer) { ((Button)control).PerformClick(); return; }
                    form.Close();
                    return;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
