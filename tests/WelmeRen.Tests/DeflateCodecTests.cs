/*
 * Tests a deflate-style compressor by writing bytes through DeflateCodec.DeflateOutputStream into
 * a MemoryStream and checking the raw bytes it emits. The first byte holds a final flag in bit 0
 * and a block tag above it. Tag 9 marks fixed codes. Tag 13 marks a stored block, whose two-byte
 * little-endian length is XORed with 57412 and followed by the bytes as they are. The last test
 * builds a masked header, hands it to LicenseReader.Decrypt and expects a refusal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace WelmeRen.Tests
{
    public class DeflateCodecTests
    {
        /// <summary>
        /// The final block is written when the stream is disposed at the end of the using block, so
        /// the bytes are read only after it; ToArray also works on a closed MemoryStream.
        /// </summary>
        static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (DeflateCodec.DeflateOutputStream stream = new DeflateCodec.DeflateOutputStream(output, true))
            {
                stream.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        [Fact]
        public void EmptyStreamIsTheEmptyFinalFixedBlock()
        {
            // 0x13 is 1 | 9 << 1: the final flag and the fixed-code tag, with nothing coded after
            // them.
            Assert.Equal(new byte[] { 0x13, 0x00 }, Compress(new byte[0]));
        }

        [Fact]
        public void RepetitiveInputComesOutFarSmaller()
        {
            byte[] text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("the lamp is on, the lamp is off. ", 3000)));
            // 33 characters times 3000 is 99000 bytes, so the packed form must stay under 4950
            // bytes.
            Assert.True(Compress(text).Length * 20 < text.Length);
        }

        [Fact]
        public void RandomBytesComeOutStored()
        {
            byte[] data = new byte[5000];
            new Random(7).NextBytes(data);
            byte[] packed = Compress(data);
            // Final flag, then tag 13; the length XORed with 57412; the bytes as they are.
            Assert.Equal(1 | 13 << 1, packed[0]);
            // The length is read low byte first.
            Assert.Equal(5000 ^ 57412, packed[1] | packed[2] << 8);
            Assert.Equal(data, packed.Skip(3));
        }

        [Fact]
        public void AWriteThatFillsTheWindowThenOneByteMoreComesOutStored()
        {
            byte[] data = new byte[65536];
            new Random(11).NextBytes(data);
            MemoryStream output = new MemoryStream();
            using (DeflateCodec.DeflateOutputStream stream = new DeflateCodec.DeflateOutputStream(output, true))
            {
                // The length field has two bytes and tops out at 65535, so 65536 bytes need at
                // least two stored blocks. The range allows the input size plus from one to 40
                // header bytes.
                stream.Write(data, 0, 65535);
                stream.Write(data, 65535, 1);
            }
            Assert.InRange(output.Length, data.Length + 1, data.Length + 40);
        }

        [Fact]
        public void FlushWritesAKeyedEmptyStoredBlockAndCloseThroughAStreamWritesTheFinalBlock()
        {
            MemoryStream output = new MemoryStream();
            Stream stream = new DeflateCodec.DeflateOutputStream(output, true);
            // Flush emits a stored block without the final flag: 0 ^ 57412 is 0xE044, written low
            // byte first as 0x44, 0xE0.
            stream.Flush();
            // Close on the Stream base type goes through Dispose, which writes the final block.
            stream.Close();
            // Tag 13, the length 0 XORed with 57412; then the empty final fixed block.
            Assert.Equal(new byte[] { 13 << 1, 0x44, 0xE0, 0x13, 0x00 }, output.ToArray());
        }

        [Fact]
        public void ShortTextComesOutWithFixedCodes()
        {
            byte[] packed = Compress(Encoding.ASCII.GetBytes("turn the lamp on"));
            // Only the low five bits are checked, bit 0 for the final flag and bits 1 to 4 for the
            // tag, since the upper bits may already hold code data.
            Assert.Equal(1 | 9 << 1, packed[0] & 0x1F);
            // The stored form would take 3 header bytes plus the 16 input bytes, so the fixed
            // codes must come out shorter.
            Assert.True(packed.Length < 3 + 16);
        }

        [Fact]
        public void ResourceAskingForTheAssemblysKeyIsRefused()
        {
            MemoryStream header = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(header);
            writer.Write("resource");
            writer.Write(false);          // not compressed
            writer.Write(0);              // no signature
            writer.Write(false);          // no key: the assembly's own
            writer.Write((byte)8);
            writer.Write(new byte[8]);    // IV
            writer.Write((byte)8);
            byte[] mask = { 1, 2, 3, 4, 5, 6 };
            // Each header byte is XORed with the six-byte mask, which repeats every six bytes.
            byte[] masked = header.ToArray().Select((b, i) => (byte)(b ^ mask[i % 6])).ToArray();

            MemoryStream resource = new MemoryStream();
            BinaryWriter outer = new BinaryWriter(resource);
            // The outer record is a leading true, the masked length as a ushort, the masked header
            // and then the mask that undoes it.
            outer.Write(true);
            outer.Write((ushort)masked.Length);
            outer.Write(masked);
            outer.Write(mask);
            resource.Position = 0;
            // A resource that carries no key of its own must throw rather than decrypt.
            Assert.Throws<InvalidOperationException>(() => LicenseReader.Decrypt(resource));
        }
    }
}
