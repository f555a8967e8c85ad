/*
 * Member order mirrors System.IO.DriveType, from Unknown at 0 to RAMDisk at 6, so reordering
 * members would break an integer cast between the two.
 */
namespace Pelrovan.Common.Device
{
 /// <summary>
 /// This enum wraps the underlying .NET Framework DriveType enumeration and allows 
 /// to use it without a dependency on the .NET Framework directly.
 /// </summary>
 public enum DriveType
 {
  Unknown,
  NoRootDirectory,
  RemovableDisk,
  LocalDisk,
  NetworkDrive,
  CompactDisc,
  RAMDisk
 }
}
