using System;
using System.IO;
using Pendulum.AppRegistration;

namespace Example
{
  /// <summary>
  /// Example of the library's callers: the issuing side (keys, issue) and the application (read).
  /// </summary>
  class Program
  {
    static int Main(string[] args)
    {
      if (args.Length == 2 && args[0] == "keys")
        return Keys(args[1]);
      if (args.Length == 10 && args[0] == "issue")
        return Issue(args);
      if ((args.Length == 2 || args.Length == 3) && args[0] == "read")
        return Read(args);

      Console.WriteLine("Usage:");
      Console.WriteLine("  Example keys <folder>");
      Console.WriteLine("  Example issue <public key file> <licence file> <app id> <type> <users> <owner> <year> <month> <day>");
      Console.WriteLine("  Example read <licence file> [<licence key>]");
      return 1;
    }

    /// <summary>
    /// Creates the private and public key files in the given folder.
    /// </summary>
    private static int Keys(string dirPath)
    {
      if (!RSA_KernelLic.CreateKeys(dirPath))
      {
        Console.WriteLine("The keys could not be created in " + dirPath);
        return 1;
      }
      Console.WriteLine("Private key: " + Path.Combine(dirPath, "private.key"));
      Console.WriteLine("Public key: " + Path.Combine(dirPath, "public.key"));
      return 0;
    }

    /// <summary>
    /// Writes a licence file from the arguments with the given public key.
    /// </summary>
    private static int Issue(string[] args)
    {
      LicFileData data = new LicFileData();
      data.LicAppID    = args[3];
      data.LicType     = Convert.ToInt32(args[4]);
      data.LicUsers    = Convert.ToUInt32(args[5]);
      data.LicOwner    = args[6];
      data.LicExpYear  = Convert.ToUInt32(args[7]);
      data.LicExpMonth = Convert.ToUInt32(args[8]);
      data.LicExpDay   = Convert.ToUInt32(args[9]);

      if (!RSA_KernelLic.Save(args[2], "Licence for " + data.LicOwner, data.Serialize(), File.ReadAllBytes(args[1])))
      {
        Console.WriteLine("The licence file could not be written: " + args[2]);
        return 1;
      }
      Console.WriteLine("Licence file written: " + args[2]);
      return 0;
    }

    /// <summary>
    /// Reads a licence file as an application does, and the licence key when one is given.
    /// </summary>
    private static int Read(string[] args)
    {
      LicFileChecker checker = new LicFileChecker();
      if (!checker.Load(args[1]))
      {
        Console.WriteLine("Not a valid licence file: " + args[1]);
        return 1;
      }
      LicFileData data = checker.LicData;
      Console.WriteLine("LicAppID: "    + data.LicAppID);
      Console.WriteLine("LicType: "     + data.LicType);
      Console.WriteLine("LicUsers: "    + data.LicUsers);
      Console.WriteLine("LicOwner: "    + data.LicOwner);
      Console.WriteLine("LicExpYear: "  + data.LicExpYear);
      Console.WriteLine("LicExpMonth: " + data.LicExpMonth);
      Console.WriteLine("LicExpDay: "   + data.LicExpDay);

      if (args.Length == 3)
      {
        ulong code = new LicKeyChecker().GetCode(args[2]);
        if (code == 0)
        {
          Console.WriteLine("The licence key is not valid: " + args[2]);
          return 1;
        }
        Console.WriteLine("Licence key: " + code);
      }
      return 0;
    }
  }
}
