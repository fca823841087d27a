namespace WelriRix
{
    /// <summary>
    /// Definitions of the WPF client
    /// </summary>
    public static class DEF
    {
        /// <summary>
        /// Group sub-device IDs (Link.uc1GroupSubDeviceID) that have their own actual-value panel
        /// (ActualValuesViewStaticContent_00/_2/_3/_100/_101/_205)
        /// </summary>
        public enum enuGroupSubDeviceIDs
        {
            DEVICE = 0,
            THYFLOW = 2,
            THYMO = 3,
            DI = 100,
            DO = 101,
            USBDISPENCER = 205,
        }
    }
}
