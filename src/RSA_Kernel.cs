using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Pendulum.AppRegistration
{
  /// <summary>
  /// Class to encyrpt and decrypt data based upon asymmetric keys.
  /// </summary>
  class RSA_Kernel
  {
    private const int ENCRYPTBLOCKSIZE = 58;  //must be less than the key length in bytes - 11 (PKCS Padding)
    private const int DECRYPTBLOCKSIZE  = 128; //must == key length in bytes
    private const int KEYSIZE           = 2048;

    #region Public Methods
    /// <summary>
    /// Create public (encryption) and private (decryption) keys.
    /// Public key can be distributed to anyone.  For registration purposes, this
    /// should be send to the user and only stored in the executable whose availability 
    /// should be managed.
    /// The private key should not be given to anyone.  It should be kept secret and
    /// used only on the machine that will be encrypting data.
    /// </summary>
    /// <param name="privateKey"></param>
    /// <param name="publicKey"></param>
    /// <returns></returns>
    public static bool CreateKeys( ref string privateKey, ref string publicKey )
    {
      try
      {
        // KeySize is set before export so that both XML strings describe a 2048-bit key.
        RSA rsa = RSA.Create();
        rsa.KeySize = KEYSIZE;

        // true includes the private parameters; false exports only the modulus and exponent.
        privateKey = rsa.ToXmlString(true);
        publicKey  = rsa.ToXmlString(false);
        return true;
      }
      catch(Exception ) { }
      return false;
    }

    /// <summary>
    /// Encrypts data using Microsoft RSA Key Exchange with background support of integral blocks for handling longer data lengths.  
    /// Encrypted data can be decrypted only with correct key.
    /// </summary>
    /// <param name="data">data to encrypt</param>
    /// <param name="publicKey">Public key for encryption (keys are an XML format of the two prime numbers used to create the asymetric keys)</param>
    /// <returns>Encrypted data</returns>
    public static byte[] Encrypt( byte[] data, string publicKey )
    {
      // Null input returns null. An empty array gives zero blocks and an empty result.
      if (data == null ) return null;

      // For 130 bytes: 130 % 58 = 14 and floor(130 / 58) = 2, so there are 3 blocks and the last
      // holds 14 bytes.
      int prblck = data.Length % ENCRYPTBLOCKSIZE;
      int blocks = (int)Math.Floor((double)data.Length / ENCRYPTBLOCKSIZE);
      bool partBlock = false;
      if ( prblck != 0 ) 
      {
        blocks++;
        partBlock = true;
      }
      byte[] result = new byte[0];
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KEYSIZE);
      rsa.FromXmlString(publicKey);
      for (int i = 0; i < blocks; i++)
      {
        int blockSize;
        if ( ( blocks == i + 1 ) && (partBlock != false) )
          blockSize = prblck;
        else
          blockSize = ENCRYPTBLOCKSIZE;
        int offset = i * ENCRYPTBLOCKSIZE;
        byte[] buf = new byte[blockSize];
        Array.Copy(data, offset, buf, 0, blockSize);
        // false selects PKCS#1 v1.5 padding. Each ciphertext block is as long as the key modulus,
        // whatever blockSize was, so the output is blocks times that length.
        byte[] encr = rsa.Encrypt(buf, false);
        int resultSize = result.Length;
        // The result is resized once per block, which copies everything collected so far.
        Array.Resize<byte>(ref result, resultSize + encr.Length);
        encr.CopyTo(result, resultSize);
      }
      // Clear releases the key held by the provider.
      rsa.Clear();
      return result;
    }

    /// <summary>
    /// Decrypts any data encrypted by the RSA Encrypt method. 
    /// </summary>
    /// <param name="data">Encrypted data that needs to be decrypted, reconstructs data with blocks</param>
    /// <param name="privateKey">Private key (keys are an XML format of the two prime numbers used to create the asymetric keys)</param>
    /// <returns>Decryption of the data</returns>
    public static byte[] Decrypt(byte[] data, string privateKey)
    {
      // Input that is not a whole number of blocks is rejected before any key is loaded.
      if ( data == null || data.Length % DECRYPTBLOCKSIZE != 0 ) 
        return null;
      int blocks = data.Length / DECRYPTBLOCKSIZE;
      byte[] result = new byte[0];
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KEYSIZE);
      rsa.FromXmlString(privateKey);
      for (int i = 0; i < blocks; i++)
      {
        byte[] buf = new byte[DECRYPTBLOCKSIZE];
        Array.Copy( data, i * DECRYPTBLOCKSIZE, buf, 0, DECRYPTBLOCKSIZE);
        // A wrong key or a corrupt block makes this throw, and nothing here catches it.
        byte[] decr = rsa.Decrypt(buf, false);
        int resultSize = result.Length;
        Array.Resize<byte>(ref result, resultSize + decr.Length);
        decr.CopyTo(result, resultSize);
      }
      rsa.Clear();
      return result;
    }
    #endregion
    #region Test Methods
    /// <summary>
    /// Test Method for RSA Methods.
    /// </summary>
    /// <returns>Returns if all test were successful</returns>
    public static bool Test()
    {
      string privateKey = "";
      string publicKey = "";
      Random rnd = new Random();

      for (int i = 0; i < 32; i++)
      {
        if (!CreateKeys(ref privateKey, ref publicKey))
          return false;

        // Lengths run from 2 to 127 bytes, because the upper bound is exclusive, so each round
        // uses at most 3 encryption blocks. Every one of the 32 rounds uses a fresh key pair.
        byte[] data = new byte[rnd.Next(2, (DECRYPTBLOCKSIZE))];
        rnd.NextBytes(data);
        byte[] encr = Encrypt(data, publicKey);
        byte[] decr = Decrypt(encr, privateKey);
        if (data.Length != decr.Length)
          return false;
        for (int j = 0; j < data.Length; j++)
        {
          if (data[j] != decr[j])
            return false;
        }
      }
      return true;
    }
    #endregion
  }
}
