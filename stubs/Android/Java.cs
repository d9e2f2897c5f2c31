// Stand-in for Mono.Android: Java.Lang (+Reflect), Java.IO, Java.Util and Java.Math, over the .NET runtime.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Runtime;

namespace Java.Lang
{
    public interface ICharSequence { }

    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }

        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static explicit operator int(Object value) => ((Integer)value).IntValue();

        internal static object Unwrap(Object o) => o is Integer i ? i.IntValue() : o is String s ? s.ToString() : o;
        internal static Object Wrap(object o) => o switch { null => null, Object j => j, int i => new Integer(i), string s => new String(s), _ => throw new InvalidCastException(o.GetType().Name) };
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String() : this("") { }
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public sealed class Integer : Object
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        public static Class Type => new Class(typeof(int));
        public int IntValue() => value;
        public override string ToString() => value.ToString();
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception { public ClassNotFoundException(string name) : base(name) { } }
    public class NoSuchMethodException : Exception { public NoSuchMethodException(string name) : base(name) { } }
    public class NoSuchFieldException : Exception { public NoSuchFieldException(string name) : base(name) { } }

    // A class is a .NET type; Java names are the lower-case namespace plus the type name ("android.app.AppOpsManager").
    public sealed class Class : Object
    {
        internal readonly System.Type type;
        internal Class(System.Type type) { this.type = type; }

        public string Name => type == typeof(int) ? "int" : type.Namespace?.ToLowerInvariant() + "." + type.Name;

        public static Class ForName(string className)
        {
            var type = typeof(Class).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.Namespace + "." + t.Name, className, StringComparison.OrdinalIgnoreCase));
            return type != null ? new Class(type) : throw new ClassNotFoundException(className);
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var types = parameterTypes.Select(c => c.type == typeof(String) ? typeof(string) : c.type).ToArray();
            var method = type.GetMethod(char.ToUpperInvariant(name[0]) + name.Substring(1), types);
            return method != null ? new Reflect.Method(method) : throw new NoSuchMethodException(name);
        }

        public Reflect.Field GetDeclaredField(string name)
        {
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            return field != null ? new Reflect.Field(field) : throw new NoSuchFieldException(name);
        }
    }

    public static class JavaSystem
    {
        static readonly Dictionary<string, string> properties = new()
        {
            ["http.agent"] = "Dalvik/2.1.0 (Linux; U; Android 9; Headless Build/PQ3A)",
            ["os.name"] = "Linux",
            ["line.separator"] = "\n",
        };

        public static string GetProperty(string name) => properties.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        readonly MethodInfo method;
        internal Method(MethodInfo method) { this.method = method; }
        public Object Invoke(Object receiver, params Object[] args) => Wrap(method.Invoke(receiver, args.Select(Unwrap).ToArray()));
    }

    public sealed class Field : Object
    {
        readonly FieldInfo field;
        internal Field(FieldInfo field) { this.field = field; }
        public int GetInt(Object obj) => Convert.ToInt32(field.GetValue(field.IsStatic ? null : obj));
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string pathname) { path = pathname; }
        public File(File parent, string child) { path = System.IO.Path.Combine(parent.path, child); }

        public string Name => System.IO.Path.GetFileName(path.TrimEnd('/'));
        public string Path => path;
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public bool IsDirectory => System.IO.Directory.Exists(path);
        public bool IsFile => System.IO.File.Exists(path);

        public bool Exists() => IsFile || IsDirectory;
        public long Length() => IsFile ? new System.IO.FileInfo(path).Length : 0;
        public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds() : 0;

        public bool Mkdirs()
        {
            if (Exists()) return false;
            System.IO.Directory.CreateDirectory(path);
            return true;
        }

        public bool CreateNewFile()
        {
            if (Exists()) return false;
            System.IO.File.WriteAllBytes(path, Array.Empty<byte>());
            return true;
        }

        public bool Delete()
        {
            if (IsFile) System.IO.File.Delete(path);
            else if (IsDirectory && !System.IO.Directory.EnumerateFileSystemEntries(path).Any()) System.IO.Directory.Delete(path);
            else return false;
            return true;
        }

        public File[] ListFiles() => IsDirectory ? System.IO.Directory.GetFileSystemEntries(path).Select(p => new File(p)).ToArray() : null;
        public Task<File[]> ListFilesAsync() => Task.Run(ListFiles);

        public override string ToString() => path;
    }

    public class InputStream : Java.Lang.Object
    {
        readonly System.IO.Stream stream;
        protected InputStream(System.IO.Stream stream) { this.stream = stream; }

        public int Read() => stream.ReadByte();
        public int Read(byte[] b, int off, int len) { var n = stream.Read(b, off, len); return n == 0 && len > 0 ? -1 : n; }
        public async Task<int> ReadAsync(byte[] b, int off, int len) { var n = await stream.ReadAsync(b, off, len); return n == 0 && len > 0 ? -1 : n; }
        public void Close() => stream.Dispose();
        protected override void Dispose(bool disposing) { if (disposing) Close(); }
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(File file) : base(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(file.Path), false)) { }
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] b, int off, int len);
        public void Write(byte[] b) => Write(b, 0, b.Length);
        public Task WriteAsync(byte[] b) => Task.Run(() => Write(b));
        public virtual void Close() { }
        protected override void Dispose(bool disposing) { if (disposing) Close(); }
    }

    // Each write goes straight to the file, so nothing is lost when the stream is never closed.
    public class FileOutputStream : OutputStream
    {
        readonly string path;
        long position;
        public FileOutputStream(File file) { path = file.Path; System.IO.File.WriteAllBytes(path, Array.Empty<byte>()); }

        public override void Write(byte[] b, int off, int len)
        {
            using var f = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            f.Position = position;
            f.Write(b, off, len);
            position += len;
        }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(long time) { Time = time; }
        public long Time { get; }
        public override string ToString() => DateTimeOffset.FromUnixTimeMilliseconds(Time).ToString("R");
    }

    public sealed class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;
        Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
        public override string ToString() => culture.Name.Replace('-', '_');
    }

    public enum CalendarField { Era = 0, Year = 1, Month = 2, Date = 5, DayOfMonth = 5, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14 }

    public class Calendar : Java.Lang.Object
    {
        DateTimeOffset time;
        Calendar(DateTimeOffset time) { this.time = time; }

        public static Calendar GetInstance(Locale aLocale) => new Calendar(DateTimeOffset.Now);

        public Date Time => new Date(time.ToUnixTimeMilliseconds());
        public long TimeInMillis => time.ToUnixTimeMilliseconds();

        public void Add(CalendarField field, int amount) => time = field switch
        {
            CalendarField.Year => time.AddYears(amount),
            CalendarField.Month => time.AddMonths(amount),
            CalendarField.Date => time.AddDays(amount),
            CalendarField.HourOfDay => time.AddHours(amount),
            CalendarField.Minute => time.AddMinutes(amount),
            CalendarField.Second => time.AddSeconds(amount),
            CalendarField.Millisecond => time.AddMilliseconds(amount),
            _ => throw new ArgumentException("Unsupported calendar field " + field)
        };
    }
}

namespace Java.Math
{
    public sealed class BigInteger : Java.Lang.Object
    {
        readonly System.Numerics.BigInteger value;
        public BigInteger(string val) { value = System.Numerics.BigInteger.Parse(val); }
        public static BigInteger One => new BigInteger("1");
        public static BigInteger Ten => new BigInteger("10");
        public override string ToString() => value.ToString();
    }
}
