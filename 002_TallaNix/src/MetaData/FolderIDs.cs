namespace TallaNix.MetaData
{
    public static class FolderIDs
    {
        /// <summary>
        /// Generated folder ids start above this value.
        /// </summary>
        public const int HeapBeg = 500;
    }
}
