/*
 * License tiers with gapped values from Demo 1 to Administrator 20, so tiers compare numerically:
 * Partner (5) > Customer (3); zero is not a named tier.
 */
using System.ComponentModel;

namespace Pelrovan.Common.Licensing
{
 public enum LicenseLevel
 {
  [Description("Demo")]
  Demo = 1,
  [Description("Customer")]
  Customer = 3,
  [Description("Partner")]
  Partner = 5,
  [Description("Internal")]
  Internal = 10,
  [Description("Administrator")]
  Administrator = 20
 }
}
