// Stand-in for Mono.Android's Java.Lang/Java.Util/Android.Runtime bindings: the Java object base, exceptions and casts the head uses.
using System;
using System.Linq;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Always IntPtr.Zero, and Dispose does nothing, since no Java peer exists here. In
        /// Mono.Android, Handle is the object's JNI reference, which Dispose releases.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        int Length();
    }

    public sealed class Class : Object
    {
        Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class SuppressWarningsAttribute : Attribute
    {
    }
}

namespace Java.Util
{
    /// <summary>The device's locale, read when asked (a phone's language can change): APPTURISMO_LANGUAGE (e.g. "it" or "it_IT") when set, else the machine's culture, else it_IT.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        readonly string tag;

        Locale(string tag)
        {
            this.tag = tag;
        }

        public static Locale Default => new Locale(new[] { Environment.GetEnvironmentVariable("APPTURISMO_LANGUAGE"),
            System.Globalization.CultureInfo.CurrentUICulture.Name, "it_IT" }.First(s => !string.IsNullOrEmpty(s)).Replace('-', '_'));

        public string Language => tag.Split('_')[0].ToLowerInvariant();

        public override string ToString() => tag;
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return instance == null ? null : (TResult)instance;
        }
    }
}
