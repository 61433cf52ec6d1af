/// <summary>
/// The decompressor of packaged resources. It is not written: the packaged resources of this
/// product stay unread here.
/// </summary>
internal static class ag {
    public static void pa(System.IO.Stream input, System.IO.Stream output) {
        throw new System.NotSupportedException("Compressed resources cannot be read.");
    }
}
