using System.ServiceProcess;
using System.Threading;

namespace ElteFen
{
    public class ElteFen : ServiceBase
    {
        // This is the thread your listener runs on
        private static Thread listenerThread;
        // This is your listener!
        private static Listener listener;

        static void Main()
        {
            // The listener uses its default 60 second pause.
            listener = new Listener();
            listenerThread = new Thread(listener.Start);
            // A foreground thread, so the process keeps running after Main returns.
            listenerThread.Start();
        }
    }
}
