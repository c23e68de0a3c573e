// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.Interop, Java.IO, Java.Util):
// plain .NET objects, no JVM.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Always zero here; on Android this is the object's JNI handle.
        /// </summary>
        public IntPtr Handle { get { return IntPtr.Zero; } }

        /// <summary>
        /// Empty here; Android releases the reference to the Java peer.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public virtual string ToString2()
        {
            return base.ToString();
        }

        public static implicit operator Object(int i) { return new Boxed(i); }
        public static implicit operator Object(long l) { return new Boxed(l); }
        public static implicit operator Object(bool b) { return new Boxed(b); }
        public static implicit operator Object(double d) { return new Boxed(d); }
        public static implicit operator Object(string s) { return s == null ? null : new Boxed(s); }
        public static explicit operator int(Object o) { return Convert.ToInt32(((Boxed)o).Value); }
        public static explicit operator long(Object o) { return Convert.ToInt64(((Boxed)o).Value); }
        public static explicit operator bool(Object o) { return Convert.ToBoolean(((Boxed)o).Value); }
        public static explicit operator double(Object o) { return Convert.ToDouble(((Boxed)o).Value); }
        public static explicit operator string(Object o) { return o == null ? null : o.ToString(); }
    }

    // A .NET value wrapped as a Java object (what Xamarin's JavaObjectExtensions do).
    public class Boxed : Object
    {
        public object Value;
        public Boxed(object value) { Value = value; }
        public override string ToString() { return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture); }
    }

    public class Integer : Boxed
    {
        public Integer(int value) : base(value) { }
        public int IntValue() { return (int)Value; }
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private Action m_action;
        public Runnable(Action action) { m_action = action; }
        public void Run() { m_action?.Invoke(); }
    }

    public class Runtime : Object
    {
        public static Runtime GetRuntime() { return new Runtime(); }
        /// <summary>
        /// The .NET GC's available bytes less the managed heap in use, not the Java heap's free
        /// memory as on Android.
        /// </summary>
        public long FreeMemory() { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - GC.GetTotalMemory(false); }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public string Name;
        public ExportAttribute(string name) { Name = name; }
    }
}

namespace Java.IO
{
    public class FileOutputStream : Java.Lang.Object
    {
        private FileStream m_stream;
        public FileOutputStream(string name) { m_stream = new FileStream(name, FileMode.Create, FileAccess.Write); }
        public void Write(byte[] buffer, int offset, int count) { m_stream.Write(buffer, offset, count); }
        public void Flush() { m_stream.Flush(); }
        public void Close() { m_stream.Dispose(); }
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        public string Name { get; internal set; }
        public bool IsDirectory { get { return Name.EndsWith("/"); } }
    }

    public class ZipFile : Java.Lang.Object
    {
        private int m_iCount;
        public ZipFile(string name)
        {
            using (ZipArchive za = System.IO.Compression.ZipFile.OpenRead(name))
            {
                m_iCount = za.Entries.Count;
            }
        }
        public int Size() { return m_iCount; }
    }

    public class ZipInputStream : Java.Lang.Object
    {
        private ZipArchive m_archive;
        private int m_iNext;
        private Stream m_current;

        public ZipInputStream(Stream stream) { m_archive = new ZipArchive(stream, ZipArchiveMode.Read, true); }

        public ZipEntry NextEntry
        {
            get
            {
                m_current?.Dispose();
                m_current = null;
                if (m_iNext >= m_archive.Entries.Count)
                {
                    return null;
                }
                ZipArchiveEntry e = m_archive.Entries[m_iNext++];
                if (!e.FullName.EndsWith("/"))
                {
                    m_current = e.Open();
                }
                return new ZipEntry { Name = e.FullName };
            }
        }

        // Java's read: -1 at the end of the entry.
        public int Read(byte[] buffer, int offset, int count)
        {
            int n = m_current == null ? 0 : m_current.Read(buffer, offset, count);
            // A zero count gives -1 here, where Java's read returns 0.
            return n == 0 ? -1 : n;
        }

        /// <summary>
        /// The archive was opened with leaveOpen, so the stream given to the constructor stays
        /// open; Java's close closes it.
        /// </summary>
        public void Close() { m_current?.Dispose(); m_archive.Dispose(); }
    }
}
