/*
 * Writes the canonical 44-byte header of a 16-bit PCM WAV file into a stream.
 */
using System.IO;
using System.Text;

namespace GalviRen.Droid.Helpers
{
    public static class WaveWriter
    {
        /// <summary>
        /// Writes the 44-byte header of a 16-bit PCM WAV file holding dataLength bytes of samples.
        /// </summary>
        public static void WriteHeader(Stream stream, int dataLength, int channels, int sampleRate)
        {
            // leaveOpen is true, so the caller's stream stays open for the sample data that
            // follows.
            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // RIFF size is the file length minus 8, that is 36 + dataLength. For example, 1000
                // data bytes gives 1036.
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                // Byte rate, for example 44100 Hz stereo gives 44100 × 2 × 2 = 176400.
                writer.Write(sampleRate * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
            }
        }
    }
}
