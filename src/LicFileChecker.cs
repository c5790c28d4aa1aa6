using Pendulum.AppRegistration.Properties;
using System.IO;

namespace Pendulum.AppRegistration
{
  /// <summary>
  /// Class to interface with a Licence File.
  /// </summary>
  public class LicFileChecker
  {
    private LicFileData m_LicData = new LicFileData();

    /// <summary>
    /// Loads the private key from the application and decrypts the licence file
    /// located at the given path.
    /// On reading of the file the license data is accessed by the LicData object.
    /// </summary>
    /// <param name="path">The path to the licence file</param>
    /// <returns>Returns true if the Licence File was loaded/accessed successfully. FALSE if otherwise</returns>
    public bool Load(string path)
    {
      // The key must pair with the public key used by RSA_KernelLic.Save to write the file, or
      // Load returns false.
      byte[] privateKey = Properties.Resource.kprv;
      string data = "";
      if (RSA_KernelLic.Load(path, privateKey, ref data))
      {
        // On a parse failure part of m_LicData may already hold new values, because UnSerialize
        // assigns fields one by one.
        return m_LicData.UnSerialize(data);
      }
      return false;
    }

    /// <summary>
    /// Gets the license data from the license file accessed with Load()
    /// </summary>
    public LicFileData LicData
    {
      get
      {
        return m_LicData;
      }
    }
  }
}
