/*
 * Provides the signature check for update files. GenerateSHA256Hash reads a stream from its start
 * and hashes all of it. VerifyHash checks an RSA signature over that SHA-256 digest against an
 * embedded public key.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace BRADEDEX.UpdateInfo
{
    class Security
    {
        private const string PUBLICKEY = "BgIAAACkAABSU0ExAAgAAAEAAQALl2FdV0/rIljsTAP6uEq9YbmGe/zFjIDFEvq+dnlFbB311f4/a/UCZqAsfr45iWsM8pHJ2bxKJeM8neZxoVS85QEtSpYVHxhq3rJYwbnc9LcfG4QaoqCyVtG1bR08DKeL99UvBpWSa9iMn0/hpnd+cvX9xeZT1OIf48kObG0IEKIJ3XRa0t5Rqw/5cTUmr4ggmd3z9uJqhH2AqSezC+GizmzFBDjN/D5nkaJJiUrq5kpYnOWZCHv8uM3AcGKxRns6SzzH1n7P+6XhbIjqP96d9mIoun6H4hckpaF4AQIHVRqhUqfDhW7OO+ioHcneOpgnzlSAyoeaztVQZJquUtbr";

        public static byte[] GenerateSHA256Hash(Stream str)
        {
            try
            {
                // Rewinds first, so a stream that was just written to is hashed from the
                // beginning; the stream must be seekable.
                str.Seek(0, SeekOrigin.Begin);
                using (SHA256 sha = new SHA256Managed())
                {
                    using (MemoryStream memstr = new MemoryStream())
                    {
                        byte[] buffer = new byte[16384];
                        int bytesRead;
                        while ((bytesRead = str.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            memstr.Write(buffer, 0, bytesRead);
                        }

                        return sha.ComputeHash(memstr.ToArray());
                    }
                }
            }
            catch
            {
                // Any failure while reading or hashing yields null instead of an exception.
                return (null);
            }
        }

        private static byte[] GetPublicKey()
        {
            // The constant is a base64 CSP key blob, which ImportCspBlob loads below.
            return (Convert.FromBase64String(PUBLICKEY));
        }


        public static bool VerifyHash(byte[] originalHash, byte[] signedHash)
        {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportCspBlob(GetPublicKey());

                // MapNameToOID supplies the SHA-256 algorithm identifier, so originalHash must be
                // a 32-byte SHA-256 digest.
                return rsa.VerifyHash(originalHash, CryptoConfig.MapNameToOID("SHA256"), signedHash);

        }
   }
}
