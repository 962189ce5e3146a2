namespace JALVIVIK.SupportWizard
{
    /// <summary>
    /// The branding colors of the client (the values of the UI's ResourceCollection.Colors).
    /// </summary>
    internal static class Colors
    {
        /// <summary>
        /// Dark Orange.
        /// </summary>
        public static readonly Color OrangeDarkWM = Color.FromArgb(220, 125, 0);

        /// <summary>
        /// Color ADS BLX Blue.
        /// </summary>
        public static readonly Color AdsBlue = Color.FromArgb(19, 113, 195);

        /// <summary>
        /// Color ADS BLXE Green.
        /// </summary>
        public static readonly Color EnergyGreen = Color.FromArgb(50, 177, 118);
    }
}
