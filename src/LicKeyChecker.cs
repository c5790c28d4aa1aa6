using System;

namespace Pendulum.AppRegistration
{
  /// <summary>
  /// Class to deserialize a License Key.
  /// </summary>
  public class LicKeyChecker
  {
    /// <summary>
    /// Deserialize a license key into an unsigned long integer (64bits)
    /// </summary>
    /// <param name="key">License Key to deserialize.</param>
    /// <returns>The deserialized Key in numeric form.  0 if the key is not valid</returns>
    public ulong GetCode(string key)
    {
      // Spaces and dashes only group the digits. Sixteen hex digits must remain, one pair per
      // byte. A null key throws here, outside the try.
      key = key.Replace(" ", "");
      key = key.Replace("-", "");
      if (key.Length != 16)
        return 0;
      try
      {
        ulong keyVal = 0;
        for (int i = 0; i < 8; i++)
        {
          ulong c = Convert.ToByte(key.Substring(i * 2, 2), 16);
          // The first hex pair becomes the lowest byte, so "0100000000000000" yields 1.
          keyVal = keyVal | (c << (i * 8));
        }
        return keyVal;
      }
      catch (Exception)
      {
      }
      return 0;
    }
  }
}
