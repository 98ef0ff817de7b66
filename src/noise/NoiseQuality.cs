namespace noise
{
    /// <summary>
    /// The order runs from fastest to best quality; values are implicit.
    /// </summary>
    public enum NoiseQuality
    {
        QUALITY_FAST, ///< Fast noise quality.
        QUALITY_STD,  ///< Standard noise quality.
        QUALITY_BEST  ///< Best noise quality.
    }
}
