/*
 * Encrypts and decrypts small files and strings with Rijndael, using a key and IV derived from a
 * password and salt, and stores the files under the folder in Form1.myFirstWebBrowserFilePath.
 * Each of the four routines first creates that folder and any missing file as an empty one, then
 * derives the key, then runs the whole content through a CryptoStream in one write. Text going in
 * is UTF-8 encoded, and decryptFileToString turns it back into a string with control characters
 * stripped. Failures are caught, and a message box appears only when Form1.debugging is set.
 */
using System;
using System.Timers;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace internetBlocker
{
    internal class encryption
    {
        /// <summary>
        /// Binds the kernel32 export RtlZeroMemory under the name ZeroMemory; it writes Length zero
        /// bytes starting at Destination.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint="RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);
        /// <summary>
        /// Returns a fresh random DES key as a string, for callers that need key material in text
        /// form.
        /// </summary>
        public static string GenerateKey()
        {
            
            DES desCrypto = DES.Create();
            // ISO-8859-1 maps each byte to the character with the same code, so the 8-byte DES key
            // becomes an 8-character string whose character codes equal the key bytes.
            return Encoding.GetEncoding("ISO-8859-1").GetString(desCrypto.Key);
        }
        /// <summary>
        /// Encrypts fileIn into fileOut. Both names are relative to Form1.myFirstWebBrowserFilePath
        /// and are joined to it by plain concatenation, with no separator added.
        /// </summary>
        public static void encryptFileToFile(string fileIn, string fileOut, string pass, byte[] keySalt)
        {
            try
            {
                if (!Directory.Exists(Form1.myFirstWebBrowserFilePath))
                {
                    Directory.CreateDirectory(Form1.myFirstWebBrowserFilePath);
                    Application.DoEvents();
                }
                fileOut = Form1.myFirstWebBrowserFilePath + fileOut;
                if (!File.Exists(fileOut))
                {
                    File.Create(fileOut).Close();
                    Application.DoEvents();
                }
                fileIn = Form1.myFirstWebBrowserFilePath + fileIn;
                // A missing input is created empty so the FileMode.Open below does not throw. An
                // empty input still encrypts to one full padding block.
                if (!File.Exists(fileIn))
                {
                    File.Create(fileIn).Close();
                    Application.DoEvents();
                }
                // The same pass and keySalt always derive the same key and IV, and decryption
                // depends on that. The second GetBytes call continues the same derived stream, so
                // the IV's 16 bytes differ from the key's 32.
                PasswordDeriveBytes key = new PasswordDeriveBytes(pass, keySalt);
                Rijndael rijndael = Rijndael.Create();
                // 0x20 bytes is a 256-bit key; 0x10 bytes matches Rijndael's default 128-bit block
                // size, which the IV must equal.
                rijndael.Key = key.GetBytes(0x20);
                rijndael.IV = key.GetBytes(0x10);
                // FileMode.Create truncates an existing output file before any input is read.
                using (FileStream fileStream = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    using (FileStream fileStreamInput = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader binReader = new BinaryReader(fileStreamInput, System.Text.Encoding.Default))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(fileStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                // The whole input is read into memory in one call; the length is
                                // cast to int, so this expects files under 2 GB.
                                int bufferLen = (int)binReader.BaseStream.Length;
                                cryptoStream.Write(binReader.ReadBytes(bufferLen), 0, bufferLen);
                                // FlushFinalBlock pads and writes the last partial block; without
                                // it the output would lose its tail.
                                cryptoStream.FlushFinalBlock();
                                cryptoStream.Clear();
                                cryptoStream.Close();
                                cryptoStream.Dispose();
                            }
                            binReader.Close();
                        }
                        fileStreamInput.Close();
                        fileStreamInput.Dispose();
                    }
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
            catch (System.Exception e)
            {
                if (Form1.debugging) MessageBox.Show("Error: " + e.Message+" Stack: "+e.StackTrace+" Target: "+e.TargetSite);
            }
        }
        /// <summary>
        /// Decrypts fileIn into fileOut with the same path rules and key derivation as
        /// encryptFileToFile. A wrong password or salt makes FlushFinalBlock fail on the padding,
        /// which is caught. By then fileOut has already been truncated by FileMode.Create.
        /// </summary>
        public static void decryptFileToFile(string fileIn, string fileOut, string pass, byte[] keySalt)
        {
            try
            {
                if (!Directory.Exists(Form1.myFirstWebBrowserFilePath))
                {
                    Directory.CreateDirectory(Form1.myFirstWebBrowserFilePath);
                    Application.DoEvents();
                }
                fileOut = Form1.myFirstWebBrowserFilePath + fileOut;
                if (!File.Exists(fileOut))
                {
                    File.Create(fileOut).Close();
                    Application.DoEvents();
                }
                fileIn = Form1.myFirstWebBrowserFilePath + fileIn;
                if (!File.Exists(fileIn))
                {
                    File.Create(fileIn).Close();
                    Application.DoEvents();
                }
                PasswordDeriveBytes key = new PasswordDeriveBytes(pass, keySalt);
                Rijndael rijndael = Rijndael.Create();
                rijndael.Key = key.GetBytes(0x20);
                rijndael.IV = key.GetBytes(0x10);
                using (FileStream fileStream = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    using (FileStream fileStreamInput = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader binReader = new BinaryReader(fileStreamInput, System.Text.Encoding.Default))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(fileStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
                            {
                                int bufferLen = (int)binReader.BaseStream.Length;
                                cryptoStream.Write(binReader.ReadBytes(bufferLen), 0, bufferLen);
                                cryptoStream.FlushFinalBlock();
                                cryptoStream.Clear();
                                cryptoStream.Close();
                                cryptoStream.Dispose();
                            }
                            binReader.Close();
                        }
                        fileStreamInput.Close();
                        fileStreamInput.Dispose();
                    }
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
            catch (System.Exception e)
            {
                if (Form1.debugging) MessageBox.Show("Error: " + e.Message + " Stack: " + e.StackTrace + " Target: " + e.TargetSite);
            }
        }
        /// <summary>
        /// Encrypts the UTF-8 bytes of input into fileOut under the base folder, in the format that
        /// decryptFileToString reads back. An empty string still yields a 16-byte file of padding.
        /// </summary>
        public static void encryptStringToFile(string input, string fileOut, string pass, byte[] keySalt)
        {
            try
            {
                if (!Directory.Exists(Form1.myFirstWebBrowserFilePath))
                {
                    Directory.CreateDirectory(Form1.myFirstWebBrowserFilePath);
                    Application.DoEvents();
                }
                fileOut = Form1.myFirstWebBrowserFilePath + fileOut;
                if (!File.Exists(fileOut))
                {
                    File.Create(fileOut).Close();
                    Application.DoEvents();
                }
                PasswordDeriveBytes key = new PasswordDeriveBytes(pass, keySalt);
                Rijndael rijndael = Rijndael.Create();
                rijndael.Key = key.GetBytes(0x20);
                rijndael.IV = key.GetBytes(0x10);
                using (FileStream fileStream = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] inputBytes = encoding.GetBytes(input);
                    using (MemoryStream fileStreamInput = new MemoryStream(inputBytes))
                    {
                        using (BinaryReader binReader = new BinaryReader(fileStreamInput, System.Text.Encoding.Default))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(fileStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                int bufferLen = (int)binReader.BaseStream.Length;
                                cryptoStream.Write(binReader.ReadBytes(bufferLen), 0, bufferLen);
                                cryptoStream.FlushFinalBlock();
                                cryptoStream.Clear();
                                cryptoStream.Close();
                                cryptoStream.Dispose();
                            }
                            binReader.Close();
                        }
                        fileStreamInput.Close();
                        fileStreamInput.Dispose();
                    }
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
            catch (System.Exception e)
            {
                if (Form1.debugging) MessageBox.Show("Error: " + e.Message + " Stack: " + e.StackTrace + " Target: " + e.TargetSite);
            }
        }
        /// <summary>
        /// Decrypts fileIn into a string. It returns an empty string when the file has two bytes or
        /// fewer, including a file just created empty here.
        /// </summary>
        public static string decryptFileToString(string fileIn, string pass, byte[] keySalt)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] data = new byte[0];
            try
            {
                if (!Directory.Exists(Form1.myFirstWebBrowserFilePath))
                {
                    Directory.CreateDirectory(Form1.myFirstWebBrowserFilePath);
                    Application.DoEvents();
                }
                fileIn = Form1.myFirstWebBrowserFilePath + fileIn;
                if (!File.Exists(fileIn))
                {
                    File.Create(fileIn).Close();
                    Application.DoEvents();
                }
                PasswordDeriveBytes key = new PasswordDeriveBytes(pass, keySalt);
                Rijndael rijndael = Rijndael.Create();
                rijndael.Key = key.GetBytes(0x20);
                rijndael.IV = key.GetBytes(0x10);
                using (FileStream fileStreamInput = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
                {
                    // Files of 0 to 2 bytes skip decryption and leave data empty, so the method
                    // returns "".
                    if (fileStreamInput.Length > 2)
                    {
                        using (BinaryReader binReader = new BinaryReader(fileStreamInput, System.Text.Encoding.Default))
                        {
                            // The buffer is sized to the ciphertext length, which is never less
                            // than the plaintext, so the fixed-size MemoryStream never needs to
                            // grow. Example: 20 bytes of text encrypt to a 32-byte file, and after
                            // padding removal 12 zero bytes remain at the end of data.
                            data = new byte[fileStreamInput.Length];
                            using (MemoryStream fileStream = new MemoryStream(data))
                            {
                                using (CryptoStream cryptoStream = new CryptoStream(fileStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
                                {
                                    int bufferLen = (int)binReader.BaseStream.Length;
                                    cryptoStream.Write(binReader.ReadBytes(bufferLen), 0, bufferLen);
                                    // FlushFinalBlock strips the padding. Bytes decrypted before
                                    // any failure here stay in data.
                                    cryptoStream.FlushFinalBlock();
                                    cryptoStream.Clear();
                                }
                                fileStream.Close();
                            }
                        }
                        fileStreamInput.Close();
                    }   
                }
                // Removing "\0" drops the unused zero tail of the buffer. Removing \f, \n, \r and
                // \t anywhere joins multi-line text into one line, so stored values can't rely on
                // those characters.
                return encoding.GetString(data).Replace("\0", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "");
            }
            catch (System.Exception e)
            {
                if (Form1.debugging) MessageBox.Show("Error: " + e.Message + " Stack: " + e.StackTrace + " Target: " + e.TargetSite);
                // Returns whatever data holds when the error happens. That is an empty string if
                // the failure came before the buffer was allocated, and otherwise any decrypted
                // bytes that reached it, with zeros and control characters stripped as above.
                return encoding.GetString(data).Replace("\0", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "");
            }
        }
    }
}
