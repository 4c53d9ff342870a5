// Stand-in for the Android platform (Mono.Android bindings): Android.OS — loopers and handlers
// (one message queue per looper thread), AsyncTask, Build, Environment, StatFs, battery.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AndroidDevice;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public static class SystemClock
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// Both clocks count from the first use of this class; on Android they count from boot, and
        /// elapsedRealtime keeps counting through deep sleep while uptimeMillis does not.
        /// </summary>
        public static long ElapsedRealtime() => UptimeMillis();
        public static long UptimeMillis() => Clock.ElapsedMilliseconds;
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        internal Handler Target;
        internal Action Callback;
        internal long When;
    }

    /// <summary>A thread's message queue: messages run in time order on the looper's thread.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static Looper _mine;
        readonly List<Message> _queue = new List<Message>();
        bool _quit, _draining, _busy;
        long _lastActivity;

        public static Looper MainLooper => Device.Current?.MainLooper;
        public static Looper MyLooper() => _mine;

        internal bool IsCurrentThread => _mine == this;

        /// <summary>False once the looper is quitting, as Android's sendMessage answers.</summary>
        internal bool Enqueue(Message message)
        {
            lock (_queue)
            {
                if (_quit || _draining) return false;
                var index = _queue.FindIndex(m => m.When > message.When);
                _queue.Insert(index < 0 ? _queue.Count : index, message);
                _lastActivity = SystemClock.UptimeMillis();
                Monitor.PulseAll(_queue);
                return true;
            }
        }

        internal void Remove(Handler target, int what)
        {
            // Only messages without a callback are removed; Android's removeMessages also drops
            // runnables posted to the handler when their what matches, which for posts is 0.
            lock (_queue) _queue.RemoveAll(m => m.Target == target && m.Callback == null && m.What == what);
        }

        /// <summary>Runs the queue on the calling thread until Quit.</summary>
        internal void Loop()
        {
            _mine = this;
            while (true)
            {
                Message message;
                lock (_queue)
                {
                    while (true)
                    {
                        if (_quit || _draining && _queue.Count == 0) return;
                        var now = SystemClock.UptimeMillis();
                        if (_queue.Count > 0 && _queue[0].When <= now) break;
                        Monitor.Wait(_queue, _queue.Count > 0 ? (int)Math.Min(_queue[0].When - now, 1000) : 1000);
                    }
                    message = _queue[0];
                    _queue.RemoveAt(0);
                    _busy = true;
                }
                // An exception from a message is passed to the device and the loop carries on with
                // the next one, where on Android it ends the thread and, by default, the app.
                try { message.Target.DispatchMessage(message); }
                catch (System.Exception e) { Device.Current?.Crash(e); }
                finally
                {
                    lock (_queue) { _busy = false; _lastActivity = SystemClock.UptimeMillis(); }
                }
            }
        }

        /// <summary>Nothing running, nothing due within the quiet time, and nothing posted during it.</summary>
        internal bool IsQuiet(long quietMillis)
        {
            lock (_queue)
            {
                var now = SystemClock.UptimeMillis();
                return _quit || !_busy && now - _lastActivity >= quietMillis && (_queue.Count == 0 || _queue[0].When > now + quietMillis);
            }
        }

        /// <summary>Safely, the messages already due still run before the loop ends.</summary>
        internal void Quit(bool safely = false)
        {
            lock (_queue)
            {
                var now = SystemClock.UptimeMillis();
                _queue.RemoveAll(m => !safely || m.When > now);
                _quit = !safely;
                _draining = true;
                Monitor.PulseAll(_queue);
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Without a looper on the current thread this falls back to the main looper; Android's
        /// no-argument Handler throws a RuntimeException in that case.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        public bool Post(Action action) => PostDelayed(action, 0);
        public bool Post(Java.Lang.IRunnable runnable) => PostDelayed(runnable.Run, 0);

        public bool PostDelayed(Action action, long delayMillis) =>
            Send(new Message { Callback = action }, delayMillis);

        public bool SendEmptyMessageDelayed(int what, long delayMillis) =>
            Send(new Message { What = what }, delayMillis);

        public void RemoveMessages(int what) => Looper.Remove(this, what);

        public virtual void HandleMessage(Message msg) { }

        internal void DispatchMessage(Message message)
        {
            if (message.Callback != null) message.Callback();
            else HandleMessage(message);
        }

        bool Send(Message message, long delayMillis)
        {
            message.Target = this;
            message.When = SystemClock.UptimeMillis() + Math.Max(0, delayMillis);
            return Looper.Enqueue(message);
        }
    }

    public class HandlerThread : Java.Lang.Thread
    {
        readonly ManualResetEventSlim _ready = new ManualResetEventSlim();
        Looper _looper;

        public HandlerThread(string name) : base(name) { }

        /// <summary>Null before Start; otherwise waits until the thread has its looper.</summary>
        public Looper Looper
        {
            get
            {
                if (!Started) return null;
                _ready.Wait();
                return _looper;
            }
        }

        public override void Run()
        {
            _looper = new Looper();
            _ready.Set();
            _looper.Loop();
        }

        public bool QuitSafely()
        {
            Looper?.Quit(true);
            return Started;
        }
    }

    public abstract class AsyncTask : Java.Lang.Object
    {
        public enum Status { Pending, Running, Finished }

        // Tasks run one at a time on a worker thread, as on Android's default serial executor.
        internal static readonly SemaphoreSlim SerialExecutor = new SemaphoreSlim(1);
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : AsyncTask
    {
        volatile Status _status = Status.Pending;
        volatile bool _cancelled;

        public Status GetStatus() => _status;

        /// <summary>
        /// mayInterruptIfRunning is ignored and a repeated cancel still answers true; Android
        /// answers false once the task is already cancelled.
        /// </summary>
        public bool Cancel(bool mayInterruptIfRunning)
        {
            if (_status == Status.Finished) return false;
            _cancelled = true;
            return true;
        }

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            if (_status != Status.Pending)
                throw new Java.Lang.IllegalStateException(_status == Status.Running
                    ? "Cannot execute task: the task is already running."
                    : "Cannot execute task: the task has already been executed (a task can be executed only once)");
            _status = Status.Running;
            var device = Device.Current;
            var main = new Handler(Looper.MainLooper);
            device.TaskStarted();
            System.Threading.Tasks.Task.Run(() =>
            {
                var result = default(TResult);
                SerialExecutor.Wait();
                try { result = RunInBackground(@params); }
                catch (System.Exception e)
                {
                    _status = Status.Finished;
                    device.TaskEnded();
                    device.Crash(e);
                    return;
                }
                finally { SerialExecutor.Release(); }
                main.Post(() =>
                {
                    try
                    {
                        if (_cancelled) OnCancelled();
                        else OnPostExecute(result);
                    }
                    finally
                    {
                        _status = Status.Finished;
                        device.TaskEnded();
                    }
                });
            });
            return this;
        }

        protected abstract TResult RunInBackground(params TParams[] @params);
        protected virtual void OnPostExecute(TResult result) { }
        protected virtual void OnCancelled() { }
        protected virtual void OnProgressUpdate(params TProgress[] values) { }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29
    }

    public sealed class Build : Java.Lang.Object
    {
        public static string Model => Device.Current?.Model;

        public static class VERSION
        {
            /// <summary>
            /// With no current device the version is fixed at 28, API level P.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)(Device.Current?.SdkInt ?? 28);

            /// <summary>0 on every release build of Android.</summary>
            public static int PreviewSdkInt => 0;
        }
    }

    public class Environment : Java.Lang.Object
    {
        public static string DirectoryPictures => "Pictures";
        public static string DirectoryMovies => "Movies";
        public static string MediaMounted => "mounted";
        /// <summary>
        /// Always reports mounted storage.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Current.Root + "/storage/emulated/0");
        public static Java.IO.File DataDirectory => new Java.IO.File("/data");
    }

    public class StatFs : Java.Lang.Object
    {
        readonly string _path;

        public StatFs(string path)
        {
            if (!System.IO.Directory.Exists(path)) throw new ArgumentException("Invalid path: " + path);
            _path = path;
        }

        /// <summary>The device's figure when it was told one, else the host's real free space.</summary>
        public long AvailableBytes =>
            Device.Current.FreeSpaceMb is long mb ? mb * 1024 * 1024 : new System.IO.DriveInfo(_path).AvailableFreeSpace;
    }

    public enum BatteryProperty { Capacity = 4 }

    public class BatteryManager : Java.Lang.Object
    {
        internal BatteryManager() { }

        public bool IsCharging => Device.Current.Charging;

        public int GetIntProperty(int id) => id == (int)BatteryProperty.Capacity ? Device.Current.BatteryLevel : int.MinValue;
    }
}
