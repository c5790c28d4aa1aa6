using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml;

namespace Pendulum.AppRegistration
{
  /// <summary>
  /// A licence string goes through UTF-16, then RSA_Kernel, then hex, and is stored in XML. Keys
  /// are held as bytes packed by KeyPack.
  /// </summary>
  class RSA_KernelLic
  {
    /// <summary>
    /// The same XOR is applied on packing and unpacking, so KeyPack and KeyUnpack undo each other.
    /// </summary>
    private const byte KEY_PACKMASK = 0xAA;

    /// <summary>
    /// Encodes data to be sent out publicly for external use.
    /// The data is encoded to RSA Encoding and also converted to HEX encodeding for
    /// easy display.  This format can be used with the Decode method.
    /// </summary>
    /// <param name="data">The data interested in encoding</param>
    /// <param name="packedPuK">The public key to encode the license</param>
    /// <param name="result">Result to be displayed or sent out for customer licensing</param>
    /// <returns></returns>
    public static bool Code( string data, byte[] packedPuK, ref string result )
    {
      // Encoding.Unicode is UTF-16, so 10 characters become 20 bytes. Decode must use the same
      // encoding.
      byte[] bytes = Encoding.Unicode.GetBytes(data);      
      byte[] encr  = RSA_Kernel.Encrypt( bytes, KeyUnpack(packedPuK) );
      if (encr == null)
        return false;
      // Hex is two uppercase digits per byte, which is the form FromHex reads back.
      result = ToHex(encr);
      return true;
    }

    /// <summary>
    /// Decodes data that has been sent back in hex encoding.  This condenses back to the original 
    /// encryption of RSA.
    /// </summary>
    /// <param name="data">Data encoded in HEX Encoding from the Code method.</param>
    /// <param name="packedPrK">The private key to decode the license.</param>
    /// <param name="result">Result to be used to validate the license.</param>
    /// <returns></returns>
    public static bool Decode( string data, byte[] packedPrK, ref string result )
    {
      // A non-hex character makes FromHex throw, and Decode does not catch it. Load does.
      byte[] decr = RSA_Kernel.Decrypt( FromHex( data ), KeyUnpack(packedPrK) );
      if (decr == null)
        return false;
      result = Encoding.Unicode.GetString(decr);
      return true;
    }

    /// <summary>
    /// Creates application Private and Public Keys.
    /// Private key should be stored in the application, with the file obfuscated in any way possible.
    /// Public Key should be distributed to the customer for licensing purposes.
    /// </summary>
    /// <param name="dirPath">Key location</param>
    /// <returns></returns>
    public static bool CreateKeys( string dirPath )
    {
      try
      {
        string privKey = "";
        string pubKey = "";
        if (RSA_Kernel.CreateKeys(ref privKey, ref pubKey))
        {
          // public.key is written only after private.key succeeds, so a failure can leave
          // private.key without a partner. The paths are joined with a backslash.
          if (WriteKeyFile(dirPath + "\\private.key", privKey))
          {
            return WriteKeyFile(dirPath + "\\public.key", pubKey);
          }
        }
      }
      catch (Exception ) 
      {
      }
      return false;
    }

    /// <summary>
    /// Creates a type of license file designed for the application.
    /// The Public Key should always match the private key that is obfuscated in the 
    /// application for proper operation.
    /// </summary>
    /// <param name="path">The Path to write out the licence file</param>
    /// <param name="hdr">Header text of the licence file</param>
    /// <param name="data">Data to create License.  This is written in HEX encoding</param>
    /// <param name="packedPuK">The Public Key for the application.</param>
    /// <returns></returns>
    public static bool Save(string path, string hdr, string data, byte[] packedPuK)
    {
      try
      {
        XmlDocument doc = new XmlDocument();
        // The layout is a declaration, then root with header followed by license. Load looks only
        // at direct children of root named license.
        XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
        doc.AppendChild(docNode);
        XmlElement rootNode = doc.CreateElement("", "root", "");
        XmlNode retNode = doc.AppendChild(rootNode);
        rootNode = doc.CreateElement("", "header", "");
        rootNode.InnerText = hdr;
        retNode.AppendChild(rootNode);
        rootNode = doc.CreateElement("", "license", "");

        string codedData = "";
        // The header is stored as plain text; only data is encrypted. If Code fails, no file is
        // written.
        if (Code(data, packedPuK, ref codedData))
        {
          rootNode.InnerText = codedData;
          retNode.AppendChild(rootNode);
          doc.Save(path);
          return true;
        }
      }
      catch (Exception ) { }
      return false;
    }

