// Stand-in for the Java bindings of Mono.Android (Java.Lang, Java.IO, Java.Util, Java.Net): the members RalriVio.Droid calls,
// backed by .NET streams, files and DNS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in this stub. Mono.Android's Java.Lang.Object releases its reference to the Java
        /// peer here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public override string ToString() => _value;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }

        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>An open file, as handed out by ParcelFileDescriptor and AssetFileDescriptor.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(AbsolutePath))
                {
                    System.IO.File.Delete(AbsolutePath);
                    return true;
                }
                if (Directory.Exists(AbsolutePath) && !Directory.EnumerateFileSystemEntries(AbsolutePath).Any())
                {
                    Directory.Delete(AbsolutePath);
                    return true;
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return false;
        }

        public override string ToString() => AbsolutePath;
    }

    public abstract class InputStream : Java.Lang.Object
    {
        public abstract int Read(byte[] buffer, int offset, int count);

        /// <summary>Java semantics: -1 at the end of the stream.</summary>
        public int Read(byte[] buffer) => Read(buffer, 0, buffer.Length);

        public virtual int Available() => 0;

        public virtual void Close() => Dispose();
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);

        public void Write(byte[] buffer) => Write(buffer, 0, buffer.Length);

        public virtual void Close() => Dispose();
    }

    public class FileInputStream : InputStream
    {
        readonly FileStream _stream;

        public FileInputStream(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                throw new FileNotFoundException(path + ": open failed: ENOENT (No such file or directory)");
            }
            _stream = System.IO.File.OpenRead(path);
        }

        public FileInputStream(File file) : this(file.AbsolutePath)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                return 0;
            }
            var read = _stream.Read(buffer, offset, count);
            return read == 0 ? -1 : read;
        }

        public override int Available() => (int)Math.Min(int.MaxValue, _stream.Length - _stream.Position);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }
        }
    }

    public class FileOutputStream : OutputStream
    {
        readonly FileStream _stream;

        public FileOutputStream(string path)
        {
            var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            if (!Directory.Exists(dir))
            {
                throw new FileNotFoundException(path + ": open failed: ENOENT (No such file or directory)");
            }
            _stream = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public FileOutputStream(File file) : this(file.AbsolutePath)
        {
        }

        /// <summary>
        /// This opens the descriptor's path again and truncates the file. Java instead writes to
        /// the descriptor that is already open.
        /// </summary>
        public FileOutputStream(FileDescriptor fd) : this(fd.Path)
        {
        }

        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        /// <summary>
        /// Guid.Parse throws FormatException on bad input and accepts forms such as braced GUIDs.
        /// Java's UUID.fromString throws IllegalArgumentException instead.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => _value.ToString();
    }

    public static class Arrays
    {
        /// <summary>Java's copyOfRange: elements [from, to), padded with zeros past the source's end.</summary>
        public static byte[] CopyOfRange(byte[] original, int from, int to)
        {
            // These are .NET exceptions, so a catch of Java.Lang.Exception misses them. Java
            // throws IllegalArgumentException and ArrayIndexOutOfBoundsException here.
            if (from > to)
            {
                throw new ArgumentException(from + " > " + to);
            }
            if (from < 0 || from > original.Length)
            {
                throw new IndexOutOfRangeException();
            }
            var result = new byte[to - from];
            Array.Copy(original, from, result, 0, Math.Min(original.Length - from, to - from));
            return result;
        }
    }
}

namespace Java.Net
{
    public sealed class InetAddress : Java.Lang.Object
    {
        internal InetAddress(string hostAddress, string canonicalHostName)
        {
            HostAddress = hostAddress;
            CanonicalHostName = canonicalHostName;
        }

        public string HostAddress { get; }

        public string CanonicalHostName { get; }

        /// <summary>Resolves a name with the machine's resolver; an unknown host throws as on Android.</summary>
        public static InetAddress GetByName(string host)
        {
            try
            {
                if (System.Net.IPAddress.TryParse(host, out var ip))
                {
                    // For an address literal the canonical name is the literal itself. Java's
                    // getCanonicalHostName does a reverse lookup.
                    return new InetAddress(ip.ToString(), ip.ToString());
                }
                var entry = System.Net.Dns.GetHostEntry(host);
                var address = entry.AddressList.FirstOrDefault();
                if (address == null)
                {
                    throw new UnknownHostException("Unable to resolve host \"" + host + "\": No address associated with hostname");
                }
                return new InetAddress(address.ToString(), entry.HostName);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new UnknownHostException("Unable to resolve host \"" + host + "\": " + e.Message);
            }
        }
    }

    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message) : base(message) { }
    }
}
