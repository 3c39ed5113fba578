/*
 * Tests the encryption class by pointing the shared Form1 folder path at a fresh temporary folder
 * for each test. It then checks string and file round trips, key generation and memory wiping.
 * Dispose removes that folder with all its contents.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace internetBlocker.Tests
{
    public class encryptionTests : IDisposable
    {
        /// <summary>
        /// Fixed salt passed to every encrypt and decrypt call, so both sides of a round trip get
        /// the same value.
        /// </summary>
        static readonly byte[] salt = { 1, 2, 3, 4, 5, 6, 7, 8 };

        public encryptionTests()
        {
            // Ends with a separator because the asserts build file paths by joining this string
            // directly with a file name.
            Form1.myFirstWebBrowserFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            // Guarded because tests that never write a file leave no folder to delete.
            if (Directory.Exists(Form1.myFirstWebBrowserFilePath)) Directory.Delete(Form1.myFirstWebBrowserFilePath, true);
        }

        [Fact]
        public void StringRoundTripsThroughFile()
        {
            encryption.encryptStringToFile("block example.com", "list.dat", "secret", salt);
            Assert.NotEqual(0, new FileInfo(Form1.myFirstWebBrowserFilePath + "list.dat").Length);

            Assert.Equal("block example.com", encryption.decryptFileToString("list.dat", "secret", salt));
            // With a wrong password the call must return something other than the plaintext, not
            // throw.
            Assert.NotEqual("block example.com", encryption.decryptFileToString("list.dat", "wrong", salt));
            // A file that does not exist reads back as an empty string.
            Assert.Equal("", encryption.decryptFileToString("missing.dat", "secret", salt));
        }

        [Fact]
        public void FileRoundTripsThroughFile()
        {
            Directory.CreateDirectory(Form1.myFirstWebBrowserFilePath);
            // Mixed CRLF and LF endings check that the bytes come back exactly, with no
            // line-ending changes.
            File.WriteAllText(Form1.myFirstWebBrowserFilePath + "plain.txt", "example.com\r\nexample.org\n");
            encryption.encryptFileToFile("plain.txt", "cipher.dat", "secret", salt);
            encryption.decryptFileToFile("cipher.dat", "back.txt", "secret", salt);
            Assert.Equal(File.ReadAllBytes(Form1.myFirstWebBrowserFilePath + "plain.txt"), File.ReadAllBytes(Form1.myFirstWebBrowserFilePath + "back.txt"));
        }

        [Fact]
        public void GenerateKeyGivesAFreshEightCharacterKey()
        {
            string key = encryption.GenerateKey();
            Assert.Equal(8, key.Length);
            Assert.NotEqual(key, encryption.GenerateKey());
            // Across four keys (32 characters), at least one character must be above 127.
            Assert.Contains(key + encryption.GenerateKey() + encryption.GenerateKey() + encryption.GenerateKey(), c => c > 127);
        }

        [Fact]
        public void ZeroMemoryWipesOnlyTheFirstBytes()
        {
            byte[] buffer = { 9, 9, 9, 9, 9, 9 };
            // Pinned so the address stays valid while ZeroMemory writes through it.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            // Wipes 4 of the 6 bytes; the last two nines show nothing is written past the given
            // length.
            encryption.ZeroMemory(handle.AddrOfPinnedObject(), 4);
            handle.Free();
            Assert.Equal(new byte[] { 0, 0, 0, 0, 9, 9 }, buffer);
        }
    }
}
