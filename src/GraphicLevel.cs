namespace GameProcess
{
    /// <summary>
    /// 画质等级
    /// </summary>
    public enum GraphicLevel
    {
        /// <summary>
        /// Ordered from lowest to highest quality, so the numeric value rises with quality.
        /// </summary>
        Low,
        Medium,
        High,
    }
}
