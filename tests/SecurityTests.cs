/*
 * Exercises the signing and key helpers with xUnit facts: MD5 signatures, RSA with XML keys, SHA1
 * RSA verification, certificate loading from files and the user store, merchant config lookup, and
 * signing with the merchant certificate. Several tests rely on merchant.pfx and the default config
 * in the working directory, and some write scratch files there.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace TorlaBex.Tests
{
    // One class: its tests run one at a time, so the store test never meets genSignByRSA.
    public class SecurityTests
    {
        /// <summary>
        /// Must match the password of merchant.pfx and the value in the default merchant config, as
        /// MerchantConfigIsRead checks.
        /// </summary>
        private const string Password = "pay123";

        [Fact]
        public void Md5SignatureIsLowerCaseHexDigest()
        {
            // The well-known MD5 of "abc" shows that the signature is the plain digest in
            // lower-case hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ClientSignatureService.genSignByMD5("abc"));
            Assert.Equal("7AC66C0F148DE9519B8BD264312C4D64", Algorithm.EncryptStringMD2());
        }

        [Fact]
        public void Md5SignatureCheck()
        {
            string sign = ClientSignatureService.genSignByMD5("order=1001");
            Assert.True(ClientSignatureService.verifySignatureByMD5(sign, "order=1001"));
            // Upper-case hex still verifies, so the comparison ignores case.
            Assert.True(ClientSignatureService.verifySignatureByMD5(sign.ToUpper(), "order=1001"));
            Assert.False(ClientSignatureService.verifySignatureByMD5(sign, "order=1002"));
            // An empty signature or null data must give false, not an exception.
            Assert.False(ClientSignatureService.verifySignatureByMD5("", "order=1001"));
            Assert.False(ClientSignatureService.verifySignatureByMD5(sign, null));
        }

        [Fact]
        public void RsaXmlKeysEncryptAndDecrypt()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // Encrypting needs only the public XML key; decrypting takes the private one.
            string cipher = Algorithm.RSAEncrypt(rsa.ToXmlString(false), "订单=1001");
            Assert.Equal("订单=1001", Algorithm.RSADecrypt(rsa.ToXmlString(true), cipher));
            Assert.Throws<FormatException>(() => Algorithm.RSADecrypt(rsa.ToXmlString(true), "not base64!"));
            Assert.ThrowsAny<Exception>(() => Algorithm.RSAEncrypt("not xml", "订单=1001"));
            // A 100-character message is expected to be too long for one RSA operation with the
            // default key.
            Assert.ThrowsAny<CryptographicException>(() => Algorithm.RSAEncrypt(rsa.ToXmlString(false), new string('x', 100)));
        }

        [Fact]
        public void RsaSha1SignatureCheck()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            string data = "merchant=88&order=1001";
            // The signature is SHA1 over the ASCII bytes, base64-encoded, and the key is a base64
            // CSP blob: the formats VerifySignedHash takes.
            string signature = Convert.ToBase64String(rsa.SignData(Encoding.ASCII.GetBytes(data), new SHA1CryptoServiceProvider()));
            string publicKey = Convert.ToBase64String(rsa.ExportCspBlob(false));
            // A fresh, unrelated key pair, so verification against it must fail rather than throw;
            // malformed signatures below must also give false.
            string otherKey = Convert.ToBase64String(new RSACryptoServiceProvider().ExportCspBlob(false));
            Assert.True(ClientSignatureService.VerifySignedHash(data, signature, publicKey));
            Assert.False(ClientSignatureService.VerifySignedHash(data + "0", signature, publicKey));
            Assert.False(ClientSignatureService.VerifySignedHash(data, signature, otherKey));
            Assert.False(ClientSignatureService.VerifySignedHash(data, "", publicKey));
            Assert.False(ClientSignatureService.VerifySignedHash(data, "not base64!", publicKey));
        }

        [Fact]
        public void CertificatesLoadFromFilesAndStore()
        {
            X509Certificate2 cert = Algorithm.GetCertificateFromPfxFile("merchant.pfx", Password);
            Assert.True(cert.HasPrivateKey);
            // A wrong password or a missing file yields null rather than an exception.
            Assert.Null(Algorithm.GetCertificateFromPfxFile("merchant.pfx", "wrong"));
            Assert.Null(Algorithm.GetCertificateFromPfxFile("missing.pfx", Password));

            File.WriteAllBytes("merchant.cer", cert.Export(X509ContentType.Cert));
            Assert.Equal(cert.Thumbprint, Algorithm.GetCertFromCerFile("merchant.cer").Thumbprint);
            Assert.Null(Algorithm.GetCertFromCerFile("missing.cer"));

            // The certificate is in the current user's personal store only for this lookup, and
            // finally removes it even if an assertion fails.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(cert);
                Assert.Equal(cert.Thumbprint, Algorithm.GetCertificateFromStore(cert.Subject).Thumbprint);
                Assert.Null(Algorithm.GetCertificateFromStore("CN=nobody"));
            }
            finally
            {
                store.Remove(cert);
                store.Close();
            }
        }

        [Fact]
        public void MerchantConfigIsRead()
        {
            // An empty path reads the default merchant config file.
            Assert.Equal("merchant.pfx", Algorithm.GetXmlElementValue("", "MerchantCertFile"));
            Assert.Equal(Password, Algorithm.GetXmlElementValue("", "MerchantCertPassword"));
            // Missing elements and missing files both give an empty string.
            Assert.Equal("", Algorithm.GetXmlElementValue("", "Nope"));
            File.WriteAllText("other.xml", "<B2CMerchant><MerchantCertFile>other.pfx</MerchantCertFile></B2CMerchant>");
            Assert.Equal("other.pfx", Algorithm.GetXmlElementValue("other.xml", "MerchantCertFile"));
            Assert.Equal("", Algorithm.GetXmlElementValue("missing.xml", "MerchantCertFile"));
        }

        [Fact]
        public void RsaSignWithMerchantCertificate()
        {
            string data = "merchant=88&order=1001";
            string signature = ClientSignatureService.genSignByRSA(data);
            X509Certificate2 cert = Algorithm.GetCertificateFromPfxFile("merchant.pfx", Password);
            // The public key of the same certificate, as a CSP blob, checks the signature
            // genSignByRSA produced.
            string publicKey = Convert.ToBase64String(((RSACryptoServiceProvider)cert.PublicKey.Key).ExportCspBlob(false));
            Assert.True(ClientSignatureService.VerifySignedHash(data, signature, publicKey));
            Assert.False(ClientSignatureService.VerifySignedHash(data + "0", signature, publicKey));
            // Empty data returns a fixed error message instead of a signature.
            Assert.Equal("参数错误", ClientSignatureService.genSignByRSA(""));

            // Hiding the certificate file must make signing throw; finally puts it back for the
            // other tests.
            File.Move("merchant.pfx", "merchant.pfx.away");
            try
            {
                Assert.ThrowsAny<Exception>(() => ClientSignatureService.genSignByRSA(data));
            }
            finally
            {
                File.Move("merchant.pfx.away", "merchant.pfx");
            }
        }
    }
}
