using System;
using System.IO;
using System.Data;
using System.Security.Cryptography;
using System.Text;

namespace ServerClient
{

    #region XMLEncryptor

    /// <summary>
    /// Handles encryption, decryption and access to XML dataset files
    /// </summary>
    public class XMLEncryptor
    {
        private const int BufferSize = 4096;
        private byte[] Seed;

         /// <summary>
        /// The is UserName
        /// </summary>
        private string UserName;

        /// <summary>
        /// The is PassWord
        /// </summary>
        private string PassWord;

        /// <summary>
        /// Encryption key
        /// </summary>
        private byte[] key;

        /// <summary>
        /// Encryption IV
        /// </summary>
        private byte[] IV;

        /// <summary>
        /// Set when the credentials are too short to be used
        /// </summary>
        private bool Faulty;

        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="username">User name</param>
        /// <param name="password">Password</param>
        public XMLEncryptor(string username, string password)
        {
            UserName = username;
            PassWord = password;
            // Check username and password for validity
            if (username.Length + password.Length < 6)
            {
                // If its faulty, the rest of the class will recognise it and do nothing
                Faulty = true;
                // Seed, key and IV stay null on this path. Each public method checks Faulty first,
                // so reads return null and writes do nothing. A null username or password throws
                // at Length above.
                return;
            }

            Faulty = false;
            // Set the file header seed
            GenerateSeed();
            // Generate Key - should always generate the same Key from a given username and password
            GenerateKey();
            // Generate IV - should always generate the same IV from a given username and password
            GenerateIV();
        }

        #region MD5 Key Generation Methods


        /// <summary>
        /// Sets the seed written at the start of encrypted files
        /// </summary>
        private void GenerateSeed()
        {
            // A fixed 16-byte header that is the same for every username and password. It marks
            // the file format and does not depend on the credentials.
            Seed = new byte[] { 
                0x7B, 0x4E, 0x63, 0xA6, 0x00, 0x2B, 0xF4, 0x08, 0x05, 0x59, 0xEF, 0xFF, 0x2D, 0xBC, 0x07, 0x21
            };
        }

        /// <summary>
        /// Generates encyption key from the username and password
        /// </summary>
        private void GenerateKey()
        {
            // Instantiate the hash provider
            MD5 md5 = new MD5CryptoServiceProvider();

            // Build the byte array (using string username + password)
            StringBuilder sb = new StringBuilder(UserName + PassWord);

            // Swap every 2 letters to make it more obfuscated.
            for (int loop = 1; loop < sb.Length; loop += 2)
            {
                // Swaps adjacent characters, so "abcde" becomes "badce". With an odd length the
                // last character stays in place. The same credentials always give the same key,
                // which is what lets files be read back.
                char ch = sb[loop - 1];
                sb[loop - 1] = sb[loop];
                sb[loop] = ch;
            }

            // Get the data
            Encoding enc = Encoding.Unicode;
            // Unicode here is UTF-16, two bytes per character. MD5 gives 16 bytes, used as a
            // 128-bit Rijndael key.
            byte[] data = enc.GetBytes(sb.ToString());

            // Get the hashkey
            key = md5.ComputeHash(data);
        }

        /// <summary>
        /// Generates initialisation vector from the username and password
        /// </summary>
        private void GenerateIV()
        {
            // Instantiate the hash provider
            MD5 md5 = new MD5CryptoServiceProvider();

            // Build the byte array (using string password + username)
            string km = PassWord + UserName;

            // We could use ASCII encoding, but then the password couldnt support other characters
            // Unicode
            Encoding enc = Encoding.Unicode;
            // The IV hashes password plus username without the swap, so it differs from the key.
            // Its 16 bytes match the default 128-bit block size.
            byte[] data = enc.GetBytes(km);

            // Get the hashkey
            IV = md5.ComputeHash(data);
        }
         

        #endregion

        /// <summary>
        /// Writes 16 byte seed to start of file
        /// </summary>
        private void WriteSeed(FileStream fOut)
        {
            fOut.Position = 0;

            // Ciphertext starts right after these 16 bytes, and ReadEncryptedXML expects it at
            // that offset.
            fOut.Write(Seed, 0, 16);

        }

        /// <summary>
        /// Reads 16 byte seed from start of file and 
        /// validates it
        /// </summary>
        private bool ReadSeed(FileStream fIn)
        {
            byte[] seed = new byte[16];
            fIn.Read(seed, 0, 16);

            // Validate stream
            for (int i = 0; i < 16; ++i)
            {
                // The seed is identical for all credentials, so a match shows only the file
                // format, not that the password is right. A wrong key surfaces later when ReadXml
                // fails.
                if (seed[i] != Seed[i])
                {
                    // Does not present - incorrect password
                    return false;
                }
            }

            // Seed present - correct password
            fIn.Position = 0;
            return true;
        }

