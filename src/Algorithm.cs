/*
 * Static helpers for MD5 hex digests, RSA encryption and decryption with keys given as XML,
 * reading one value from an XML config file, and loading X509 certificates from a PFX file, a CER
 * file or the current user's personal store. The methods share no state, and each one creates and
 * drops its own provider or store. The config and certificate loaders swallow any exception and
 * return an empty string or null. The RSA methods let exceptions reach the caller.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Data;

namespace TorlaBex
{
    public static class Algorithm
    {
        public static string EncryptStringMD5(string str)
        {
            // The library returns an uppercase hex digest, so this yields 32 lowercase hex
            // characters.
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
        }

        public static string EncryptStringMD2()
        {
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile("abcdefg", "MD5");
        }

        /********************************************************
         * *
         * * RSA加密/解密
         * * 
         * ********************************************************/

        /// <summary>
        /// RSA加密
        /// </summary>
        /// <param name="XMLpublickey">用于加密的密钥XML字符串</param>
        /// <param name="content">待加密的内容</param>
        /// <returns>加密后的内容</returns>
        public static string RSAEncrypt(string XMLpublickey, string content)
        {
            string enConten = "";
            #region 原系统加密
            //原系统加密
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            try
            {
                RSA.FromXmlString(XMLpublickey);
                byte[] cipherbytesn;
                // UnicodeEncoding is UTF-16, two bytes per character; with PKCS#1 v1.5 padding
                // (the false argument) a 1024-bit key takes at most 128 - 11 = 117 bytes, so 58
                // characters.
                UnicodeEncoding byteConverter = new UnicodeEncoding();
                byte[] dataToEncrypt = byteConverter.GetBytes(content);
                cipherbytesn = RSA.Encrypt(dataToEncrypt, false);
                // RSADecrypt expects exactly this Base64 form.
                enConten = Convert.ToBase64String(cipherbytesn);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RSA = null;
            }
            #endregion
            return enConten;
        }

        /// <summary>
        /// RSA解密
        /// </summary>
        /// <param name="XMLprivatekey">含私钥的密钥XML字符串</param>
        /// <param name="content">待解密的内容</param>
        /// <returns>解密后的内容</returns>
        public static string RSADecrypt(string XMLprivatekey, string content)
        {

            string desConten = "";

            #region 原系统解密
            try
            {
                RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
                // The XML must carry the private parameters, or Decrypt fails.
                provider.FromXmlString(XMLprivatekey);
                byte[] cipherbytesn = Convert.FromBase64String(content);
                // The padding flag must match the one used by RSAEncrypt.
                byte[] getbytesn = provider.Decrypt(cipherbytesn, false);
                // Decoding as UTF-16 reverses the byte conversion in RSAEncrypt; any other
                // encoding would garble the text.
                desConten = new UnicodeEncoding().GetString(getbytesn);
            }
            catch (Exception)
            {
                throw;
            }
            #endregion
            return desConten;
        }

        /// <summary>
        /// 根据key为指定元素获取值
        /// </summary>
        public static string GetXmlElementValue(string xmlpath, string elementName)
        {
            string strValue = string.Empty;
            try
            {
                // A null or empty path falls back to a fixed default config file.
                xmlpath = string.IsNullOrEmpty(xmlpath) ? @"C:\Documents and Settings\Administrator\桌面\paysite\www.paysite.example\Config\B2CMerchant.xml" : xmlpath;
                DataSet ds = new DataSet();
                // ReadXml infers tables from the XML, so the value is read from the first row of
                // the first inferred table.
                ds.ReadXml(xmlpath);
                strValue = ds.Tables[0].Rows[0][elementName].ToString();

            }
            catch (Exception)
            {
                // A missing file, table, row or column all give an empty string, which callers
                // cannot tell apart from a genuinely empty value.
                strValue = string.Empty;
            }
            return strValue;
        }

        public static X509Certificate2 GetCertificateFromPfxFile(string pfxFileName, string password)
        {
            try
            {
                // Exportable lets the private key be exported later, which genSignByRSA relies on
                // when it calls ToXmlString(true).
                return new X509Certificate2(pfxFileName, password, X509KeyStorageFlags.Exportable);
            }
            catch (Exception)
            {
                // A wrong password or missing file gives null instead of an exception.
                return null;
            }
        }

        public static X509Certificate2 GetCertificateFromStore(String subjectName)
        {
            // Get the certificate store for the current user.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection certificateCollection = store.Certificates;

                // Find the certificate with the given subject.
                foreach (X509Certificate2 myCert in certificateCollection)
                {
                    // This is an exact string comparison with the formatted subject name, so
                    // component order and spacing must match; the first matching certificate wins.
                    if (myCert.Subject == subjectName)
                    {
                        return myCert;
                    }
                }
                return null;
            }
            finally
            {
                // Runs on every path, including the early return of a found certificate.
                store.Close();
            }
        }

        /********************************************************
         * *
         * * 从cer文件载入证书
         * * 
         * ********************************************************/
        public static X509Certificate2 GetCertFromCerFile(string cerPath)
        {
            try
            {
                return new X509Certificate2(cerPath);
            }
            catch (Exception)
            {
                // Any load failure gives null; a .cer file holds only the public key.
                return null;
            }
        }
    }
}
