namespace Client.Business
{
    /// <summary>
    /// The products whose packages DownloadViewModel syncs. The value is the type byte of the
    /// device's info reply; the name is the package's file prefix and, in lower case, its folder.
    /// </summary>
    public enum DeviceType
    {
        BRADEDEX_M3,
        BRADEDEX_M3_OLR,
        BRADEDEX_M2,
        BRADEDEX_M3_CHICKENTRACKER,
        BRADEDEX_LIVE_CLUBSYSTEM,
        BRADEDEX_LIVE_CLUBSYSTEM_BE,
        BRADEDEX_SMARTHUB5,
        BRADEDEX_SMARTHUB4
    }

    /// <summary>
    /// The first data byte of the reset command (246).
    /// </summary>
    public enum DeviceResetType
    {
        DefaultFactoryReset
    }
}
