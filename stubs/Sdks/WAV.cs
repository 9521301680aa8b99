// Stand-in for the WAV helper that SoundManager builds from WAV bytes: reads the RIFF header ("fmt " and
// "data" chunks) and turns the PCM samples (8/16/24/32-bit integer or 32-bit float) into floats in [-1, 1].
using System;
using System.Text;

public class WAV
{
    public float[] LeftChannel { get; }
    public int SampleCount { get; }
    public int Frequency { get; }

    public WAV(byte[] wav)
    {
        if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
            throw new FormatException("not a RIFF/WAVE file");
        int format = 1, bits = 16, channels = 0, pos = 12;
        while (pos + 8 <= wav.Length)
        {
            string id = Encoding.ASCII.GetString(wav, pos, 4);
            int size = BitConverter.ToInt32(wav, pos + 4);
            int body = pos + 8;
            if (id == "fmt ")
            {
                format = BitConverter.ToUInt16(wav, body);
                channels = BitConverter.ToUInt16(wav, body + 2);
                Frequency = BitConverter.ToInt32(wav, body + 4);
                bits = BitConverter.ToUInt16(wav, body + 14);
                if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(wav, body + 24);
            }
            else if (id == "data")
            {
                if (channels == 0) throw new FormatException("data chunk before fmt chunk");
                int bytesPerSample = bits / 8;
                int length = (int)Math.Min((uint)size, (uint)(wav.Length - body));
                SampleCount = length / (bytesPerSample * channels);
                LeftChannel = new float[SampleCount];
                for (int i = 0; i < SampleCount; i++)
                {
                    LeftChannel[i] = Sample(wav, body + i * bytesPerSample * channels, bits, format);
                }
                return;
            }
            pos = body + size + (size & 1);
        }
        throw new FormatException("no data chunk");
    }

    private static float Sample(byte[] b, int at, int bits, int format)
    {
        if (format == 3 && bits == 32) return BitConverter.ToSingle(b, at);
        switch (bits)
        {
            case 8: return (b[at] - 128) / 128f;
            case 16: return BitConverter.ToInt16(b, at) / 32768f;
            case 24: return ((b[at] | b[at + 1] << 8 | (sbyte)b[at + 2] << 16)) / 8388608f;
            case 32: return BitConverter.ToInt32(b, at) / 2147483648f;
            default: throw new FormatException("unsupported sample size: " + bits + " bits");
        }
    }

    public override string ToString()
    {
        return string.Format("[WAV: SampleCount={0}, Frequency={1}]", SampleCount, Frequency);
    }
}
