/*
 * Handler delegate taking a sender and PfsUpgradeEventArgs, for database upgrade events.
 */
namespace Pelrovan.Common.PFS.Deployment
{
    public delegate void PfsDatabaseUpgradedHandler(object sender, PfsUpgradeEventArgs e);
}
