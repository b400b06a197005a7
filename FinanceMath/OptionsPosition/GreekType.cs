namespace FinanceMath.OptionsPosition
{
    /// <summary>
    /// The kind of a position's leg.
    /// </summary>
    public enum GreekType { Call, Put, Stock };
}
