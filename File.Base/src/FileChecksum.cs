/*
 * Computes a file's checksum as lowercase hexadecimal text for the chosen algorithm. CalculateHash
 * checks that the file exists and dispatches to one private helper per algorithm. Each helper
 * opens the file for reading, streams it through the hash, and formats the resulting bytes with
 * BitConverter after stripping its dashes.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.IO.Hashing;

namespace File.Base
{
    public class FileChecksum
    {
        /// <summary>
        /// Returns "" for a missing file rather than throwing, while an enum value without a case
        /// throws ArgumentException. The text length follows the digest size: 32 characters for
        /// MD5, 40 for SHA1, 64 for SHA256, 96 for SHA384, 128 for SHA512 and 8 for CRC32.
        /// </summary>
        public static string CalculateHash(string filePath, HashAlgorithmType algorithm)
        {
            if (!System.IO.File.Exists(filePath))
            {
                return "";
            }

            string result;

            switch (algorithm)
            {
                case HashAlgorithmType.MD5:
                    result = CalculateMD5(filePath);
                    break;
                case HashAlgorithmType.SHA1:
                    result = CalculateSHA1(filePath);
                    break;
                case HashAlgorithmType.SHA256:
                    result = CalculateSHA256(filePath);
                    break;
                case HashAlgorithmType.SHA384:
                    result = CalculateSHA384(filePath);
                    break;
                case HashAlgorithmType.SHA512:
                    result = CalculateSHA512(filePath);
                    break;
                case HashAlgorithmType.CRC32:
                    result = CalculateCrc32(filePath);
                    break;
                default:
                    throw new ArgumentException($"Unsupported hash algorithm: {algorithm}");
            }

            return result;
        }

        private static string CalculateMD5(string filePath)
        {
            // The hasher and the stream are both disposed when the block exits, including when
            // reading throws.
            using (var md5 = MD5.Create())
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                var hash = md5.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        private static string CalculateSHA1(string filePath)
        {
            using (var sha1 = SHA1.Create())
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                var hash = sha1.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        private static string CalculateSHA256(string filePath)
        {
            using (var sha256 = SHA256.Create())
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                var hash = sha256.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        private static string CalculateSHA512(string filePath)
        {
            using (var sha512 = SHA512.Create())
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                var hash = sha512.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        private static string CalculateSHA384(string filePath)
        {
            using (var sha384 = SHA384.Create())
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                var hash = sha384.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Crc32 is the non-cryptographic checksum from System.IO.Hashing and needs no disposal,
        /// unlike the HashAlgorithm instances above.
        /// </summary>
        private static string CalculateCrc32(string filePath)
        {
            var crc32 = new Crc32();
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                // 直接从流中读取数据
                crc32.Append(stream);
                // 获取CRC32值
                byte[] crc32Value = crc32.GetHashAndReset();
                // The four bytes are formatted in the order the library returns them, least
                // significant first, so the text follows the buffer's byte order rather than the
                // value written as one number.
                return BitConverter.ToString(crc32Value).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
