/*
 * Signs the first command-line argument with MD5, checks that signature against the same argument,
 * then prints an RSA signature made with the merchant certificate.
 */
using System;

namespace TorlaBex
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument, prints usage and exits.
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: mono Example.exe MESSAGE");
                return;
            }
            string sign = ClientSignatureService.genSignByMD5(args[0]);
            Console.WriteLine("MD5 signature: " + sign);
            Console.WriteLine("MD5 check:     " + ClientSignatureService.verifySignatureByMD5(sign, args[0]));
            Console.WriteLine("RSA with cert: " + ClientSignatureService.genSignByRSA(args[0]));
        }
    }
}
