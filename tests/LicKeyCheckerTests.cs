/*
 * Checks how LicKeyChecker.GetCode turns a key into a number, where zero means the key is invalid.
 */
using Xunit;

namespace Pendulum.AppRegistration.Tests
{
  public class LicKeyCheckerTests
  {
    [Fact]
    public void GetCodeReadsHexPairsLowestFirstIgnoringSpacesAndDashes()
    {
      LicKeyChecker checker = new LicKeyChecker();
      // Pair 01 becomes the lowest byte, so these eight pairs read 0x0807060504030201.
      Assert.Equal(0x0807060504030201UL, checker.GetCode("0102-0304 0506-0708"));
    }

    [Fact]
    public void GetCodeGivesZeroForBadKeys()
    {
      LicKeyChecker checker = new LicKeyChecker();
      Assert.Equal(0UL, checker.GetCode("0102030405060708AA"));
      Assert.Equal(0UL, checker.GetCode("01020304050607G8"));
    }
  }
}
