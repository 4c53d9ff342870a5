// Stand-in for the Android platform (Mono.Android bindings): Java.Lang, Java.IO, Java.Util, Java.Nio
// and Android.Runtime, over plain .NET.
using System;
using System.Threading;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject =>
            instance == null ? null : (TResult)(object)instance;
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        /// <summary>
        /// Takes the lock itself, so it never throws; Java's notify throws
        /// IllegalMonitorStateException when the caller does not already hold the object's monitor.
        /// </summary>
        public void Notify() { lock (this) Monitor.Pulse(this); }

        public static implicit operator Object(string value) => value == null ? null : new JavaString(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => value is Integer i ? i.IntValue() : int.Parse(value.ToString());
    }

    internal sealed class JavaString : Object
    {
        readonly string _value;
        public JavaString(string value) { _value = value; }
        public override string ToString() => _value;
    }

    public sealed class Integer : Object
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        public int IntValue() => _value;
        public override string ToString() => _value.ToString();
    }

    public sealed class Long : Object
    {
        public static int Signum(long i) => Math.Sign(i);
    }

    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }
        internal Type Type { get; }
        public static Class FromType(Type type) => new Class(type);
    }

    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception cause) : base(message, cause) { }
        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception cause) : base(message, cause) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, System.Exception cause) : base(message, cause) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    /// <summary>A Java thread over a .NET background thread.</summary>
    public class Thread : Object, IRunnable
    {
        System.Threading.Thread _thread;

        public Thread(string name) { Name = name; }

        public string Name { get; }

        public virtual void Run() { }

        internal bool Started => _thread != null;

        public void Start()
        {
            // A background thread does not keep the process alive, unlike Java's default
            // non-daemon thread; a second Start starts another thread where Java throws
            // IllegalThreadStateException.
            _thread = new System.Threading.Thread(Run) { IsBackground = true, Name = Name };
            _thread.Start();
        }

        public void Join() => _thread?.Join();
    }
}

namespace Java.IO
{
    /// <summary>A path as java.io.File normalises it; the file system is the host's.</summary>
    public class File : Java.Lang.Object
    {
        public static string Separator => "/";

        public File(string path)
        {
            while (path.Contains("//")) path = path.Replace("//", "/");
            Path = path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public string Path { get; }
        /// <summary>
        /// GetFullPath also resolves "." and ".." segments, which Java's getAbsolutePath leaves in
        /// place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        /// <summary>Creates the last segment only, as Java does: false when the parent is missing.</summary>
        public bool Mkdir()
        {
            if (Exists() || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath))) return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        /// <summary>Creates the folder with any missing parents: false when it already exists.</summary>
        public bool Mkdirs()
        {
            if (Exists()) return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly System.IO.FileStream _stream;

        public FileOutputStream(File file)
        {
            try { _stream = new System.IO.FileStream(file.Path, System.IO.FileMode.Create); }
            catch (System.IO.IOException e) { throw new FileNotFoundException(e.Message); }
            catch (UnauthorizedAccessException e) { throw new FileNotFoundException(e.Message); }
        }

        public void Write(byte[] buffer)
        {
            try { _stream.Write(buffer, 0, buffer.Length); }
            catch (System.IO.IOException e) { throw new IOException(e.Message); }
        }

        protected override void Dispose(bool disposing) => _stream.Dispose();
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public interface IComparator : Android.Runtime.IJavaObject
    {
        int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs);
    }
}

namespace Java.Util.Concurrent
{
    public class Semaphore : Java.Lang.Object
    {
        readonly SemaphoreSlim _permits;

        public Semaphore(int permits) { _permits = new SemaphoreSlim(permits); }

        public void Acquire() => _permits.Wait();
        public bool TryAcquire() => _permits.Wait(0);
        /// <summary>
        /// A negative timeout becomes a negative TimeSpan, which SemaphoreSlim rejects, or at -1 ms
        /// waits without end; Java does not wait at all when the timeout is zero or less.
        /// </summary>
        public bool TryAcquire(long timeout, TimeUnit unit) => _permits.Wait(TimeSpan.FromMilliseconds(unit.ToMillis(timeout)));
        public void Release() => _permits.Release();
    }

    public sealed class TimeUnit : Java.Lang.Object
    {
        readonly long _millis;
        TimeUnit(long millis) { _millis = millis; }

        public static TimeUnit Milliseconds { get; } = new TimeUnit(1);

        public long ToMillis(long duration) => duration * _millis;
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        readonly byte[] _bytes;
        int _position;

        ByteBuffer(byte[] bytes) { _bytes = bytes; }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public int Remaining() => _bytes.Length - _position;

        public ByteBuffer Get(byte[] dst)
        {
            // Java throws java.nio.BufferUnderflowException here; this stub throws a plain
            // RuntimeException carrying that name as its message.
            if (dst.Length > Remaining()) throw new Java.Lang.RuntimeException("BufferUnderflowException");
            Array.Copy(_bytes, _position, dst, 0, dst.Length);
            _position += dst.Length;
            return this;
        }
    }
}
