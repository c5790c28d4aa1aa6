/*
 * Checks that LicFileData text survives a Serialize and UnSerialize round trip, and that
 * UnSerialize refuses malformed text.
 */
using Xunit;

namespace Pendulum.AppRegistration.Tests
{
  public class LicFileDataTests
  {
    [Fact]
    public void SerializeRoundTripsEveryField()
    {
      // A negative LicType shows that signed values round-trip too.
      LicFileData data = new LicFileData { LicAppID = "APP-7", LicType = -2, LicUsers = 25, LicOwner = "Jane Roe",
                                           LicExpYear = 2031, LicExpMonth = 4, LicExpDay = 30 };
      LicFileData read = new LicFileData();

      Assert.True(read.UnSerialize(data.Serialize()));
      Assert.Equal(data.Serialize(), read.Serialize());
      Assert.Equal("Jane Roe", read.LicOwner);
      Assert.Equal(2031u, read.LicExpYear);
    }

    [Fact]
    public void UnSerializeRefusesWrongLineCountAndNonNumbers()
    {
      LicFileData read = new LicFileData();
      // Six CRLF-separated lines instead of seven; the next input has seven lines but a
      // non-numeric users line.
      Assert.False(read.UnSerialize("APP\r\n1\r\n5\r\nOwner\r\n2030\r\n12"));
      Assert.False(read.UnSerialize("APP\r\n1\r\nmany\r\nOwner\r\n2030\r\n12\r\n31"));
    }
  }
}
