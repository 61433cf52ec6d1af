/// <summary>
/// Decrypts a DES-encrypted stream whose header may be XOR-masked, optionally decompresses it, and
/// returns the plaintext in a memory stream rewound to the start. The header carries the
/// compression flag, a signature, the IV and, optionally, the key. When the key is absent, it is
/// taken from the executing assembly's public key, and that same key supplies the RSA parameters
/// used to check a SHA-1 signature of the output. Decrypt is the entry point; the static helpers
/// slice and parse the key blob, copy streams and verify the hash.
/// </summary>
internal class LicenseReader {
    private static byte[] publicKeyMagic;
    private static byte[] privateKeyMagic;
    static LicenseReader() {
        // "RSA1" and "RSA2" key blob signatures.
        publicKeyMagic = new byte[] { 82, 83, 65, 49 };
        privateKeyMagic = new byte[] { 82, 83, 65, 50 };
    }
    public LicenseReader() {
    }
    public static System.IO.MemoryStream Decrypt(System.IO.Stream input) {
        System.IO.BinaryReader reader = new System.IO.BinaryReader(input);
        System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
        // The input is read in this order: a mask flag, a 16-bit header length, the header bytes,
        // then six mask bytes when the flag is set; everything after that is ciphertext.
        bool masked = reader.ReadBoolean();
        int headerLength = reader.ReadUInt16();
        byte[] header = new byte[headerLength];
        reader.Read(header, 0, headerLength);
        byte[] mask;
        int index;
        if (masked) {
            mask = new byte[6];
            reader.Read(mask, 0, 6);
            for (index = 0; index < headerLength; index++) {
                // The six mask bytes repeat across the header, so header byte 7 is XORed with mask
                // byte 1.
                header[index] = (byte)(header[index] ^ mask[index % 6]);
            }
        }
        System.IO.BinaryReader headerReader = new System.IO.BinaryReader(new System.IO.MemoryStream(header, false));
        // A leading length-prefixed string is read and discarded only to get past it.
        headerReader.ReadString();
        bool compressed = headerReader.ReadBoolean();
        int signatureLength = headerReader.ReadInt32();
        byte[] signature = new byte[signatureLength];
        headerReader.Read(signature, 0, signatureLength);
        bool hasKey = headerReader.ReadBoolean();
        int ivLength = headerReader.ReadByte();
        byte[] iv = new byte[ivLength];
        headerReader.Read(iv, 0, ivLength);
        des.IV = iv;
        int keyLength = headerReader.ReadByte();
        byte[] key = new byte[keyLength];
        // Key bytes are present in the header only when hasKey is set; otherwise keyLength still
        // sizes the buffer that is filled from the public key below.
        if (hasKey) {
            headerReader.Read(key, 0, keyLength);
        }
        System.Security.Cryptography.RSACryptoServiceProvider rsa = null;
        System.Reflection.Assembly assembly;
        System.Reflection.AssemblyName assemblyName;
        byte[] publicKey;
        if (!hasKey) {
            assembly = System.Reflection.Assembly.GetExecutingAssembly();
            assemblyName = assembly.GetName();
            publicKey = assemblyName.GetPublicKey();
            // Only a 160-byte key is accepted, which is the length ReadRsaParameters treats as the
            // public blob form.
            if (publicKey == null || publicKey.Length != 160) {
                throw new System.InvalidOperationException();
            }
            // keyLength must be at most 148 for this copy to fit inside the public key, and at
            // least 6 for key[5] to exist; otherwise these lines throw.
            System.Buffer.BlockCopy((System.Array)publicKey, 12, (System.Array)key, 0, keyLength);
            key[5] |= 128;
            // An RSA provider is created only on this path, so the signature check below runs only
            // when the key came from the assembly.
            rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
            rsa.ImportParameters(ReadRsaParameters(publicKey));
        }
        // DES takes an 8-byte key and IV, so keyLength and ivLength must be 8 or these setters
        // throw.
        des.Key = key;
        System.IO.MemoryStream output = new System.IO.MemoryStream();
        // The decryptor reads from the reader's underlying stream, which at this point sits just
        // past the header and the mask.
        using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(reader.BaseStream, des.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read)) {
            if (compressed) {
                ag.pa(cryptoStream, output);
            } else {
                CopyStream(cryptoStream, output);
            }
        }
        if (rsa != null) {
            // Rewinding is needed because ComputeHash reads from the current position to the end;
            // the stream is rewound again afterwards so the caller reads from the start.
            output.Position = 0L;
            if (!VerifySignature(rsa, output, signature)) {
                throw new System.InvalidOperationException();
            }
        }
        output.Position = 0L;
        return output;
    }
    /// <summary>
    /// Returns null instead of throwing when the range runs past the end of the data, so a short
    /// blob surfaces as an ArgumentNullException from Array.Reverse in ReadRsaParameters.
    /// </summary>
    private static byte[] Slice(byte[] data, int offset, int length) {
        if (data == null || data.Length < offset + length) {
            return null;
        }
        byte[] result = new byte[length];
        System.Array.Copy((System.Array)data, offset, (System.Array)result, 0, length);
        return result;
    }
    /// <summary>
    /// Copies in 4096-byte chunks until Read returns zero, which marks the end of the source.
    /// </summary>
    private static void CopyStream(System.IO.Stream source, System.IO.Stream destination) {
        int bufferSize = 4096;
        byte[] buffer = new byte[bufferSize];
        while (true) {
            int read = source.Read(buffer, 0, buffer.Length);
            if (read <= 0) {
                return;
            }
            destination.Write(buffer, 0, read);
        }
    }
    private static System.Security.Cryptography.RSAParameters ReadRsaParameters(byte[] blob) {
        // A 160-byte blob is parsed as a public key with its magic at offset 20, and any other
        // length as a private key with its magic at offset 8; a missing magic yields default
        // parameters with no exponent or modulus.
        bool isPublic = blob.Length == 160;
        if (isPublic && !HasMagic(blob, publicKeyMagic, 20)) {
            return default(System.Security.Cryptography.RSAParameters);
        }
        if (!isPublic && !HasMagic(blob, privateKeyMagic, 8)) {
            return default(System.Security.Cryptography.RSAParameters);
        }
        System.Security.Cryptography.RSAParameters parameters;
        parameters = default(System.Security.Cryptography.RSAParameters);
        int offset = isPublic ? 20 : 8;
        // The 8 bytes that start at the magic are skipped, then each field is reversed into the
        // big-endian order RSAParameters expects; for a 160-byte blob the exponent spans bytes 28
        // to 31 and the modulus spans bytes 32 to 159, ending exactly at the blob's end.
        offset += 8;
        int length = 4;
        parameters.Exponent = Slice(blob, offset, length);
        System.Array.Reverse(parameters.Exponent);
        offset += length;
        length = 128;
        parameters.Modulus = Slice(blob, offset, length);
        System.Array.Reverse(parameters.Modulus);
        if (isPublic) {
            return parameters;
        }
        // Private blobs go on with P, Q, DP, DQ and InverseQ of 64 bytes each and then D of 128
        // bytes, so D ends at byte 596.
        offset += length;
        length = 64;
        parameters.P = Slice(blob, offset, length);
        System.Array.Reverse(parameters.P);
        offset += length;
        length = 64;
        parameters.Q = Slice(blob, offset, length);
        System.Array.Reverse(parameters.Q);
        offset += length;
        length = 64;
        parameters.DP = Slice(blob, offset, length);
        System.Array.Reverse(parameters.DP);
        offset += length;
        length = 64;
        parameters.DQ = Slice(blob, offset, length);
        System.Array.Reverse(parameters.DQ);
        offset += length;
        length = 64;
        parameters.InverseQ = Slice(blob, offset, length);
        System.Array.Reverse(parameters.InverseQ);
        offset += length;
        length = 128;
        parameters.D = Slice(blob, offset, length);
        System.Array.Reverse(parameters.D);
        return parameters;
    }
    /// <summary>
    /// The blob must hold at least offset plus the magic's length in bytes, or the indexing throws.
    /// </summary>
    private static bool HasMagic(byte[] blob, byte[] magic, int offset) {
        for (int index = 0; index < magic.Length; index++) {
            if (blob[index + offset] != magic[index]) {
                return false;
            }
        }
        return true;
    }
    private static bool VerifySignature(System.Security.Cryptography.RSACryptoServiceProvider rsa, System.IO.Stream data, byte[] signature) {
        System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
        byte[] hash;
        hash = sha1.ComputeHash(data);
        // The assembled name matches the SHA-1 hash above, and MapNameToOID gives VerifyHash the
        // identifier of the digest the signature covers.
        string algorithm = new string('S', 1);
        algorithm = string.Concat(algorithm, 'H');
        algorithm = string.Concat(algorithm, 'A');
        algorithm = string.Concat(algorithm, '1');
        return rsa.VerifyHash(hash, System.Security.Cryptography.CryptoConfig.MapNameToOID(algorithm), signature);
    }
}
