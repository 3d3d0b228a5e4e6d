namespace TallaNix.MetaData
{
    public static class FolderIDs
    {
        /// <summary>
        /// Folder ID value named HeapBeg.
        /// </summary>
        public const int HeapBeg = 500;
    }
}
