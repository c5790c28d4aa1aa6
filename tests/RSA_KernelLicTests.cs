/*
 * Creates a key pair in a temp folder and checks that text coded with the public key decodes with
 * the private key. It also runs both self tests.
 */
using System.IO;
using Xunit;

namespace Pendulum.AppRegistration.Tests
{
  public class RSA_KernelLicTests
  {
    [Fact]
    public void CreateKeysWritesAMatchingPair()
    {
      string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      try
      {
        Assert.True(RSA_KernelLic.CreateKeys(dir));
        byte[] prK = File.ReadAllBytes(Path.Combine(dir, "private.key"));
        byte[] puK = File.ReadAllBytes(Path.Combine(dir, "public.key"));

        string coded = "";
        string decoded = "";
        // Code takes the public key bytes and Decode takes the private ones, each as read straight
        // from its file.
        Assert.True(RSA_KernelLic.Code("licence text", puK, ref coded));
        Assert.True(RSA_KernelLic.Decode(coded, prK, ref decoded));
        Assert.Equal("licence text", decoded);
      }
      finally
      {
        // This runs even when an assertion throws, so the temp folder is always removed.
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void SelfTestsPass()
    {
      Assert.True(RSA_Kernel.Test());
      Assert.True(RSA_KernelLic.Test());
    }
  }
}
