/// <summary>
/// Tables and Huffman helpers of the deflate encoder in DeflateCodec.
/// </summary>
internal static class DeflateTables {
    /// <summary>
    /// The fixed literal/length codes (not yet reversed).
    /// </summary>
    internal static readonly HuffmanCode[] FixedLiteralCodes;
    /// <summary>
    /// The fixed distance codes: 5 bits each.
    /// </summary>
    internal static readonly HuffmanCode[] FixedDistanceCodes;
    /// <summary>
    /// The order in which the code length code lengths are sent.
    /// </summary>
    internal static readonly int[] CodeLengthOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
    private static readonly int[] lengthBase = new int[] { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
    private static readonly int[] lengthExtraBits = new int[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
    private static readonly int[] distanceBase = new int[] { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
    static DeflateTables() {
        int[] literalLengths = new int[288];
        for (int i = 0; i < 288; i++) {
            literalLengths[i] = i < 144 ? 8 : (i < 256 ? 9 : (i < 280 ? 7 : 8));
        }
        FixedLiteralCodes = CanonicalCodes(literalLengths);
        int[] distanceLengths = new int[30];
        for (int i = 0; i < 30; i++) {
            distanceLengths[i] = 5;
        }
        FixedDistanceCodes = CanonicalCodes(distanceLengths);
    }
    /// <summary>
    /// Huffman code lengths for the symbol counts, none longer than maxBits; unused symbols get 0,
    /// a lone used symbol gets 1.
    /// </summary>
    internal static int[] CodeLengths(int[] counts, int maxBits) {
        int[] lengths = new int[counts.Length];
        System.Collections.Generic.List<int> used = new System.Collections.Generic.List<int>();
        for (int i = 0; i < counts.Length; i++) {
            if (counts[i] > 0) {
                used.Add(i);
            }
        }
        if (used.Count == 1) {
            lengths[used[0]] = 1;
        }
        if (used.Count < 2) {
            return lengths;
        }
        int[] weights = (int[])counts.Clone();
        while (true) {
            // Build the tree: the leaves first, then each merged node.
            System.Collections.Generic.List<long> weight = new System.Collections.Generic.List<long>();
            System.Collections.Generic.List<int> parent = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> active = new System.Collections.Generic.List<int>();
            foreach (int symbol in used) {
                active.Add(weight.Count);
                weight.Add(weights[symbol]);
                parent.Add(-1);
            }
            while (active.Count > 1) {
                active.Sort((a, b) => weight[a] != weight[b] ? weight[a].CompareTo(weight[b]) : a.CompareTo(b));
                int first = active[0], second = active[1];
                active.RemoveRange(0, 2);
                parent[first] = parent[second] = weight.Count;
                active.Add(weight.Count);
                weight.Add(weight[first] + weight[second]);
                parent.Add(-1);
            }
            bool fits = true;
            for (int leaf = 0; leaf < used.Count; leaf++) {
                int depth = 0;
                for (int node = leaf; parent[node] != -1; node = parent[node]) {
                    depth++;
                }
                lengths[used[leaf]] = depth;
                fits &= depth <= maxBits;
            }
            if (fits) {
                return lengths;
            }
            // Too deep: flatten the weights and build again.
            foreach (int symbol in used) {
                weights[symbol] = (weights[symbol] >> 1) | 1;
            }
        }
    }
    internal static int[] CodeLengths(int[] counts) {
        return CodeLengths(counts, 15);
    }
    /// <summary>
    /// Canonical Huffman codes for the code lengths.
    /// </summary>
    internal static HuffmanCode[] CanonicalCodes(int[] lengths) {
        int[] lengthCounts = new int[16];
        foreach (int length in lengths) {
            if (length > 0) {
                lengthCounts[length]++;
            }
        }
        int[] nextCode = new int[16];
        int code = 0;
        for (int bits = 1; bits < 16; bits++) {
            code = (code + lengthCounts[bits - 1]) << 1;
            nextCode[bits] = code;
        }
        HuffmanCode[] codes = new HuffmanCode[lengths.Length];
        for (int n = 0; n < lengths.Length; n++) {
            if (lengths[n] > 0) {
                codes[n].Code = nextCode[lengths[n]]++;
                codes[n].CodeLength = lengths[n];
            }
        }
        return codes;
    }
    internal static int CodedBits(int[] a, int[] b) {
        int sum = 0;
        for (int i = 0; i < a.Length; i++) {
            sum += a[i] * b[i];
        }
        return sum;
    }
    /// <summary>
    /// The bits of a block's symbols under the fixed codes.
    /// </summary>
    internal static int FixedCodedBits(int[] literalCounts, int[] distanceCounts) {
        int bits = 0;
        for (int i = 0; i < literalCounts.Length; i++) {
            bits += literalCounts[i] * FixedLiteralCodes[i].CodeLength;
        }
        for (int i = 0; i < distanceCounts.Length; i++) {
            bits += distanceCounts[i] * FixedDistanceCodes[i].CodeLength;
        }
        return bits;
    }
    /// <summary>
    /// Run-length codes the code lengths with 16 (repeat the previous), 17 and 18 (repeat zero),
    /// each repeat symbol followed by its extra value.
    /// </summary>
    internal static int[] RunLengthEncode(int[] lengths, int offset, int count) {
        System.Collections.Generic.List<int> encoded = new System.Collections.Generic.List<int>();
        int end = offset + count;
        int index = offset;
        while (index < end) {
            int length = lengths[index];
            int run = 1;
            while (index + run < end && lengths[index + run] == length) {
                run++;
            }
            if (length == 0 && run >= 3) {
                run = System.Math.Min(run, 138);
                encoded.Add(run >= 11 ? 18 : 17);
                encoded.Add(run - (run >= 11 ? 11 : 3));
                index += run;
            } else if (length != 0 && run >= 4) {
                run = System.Math.Min(run - 1, 6);
                encoded.Add(length);
                encoded.Add(16);
                encoded.Add(run - 3);
                index += 1 + run;
            } else {
                encoded.Add(length);
                index++;
            }
        }
        return encoded.ToArray();
    }
    /// <summary>
    /// The extra bits after a repeat symbol: 2 for 16, 3 for 17, 7 for 18.
    /// </summary>
    internal static int RepeatExtraBits(int symbol) {
        return symbol == 16 ? 2 : (symbol == 17 ? 3 : 7);
    }
    /// <summary>
    /// The deflate length code (257 to 285) of a match length, with its extra value and bits.
    /// </summary>
    internal static void LengthCode(int length, out int code, out int extra, out int extraBits) {
        int i = lengthBase.Length - 1;
        while (lengthBase[i] > length) {
            i--;
        }
        code = 257 + i;
        extra = length - lengthBase[i];
        extraBits = lengthExtraBits[i];
    }
    /// <summary>
    /// The deflate distance code (0 to 29) of a match distance, with its extra value and bits.
    /// </summary>
    internal static void DistanceCode(int distance, out int code, out int extra, out int extraBits) {
        int i = distanceBase.Length - 1;
        while (distanceBase[i] > distance) {
            i--;
        }
        code = i;
        extra = distance - distanceBase[i];
        extraBits = i < 2 ? 0 : i / 2 - 1;
    }
}
