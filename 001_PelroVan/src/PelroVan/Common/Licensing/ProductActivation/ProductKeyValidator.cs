using System;
using Pelrovan.Common.Security.Cryptography;

namespace Pelrovan.Common.Licensing.ProductActivation
{
	public static class ProductKeyValidator
	{
		/// <summary>
		/// Check if activation key is valid by key checksum
		/// </summary>
		/// <param name="key">Product key parse from key file or enter by users</param>
		/// <returns>True if the checksum of the key is valid</returns>
		public static bool IsKeyValid(string key)
		{
			try
			{
				if (key == null)
				{
					return false;
				}
				int index = key.LastIndexOf("-");

				if (index <= 0)
				{
					return false;
				}

				uint checksum;

				if (!UInt32.TryParse(key.Substring(index + 1, key.Length - index - 1), out checksum))
				{
					return false;
				}

				return ChecksumGenerator.CalculateChecksum(key.Substring(0, index)) == checksum;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
