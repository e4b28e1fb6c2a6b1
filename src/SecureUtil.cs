/*
 * Checks a signed JWT against an RSA public key and turns the token's claims into a "type=value"
 * string joined by semicolons. LoadPublicKey parses PEM text with BouncyCastle and converts it
 * into an RSACryptoServiceProvider. The PEM comes from ReadFile, which returns the same embedded
 * key text whatever path it is given. TryVerifyTokenAndDecrypt links these steps: build the key,
 * check signature and lifetime, then format the claims. LoadPrivateKey reads an actual file and
 * accepts either a key pair or a bare private CRT key.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace UpdaterUtils
{
    public static class SecureUtil
    {
        public static RSACryptoServiceProvider LoadPublicKey(string pemFilePath)
        {
            using (var sr = new StringReader(ReadFile(pemFilePath)))
            {
                PemReader pemReader = new PemReader(sr);
                // The as cast gives null for any other PEM object, such as a private key, which
                // leads to the exception below; its message includes the path.
                RsaKeyParameters publicKey = pemReader.ReadObject() as RsaKeyParameters;

                if (publicKey != null)
                {
                    RSAParameters rsaParams = DotNetUtilities.ToRSAParameters(publicKey);

                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                    rsa.ImportParameters(rsaParams);

                    return rsa;
                }
                else
                    throw new InvalidOperationException("ไม่สามารถแปลงคีย์จากไฟล์" + pemFilePath + "นี้ได้");
            }
        }

        public static RSACryptoServiceProvider LoadPrivateKey(string pemFilePath)
        {
            try
            {
                using (var sr = new StringReader(File.ReadAllText(pemFilePath)))
                {
                    var pemReader = new PemReader(sr);
                    // A PKCS#1 "RSA PRIVATE KEY" block gives a key pair, while an unencrypted
                    // PKCS#8 "PRIVATE KEY" block gives the private parameters alone, handled by
                    // the second branch.
                    var keyPair = pemReader.ReadObject();

                    if (keyPair is AsymmetricCipherKeyPair)
                    {
                        // A key pair that is not RSA makes this cast throw, and the catch below
                        // turns that into the common error.
                        var privateKey = (RsaPrivateCrtKeyParameters)((AsymmetricCipherKeyPair)keyPair).Private;

                        var rsaParams = DotNetUtilities.ToRSAParameters(privateKey);

                        var rsa = new RSACryptoServiceProvider();
                        rsa.ImportParameters(rsaParams);

                        return rsa;
                    }
                    else if (keyPair is RsaPrivateCrtKeyParameters)
                    {
                        var privateKey = keyPair as RsaPrivateCrtKeyParameters;

                        var rsaParams = DotNetUtilities.ToRSAParameters(privateKey);

                        var rsa = new RSACryptoServiceProvider();
                        rsa.ImportParameters(rsaParams);

                        return rsa;
                    }
                    else
                        throw new InvalidOperationException("ไม่สามารถแปลงคีย์จากไฟล์" + pemFilePath + "นี้ได้");
                }
            }
            catch
            {
                // Every failure, including a missing file or the branch exception above, becomes
                // this same exception, so the original cause is not passed on.
                throw new InvalidOperationException("ไม่สามารถแปลงคีย์จากไฟล์" + pemFilePath + "นี้ได้");
            }
        }

        public static bool TryVerifyTokenAndDecrypt(string token, out string decryptString)
        {
            try
            {
                // LoadPublicKey reads through ReadFile, so no file named public_key.pem is opened.
                var key = new RsaSecurityKey(LoadPublicKey("public_key.pem"));
                var tokenHandler = new JwtSecurityTokenHandler();
                // Issuer and audience are not checked; only the signature and the token's validity
                // window are, with five minutes of tolerance either way.
                var validationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ValidateLifetime = true,
                    ClockSkew = TimeSpan.FromMinutes(5),
                    IssuerSigningKey = key
                };
                // A failed validation throws, and the catch throws it again, so the method either
                // returns true or throws.
                var principal = tokenHandler.ValidateToken(token, validationParameters, out _);
                // No decryption takes place here: the claims of the validated token are only
                // joined into text.
                decryptString = DecryptDES(principal);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static string ReadFile(string pemFilePath)
        {
            StringBuilder sb = new StringBuilder();
            // Header, body and footer are joined without line breaks, and this single-line text is
            // what the PEM reader receives.
            sb.Append("-----BEGIN PUBLIC KEY-----");
            sb.Append("MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnYazgmgPbcJ1obnbcLZk");
            sb.Append("QlvnlAe9f7NtZczqJToJ6GGcWncyKrZfRkwFTeL7YJGaaxkPAWFxPGhCTxydwXan");
            sb.Append("arFxtzCbiOuLnVW7EQ8qhWF91ZmYIlqrNnd9A9nTUdmSyahPF0velAtJKlybCk1v");
            sb.Append("COuXbajX/wkMGzzv+wnSI6Tp4PKCMnVomYMrlwkt1cnnxmTnrNaE9YHQtMhxmFUq");
            sb.Append("kqemYGa3BpAilu6MOQOv1q7C/MYsYBuQezLYsKZzjId+5S5j85Y3F+/FvWIp5eMx");
            sb.Append("ttewZCSTxn2msLtMS3jfKojFDVAt+zOCxvrBb3Pa4x3O4q46XbQTtKuXtJSXtLI9");
            sb.Append("4wIDAQAB");
            sb.Append("-----END PUBLIC KEY-----");
            return sb.ToString();
        }
        /// <summary>
        /// Claims sub=42 and role=a give "sub=42;role=a", with no trailing separator; no claims
        /// give an empty string; ';' or '=' inside values is not escaped.
        /// </summary>
        public static string DecryptDES(ClaimsPrincipal claims)
        {
            string decryptText = string.Empty;
            var claimsList = claims.Claims.ToList();
            for (var i = 0; i < claimsList.Count; i++)
            {
                var claim = claimsList[i];
                decryptText += claim.Type + "=" + claim.Value;
                if (i < claimsList.Count - 1)
                {
                    decryptText += ";";
                }
            }
            return decryptText;
        }
    }
}
