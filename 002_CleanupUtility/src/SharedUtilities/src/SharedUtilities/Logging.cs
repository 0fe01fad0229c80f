/*
 * Defines the logging contract used by the cleaners, with one implementation forwarding to a
 * Windows Installer session log and one writing to any TextWriter. The params overloads take
 * composite format strings such as "Result: {0}".
 */
using System.IO;
using Microsoft.Deployment.WindowsInstaller;

namespace Talvavan.InstallUtilities
{
    public interface ILogger
    {
        void Write(string s);
        void Write(string s, params object[] items);
        void WriteLine(string s);
        void WriteLine(string s, params object[] items);
        void Close();
    }

    public class InstallLogger : ILogger
    {
        private Session session = null;
        public InstallLogger(Session session)
        {
            this.session = session;
        }

        public void Write(string s) { session.Log(s); }
        public void Write(string s, params object[] items) { session.Log(s, items); }
        /// <summary>
        /// Session has no separate line call, so WriteLine maps to the same Log call as Write.
        /// </summary>
        public void WriteLine(string s) { session.Log(s); }
        public void WriteLine(string s, params object[] items) { session.Log(s, items); }
        /// <summary>
        /// Nothing is released, and the session is not closed here.
        /// </summary>
        public void Close() { }
    }

    public class TextLogger : ILogger
    {
        private TextWriter writer = null;
        public TextLogger(TextWriter writer)
        {
            this.writer = writer;
        }

        public void Write(string s) { writer.Write(s); }
        public void Write(string s, params object[] items) { writer.Write(s, items); }
        public void WriteLine(string s) { writer.WriteLine(s); }
        public void WriteLine(string s, params object[] items) { writer.WriteLine(s, items); }
        /// <summary>
        /// This closes the wrapped writer, so the caller must not use it afterwards.
        /// </summary>
        public void Close() { writer.Close(); }
    }
}
