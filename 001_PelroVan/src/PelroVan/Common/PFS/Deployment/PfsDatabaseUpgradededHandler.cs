/*
 * Handler delegate taking a sender and PfsUpgradeEventArgs, for database upgrade events.
 */
namespace Pelrovan.Common.PFS.Deployment
{
    public delegate void PfsDatabaseUpgradededHandler(object sender, PfsUpgradeEventArgs e);
}
