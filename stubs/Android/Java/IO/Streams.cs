// Stand-in for Java.IO's byte streams: InputStream and OutputStream with Java's conventions (Read gives
// -1 at the end), and the file streams over the file system.
using System.IO;

namespace Java.IO
{
    public abstract class InputStream : Java.Lang.Object
    {
        /// <summary>
        /// The next byte, or -1 at the end of the stream.
        /// </summary>
        public abstract int Read();

        /// <summary>
        /// Reads up to buffer.Length bytes; gives how many, or -1 at the end of the stream.
        /// </summary>
        public virtual int Read(byte[] buffer)
        {
            var count = 0;
            while (count < buffer.Length)
            {
                var b = count == 0 || Available() > 0 ? Read() : -1;
                if (b < 0)
                {
                    break;
                }
                buffer[count++] = (byte)b;
            }
            return count == 0 && buffer.Length > 0 ? -1 : count;
        }

        /// <summary>
        /// How many bytes can be read without blocking.
        /// </summary>
        public virtual int Available() => 0;

        public virtual void Close()
        {
        }
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);

        public virtual void Close()
        {
        }
    }

    public class FileInputStream : InputStream
    {
        private readonly FileStream _stream;

        public FileInputStream(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                throw new FileNotFoundException(path + ": open failed: ENOENT (No such file or directory)");
            }
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        public override int Read() => _stream.ReadByte();

        public override int Read(byte[] buffer)
        {
            var count = _stream.Read(buffer, 0, buffer.Length);
            return count == 0 && buffer.Length > 0 ? -1 : count;
        }

        public override int Available() => (int)System.Math.Min(int.MaxValue, _stream.Length - _stream.Position);

        public override void Close() => _stream.Dispose();
    }

    public class FileOutputStream : OutputStream
    {
        private readonly FileStream _stream;

        public FileOutputStream(FileDescriptor fd)
        {
            _stream = new FileStream(fd.Path, FileMode.Create, FileAccess.Write);
        }

        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        public override void Close() => _stream.Dispose();
    }
}
