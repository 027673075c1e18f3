/*
 * Tests a DesktopConnection that starts an engine process from the DesktopEngine folder beside the
 * app's assembly, sends it commands and hands each state it reports back to the test. A single
 * dispatcher thread, built once in the static constructor, is given to every connection. The
 * callbacks put states into a blocking queue and set an event on exit, and both record whether
 * they ran on some other thread. Next takes states from the queue until one matches, Engine reads
 * the connection's private process by reflection, and Dispose disposes whatever connection the
 * test made.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace SyvaVel.Tests
{
    /// <summary>The bridge to the stand-in engine in DesktopEngine\ beside Dralavex.exe, on a dispatcher of its own.</summary>
    public sealed class DesktopConnectionTests : IDisposable
    {
        /// <summary>
        /// How long Next waits for each further state, and how long the exit test waits for the
        /// exit event after a kill.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        // One dispatcher thread serves every test, as the window's serves the whole program.
        private static readonly Thread thread;
        /// <summary>
        /// Taken from inside the thread itself, because Dispatcher.CurrentDispatcher answers for
        /// the calling thread.
        /// </summary>
        private static readonly Dispatcher dispatcher;
        /// <summary>
        /// Filled by the state callback in arrival order; Next consumes it, so a state that one
        /// call skips is gone for later calls.
        /// </summary>
        private readonly BlockingCollection<DesktopState> states = new BlockingCollection<DesktopState>();
        /// <summary>
        /// Set by the exit callback; the exit test resets it before making a second connection.
        /// </summary>
        private readonly ManualResetEventSlim exited = new ManualResetEventSlim();
        /// <summary>
        /// Sticky: the |= in each callback keeps it true once any callback has run on a thread
        /// other than the dispatcher's.
        /// </summary>
        private bool offDispatcher;
        private DesktopConnection bridge;

        static DesktopConnectionTests()
        {
            Dispatcher made = null;
            using (var ready = new ManualResetEventSlim())
            {
                // The thread publishes its dispatcher before Dispatcher.Run, which blocks for the
                // thread's whole life; waiting on ready guarantees made is set before it is
                // copied. IsBackground keeps the endless loop from holding the test process open.
                thread = new Thread(() => { made = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true };
                thread.Start();
                ready.Wait();
            }
            dispatcher = made;
        }

        public void Dispose()
        {
            if (bridge != null) bridge.Dispose();
        }

        private void Connect()
        {
            // If the constructor throws, as the missing-engine test expects, bridge stays null and
            // Dispose skips it.
            bridge = new DesktopConnection(dispatcher, state =>
            {
                offDispatcher |= Thread.CurrentThread != thread;
                states.Add(state);
            }, () => { offDispatcher |= Thread.CurrentThread != thread; exited.Set(); });
        }

        private DesktopState Next(Func<DesktopState, bool> match)
        {
            DesktopState state;
            // TryTake returns false only when no state arrives within Wait; each non-matching
            // state is dropped and the wait starts over, so the whole call can run past 20
            // seconds.
            while (states.TryTake(out state, Wait))
                if (match(state)) return state;
            throw new TimeoutException("No such state from the engine.");
        }

        private Process Engine()
        {
            // GetField returns null if the private field is renamed, and these tests then fail
            // with a NullReferenceException.
            return (Process)typeof(DesktopConnection).GetField("engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge);
        }

        [Fact]
        public void TheEngineStatesReachTheWindowOnItsDispatcher()
        {
            Connect();
            // The first state carries the event initial, and the next one is read as the plain
            // state.
            Assert.Equal("initial", Next(s => true).@event);
            DesktopState first = Next(s => true);
            Assert.Equal("off", first.mode);
            Assert.True(first.profileReady);
            Assert.False(first.Has("dralavex-base"));
            Assert.Equal(new[] { "base", "new-year" }, first.shelf.Select(s => s.id).ToArray());
            Assert.True(first.shelf.All(s => !s.owned));
            Assert.True(bridge.Ready);
            Assert.False(offDispatcher);
        }

        [Fact]
        public void ACitySearchAnswersTheMatchingCitiesAndAChoiceIsKept()
        {
            Connect();
            bridge.Send(new SearchMessage<string, string>("search", "мур"));
            DesktopState found = Next(s => s.cityQuery == "мур");
            Assert.Equal(new[] { "Мурманск" }, found.cities.Select(c => c.label).ToArray());
            bridge.Send(new CitySelectedMessage<string, int>("city", found.cities[0].id));
            // Skipping states whose city is still Москва waits for the one that reflects the
            // choice.
            Assert.Equal("Мурманск", Next(s => s.cityQuery == "мур" && s.city != "Москва").city);

            bridge.Send(new SearchMessage<string, string>("search", "Лондон"));
            DesktopState none = Next(s => s.cityQuery == "Лондон");
            Assert.Empty(none.cities);
            Assert.Equal("По этому запросу городов не найдено.", none.message);
        }

        [Fact]
        public void TheLicenceStaysInForce()
        {
            Connect();
            bridge.Send(new ActivationCommand<string, string>("activate", "AAAAA-BBBBB-CCCCC"));
            DesktopState refused = Next(s => s.storeStatus != null);
            Assert.Equal("invalid_license", refused.storeStatus);
            Assert.False(refused.Has("dralavex-base"));

            // Commands can also be sent as anonymous objects carrying only a command name.
            bridge.Send(new { command = "startIfLicensed" });
            Assert.Equal("off", Next(s => s.@event == null).mode);
            // Whether or not today's trial was still free, a second start the same day is refused.
            bridge.Send(new { command = "start" });
            bridge.Send(new { command = "stop" });
            bridge.Send(new { command = "start" });
            DesktopState again = Next(s => s.message == "Сегодняшняя проба закончилась. В окне Dralavex можно играть дальше.");
            Assert.Equal("off", again.mode);
            Assert.False(again.available);
        }

        [Fact]
        public void TheEnginesEndIsReportedButNotAfterDispose()
        {
            Connect();
            Next(s => s.@event == null);
            // Killing the process from outside must still reach the exit callback on the
            // dispatcher thread and clear Ready.
            Engine().Kill();
            Assert.True(exited.Wait(Wait));
            Assert.False(bridge.Ready);
            Assert.False(offDispatcher);
            bridge.Dispose();

            // In the second half, Dispose itself ends the process, so GetProcessById throws for
            // its id, and the exit callback stays silent for one second.
            exited.Reset();
            Connect();
            Next(s => s.@event == null);
            int id = Engine().Id;
            bridge.Dispose();
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(id));
            Assert.False(bridge.Ready);
            Assert.False(exited.Wait(TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void AMissingEngineThrowsWin32Exception()
        {
            string app = Path.GetDirectoryName(typeof(DesktopConnection).Assembly.Location);
            string engine = Path.Combine(app, "DesktopEngine"), away = engine + ".away";
            // The folder is renamed back in finally so that the other tests can still start the
            // engine.
            Directory.Move(engine, away);
            try { Assert.Throws<Win32Exception>(() => Connect()); }
            finally { Directory.Move(away, engine); }
        }
    }
}
