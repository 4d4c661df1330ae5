/*
 * Builds and checks message signatures in two ways: RSA with SHA-1 over the ASCII bytes of a
 * message, and a lowercase MD5 hex digest of the message. Signing first looks for the merchant
 * certificate in the current user's store under a fixed subject. If it is not found there, signing
 * falls back to a PFX file whose path and password come from the default XML config through
 * Algorithm.GetXmlElementValue. RSA verification takes the peer's public key as a Base64 CSP blob
 * and returns false on any error instead of throwing.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace TorlaBex
{
    public static class ClientSignatureService
    {
        public static string genSignByRSA(string strSign)
        {
            string strRet = "";
            string strCertSubjectname = "CN=scm, OU=pay, O=jallalia, L=sh, S=sh, C=cn";
            X509Certificate2 myCert = new X509Certificate2();
            // The empty path makes GetXmlElementValue use its default config file.
            string strCertFilename = Algorithm.GetXmlElementValue("", "MerchantCertFile");
            string strCertPassWord = Algorithm.GetXmlElementValue("", "MerchantCertPassword");


            #region 首先载入证书
            try
            {
                myCert = Algorithm.GetCertificateFromStore(strCertSubjectname);
                if (myCert == null)
                {
                    // Both loaders return null rather than throw, so a missing certificate
                    // surfaces later as an exception when the private key is read.
                    myCert = Algorithm.GetCertificateFromPfxFile(strCertFilename, strCertPassWord);
                }
                //载入个人证书
            }
            catch (Exception ex)
            {
                strRet = "证书配置错误，请检查配置" + ex.Message;
            }


            #endregion

            #region 使用证书进行签名
            try
            {
                // Null or empty input returns this fixed text instead of Base64, so callers must
                // check for it.
                if (strSign == "" || strSign == null)
                {
                    strRet = "参数错误";
                }
                else
                {

                    // This needs an exportable private key; a certificate without one makes this
                    // line throw, and the exception propagates.
                    string privateKey = myCert.PrivateKey.ToXmlString(true);
                    RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                    RSA.FromXmlString(privateKey);
                    // ASCIIEncoding turns non-ASCII characters into '?', so the verifier must hash
                    // the same ASCII bytes, as VerifySignedHash does.
                    strRet = Convert.ToBase64String(RSA.SignData(new ASCIIEncoding().GetBytes(strSign), new SHA1CryptoServiceProvider()));
                }
            }
            catch (Exception)
            {
                //签名失败
                throw;
            }
            #endregion
            return strRet;
        }

        /********************************************************
         * *
         * * 验证消息签名是否有效
         * * 
         * ********************************************************/
        /*	
             * str_DataToVerify	：	被签名的数据
             * str_SignedData	：	签名后的数据,BASE64编码
             * str_Public_Key	：	公钥,BASE64编码的CSP数据
             * 返回值			:	True	验证成功
                                False	验证失败 
            */
        public static bool VerifySignedHash(string str_DataToVerify, string str_SignedData, string str_Public_Key)
        {
            // 初始化返回值为 true
            bool bRet = true;
            try
            {
                // Decoding runs before the empty check, so a null signature throws here and ends
                // up as false through the catch.
                byte[] rgbSignature = Convert.FromBase64String(str_SignedData);
                // 创建 ASCIIEncoding 对象
                ASCIIEncoding objEncoding = new ASCIIEncoding();
                // 根据字符串返回字节数组
                byte[] Alice_DataToVerify = objEncoding.GetBytes(str_DataToVerify);
                if (str_DataToVerify == "" || str_DataToVerify == null || str_SignedData == "" || str_SignedData == null)
                {
                    bRet = false;
                }
                else
                {
                    // 创建 RSA 签名格式化对象
                    RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider();
                    // 用发送者的公钥导入密钥容器
                    RSAalg.ImportCspBlob(Convert.FromBase64String(str_Public_Key));
                    // 使用 RSA 验证签名字节数组
                    bRet = RSAalg.VerifyData(Alice_DataToVerify, new SHA1CryptoServiceProvider(), rgbSignature);
                }
            }
            catch (Exception)
            {
                // 捕获异常
                bRet = false;
            }
            // return 返回值
            return bRet;
        }
        public static string genSignByMD5(string strSign)
        {
            // For "abc" this gives 900150983cd24fb0d6963f7d28e17f72.
            return Algorithm.EncryptStringMD5(strSign).ToLower();
        }
        public static bool verifySignatureByMD5(string signMsg, string strSign)
        {
            bool bRet = false;
            if (signMsg == "" || signMsg == null || strSign == "" || strSign == null)
            {
                bRet = false;
            }
            else
            {
                // strSign is the plain text and signMsg the expected digest.
                string enSignMsg = Algorithm.EncryptStringMD5(strSign);
                // Uppercasing both sides makes the comparison case-insensitive, so a peer's
                // uppercase hex digest still matches.
                if (enSignMsg.ToUpper() == signMsg.ToUpper())
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            return bRet;
        }
    }
}
