/*
 * Tests SecureUtil's RSA key loading, JWT signature checking and claim flattening. Bouncy Castle
 * generates one 2048-bit pair for the class, and PemWriter writes its parts to temp files that the
 * loaders read.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using UpdaterUtils;
using Xunit;

namespace UpdaterUtils.Tests
{
    public class SecureUtilTests
    {
        /// <summary>
        /// Static, so the slow 2048-bit generation runs once per test run and not once per test.
        /// </summary>
        private static readonly AsymmetricCipherKeyPair OwnKey = MakeKey();

        private static AsymmetricCipherKeyPair MakeKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        private static string PemFile(object pem)
        {
            // GetTempFileName creates an empty file, which the StreamWriter then overwrites with
            // the PEM text.
            var path = Path.GetTempFileName();
            using (var writer = new StreamWriter(path))
                new PemWriter(writer).WriteObject(pem);
            return path;
        }

        [Fact]
        public void LoadPublicKeyGivesTheEmbeddedVendorKey()
        {
            Assert.Equal(2048, SecureUtil.LoadPublicKey("public_key.pem").KeySize);
        }

        [Fact]
        public void LoadPrivateKeyReadsPkcs1AndPkcs8FilesButNotAPublicKey()
        {
            // Written as is, the pair gives a PKCS#1 private key PEM; Pkcs8Generator wraps the
            // same private key as PKCS#8, so both formats are checked with one key.
            foreach (var pem in new object[] { OwnKey, new Pkcs8Generator(OwnKey.Private) })
            {
                var rsa = SecureUtil.LoadPrivateKey(PemFile(pem));
                Assert.False(rsa.PublicOnly);
                Assert.Equal(2048, rsa.KeySize);
            }

            // A file holding only the public half must throw instead of giving a public-only key.
            Assert.Throws<InvalidOperationException>(() => SecureUtil.LoadPrivateKey(PemFile(OwnKey.Public)));
        }

        [Fact]
        public void TryVerifyTokenRefusesATokenSignedByAnotherKey()
        {
            var handler = new JwtSecurityTokenHandler();
            // The token is signed with this class's own key, so verification against any other key
            // fails; ThrowsAny also accepts subclasses of the exception.
            var key = new RsaSecurityKey(DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)OwnKey.Private));
            var token = handler.CreateEncodedJwt(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim("user", "demo") }),
                Expires = DateTime.UtcNow.AddMinutes(10),
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256)
            });

            Assert.ThrowsAny<SecurityTokenInvalidSignatureException>(() => SecureUtil.TryVerifyTokenAndDecrypt(token, out _));
        }

        [Fact]
        public void DecryptDESFlattensClaims()
        {
            var claims = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("user", "demo"), new Claim("broker", "MOU") }));

            // Claims come out as type=value pairs joined by semicolons, in claim order.
            Assert.Equal("user=demo;broker=MOU", SecureUtil.DecryptDES(claims));
        }
    }
}
