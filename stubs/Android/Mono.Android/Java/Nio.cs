// Stand-in for the Java.Nio buffers that the recording chain passes around (a byte array with a position), Java.IO.DataOutputStream and Object.JavaFinalize of Mono.Android.
namespace Java.Nio
{
    public partial class Buffer : Java.Lang.Object
    {
        protected int position;
        public Buffer Position(int newPosition) { position = newPosition; return this; }
    }

    public sealed partial class ByteOrder : Java.Lang.Object
    {
        public static ByteOrder NativeOrder() => new ByteOrder();
    }

    public partial class ByteBuffer : Buffer
    {
        internal byte[] Array;
        public static ByteBuffer Allocate(int capacity) => new ByteBuffer { Array = new byte[capacity] };
        public static ByteBuffer AllocateDirect(int capacity) => Allocate(capacity);
        public ByteBuffer Order(ByteOrder order) => this;
        /// <summary>
        /// The float buffer has its own array here, so floats put into it never reach this byte
        /// buffer; a Java view shares the bytes.
        /// </summary>
        public FloatBuffer AsFloatBuffer() => new FloatBuffer(Array.Length / 4);
        public Buffer Clear() { position = 0; return this; }
        public ByteBuffer Put(byte[] src, int offset, int length) { System.Array.Copy(src, offset, Array, position, length); position += length; return this; }
    }

    public partial class FloatBuffer : Buffer
    {
        readonly float[] values;
        internal FloatBuffer(int capacity) { values = new float[capacity]; }
        public FloatBuffer Put(float[] src) { System.Array.Copy(src, 0, values, position, src.Length); position += src.Length; return this; }
    }
}

namespace Java.Nio.Channels
{
    public partial interface IWritableByteChannel
    {
        int Write(Java.Nio.ByteBuffer src);
    }
}

namespace Java.IO
{
    public partial class DataOutputStream : Java.Lang.Object
    {
        readonly System.IO.Stream stream;
        public DataOutputStream(System.IO.Stream stream) { this.stream = stream; }
        public void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
        public void Flush() => stream.Flush();
        public void Close() => stream.Dispose();
    }
}

namespace Java.Lang
{
    public partial class Object
    {
        protected virtual void JavaFinalize() { }
    }
}
