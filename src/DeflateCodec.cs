internal sealed class DeflateCodec {
    public DeflateCodec() {
    }
    /// <summary>
    /// Write-only stream that buffers input in 8192-byte chunks and compresses each chunk into the
    /// wrapped stream. The output is complete only after Close or Dispose writes the final block.
    /// </summary>
    public sealed class DeflateOutputStream : System.IO.Stream, System.IDisposable {
        /// <summary>
        /// The output stream.
        /// </summary>
        private System.IO.Stream baseStream;
        /// <summary>
        /// Whether to leave the output stream open when disposed.
        /// </summary>
        private bool leaveOpen;
        /// <summary>
        /// Whether the stream is open.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// Compressor which processes the data.
        /// </summary>
        private DeflateCodec.DeflateEncoder encoder;
        /// <summary>
        /// Buffer holding input data not yet compressed.
        /// </summary>
        private byte[] pendingData;
        /// <summary>
        /// Number of input data bytes written to the buffer:
        /// 0 &lt;= pendingLength &lt;= 8192
        /// </summary>
        private int pendingLength;
        /// <summary>
        /// Open the stream, closing the output stream when disposed.
        /// </summary>
        public DeflateOutputStream(System.IO.Stream stream) : this(stream, false) {
        }
        /// <summary>
        /// A null stream throws here, so no write can reach a missing target later.
        /// </summary>
        public DeflateOutputStream(System.IO.Stream stream, bool leaveOpen) {
            if (stream == null) {
                throw new System.ArgumentNullException();
            }
            this.baseStream = stream;
            this.leaveOpen = leaveOpen;
            this.isOpen = true;
            // This size must match the 8192 limits checked in Write and on pendingLength.
            this.pendingData = new byte[8192];
            this.encoder = new DeflateCodec.DeflateEncoder(stream);
        }
        public System.IO.Stream BaseStream {
            get {
                return this.baseStream;
            }
        }
        public override bool CanSeek {
            get {
                return false;
            }
        }
        public override bool CanRead {
            get {
                return false;
            }
        }
        public override bool CanWrite {
            get {
                return true;
            }
        }
        public override long Length {
            get {
                throw new System.NotSupportedException();
            }
        }
        public override long Position {
            get {
                throw new System.NotSupportedException();
            }
            set {
                throw new System.NotSupportedException();
            }
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            throw new System.NotSupportedException();
        }
        public override void SetLength(long value) {
            throw new System.NotSupportedException();
        }
        private void CheckOpen() {
            if (!this.isOpen) {
                throw new System.InvalidOperationException("Stream is closed.");
            }
        }
        public override int Read(byte[] buffer, int offset, int count) {
            throw new System.NotSupportedException();
        }
        public override void Write(byte[] buffer, int offset, int count) {
            // Check the arguments.
            if (count < 0 || count > buffer.Length) {
                throw new System.ArgumentOutOfRangeException("count");
            }
            if (offset < 0 || offset > buffer.Length) {
                throw new System.ArgumentOutOfRangeException("offset");
            }
            // Checked separately because each value can pass alone: offset 6 and count 6 on a
            // 10-byte buffer pass both earlier tests but overrun by 2.
            if (offset + count > buffer.Length) {
                throw new System.ArgumentException("offset + count out of buffer");
            }
            // Check this stream is open.
            this.CheckOpen();
            // Would adding this input exceed the buffer?
            if (this.pendingLength + count > 8192) {
                // Flushing first keeps bytes in order, since buffered data is compressed before
                // the new data. With 8000 pending and 500 incoming, the 8000 go out as one block.
                this.FlushBuffer();
            }
            // Large input bypasses the buffer.
            if (count >= 8192) {
                // No point buffering this data.
                // Instead, compress it immediately in chunks of at most 32k.
                int position = 0;
                // Chunks stop at 32768 because WriteCompressedBlock rejects larger counts. For
                // count 70000 this writes two blocks of 32768, then one of 4464.
                while (count - position > 32768) {
                    // Compress the full 32k chunks.
                    this.encoder.WriteCompressedBlock(buffer, offset + position, 32768, false);
                    position += 32768;
                }
                // Compress the last part.
                this.encoder.WriteCompressedBlock(buffer, offset + position, count - position, false);
            } else {
                // Save to the buffer.
                System.Array.Copy(buffer, offset, this.pendingData, this.pendingLength, count);
                this.pendingLength += count;
                // A full buffer is flushed at once, so pendingLength stays below 8192 between
                // calls.
                if (this.pendingLength == 8192) {
                    // Buffer is full.
                    this.FlushBuffer();
                }
            }
        }
        /// <summary>
        /// Does nothing when empty, so no empty compressed block is ever written from here.
        /// </summary>
        private void FlushBuffer() {
            if (this.pendingLength > 0) {
                // Compress the buffered data.
                this.encoder.WriteCompressedBlock(this.pendingData, 0, this.pendingLength, false);
                // Empty the buffer.
                this.pendingLength = 0;
            }
        }
        /// <summary>
        /// Each call adds an empty, non-final stored block after the pending data, then flushes the
        /// wrapped stream.
        /// </summary>
        public override void Flush() {
            // Check this stream is open.
            this.CheckOpen();
            // Output the remaining buffered data (which may be none).
            if (this.pendingLength > 0) {
                this.FlushBuffer();
            }
            // Output an empty stored block.
            this.encoder.WriteBlockHeader(true, false);
            // And flush the stream.
            this.BaseStream.Flush();
        }
        /// <summary>
        /// Exactly one block with the final flag ends the stream. It holds the pending data if
        /// there is any, and is otherwise an empty fixed block.
        /// </summary>
        private void WriteFinalBlock() {
            if (this.pendingLength > 0) {
                // Output all remaining buffered data with the marker
                // that it is end-of-stream.
                this.encoder.WriteCompressedBlock(this.pendingData, 0, this.pendingLength, true);
            } else {
                // Or if the data buffer is empty, output an empty final
                // block since the last block didn't have the marker.
                this.encoder.WriteBlockHeader(false, true);
            }
        }
        /// <summary>
        /// Only the first call writes the final block. Later calls go straight to base.Close.
        /// baseStream is cleared only when it was closed, so BaseStream stays usable with
        /// leaveOpen.
        /// </summary>
        void System.IDisposable.Dispose() {
            // If not already closed.
            if (this.isOpen) {
                this.WriteFinalBlock();
                // Once isOpen is false, a later Write or Flush throws in CheckOpen before it can
                // touch these cleared fields.
                this.pendingData = null;
                this.encoder = null;
                // Close the output stream unless asked to leave it open.
                if (!this.leaveOpen) {
                    this.baseStream.Close();
                    this.baseStream = null;
                }
                // This stream is closed.
                this.isOpen = false;
            }
            base.Close();
        }
        /// <summary>
        /// Close and Dispose share one path, so either of them ends the compressed stream.
        /// </summary>
        public override void Close() {
            ((System.IDisposable)this).Dispose();
        }
    }
    /// <summary>
    /// A Deflate compression engine.
    /// 
    /// The underlying ideas of this compression are well explored in the literature.
    /// </summary>
    public sealed class DeflateEncoder {
        /// <summary>
        /// The output stream.
        /// </summary>
        private System.IO.Stream outputStream;
        /// <summary>
        /// The bit output stream.
        /// </summary>
        private DeflateCodec.BitWriter bitWriter;
        /// <summary>
        /// The match finder.
        /// </summary>
        private DeflateCodec.MatchFinder matchFinder;
        /// <summary>
        /// Create a compression engine given the output stream to compress to.
        /// </summary>
        public DeflateEncoder(System.IO.Stream stream) {
            if (stream == null) {
                throw new System.ArgumentNullException();
            }
            this.outputStream = stream;
            this.bitWriter = new DeflateCodec.BitWriter(stream);
            this.matchFinder = new DeflateCodec.MatchFinder();
        }
        /// <summary>
        /// A value of -1 means unset, and each property then returns its built-in default. These
        /// are static, so a value that is set applies to every encoder in the process, and
        /// assigning -1 restores the default.
        /// </summary>
        private static int blockTagBits = -1;
        private static int storedXorKey = -1;
        private static int storedBlockCode = -1;
        private static int fixedBlockCode = -1;
        private static int dynamicBlockCode = -1;
        /// <summary>
        /// The output stream.
        /// </summary>
        public System.IO.Stream OutputStream {
            get {
                return this.outputStream;
            }
        }
        /// <summary>
        /// Number of bits in a block tag code.
        /// </summary>
        public static int BlockTagBits {
            get {
                if (DeflateEncoder.blockTagBits == - 1) {
                    return 4;
                } else {
                    return DeflateEncoder.blockTagBits;
                }
            }
            set {
                DeflateEncoder.blockTagBits = value;
            }
        }
        /// <summary>
        /// The key XORed with the length of a stored block.
        /// </summary>
        public static int StoredXorKey {
            get {
                if (DeflateEncoder.storedXorKey == - 1) {
                    return 57412;
                } else {
                    return DeflateEncoder.storedXorKey;
                }
            }
            set {
                DeflateEncoder.storedXorKey = value;
            }
        }
        /// <summary>
        /// The stored block tag code.
        /// </summary>
        public static int StoredBlockCode {
            get {
                if (DeflateEncoder.storedBlockCode == - 1) {
                    return 13;
                } else {
                    return DeflateEncoder.storedBlockCode;
                }
            }
            set {
                DeflateEncoder.storedBlockCode = value;
            }
        }
        /// <summary>
        /// The fixed tree compression tag code.
        /// </summary>
        public static int FixedBlockCode {
            get {
                if (DeflateEncoder.fixedBlockCode == - 1) {
                    return 9;
                } else {
                    return DeflateEncoder.fixedBlockCode;
                }
            }
            set {
                DeflateEncoder.fixedBlockCode = value;
            }
        }
        /// <summary>
        /// The dynamic tree compression tag code.
        /// </summary>
        public static int DynamicBlockCode {
            get {
                if (DeflateEncoder.dynamicBlockCode == - 1) {
                    return 10;
                } else {
                    return DeflateEncoder.dynamicBlockCode;
                }
            }
            set {
                DeflateEncoder.dynamicBlockCode = value;
            }
        }
        /// <summary>
        /// Examine the contents of a block in order to complete the dynamic tree.
        /// </summary>
        internal void CountSymbols(DeflateCodec.TokenBuffer tokens, out int[] literalCounts, out int[] distanceCounts, out int extraBitCount) {
            // Allocate tables for the symbols used chars + 256, and distances.
            literalCounts = new int[286];
            distanceCounts = new int[30];
            extraBitCount = 0;
            int index = 0;
            int extraIndex = 0;
            // Literals and the end marker (256) take one entry each. A match takes four entries
            // (length code, length extra, distance code, distance extra) plus two extraBits
            // entries. extraBitCount sums both of those, so a match with 2 length bits and 3
            // distance bits adds 5.
            while (index < tokens.symbols.Count) {
                // Is it a literal? 
                ushort symbol = (ushort)tokens.symbols[index];
                if (symbol <= 256) {
                    // Count each different char.
                    literalCounts[symbol]++;
                    // Skip a char.
                    index++;
                } else {
                    // It is a token, count it.
                    literalCounts[symbol]++;
                    // symbols[index + 2] is the distance code and must be below 30 to index
                    // distanceCounts.
                    distanceCounts[(ushort)tokens.symbols[index + 2]]++;
                    // Skip a whole token.
                    index += 4;
                    // And account for its extra bits.
                    extraBitCount += (byte)tokens.extraBits[extraIndex] + (byte)tokens.extraBits[extraIndex + 1];
                    extraIndex += 2;
                }
            }
        }
        /// <summary>
        /// Write an empty block: stored, or fixed with only the end-of-block code.
        /// </summary>
        public void WriteBlockHeader(bool stored, bool last) {
            // Write the final block flag.
            this.bitWriter.WriteBit(last);
            // stored gives a zero-length stored block, and otherwise this writes a fixed block
            // holding only code 256. Output is byte-aligned afterwards only for stored or last.
            if (stored) {
                this.bitWriter.WriteBits(DeflateEncoder.StoredBlockCode, DeflateEncoder.BlockTagBits);
                // Align to a byte boundary.
                this.bitWriter.FlushBits();
                // And output a zero length, XORed with the key.
                this.bitWriter.WriteBits(0 ^ DeflateEncoder.StoredXorKey, 16);
            } else {
                this.bitWriter.WriteBits(DeflateEncoder.FixedBlockCode, DeflateEncoder.BlockTagBits);
                // Write the end-of-block code.
                HuffmanCode code = DeflateTables.FixedLiteralCodes[256];
                this.bitWriter.WriteReversedBits(code.Code, code.CodeLength);
            }
            // On the final block flush the remaining bits.
            if (last) {
                this.bitWriter.FlushBits();
            }
        }
        /// <summary>
        /// Write an uncompressed chunk.
        /// </summary>
        public void WriteStoredBlock(byte[] data, int offset, int count, bool last) {
            // Only allow 65535 bytes to be stored uncompressed.
            if (count > 65535) {
                throw new System.ArgumentOutOfRangeException();
            }
            // Write the final block flag.
            this.bitWriter.WriteBit(last);
            // Output the stored block tag.
            this.bitWriter.WriteBits(DeflateEncoder.StoredBlockCode, DeflateEncoder.BlockTagBits);
            // Align to a byte boundary.
            this.bitWriter.FlushBits();
            // Write the length, XORed with the key.
            int maskedLength = count ^ DeflateEncoder.StoredXorKey;
            // The cast keeps the low 16 bits. Because the bits were aligned first, the 16 length
            // bits leave no partial byte and the raw bytes follow directly.
            this.bitWriter.WriteBits((ushort)maskedLength, 16);
            // And copy the data.
            this.WriteRaw(data, offset, count);
        }
        /// <summary>
        /// Compress a chunk (deflate).
        /// </summary>
        public void WriteCompressedBlock(byte[] data, int offset, int count, bool last) {
            // Only allow 32k sized blocks to be compressed.
            if (count > 32768) {
                // Callers split input into pieces of at most 32768 bytes before calling.
                throw new System.ArgumentOutOfRangeException();
            }
            // Tokenize the chunk.
            DeflateCodec.TokenBuffer tokens = this.matchFinder.FindMatches(data, offset, count);
            if (tokens == null) {
                throw new System.InvalidOperationException();
            }
            // Tokens must cover exactly count bytes. A mismatch throws before anything is written,
            // so earlier blocks stay intact.
            if (tokens.uncompressedLength != count) {
                throw new System.InvalidOperationException();
            }
            // Mark the end of the data.
            tokens.AddEndOfBlock();
            int[] literalCounts, distanceCounts;
            int extraBitCount;
            this.CountSymbols(tokens, out literalCounts, out distanceCounts, out extraBitCount);
            // Generate the Huffman tables based on chars and distances.
            int[] literalLengths = DeflateTables.CodeLengths(literalCounts);
            int[] distanceLengths = DeflateTables.CodeLengths(distanceCounts);
            // Stored cost in bits is 4 header bytes plus the data, so count 100 gives 832. It is
            // then adjusted by the free bits in the current byte: 7 more with 2 free, 2 more with
            // 5 free.
            int storedBits = (4 + count) * 8;
            if (this.bitWriter.PendingBits < 3) {
                storedBits += 5 + this.bitWriter.PendingBits;
            } else {
                storedBits += this.bitWriter.PendingBits - 3;
            }
            int dynamicBits = DeflateTables.CodedBits(literalLengths, literalCounts) + DeflateTables.CodedBits(distanceLengths, distanceCounts) + extraBitCount;
            int fixedBits = DeflateTables.FixedCodedBits(literalCounts, distanceCounts) + extraBitCount;
            bool useFixed = fixedBits <= dynamicBits || !(storedBits > dynamicBits);
            int dynamicTotal;
            if (!useFixed) {
                // The tree header is estimated only when dynamic codes still look cheaper on the
                // data alone.
                dynamicTotal = dynamicBits + this.EstimateDynamicTreeBits(literalLengths, distanceLengths);
                useFixed = fixedBits <= dynamicTotal || !(storedBits > dynamicTotal);
            }
            bool useStored = storedBits < fixedBits;
            // Write the final block flag.
            this.bitWriter.WriteBit(last);
            if (useStored && useFixed) {
                // Output the block uncompressed.
                this.bitWriter.WriteBits(DeflateEncoder.StoredBlockCode, DeflateEncoder.BlockTagBits);
                // Align to a byte boundary.
                this.bitWriter.FlushBits();
                // Write the length, XORed with the key.
                int maskedLength = count ^ DeflateEncoder.StoredXorKey;
                this.bitWriter.WriteBits(maskedLength, 16);
                // Flush.
                this.bitWriter.FlushBits();
                // And copy the data.
                this.WriteRaw(data, offset, count);
            } else {
                HuffmanCode[] literalCodes, distanceCodes;
                if (useFixed) {
                    // Write the fixed tree preamble.
                    this.bitWriter.WriteBits(DeflateEncoder.FixedBlockCode, DeflateEncoder.BlockTagBits);
                    literalCodes = DeflateTables.FixedLiteralCodes;
                    distanceCodes = DeflateTables.FixedDistanceCodes;
                } else {
                    // Write the dynamic tree preamble.
                    this.bitWriter.WriteBits(DeflateEncoder.DynamicBlockCode, DeflateEncoder.BlockTagBits);
                    // Also writes the code lengths.
                    this.WriteDynamicTrees(literalLengths, distanceLengths);
                    // Generate codes from the tables.
                    literalCodes = DeflateTables.CanonicalCodes(literalLengths);
                    distanceCodes = DeflateTables.CanonicalCodes(distanceLengths);
                }
                // Encode the block using the chosen codes.
                this.WriteTokens(tokens, literalCodes, distanceCodes);
            }
            // On the final block flush the remaining bits.
            if (last) {
                // Only the last block is padded to a byte. Other blocks may end mid-byte, and the
                // next block continues in that byte.
                this.bitWriter.FlushBits();
            }
        }
        /// <summary>
        /// Clear the compression engine between re-use.
        /// </summary>
        public void ResetMatchFinder() {
            // A new finder forgets the window and the hash history, so later blocks cannot refer
            // back to earlier data.
            this.matchFinder = new DeflateCodec.MatchFinder();
            if (this.matchFinder == null) {
                throw new System.InvalidOperationException();
            }
        }
        /// <summary>
        /// Write the tokens using the given symbol encoding tables.
        /// </summary>
        private void WriteTokens(DeflateCodec.TokenBuffer tokens, HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes) {
            // Walks symbols in the same layout as CountSymbols: one entry per literal, four per
            // match. Huffman codes are written reversed, and extra bits are written as they are.
            int index = 0;
            int extraIndex = 0;
            while (index < tokens.symbols.Count) {
                int symbol = (ushort)tokens.symbols[index];
                if (symbol <= 256) {
                    // A literal.
                    HuffmanCode literal = literalCodes[symbol];
                    this.bitWriter.WriteReversedBits(literal.Code, literal.CodeLength);
                    index++;
                } else {
                    // A token.
                    HuffmanCode code = literalCodes[symbol];
                    this.bitWriter.WriteReversedBits(code.Code, code.CodeLength);
                    // Output the extra length bits for a token only when > 0.
                    if ((byte)tokens.extraBits[extraIndex] > 0) {
                        this.bitWriter.WriteBits((ushort)tokens.symbols[index + 1], (byte)tokens.extraBits[extraIndex]);
                    }
                    index += 2;
                    extraIndex++;
                    code = distanceCodes[(ushort)tokens.symbols[index]];
                    this.bitWriter.WriteReversedBits(code.Code, code.CodeLength);
                    // A zero-width write is skipped because WriteBits with count 0 would still OR
                    // the value into the pending bits.
                    if ((byte)tokens.extraBits[extraIndex] > 0) {
                        this.bitWriter.WriteBits((ushort)tokens.symbols[index + 1], (byte)tokens.extraBits[extraIndex]);
                    }
                    index += 2;
                    extraIndex++;
                }
            }
        }
        /// <summary>
        /// Output a raw set of bytes.
        /// </summary>
        private void WriteRaw(byte[] data, int offset, int count) {
            this.OutputStream.Write(data, offset, count);
        }
        /// <summary>
        /// Header layout: literal count less 257 in 5 bits, distance count less 1 in 5 bits,
        /// code-length count less 4 in 4 bits, 3 bits per code length in CodeLengthOrder, then the
        /// run-length-encoded lengths.
        /// </summary>
        private void WriteDynamicTrees(int[] literalLengths, int[] distanceLengths) {
            int[] lengthCounts = new int[19];
            // Check the end of the tables for 0 and ignore it.
            int literalCount = 286;
            // At least 257 literal lengths are always kept, so code 256 is always sent. At least
            // one distance length is kept as well.
            while (literalCount > 257 && literalLengths[literalCount - 1] == 0) {
                literalCount--;
            }
            int distanceCount = 30;
            while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0) {
                distanceCount--;
            }
            // Join the arrays up.
            int[] joined = new int[literalCount + distanceCount];
            System.Array.Copy(literalLengths, 0, joined, 0, literalCount);
            System.Array.Copy(distanceLengths, 0, joined, literalCount, distanceCount);
            // Encode the joined code lengths.
            int[] encoded = DeflateTables.RunLengthEncode(joined, 0, joined.Length);
            // Count the lengths and prepare for a tree of those lengths.
            int index;
            // Symbols 16 and above are followed by their repeat value in encoded, which must not
            // be counted as a symbol.
            for (index = 0; index < encoded.Length; index++) {
                lengthCounts[encoded[index]]++;
                if (encoded[index] >= 16) {
                    // Skip the extra value of a repeat symbol.
                    index++;
                }
            }
            // Create codes for the code length table.
            int[] codeLengthLengths = DeflateTables.CodeLengths(lengthCounts, 7);
            // Transmit the lengths of the Huffman length table. Not data.
            int[] order = DeflateTables.CodeLengthOrder;
            int orderCount = 19;
            // Trailing zeros in CodeLengthOrder are dropped, keeping at least 4. If the last three
            // in that order are zero, orderCount is 16 and the header value is 12.
            while (orderCount > 4 && codeLengthLengths[order[orderCount - 1]] == 0) {
                orderCount--;
            }
            // Send the sizes of each table.
            // Number of literal/length codes less 257.
            int literalHeader = literalCount - 257;
            // Number of distance codes less 1.
            int distanceHeader = distanceCount - 1;
            // Number of code length codes less 4.
            int lengthHeader = orderCount - 4;
            // Transmit the lengths.
            HuffmanCode[] codeLengthCodes = DeflateTables.CanonicalCodes(codeLengthLengths);
            this.bitWriter.WriteBits(literalHeader, 5);
            this.bitWriter.WriteBits(distanceHeader, 5);
            this.bitWriter.WriteBits(lengthHeader, 4);
            // Each length fits in 3 bits because CodeLengths was capped at 7 above.
            for (int n = 0; n < orderCount; n++) {
                // Transmit each length normally.
                this.bitWriter.WriteBits(codeLengthLengths[order[n]], 3);
            }
            for (int k = 0; k < encoded.Length; k++) {
                // Encode each code based on its re-ordered table.
                int symbol = encoded[k];
                HuffmanCode code = codeLengthCodes[symbol];
                this.bitWriter.WriteReversedBits(code.Code, code.CodeLength);
                if (symbol >= 16) {
                    // Output the extra bits of a repeat symbol.
                    k++;
                    this.bitWriter.WriteBits(encoded[k], DeflateTables.RepeatExtraBits(symbol));
                }
            }
        }
        /// <summary>
        /// Trims trailing zeros the same way WriteDynamicTrees does, so the estimate follows the
        /// same table sizes.
        /// </summary>
        private int EstimateDynamicTreeBits(int[] literalLengths, int[] distanceLengths) {
            /* Estimates the size of the dynamic tree header
            without generating code tables or writing to the output stream.
            */
            int[] lengthCounts = new int[19];
            // Check for trailing 0s.
            int extraBitCount = 0;
            int literalCount = 286;
            while (literalCount > 257 && literalLengths[literalCount - 1] == 0) {
                literalCount--;
            }
            // Encode the literal lengths.
            int[] literalEncoded = DeflateTables.RunLengthEncode(literalLengths, 0, literalCount);
            int index;
            for (index = 0; index < literalEncoded.Length; index++) {
                lengthCounts[literalEncoded[index]]++;
                if (literalEncoded[index] >= 16) {
                    extraBitCount += DeflateTables.RepeatExtraBits(literalEncoded[index]);
                    index++;
                }
            }
            int distanceCount = 30;
            while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0) {
                distanceCount--;
            }
            int[] distanceEncoded = DeflateTables.RunLengthEncode(distanceLengths, 0, distanceCount);
            int index2;
            for (index2 = 0; index2 < distanceEncoded.Length; index2++) {
                lengthCounts[distanceEncoded[index2]]++;
                if (distanceEncoded[index2] >= 16) {
                    extraBitCount += DeflateTables.RepeatExtraBits(distanceEncoded[index2]);
                    index2++;
                }
            }
            int[] codeLengthLengths = DeflateTables.CodeLengths(lengthCounts);
            int codeBits = DeflateTables.CodedBits(lengthCounts, codeLengthLengths);
            int[] order = DeflateTables.CodeLengthOrder;
            // Trailing zero code lengths are not output, so skip them.
            int orderCount = 19;
            while (orderCount > 4 && codeLengthLengths[order[orderCount - 1]] == 0) {
                orderCount--;
            }
            int lengthHeader = orderCount - 4;
            // The fixed part is 14 header bits plus 3 per sent code length, so orderCount 16 gives
            // 14 + 48 = 62 bits before codes and extras.
            return (14 + (lengthHeader + 4) * 3 + codeBits) + extraBitCount;
        }
    }
    /// <summary>
    /// Match search parameters.
    /// 
    /// Allows the compressor to make better decisions. The levels are taken
    /// from existing compressors.
    /// </summary>
    private sealed class MatchParams {
        /// <summary>
        /// The default parameters.
        /// </summary>
        public static readonly DeflateCodec.MatchParams Default;
        /// <summary>
        /// Match length at which the chain search is shortened.
        /// </summary>
        public int GoodMatch;
        /// <summary>
        /// Matches shorter than this are checked against a match one char later.
        /// </summary>
        public int MaxLazyMatch;
        /// <summary>
        /// A sufficient length which ends the search.
        /// </summary>
        public int NiceMatch;
        /// <summary>
        /// The maximum number of chain entries searched.
        /// </summary>
        public int MaxChainLength;
        /// <summary>
        /// Default settings: lazy matching below length 32, search ends at 128, at most 256 chain
        /// entries. The limit is cut to a quarter each time a compared candidate leaves the best at
        /// 8 or more.
        /// </summary>
        static MatchParams()
        {
            Default = new DeflateCodec.MatchParams();
            Default.GoodMatch = 8;
            Default.MaxLazyMatch = 32;
            Default.NiceMatch = 128;
            Default.MaxChainLength = 256;
        }
    }
    /// <summary>
    /// Compression engine.
    /// </summary>
    private sealed class MatchFinder {
        /// <summary>
        /// Input data window.
        /// </summary>
        private DeflateCodec.SlidingWindow window;
        /// <summary>
        /// Strings already seen, indexed.
        /// </summary>
        private DeflateCodec.HashChain hashChain;
        /// <summary>
        /// Match search parameters.
        /// </summary>
        private DeflateCodec.MatchParams parameters;
        /// <summary>
        /// Position in the window up to which data has been indexed.
        /// </summary>
        private int outputPosition;
        /// <summary>
        /// Create an engine with default characteristics.
        /// </summary>
        internal MatchFinder() : this(DeflateCodec.MatchParams.Default)
        {
        }
        /// <summary>
        /// Create an engine.
        /// </summary>
        internal MatchFinder(DeflateCodec.MatchParams parameters) {
            this.parameters = parameters;
            // Input windowing needs to be able to have 32k look-behind
            // buffered at times plus a new lookahead.
            this.window = new DeflateCodec.SlidingWindow(65536);
            // Match strings need to be able to look back 32K.
            this.hashChain = new DeflateCodec.HashChain(32768);
            // No data written yet.
            this.outputPosition = 0;
        }
        /// <summary>
        /// The match search parameters.
        /// </summary>
        internal DeflateCodec.MatchParams Parameters {
            get {
                return this.parameters;
            }
        }
        /// <summary>
        /// Tokenize a block of data into literals and matches.
        /// </summary>
        public DeflateCodec.TokenBuffer FindMatches(byte[] data, int offset, int count) {
            // We have reached the end of our window, time
            // to slide the data down.
            int shift;
            // Callers pass at most 32768 bytes, so sliding to keep the last 32768 always makes
            // room. With Count 50000 and 20000 incoming, 17232 bytes are dropped and Count becomes
            // 32768.
            if (this.window.Count + count > this.window.Size) {
                // Find the adjusted offset.
                shift = this.window.Count - 32768;
                // Keep exactly the last 32k.
                this.window.Slide(shift);
                // If all existing data is already out the 32k window
                // then the output position can just slide down.
                if (this.outputPosition >= shift) {
                    this.outputPosition -= shift;
                } else {
                    // Otherwise the index needs to be forwarded, starting
                    // reading from after the start of the 32k window, but
                    // we don't need to delete all the entries in the start
                    // as they will be outside the seek area.
                    this.hashChain.Skip(shift - this.outputPosition);
                    this.outputPosition = 0;
                }
            }
            // Index of new input start.
            int start = this.window.Count;
            // Copy new data in.
            this.window.Append(data, offset, count);
            // The last bytes of the previous block were left unindexed because their three-byte
            // key needed following data. They are indexed here now that that data exists.
            if (this.outputPosition < start) {
                // Index the data not yet indexed.
                this.hashChain.InsertRange(this.window.Buffer, this.outputPosition, start - this.outputPosition);
            }
            DeflateCodec.TokenBuffer tokens;
            // NiceMatch of 0 or less turns matching off, and every byte is then emitted as a
            // literal.
            if (this.Parameters.NiceMatch > 0) {
                // Tokenize sets outputPosition to the first byte it did not index.
                tokens = this.Tokenize(this.hashChain, this.window.Buffer, start, count, out this.outputPosition);
            } else {
                tokens = this.LiteralsOnly(this.window.Buffer, start, count);
            }
            return tokens;
        }
        /// <summary>
        /// Only raw symbols.
        /// </summary>
        private DeflateCodec.TokenBuffer LiteralsOnly(byte[] data, int offset, int count) {
            DeflateCodec.TokenBuffer tokens = new DeflateCodec.TokenBuffer();
            // Room for an end place holder.
            tokens.symbols.Capacity = count + 1;
            // (All in one go since we know how many there will be).
            int index;
            for (index = 0; index < count; index++) {
                tokens.AddLiteral(data[offset + index]);
            }
            return tokens;
        }
        /// <summary>
        /// Compress and tokenize.
        /// </summary>
        private DeflateCodec.TokenBuffer Tokenize(DeflateCodec.HashChain chain, byte[] data, int start, int count, out int end) {
            DeflateCodec.TokenBuffer tokens = new DeflateCodec.TokenBuffer();
            // Holds a match found one byte ahead by the lazy check. It is used at the next
            // position without searching again.
            object delayed = null;
            int pos = 0;
            // pos is relative to start, while the data and the chain use start + pos. The loop
            // stops 2 bytes early because a key reads three bytes.
            while (pos < count - 2) {
                DeflateCodec.HashChain.ChainCursor cursor = chain.FindCandidate(data, start + pos);
                // Have we seen other triples?
                if (cursor != null) {
                    object candidate;
                    if (delayed != null) {
                        // A delayed token.
                        candidate = delayed;
                        delayed = null;
                    } else {
                        // Search backwards seeking for matches.
                        candidate = this.FindLongestMatch(data, start, count, pos, cursor, 3);
                    }
                    DeflateCodec.MatchFinder.Match match = (DeflateCodec.MatchFinder.Match)candidate;
                    // Did we find a copy of the triple.
                    bool emit = match.Length >= 3;
                    // The lazy check runs only when a byte follows and the match is shorter than
                    // MaxLazyMatch. The next search demands at least match.Length + 1.
                    if (emit && pos < count - 3 && match.Length < this.parameters.MaxLazyMatch) {
                        // See whether a match one char later is longer.
                        DeflateCodec.HashChain.ChainCursor nextCursor = chain.FindCandidate(data, start + pos + 1);
                        if (nextCursor != null) {
                            DeflateCodec.MatchFinder.Match nextMatch = this.FindLongestMatch(data, start, count, pos + 1, nextCursor, match.Length + 1);
                            // Was there a better length found by waiting a
                            // character? Then output a char and drop this token.
                            if (nextMatch.Length > match.Length) {
                                delayed = nextMatch;
                                emit = false;
                            }
                        }
                    }
                    // Match.Distance holds the candidate position, so pos minus it is the backward
                    // distance. AddMatch requires that distance to be 1 to 32768.
                    if (emit) {
                        // Output a token.
                        tokens.AddMatch(pos - match.Distance, match.Length);
                        // This place and every char skipped has a string.
                        chain.Insert(data, start + pos);
                        pos += match.Length;
                        // Only the match's first byte enters the chain. Skip moves the chain
                        // position past the rest without giving them lastPosition entries.
                        chain.Skip(match.Length - 1);
                    } else {
                        // Output a literal.
                        tokens.AddLiteral(data[start + pos]);
                        chain.Insert(data, start + pos);
                        pos++;
                    }
                } else {
                    // Output a literal.
                    tokens.AddLiteral(data[start + pos]);
                    chain.Insert(data, start + pos);
                    pos++;
                }
            }
            // Done chars compressing.
            end = start + pos;
            // Raw the remaining chars.
            while (pos < count) {
                tokens.AddLiteral(data[start + pos]);
                pos++;
            }
            return tokens;
        }
        /// <summary>
        /// Look back for any potential matches.
        /// </summary>
        private DeflateCodec.MatchFinder.Match FindLongestMatch(byte[] data, int start, int count, int pos, DeflateCodec.HashChain.ChainCursor cursor, int minLength) {
            // minLength 3 makes the first test look at offset 2. The lazy search passes a larger
            // minLength, so only candidates matching at that later offset are compared.
            int chainLimit = this.parameters.MaxChainLength;
            int bestLength = 0;
            int bestPosition = -1;
            int seen = 0;
            // Must be able to compress at least this much for a triple
            // if the length is already there.
            int mustMatch = minLength - 1;
            // The source bytes to match.
            int source = start + pos;
            // Now look back.
            while (cursor.MoveNext()) {
                int length = 0;
                int candidatePos = pos - cursor.Distance;
                // Stops once the required length would run past the end of the block.
                if (pos + mustMatch >= count) {
                    break;
                }
                // The destination bytes to match.
                int target = start + candidatePos;
                // No point comparing further unless the byte at the
                // required length already matches.
                if (data[target + mustMatch] == data[source + mustMatch]) {
                    // Match length is capped at 258 and at the block end. The compared bytes may
                    // run into positions at or after pos.
                    for (; length < 258 && (pos + length < count && data[target + length] == data[source + length]); length++) {
                    }
                    if (length >= bestLength) {
                        bestLength = length;
                        // Must compress atleast this much now.
                        mustMatch = length;
                        // Remember where the match is.
                        bestPosition = candidatePos;
                        if (bestLength >= this.parameters.NiceMatch) {
                            // Sufficient length found.
                            break;
                        }
                    }
                    if (bestLength >= this.parameters.GoodMatch) {
                        // The preferred length was reached.
                        chainLimit >>= 2;
                    }
                }
                // Count the number of items seen.
                if (++seen >= chainLimit) {
                    break;
                }
            }
            // Length 0 with Distance -1 means nothing was found. Callers treat any length below 3
            // as no match.
            return new DeflateCodec.MatchFinder.Match() { Length = bestLength, Distance = bestPosition };
        }
        internal struct Match
        {
            public int Distance;
            public int Length;
        }
    }
    /// <summary>
    /// Circular buffer of recently seen strings.
    /// </summary>
    private sealed class HashChain
    {
        /// <summary>
        /// Size of the 'history'.
        /// </summary>
        private int size;
        /// <summary>
        /// Distance to the previous position with the same key, per position.
        /// </summary>
        private ushort[] links;
        /// <summary>
        /// The last position seen, indexed by key.
        /// </summary>
        private int[] lastPosition;
        /// <summary>
        /// The current arrival index.
        /// </summary>
        private int position;
        /// <summary>
        /// Create a hash chain of the given size.
        /// </summary>
        internal HashChain(int size)
        {
            this.size = size;
            // One link per slot, holding the back distance to the previous position with the same
            // key. It is 0 when there is none within size.
            this.links = new ushort[this.size];
            // One lastPosition per one-byte key. 65535 marks a key never seen.
            this.lastPosition = new int[256];
            for (int key = 0; key < 256; key++)
            {
                this.lastPosition[key] = 65535;
            }
        }
        /// <summary>
        /// See if a triple is already in the window.
        /// </summary>
        internal DeflateCodec.HashChain.ChainCursor FindCandidate(byte[] data, int pos)
        {
            int key = HashChain.Key(data, pos);
            // Gives no cursor when the key is unseen or its last position is more than size back.
            if (this.lastPosition[key] == 65535 || position - this.lastPosition[key] > this.size)
            {
                return null;
            }
            return new DeflateCodec.HashChain.ChainCursor(this, this.position - this.lastPosition[key]);
        }
        /// <summary>
        /// Add a new triple or update existing one to the window.
        /// </summary>
        internal void Insert(byte[] data, int pos)
        {
            int key = HashChain.Key(data, pos);
            // Slots are reused modulo size, so only the last size positions keep valid links.
            int slot = this.position % this.size;
            if (this.lastPosition[key] == 65535 || this.position - this.lastPosition[key] >= this.size)
            {
                this.links[slot] = 0;
            }
            else
            {
                this.links[slot] = (ushort)(this.position - this.lastPosition[key]);
            }
            this.lastPosition[key] = this.position;
            // Prevent overflow if we never clear this data.
            int shift;
            int index;
            // Rebases position before it grows without bound. shift is a multiple of size, so slot
            // indexes stay the same. With size 32768, shift is 16744448 and position drops to
            // 32768.
            if (++this.position >= 16777216)
            {
                // Find the part of the window to clear.
                shift = this.position - this.size;
                shift -= shift % this.size;
                // Remove old index entries.
                for (index = 0; index < this.lastPosition.Length; index++)
                {
                    if (this.lastPosition[index] >= shift)
                    {
                        this.lastPosition[index] -= shift;
                    }
                    else
                    {
                        this.lastPosition[index] = 0;
                    }
                }
                this.position -= shift;
            }
        }
        /// <summary>
        /// Index a series of bytes as if we had been outputting them.
        /// </summary>
        internal void InsertRange(byte[] data, int offset, int count)
        {
            for (int index = 0; index < count; index++)
            {
                this.Insert(data, offset + index);
            }
        }
        /// <summary>
        /// Advance.
        /// </summary>
        internal void Skip(int count)
        {
            // The skipped positions get no lastPosition or link entry of their own.
            position += count;
        }
        /// <summary>
        /// Create a key for the index of a triple.
        /// </summary>
        private static int Key(byte[] data, int pos)
        {
            // Sum of three bytes truncated to 8 bits: 1+2+3 gives 6, and 200+100+10 gives 54. It
            // reads pos + 2, so two bytes must exist after pos.
            return (byte)(data[pos] + data[pos + 1] + data[pos + 2]);
        }
        /// <summary>
        /// Wrapper for seek results.
        /// </summary>
        internal sealed class ChainCursor
        {
            private DeflateCodec.HashChain chain;
            private int distance;
            private int state;
            internal ChainCursor(DeflateCodec.HashChain chain, int distance)
            {
                this.chain = chain;
                this.distance = distance;
            }
            
            internal int Distance
            {
                get
                {
                    return this.distance;
                }
            }
            /// <summary>
            /// The first call yields the starting distance. Each later call adds the stored link
            /// step, and stops when the step is 0 or the distance exceeds size.
            /// </summary>
            internal bool MoveNext()
            {
                if (state == 0)
                {
                    state = 1;
                    return true;
                }
                if (state == 1)
                {
                    // position - distance is the earlier position, and modulo size gives the slot
                    // its link was stored in at insert.
                    ushort step = this.chain.links[(this.chain.position - distance) % this.chain.size];
                    if (step != 0)
                    {
                        this.distance += step;
                        if (distance <= this.chain.size)
                        {
                            return true;
                        }
                    }
                    this.state = 2;
                }
                return false;
            }
        }
    }
    /// <summary>
    /// A sliding buffer, used for input data.
    /// </summary>
    private sealed class SlidingWindow
    {
        /// <summary>
        /// The data limit.
        /// </summary>
        private int size;
        /// <summary>
        /// The data.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Data volume in the window.
        /// </summary>
        private int count;
        /// <summary>
        /// Create a window of the given size.
        /// </summary>
        public SlidingWindow(int size)
        {
            this.size = size;
            // Two bytes more, so the triple key of the last positions stays inside.
            this.buffer = new byte[size + 2];
            count = 0;
        }
        /// <summary>
        /// The underlying data.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                return this.buffer;
            }
        }
        /// <summary>
        /// The size of the window.
        /// </summary>
        public int Size
        {
            get
            {
                return this.size;
            }
        }
        /// <summary>
        /// The current amount of data.
        /// </summary>
        public int Count
        {
            get
            {
                return this.count;
            }
        }
        /// <summary>
        /// Copy data into the window.
        /// </summary>
        public void Append(byte[] data, int offset, int length)
        {
            // Callers keep Count + length within Size. FindMatches slides the window first to
            // ensure this.
            System.Array.Copy(data, offset, this.buffer, count, length);
            count += length;
        }
        /// <summary>
        /// Copy data down.
        /// </summary>
        public void Slide(int amount)
        {
            // Drops the first amount bytes. amount must be between 0 and Count.
            System.Array.Copy(this.buffer, amount, this.buffer, 0, this.Count - amount);
            count -= amount;
        }
    }
    /// <summary>
    /// A list of literal and match tokens with their extra bits.
    /// </summary>
    public sealed class TokenBuffer
    {
        /// <summary>
        /// Number input bytes this has.
        /// </summary>
        internal int uncompressedLength;
        /// <summary>
        /// The token list.
        /// </summary>
        internal System.Collections.ArrayList symbols = new System.Collections.ArrayList();
        /// <summary>
        /// The token extra lengths.
        /// </summary>
        internal System.Collections.ArrayList extraBits = new System.Collections.ArrayList();
        /// <summary>
        /// Create a description of uncompressed data.
        /// </summary>
        public TokenBuffer()
        {
        }
        /// <summary>
        /// Add a new char.
        /// </summary>
        public void AddLiteral(byte value)
        {
            // Every symbol is boxed as ushort, and the readers cast back to ushort, so other types
            // would fail there.
            this.symbols.Add((ushort)value);
            // And get the length right.
            this.uncompressedLength++;
        }
        /// <summary>
        /// Add a new match.
        /// </summary>
        /// <param name="distance">The distance.</param>
        /// <param name="length">The length.</param>
        public void AddMatch(int distance, int length)
        {
            // A distance must be 1 to 32768 and a length 3 to 258. Anything outside throws before
            // the buffer changes.
            if (distance < 1 || distance > 32768)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            if (length < 3 || length > 258)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            // Split the length and the distance into a code
            // and the bits after it.
            int lengthCode, lengthExtra, lengthExtraBits;
            DeflateTables.LengthCode(length, out lengthCode, out lengthExtra, out lengthExtraBits);
            int distanceCode, distanceExtra, distanceExtraBits;
            DeflateTables.DistanceCode(distance, out distanceCode, out distanceExtra, out distanceExtraBits);
            // Four symbols and two extraBits entries per match, in this order. CountSymbols and
            // WriteTokens rely on it.
            this.symbols.Add((ushort)lengthCode);
            this.symbols.Add((ushort)lengthExtra);
            this.extraBits.Add((byte)lengthExtraBits);
            this.symbols.Add((ushort)distanceCode);
            this.symbols.Add((ushort)distanceExtra);
            this.extraBits.Add((byte)distanceExtraBits);
            this.uncompressedLength += length;
        }
        /// <summary>
        /// The end marker adds no uncompressed length, so adding it after the length check keeps
        /// that check valid.
        /// </summary>
        internal void AddEndOfBlock()
        {
            // A data 'char' that does not exist.
            this.symbols.Add((ushort)256);
        }
    }
    /// <summary>
    /// Writes bits to a stream in 1, 2 or more bit chunks.
    /// </summary>
    private sealed class BitWriter
    {
        /// <summary>
        /// Bit storage.
        /// </summary>
        private uint bits;
        /// <summary>
        /// Number of bits valid.
        /// </summary>
        private int bitCount;
        /// <summary>
        /// The output stream.
        /// </summary>
        private System.IO.Stream stream;
        /// <summary>
        /// Create a stream to output bits to.
        /// </summary>
        internal BitWriter(System.IO.Stream stream)
        {
            this.stream = stream;
        }
        /// <summary>
        /// The output stream.
        /// </summary>
        internal System.IO.Stream Stream
        {
            get
            {
                return this.stream;
            }
        }
        /// <summary>
        /// The number of free bits in the current partial output byte.
        /// </summary>
        internal int PendingBits
        {
            get
            {
                // Free bits in the partial byte: bitCount 3 gives 5, and bitCount 0 gives 0.
                return (32 - bitCount) % 8;
            }
        }
        /// <summary>
        /// Add a single bit.
        /// </summary>
        internal void WriteBit(bool value)
        {
            this.WriteBits(value ? 1 : 0, 1);
        }
        /// <summary>
        /// Add bits.
        /// </summary>
        /// <param name="value">The bits to add.</param>
        /// <param name="count">The number of bits.</param>
        internal void WriteBits(int value, int count)
        {
            // Place the bits above those already held.
            uint pending = this.bits | checked((uint)value) << this.bitCount;
            // Increase the amount of data available.
            int total = bitCount + count;
            // Output all whole bytes available.
            while (total >= 8)
            {
                // Bits go out low bit first, and fewer than 8 wait between calls. value must be
                // non-negative, since the checked cast throws otherwise, and it must fit in count
                // bits, since higher bits are not masked.
                this.Stream.WriteByte((byte)pending);
                pending >>= 8;
                total -= 8;
            }
            bits = pending;
            bitCount = total;
        }
        /// <summary>
        /// Reverse a number and add it, when Huffman codes need reversing.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <param name="count">The number of bits.</param>
        internal void WriteReversedBits(int value, int count)
        {
            // Reverses the low count bits, so value 0b110 with count 3 becomes 0b011.
            int reversed = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                reversed <<= 1;
                reversed |= value & 1;
                value >>= 1;
            }
            this.WriteBits(reversed, count);
        }
        /// <summary>
        /// Flush the partial byte.
        /// </summary>
        internal void FlushBits()
        {
            // Pads with zero bits to the byte boundary. Does nothing when already aligned.
            if (this.bitCount > 0)
            {
                this.Stream.WriteByte((byte)this.bits);
                this.bits = 0;
                this.bitCount = 0;
            }
        }
    }
}
