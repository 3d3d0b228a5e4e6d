namespace TallaNix.MetaData
{
    /// <summary>
    /// тип тега
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// The Status, Analog and Accum members are numbered 1, 2 and 3, unlike the TagTypeSet bit
        /// values 1, 2 and 4.
        /// </summary>
        None = 0,

        /// <summary>
        /// Status
        /// </summary>
        Status,

        /// <summary>
        /// Analog
        /// </summary>
        Analog,

        /// <summary>
        /// Accum
        /// </summary>
        Accum,
    }
}
