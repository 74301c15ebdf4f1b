// Stand-in for the Java.Lang types of Mono.Android: Object, Thread, Runnable, JavaSystem and the exceptions.
using System;
using System.Runtime.InteropServices;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        object value;
        public static implicit operator Object(int value) => new Object { value = value };
        public static implicit operator Object(long value) => new Object { value = value };
        public static explicit operator long(Object value) => Convert.ToInt64(value.value);
        public T JavaCast<T>() where T : class => this as T;
        public virtual void Dispose() { }
    }

    public partial interface IRunnable
    {
        void Run();
    }

    public partial class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() => action?.Invoke();
    }

    public partial class Thread : Object
    {
        public partial interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread thread, Throwable ex);
        }

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
        /// <summary>
        /// Each call makes a new Thread here; Java gives the same object for the same thread on
        /// every call.
        /// </summary>
        public static Thread CurrentThread() => new Thread();
    }

    public static partial class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        /// <summary>
        /// Only "os.arch" has a value here and any other key gives null; Java also defines standard
        /// keys such as "java.version".
        /// </summary>
        public static string GetProperty(string key) => key == "os.arch" ? (RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "aarch64" : "x86_64") : null;
    }

    public partial class Throwable : System.Exception, IDisposable
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception cause) : base(message, cause) { }
        bool wraps;
        public Throwable Cause => (wraps ? InnerException.InnerException : InnerException) is System.Exception cause ? FromException(cause) : null;
        public string LocalizedMessage => Message;
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.GetType().FullName + ": " + e.Message, e) { wraps = true };
        public void Dispose() { }
    }

    public partial class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public partial class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public partial class NullPointerException : RuntimeException { }

    public partial class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public partial class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public partial class InterruptedException : Exception { }

    public partial class OutOfMemoryError : Throwable
    {
        public OutOfMemoryError() { }
    }
}
