namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// A link from an event of one bean to a method of another. Its name holds every part, in the
    /// form that WelmeRenNetService.SplitLink reads back.
    /// </summary>
    public class LinkInfos
    {
        /// <summary>
        /// Parts of a link name. Neither holds '|', on which container events are split, nor a
        /// character that HTML encoding changes.
        /// </summary>
        public const string LINK_NAME_MAIN_SEPARATOR = "::";
        public const string LINK_NAME_CALLBACK_SEPARATOR = ";";

        private string name;

        public LinkInfos(string source, string srcEvent, string destination, string dstMethod, string[] callbacks)
        {
            this.name = string.Join(LINK_NAME_MAIN_SEPARATOR, new string[] { "LINK", source, srcEvent, destination, dstMethod });
            if (callbacks != null && callbacks.Length > 0)
                this.name += LINK_NAME_MAIN_SEPARATOR + string.Join(LINK_NAME_CALLBACK_SEPARATOR, callbacks);
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }
    }
}
