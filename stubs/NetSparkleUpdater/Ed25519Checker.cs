// Stand-in for the NetSparkleUpdater packages, which are not served here: the signature checker
// that the updater is given. With SecurityMode.OnlyVerifySoftwareDownloads only downloads are
// verified, and this stand-in downloads nothing, so there is nothing to check.
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.SignatureVerifiers;

public class Ed25519Checker
{
    public Ed25519Checker(SecurityMode securityMode, string publicKey = null, string publicKeyFile = null)
    {
    }
}
