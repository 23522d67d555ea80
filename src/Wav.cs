/*
 * Reads a WAV file's chunks and turns its 16-bit samples into a streamed AudioClip for the ghost's
 * looping sounds.
 */
using System;
using UnityEngine;

namespace LuminousEntity
{
    internal static class Wav
    {
        // Decodes a 16-bit PCM WAV into memory and builds a clip from it.
        public static AudioClip Load(string path)
        {
            byte[] b = System.IO.File.ReadAllBytes(path);
            // Chunks start after the 12-byte RIFF header. The defaults apply if no fmt chunk comes
            // before data.
            int p = 12;
            int channels = 1, rate = 44100, bits = 16;
            while (p + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                int data = p + 8;
                if (id == "fmt ")
                {
                    // Channel count, sample rate and bits per sample sit at offsets 2, 4 and 14 of
                    // the fmt body.
                    channels = BitConverter.ToInt16(b, data + 2);
                    rate = BitConverter.ToInt32(b, data + 4);
                    bits = BitConverter.ToInt16(b, data + 14);
                }
                else if (id == "data")
                {
                    if (bits != 16) throw new Exception("WAV must be 16-bit PCM");
                    // Clamped so a declared size longer than the file reads only the bytes that
                    // exist.
                    size = Math.Min(size, b.Length - data);
                    int samples = size / 2;
                    float[] pcm = new float[samples];
                    for (int i = 0; i < samples; i++)
                        pcm[i] = BitConverter.ToInt16(b, data + i * 2) / 32768f;

                    int cursor = 0;
                    // The length is given in frames, so interleaved samples are divided by
                    // channels. The callback hands out samples from a running cursor and fills
                    // zeros after the end.
                    return AudioClip.Create("LuminousEntityLoop", samples / channels, channels, rate, false,
                        delegate (float[] buf)
                        {
                            for (int k = 0; k < buf.Length; k++)
                                buf[k] = cursor < pcm.Length ? pcm[cursor++] : 0f;
                        });
                }
                // Chunks are padded to an even length, so an odd size skips one extra byte.
                p = data + size + (size & 1);
            }
            throw new Exception("WAV has no data chunk");
        }
    }
}
