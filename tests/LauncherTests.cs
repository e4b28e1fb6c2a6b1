/*
 * Unit tests for the library helpers that need no server: reading app.properties, deriving
 * Registryname, comparing versions, recording versions in the registry and DES decryption. Only
 * the registry test changes shared state, and it removes the key it creates.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using UpdaterUtils;
using Xunit;

namespace UpdaterUtils.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void GetAppConfigFileReadsAppPropertiesBesideTheProgram()
        {
            Utils.GetAppConfigFile();

            Assert.Equal("MOU", Utils.AppProperties["broker"]);
            Assert.Equal("http://127.0.0.1:8765/i2infoApi/I2Info.ashx?a=b", Utils.AppProperties["i2info"]);
            // A key missing from the file gives null instead of throwing.
            Assert.Null(Utils.AppProperties["silent"]);
        }

        [Fact]
        public void RegistrynameIsClientnameWithoutBrokerid()
        {
            Assert.Equal("i2info", new Utils.AppConfig { Clientname = "i2info", Clientargs = "user=demo" }.Registryname);
        }

        [Fact]
        public void CanUpdateOnlyWhenVersionsDiffer()
        {
            // A differing pair gives true and the update message; an equal pair gives false and an
            // empty message.
            Assert.True(VersionChecker.CanUpdate("1.0.1", "1.0.2", out var message));
            Assert.Equal("New Version is Available Now. Please Update your Application.", message);
            Assert.False(VersionChecker.CanUpdate("1.0.2", "1.0.2", out message));
            Assert.Equal("", message);
        }

        [Fact]
        public void VersionsAreRecordedUnderTheInstalledKeyOnly()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\Classes\UpdaterUtilsTestBroker").Dispose();
            try
            {
                VersionChecker.SetSetting("2.3.4", "CurrentVersion", "UpdaterUtilsTestBroker");
                Assert.Equal("2.3.4", VersionChecker.GetAppVersion("CurrentVersion", "UpdaterUtilsTestBroker"));

                // No key exists for this name, so nothing is written, no key is created, and the
                // read gives null.
                VersionChecker.SetSetting("2.3.4", "CurrentVersion", "UpdaterUtilsNotInstalled");
                Assert.Null(VersionChecker.GetAppVersion("CurrentVersion", "UpdaterUtilsNotInstalled"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\UpdaterUtilsNotInstalled"));
            }
            finally
            {
                // Runs even when an assert fails, so the next run starts without the key.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\UpdaterUtilsTestBroker");
            }
        }

        [Fact]
        public void DecryptDESUsesTheKeyAsKeyAndIV()
        {
            // These bytes serve as both the DES key and the IV. Eight characters give eight bytes,
            // the size DES needs.
            var key = Encoding.Default.GetBytes("k3y!2024");
            string crypted;
            using (var des = new DESCryptoServiceProvider())
            {
                var plain = Encoding.UTF8.GetBytes("user=demo;pass=secret");
                crypted = Convert.ToBase64String(des.CreateEncryptor(key, key).TransformFinalBlock(plain, 0, plain.Length));
            }

            Assert.Equal("user=demo;pass=secret", Encryption.DecryptDES(crypted, "k3y!2024"));
            // Empty ciphertext throws ArgumentNullException instead of returning an empty string.
            Assert.Throws<ArgumentNullException>(() => Encryption.DecryptDES("", "k3y!2024"));
        }
    }
}
