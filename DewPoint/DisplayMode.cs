namespace DewPoint
{
    /// <summary>
    /// Which gauge the main page shows for the entered temperature. Error comes first, so the first
    /// evaluation always differs from the start value and sets the gauges up.
    /// </summary>
    public enum DisplayMode
    {
        Error,
        Comfort,
        HeatIndex,
        WindChill
    }
}
