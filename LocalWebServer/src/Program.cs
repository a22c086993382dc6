/*
 * Starts a WebServer, waits until a line arrives on standard input or SIGINT or SIGTERM is
 * received, then stops the server.
 */
using System;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace LocalWebServer
{
    class Program
    {
        static void Main(string[] args)
        {
            WebServer webServer = new WebServer();
            webServer.Start();
            Console.WriteLine("LocalWebServer started; press Enter or send SIGINT/SIGTERM to stop.");

            // A line on standard input stops the server; a closed input leaves it to the signals.
            ManualResetEvent stop = new ManualResetEvent(false);
            new Thread(() => { if (Console.In.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            new Thread(() => { UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) }); stop.Set(); }) { IsBackground = true }.Start();
            // Whichever watcher sets the event first ends the wait; both are background threads,
            // so the one still blocked cannot keep the process alive.
            stop.WaitOne();

            webServer.Stop();
        }
    }
}
