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
        public void WriteLine(string s) { session.Log(s); }
        public void WriteLine(string s, params object[] items) { session.Log(s, items); }
        public void Close() { }
    }
}
