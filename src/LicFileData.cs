using System;
using System.Text.RegularExpressions;

namespace Pendulum.AppRegistration
{
  /// <summary>
  /// Data held in a licence file.
  /// </summary>
  public class LicFileData
  {
    public string        LicAppID      { get; set; }
    public int           LicType       { get; set; }
    public uint          LicUsers      { get; set; }
    public string        LicOwner      { get; set; }
    public uint          LicExpYear    { get; set; }
    public uint          LicExpMonth   { get; set; }
    public uint          LicExpDay     { get; set;}

    /// <summary>
    /// LicAppID and LicOwner must not contain this delimiter. An extra split changes the field
    /// count, and UnSerialize then returns false.
    /// </summary>
    private const string LIC_INFDELIM = "\r\n";

    /// <summary>
    /// Method for serializing the licence file data object.
    /// </summary>
    /// <returns>Returns serialized form of the licence file data object</returns>
    public string Serialize()
    {
      // There are seven fields in a fixed order with no trailing delimiter, and UnSerialize relies
      // on both. A null string adds nothing, so its line becomes empty.
      string data = "";
      data        += LicAppID                   + LIC_INFDELIM;
      data        += LicType.ToString()         + LIC_INFDELIM;
      data        += LicUsers.ToString()        + LIC_INFDELIM;
      data        += LicOwner                   + LIC_INFDELIM;
      data        += LicExpYear.ToString()      + LIC_INFDELIM;
      data        += LicExpMonth.ToString()     + LIC_INFDELIM;
      data        += LicExpDay.ToString();

      return data;
    }

    /// <summary>
    /// UnSerialize the given data into the license file data class.
    /// </summary>
    /// <param name="info">serialized data of the licence file as specified by the serialize method</param>
    /// <returns>TRUE if the data was read successfully FALSE if otherwise</returns>
    public bool UnSerialize(string info)
    {
      // The delimiter is used as a regex pattern; CR and LF are not metacharacters. Any count
      // other than seven is rejected.
      string[] l = Regex.Split(info, LIC_INFDELIM);
      if (l.Length != 7)
          return false;
      
      // Convert throws on text that is not numeric, on a negative uint or on overflow. Fields
      // assigned before the throw keep their new values.
      try
      {
        LicAppID               = l[0];
        LicType                = Convert.ToInt32(l[1]);
        LicUsers               = Convert.ToUInt32(l[2]);
        LicOwner               = l[3];
        LicExpYear             = Convert.ToUInt32(l[4]);
        LicExpMonth            = Convert.ToUInt32(l[5]);
        LicExpDay              = Convert.ToUInt32(l[6]);
        return true;
      }
      catch (Exception)
      {
      }
      return false;
    }
  }
}
