/*
 * Handler delegate taking a sender and PfsUpgradeEventArgs, for database object upgrade events.
 */
namespace Pelrovan.Common.PFS.Deployment
{
    public delegate void PfsDatabaseObjectsUpgradedHandler(object sender, PfsUpgradeEventArgs e);
}
