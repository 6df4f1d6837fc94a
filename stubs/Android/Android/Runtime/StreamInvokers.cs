// Stand-in for Android.Runtime's stream invokers: a Java stream seen as a .NET Stream. The code reaches
// the Java stream (BaseInputStream) to ask how many bytes are waiting.
using System;
using System.IO;

namespace Android.Runtime
{
    public class InputStreamInvoker : Stream
    {
        public InputStreamInvoker(Java.IO.InputStream stream)
        {
            BaseInputStream = stream;
        }

        public Java.IO.InputStream BaseInputStream { get; }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = 0;
            while (read < count)
            {
                // Blocks only for the first byte, then takes more only while Available() reports
                // some, so a read returns what is waiting; the real invoker passes the whole
                // buffer to one Java read call.
                var b = read == 0 || BaseInputStream.Available() > 0 ? BaseInputStream.Read() : -1;
                if (b < 0)
                {
                    break;
                }
                buffer[offset + read++] = (byte)b;
            }
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BaseInputStream.Close();
            }
            base.Dispose(disposing);
        }
    }

    public class OutputStreamInvoker : Stream
    {
        public OutputStreamInvoker(Java.IO.OutputStream stream)
        {
            BaseOutputStream = stream;
        }

        public Java.IO.OutputStream BaseOutputStream { get; }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        /// <summary>
        /// Does nothing in this stub, unlike the real OutputStreamInvoker, which flushes the Java
        /// stream.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => BaseOutputStream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BaseOutputStream.Close();
            }
            base.Dispose(disposing);
        }
    }
}
