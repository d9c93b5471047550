// Stand-in for the NetSparkleUpdater packages, which are not served here: the enums that the
// updater's callers and this stand-in use.
namespace NetSparkleUpdater.Enums;

public enum SecurityMode
{
    OnlyVerifySoftwareDownloads,
}

public enum UpdateStatus
{
    UpdateAvailable,
    UpdateNotAvailable,
    CouldNotDetermine,
}
