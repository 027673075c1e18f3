using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Threading;

namespace SyvaVel
{
    /// <summary>
    /// Runs the effects engine DesktopEngine\DesktopEngine.exe beside the program and talks to it
    /// over its standard input and output, one UTF-8 JSON object a line. States and the engine's
    /// exit are handed to the window on its dispatcher; nothing is handed on after Dispose.
    /// </summary>
    internal sealed class DesktopConnection : IDisposable
    {
        private readonly Dispatcher dispatcher;
        private readonly Action<DesktopState> receive;
        private readonly Action exited;
        private readonly Process engine;
        private readonly StreamWriter input;
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private volatile bool disposed, ended;

        /// <summary>A missing engine throws the Win32Exception of Process.Start.</summary>
        internal DesktopConnection(Dispatcher dispatcher, Action<DesktopState> receive, Action exited)
        {
            this.dispatcher = dispatcher;
            this.receive = receive;
            this.exited = exited;
            string app = Path.GetDirectoryName(typeof(DesktopConnection).Assembly.Location);
            engine = Process.Start(new ProcessStartInfo(Path.Combine(app, "DesktopEngine", "DesktopEngine.exe"))
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true,
                RedirectStandardOutput = true, StandardOutputEncoding = new UTF8Encoding(false)
            });
            input = new StreamWriter(engine.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true };
            new Thread(Read) { IsBackground = true, Name = "DesktopEngine" }.Start();
        }

        /// <summary>True while the engine runs and the connection is not disposed.</summary>
        internal bool Ready { get { return !disposed && !ended; } }

        internal void Send(object message)
        {
            string line = json.Serialize(message);
            lock (input)
            {
                if (!Ready) return;
                // An engine that ended between the check and the write closes the pipe; its exit
                // is reported by the reader.
                try { input.WriteLine(line); }
                catch (IOException) { }
            }
        }

        private void Read()
        {
            try
            {
                string line;
                while ((line = engine.StandardOutput.ReadLine()) != null)
                {
                    DesktopState state;
                    // A line that is not a state is skipped rather than ending the connection.
                    try { state = json.Deserialize<DesktopState>(line); }
                    catch (ArgumentException) { continue; }
                    catch (InvalidOperationException) { continue; }
                    if (state != null) Post(() => receive(state));
                }
            }
            // Dispose may close the output under a pending read; the connection ends either way.
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            ended = true;
            Post(exited);
        }

        private void Post(Action action)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { if (!disposed) action(); }));
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            // Closing the engine's input asks it to end; one that does not end soon is killed.
            lock (input) { try { input.Dispose(); } catch (IOException) { } }
            try { if (!engine.WaitForExit(3000)) engine.Kill(); }
            catch (InvalidOperationException) { }
            engine.Dispose();
        }
    }

    // Messages to the engine: JavaScriptSerializer writes the read-only properties under their names.
    internal sealed class BridgeCommand<TCommand, TPack>
    {
        public BridgeCommand(TCommand command, TPack pack) { this.command = command; this.pack = pack; }
        public TCommand command { get; private set; }
        public TPack pack { get; private set; }
    }

    internal sealed class ActivationCommand<TCommand, TCode>
    {
        public ActivationCommand(TCommand command, TCode code) { this.command = command; this.code = code; }
        public TCommand command { get; private set; }
        public TCode code { get; private set; }
    }

    internal sealed class SearchMessage<TCommand, TQuery>
    {
        public SearchMessage(TCommand command, TQuery query) { this.command = command; this.query = query; }
        public TCommand command { get; private set; }
        public TQuery query { get; private set; }
    }

    internal sealed class CitySelectedMessage<TCommand, TId>
    {
        public CitySelectedMessage(TCommand command, TId id) { this.command = command; this.id = id; }
        public TCommand command { get; private set; }
        public TId id { get; private set; }
    }

    internal sealed class WelcomeCommand<TCommand, TOp>
    {
        public WelcomeCommand(TCommand command, TOp op) { this.command = command; this.op = op; }
        public TCommand command { get; private set; }
        public TOp op { get; private set; }
    }

    /// <summary>The shape of the catalog positions SendPosition writes, without a place on screen.</summary>
    internal sealed class ShelfCommand<TKind, TAction, TPack, TItem, TPlace>
    {
        public ShelfCommand(TKind kind, TAction action, TPack pack, TItem item, TPlace place)
        {
            this.kind = kind; this.action = action; this.pack = pack; this.item = item; this.place = place;
        }
        public TKind kind { get; private set; }
        public TAction action { get; private set; }
        public TPack pack { get; private set; }
        public TItem item { get; private set; }
        public TPlace place { get; private set; }
    }
}
