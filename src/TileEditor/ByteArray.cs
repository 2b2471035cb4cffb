using System.IO;

namespace TileEditor
{
    class ByteArray
    {
        MemoryStream stream;
        BinaryWriter writer;

        /// <summary>
        /// Creates a new ByteArray ready for writing.
        /// </summary>
        public ByteArray()
        {
            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// Writes a byte into the end of the ByteArray.
        /// </summary> 
        /// <param name="value">Byte to write.</param>
        public void writeByte(byte value)
        {
            writer.Write(value);
        }
        /// <summary>
        /// Get the raw bytes of this ByteArray object.
        /// </summary>
        public byte[] GetAllBytes()
        {
            // Copies everything written so far, regardless of the current position.
            var result = new byte[stream.Length];
            stream.Position = 0;
            // Read leaves the position at the end, so later writes still append.
            stream.Read(result, 0, result.Length);
            return result;
        }
    }
}
