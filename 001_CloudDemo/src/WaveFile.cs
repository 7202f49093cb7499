/*
 * Builds a PCM WAV file image in memory. The constructor fixes channels, sample width and rate,
 * SetData hands over the sample bytes and frame count, and WriteFile, which needs SetData first,
 * writes the 44-byte header and then the data chunk.
 */
using System.IO;
using System.Text;

namespace CloudDemo
{
    /// <summary>
    /// A PCM WAV image in memory: the RIFF/WAVE header, the fmt chunk and the data chunk.
    /// </summary>
    public class WaveFile
    {
        private readonly int sampleRate;
        private byte[] data;
        private int samples;

        public WaveFile(int numChannels, int bitsPerSample, int sampleRate)
        {
            NumChannels = numChannels;
            BitsPerSample = bitsPerSample;
            this.sampleRate = sampleRate;
        }

        public int NumChannels { get; }

        public int BitsPerSample { get; }

        /// <summary>
        /// Takes the interleaved sample bytes; samples counts frames, one sample per channel each.
        /// </summary>
        public void SetData(byte[] data, int samples)
        {
            this.data = data;
            this.samples = samples;
        }

        public byte[] WriteFile()
        {
            // Bytes per frame: 2 channels of 16 bits give 2 × 16 / 8 = 4.
            int blockAlign = NumChannels * BitsPerSample / 8;
            int dataSize = samples * blockAlign;
            MemoryStream image = new MemoryStream(44 + dataSize);
            using (BinaryWriter writer = new BinaryWriter(image))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field, which is the 36 header bytes
                // that follow plus the data; 1000 such frames give 36 + 4000.
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)NumChannels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)BitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                // Only dataSize bytes are written, so data must hold at least samples × blockAlign
                // bytes.
                writer.Write(data, 0, dataSize);
            }
            return image.ToArray();
        }
    }
}
