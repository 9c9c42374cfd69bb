// Stand-in for the Java types of Mono.Android (Java.Lang, Java.IO, Java.Util) that the Android head
// calls: the object base, the exceptions it catches or Android throws, UUID and Arrays.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases nothing, unlike Mono.Android, where disposing frees the handle of the Java
        /// peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class ArrayIndexOutOfBoundsException : RuntimeException
    {
        public ArrayIndexOutOfBoundsException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    // An open file of the app package (an asset), as handed to MediaPlayer.
    public sealed class FileDescriptor : Java.Lang.Object
    {
        /// <summary>
        /// Keeps the asset's name and bytes in memory instead of an operating-system file handle,
        /// as Java's FileDescriptor holds.
        /// </summary>
        internal FileDescriptor(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }

        internal string Name { get; }
        internal byte[] Content { get; }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value) => _value = value;

        public static UUID FromString(string name)
        {
            // Only the canonical 8-4-4-4-12 form parses here, and null gives
            // IllegalArgumentException; Java's fromString also takes shorter groups and throws
            // NullPointerException on null.
            if (name == null || !Guid.TryParseExact(name, "D", out var value))
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            return new UUID(value);
        }

        public override string ToString() => _value.ToString("D");

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public static class Arrays
    {
        // Java semantics: 'to' is exclusive and may lie past the end (the copy is padded with zeros).
        public static byte[] CopyOfRange(byte[] original, int from, int to)
        {
            if (from > to)
                throw new Java.Lang.IllegalArgumentException(from + " > " + to);
            if (from < 0 || from > original.Length)
                throw new Java.Lang.ArrayIndexOutOfBoundsException("Array index out of range: " + from);
            var copy = new byte[to - from];
            Array.Copy(original, from, copy, 0, Math.Min(original.Length - from, to - from));
            return copy;
        }
    }
}
