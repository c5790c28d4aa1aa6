/*
 * Issues a licence file from fixed data with RSA_KernelLic.Save, then checks LicFileChecker.Load.
 * Load accepts the licence when it is written with the public.key beside the test binaries. It
 * refuses an empty path, a missing file and a licence written with a newly created key pair. Each
 * test writes to a random temp path through Issue and deletes that file at the end.
 */
using System;
using System.IO;
using Xunit;

namespace Pendulum.AppRegistration.Tests
{
  public class LicFileCheckerTests
  {
    private static readonly LicFileData m_Data = new LicFileData { LicAppID = "APP-7", LicType = 3, LicUsers = 12, LicOwner = "Jane Roe",
                                                                   LicExpYear = 2030, LicExpMonth = 11, LicExpDay = 9 };

    private static string Issue(byte[] packedPuK)
    {
      string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Assert.True(RSA_KernelLic.Save(path, "Licence for Jane Roe", m_Data.Serialize(), packedPuK));
      return path;
    }

    [Fact]
    public void LoadReadsALicenceIssuedWithThePublicKey()
    {
      string path = Issue(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "public.key")));
      LicFileChecker checker = new LicFileChecker();

      Assert.True(checker.Load(path));
      // Comparing the serialized text checks every field in one assertion.
      Assert.Equal(m_Data.Serialize(), checker.LicData.Serialize());
      File.Delete(path);
    }

    [Fact]
    public void LoadRefusesEmptyPathMissingFileAndAnotherKeyPair()
    {
      string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      Assert.True(RSA_KernelLic.CreateKeys(dir));
      string path = Issue(File.ReadAllBytes(Path.Combine(dir, "public.key")));
      LicFileChecker checker = new LicFileChecker();

      Assert.False(checker.Load(""));
      Assert.False(checker.Load(Path.Combine(dir, "missing.lic")));
      // This licence was written with the new pair's public key, so Load refuses it.
      Assert.False(checker.Load(path));
      File.Delete(path);
      Directory.Delete(dir, true);
    }
  }
}