    /// <summary>
    /// Load a license file created and obfuscated in the application. 
    /// </summary>
    /// <param name="path">The path to the license file</param>
    /// <param name="packedPrK">The private key obfuscated in the application</param>
    /// <param name="data">The license data as stored in the license file</param>
    /// <returns></returns>
    public static bool Load(string path, byte[] packedPrK, ref string data)
    {
      try
      {
        if ((path == null) || 0 == path.Length)
        {
          return false;
        }

        XmlDocument doc = new XmlDocument();
        // With no resolver, external entities and DTDs are not fetched while loading.
        doc.XmlResolver = null;
        doc.Load(path);
        if (doc.DocumentElement == null)
        {
          return false;
        }
        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
          // The first license element that decodes wins. One that returns false is skipped, but
          // one that throws ends the loop through the catch.
          if ((node.Name == "license") && (node.FirstChild != null) && Decode(node.FirstChild.Value, packedPrK, ref data))
          {
              return true;
          }

        }
      }
      catch (Exception ) { }
      return false;
    }

    /// <summary>
    /// Performs and Tests the License Methods.
    /// </summary>
    /// <returns></returns>
    public static bool Test()
    {
      string privateKey = "";
      string publicKey = "";
      Random rnd    = new Random();
      string testStr;

      for (int i = 0; i < 32; i++)
      {
        if (!RSA_Kernel.CreateKeys(ref privateKey, ref publicKey))
          return false;

        byte[] packedPrK = KeyPack(privateKey);
        byte[] packedPuK = KeyPack(publicKey);

        // Test strings join 2 to 31 random non-negative ints, so they hold digits only.
        int numCnt = rnd.Next(2, (32));
        testStr = "";
        for (int n = 0; n < numCnt; n++)
        {
          testStr = testStr + rnd.Next().ToString();
        }

        string codedStr = "";
        string decodedStr = "";

        if ( !Code( testStr, packedPuK, ref codedStr ) ||
              !Decode( codedStr, packedPrK, ref decodedStr) )
          return false;
        if (testStr.Length != decodedStr.Length)
          return false;
        if (testStr != decodedStr)
          return false;

      }
      return true;
    }

    static private byte[] FromHex(string hex)
    {
      // An odd-length string drops its last character: "ABC" gives the single byte 0xAB. Non-hex
      // pairs throw.
      byte[] raw = new byte[hex.Length / 2];
      for (int i = 0; i < raw.Length; i++)
      {
          raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
      }
      return raw;
    }

    /// <summary>
    /// Converts data to HEX Encoding
    /// </summary>
    /// <param name="buf"></param>
    /// <returns></returns>
    static private string ToHex( byte[] buf )
    {
      string hexStr = "";
      for (int i = 0; i < buf.Length; i++) 
      {
        // Byte 10 becomes "0A".
        hexStr += string.Format("{0:X2}", buf [i]);
      }
      return hexStr;
    }

    /// <summary>
    /// Writes the output file for the key.
    /// This is private method to protect the keys from being created from outside this object.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    private static bool WriteKeyFile(string path, string key)
    {
      FileStream fs      = null;
      BinaryWriter binWr = null;
      bool result        = false;

      try
      {
        // FileMode.Create overwrites an existing file. Write(byte[]) adds no length prefix, so the
        // file holds exactly the KeyPack output.
        fs      = new FileStream(path, FileMode.Create);
        binWr   = new BinaryWriter(fs);
        binWr.Write(KeyPack(key));
        result = true;
      }
      catch (Exception ) { }
      if (binWr != null)
      {
        binWr.Close();
      }
      if (fs != null)
      {
        fs.Close();
        fs.Dispose();
      }
      
      return result;
    }

    /// <summary>
    /// Packs the key to obfuscate the keys in memory and in the file so a general user can not simply find them.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    private static byte[] KeyPack(string key)
    {
      byte[] keyBuff = new byte[key.Length];
      for (int i = 0; i < key.Length; i++)
      {
        // Each char is cut to its low byte before the XOR. The key XML is ASCII, so KeyUnpack
        // restores it exactly.
        keyBuff[i] = (byte)((byte)key[i] ^ KEY_PACKMASK);
      }
      return keyBuff;
    }

    /// <summary>
    /// Unpacks a key packed by KeyPack.
    /// </summary>
    /// <param name="keyBuff"></param>
    /// <returns></returns>
    static private string KeyUnpack(byte[] keyBuff)
    {
      string key = "";
      for (int i = 0; i < keyBuff.Length; i++)
      {
        key = key + (char)(keyBuff[i] ^ KEY_PACKMASK);
      }
      return key;
    }
  }
}