        /// <summary>
        /// Reads an encrypted XML file into a dataset
        /// </summary>
        /// <param name="fileName">File path name</param>
        /// <returns>New dataset if successful, null if not</returns>
        public DataSet ReadEncryptedXML(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);

            // If the instance is faulty, return null
            if (Faulty)
            {
                return null;
            }
            // Return null if file does not exist
            if (!fi.Exists)
            {
                return null;
            }
            // Return null if file size is over 2Gb
            if (fi.Length > Int32.MaxValue)
            {
                return null;
            }
            // Open file
            FileStream fs;
            try
            {
                // This overload asks for read-write access. A read-only or locked file therefore
                // also returns null.
                fs = new FileStream(fileName, FileMode.Open);
            }
            catch (Exception)
            {
                return null;
            }
            // Validate file
            if (!ReadSeed(fs))
            {
                fs.Close();
                return null;
            }

            // Set up decryption
            RijndaelManaged RMCrypto = new RijndaelManaged();
            // Used because first block is salt and last block is padding, and do not want to include
            // that in the stream when using xml serialization.
            RMCrypto.Padding = PaddingMode.Zeros;
            // This must match WriteEncryptedXML: same key, IV, default CBC mode and zero padding.
            // Zero padding is not removed on decryption, so up to 15 zero bytes follow the XML.
            ICryptoTransform decryptor = RMCrypto.CreateDecryptor(key, IV);

            // Get encrypted payload as decrypted byte array
            byte[] bytes = new byte[(int)fi.Length - Seed.Length];
            // The payload is the file length minus the 16-byte header. The size check above keeps
            // the int cast in range.
            fs.Position = Seed.Length;
            fs.Read(bytes, 0, bytes.Length);

            MemoryStream msp = new MemoryStream(bytes);
            CryptoStream csp = new CryptoStream(msp, decryptor, CryptoStreamMode.Read);

            // Create DataSet to read XML
            DataSet dsp = new DataSet();

            try
            {
                // With a wrong key the decrypted bytes are not valid XML, so this normally throws
                // and null is returned.
                dsp.ReadXml(csp, XmlReadMode.Auto);
            }

            catch (Exception)
            {
                fs.Close();
                return null;
            }

            // Finished

            msp.Flush();
            
            msp.Close();
            fs.Close();

            return dsp;
        }

        /// <summary>
        /// Writes a dataset to an encrypted XML file
        /// </summary>
        /// <param name="dataset">The dataset</param>
        /// <param name="encFileName">The encrypted file name</param>
        public void WriteEncryptedXML(DataSet dataset, string encFileName)
        {
            // If the instance is faulty, return
            if (Faulty)
            {
                return;
            }
            // Create memory stream
            MemoryStream ms = new MemoryStream();
            // This overload writes no schema. ReadXml with Auto then infers it, so column types
            // may not come back as written.
            dataset.WriteXml(ms);
            // Rewinds so the copy loop reads from the start.
            ms.Position = 0;

            // Create encrypted file for writing and write 16 byte header
            using (FileStream fout = new FileStream(encFileName, FileMode.Create))
            {
            // FileMode.Create has already truncated any existing file, so an exception from here
            // on leaves it incomplete.
            WriteSeed(fout);

            // Set up encryption on the remainder of the file
            RijndaelManaged RMCrypto = new RijndaelManaged();
            // Used because first block is salt and last block is padding, and do not want to include
            // that in the stream when using xml serialization.
            RMCrypto.Padding = PaddingMode.Zeros;
            ICryptoTransform encryptor = RMCrypto.CreateEncryptor(key, IV);
            CryptoStream cs = new CryptoStream(fout, encryptor, CryptoStreamMode.Write);

            // Write any unread bytes from converting the dataset
            byte[] buffer = new byte[BufferSize];
            int totalBytes = 0;
            int totalWant = (int)ms.Length;

            // Copies in 4096-byte chunks until every byte of ms has been written. An empty stream
            // leaves at once through the break.
            while (totalBytes < totalWant)
            {
                // Read up to 4096 bytes from the memory stream
                int sz = ms.Read(buffer, 0, buffer.Length);

                // Check for EOF
                if (sz == 0 && totalBytes == 0)
                {
                    // Catch in case no bytes at all are written
                    break;
                }

                // Write out to fout
                cs.Write(buffer, 0, sz);

                totalBytes += sz;
            }

            // Finish up

            cs.FlushFinalBlock();

            // FlushFinalBlock above pads and encrypts the last block. Closing the CryptoStream
            // also closes fout, so the next Close and the using block's Dispose do nothing more.
            cs.Close();
            fout.Close();
            }
            ms.Close();
        }

    }
      #endregion
}
