/*
 * GetHddSerial asks WMI's Win32_DiskDrive for serial numbers, and decryptByPublicKey undoes RSA
 * private-key encryption by raising each block to the public exponent and stripping the type 1
 * padding. The two helpers share no state.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Numerics;
using System.Security.Cryptography;

namespace FtCore
{
    /// <summary>
    /// 工具
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// 硬盘序列号，读自WMI；没有WMI或硬盘时抛出异常
        /// </summary>
        public static string GetHddSerial()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive"))
            {
                // Disks are taken in the order WMI returns them; the first with a non-blank serial
                // wins, trimmed.
                foreach (ManagementBaseObject disk in searcher.Get())
                {
                    object serial = disk["SerialNumber"];
                    if (serial != null && !string.IsNullOrWhiteSpace(serial.ToString()))
                        return serial.ToString().Trim();
                }
            }
            throw new InvalidOperationException("no disk serial number");
        }

        /// <summary>
        /// 公钥解密：base64数据按密钥长度分块，每块做RSA公钥运算并去掉PKCS#1类型1填充后拼接
        /// </summary>
        public static byte[] decryptByPublicKey(string data, string publicKeyPem)
        {
            RSAParameters key;
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(publicKeyPem);
                key = rsa.ExportParameters(false);
            }
            BigInteger modulus = new BigInteger(key.Modulus, true, true);
            BigInteger exponent = new BigInteger(key.Exponent, true, true);
            // For a 2048-bit key this is 256, so the input is cut into 256-byte blocks and the
            // last block may be shorter.
            int blockSize = key.Modulus.Length;
            byte[] input = Convert.FromBase64String(data);
            List<byte> output = new List<byte>();
            for (int offset = 0; offset < input.Length; offset += blockSize)
            {
                int length = Math.Min(blockSize, input.Length - offset);
                BigInteger cipher = new BigInteger(new ReadOnlySpan<byte>(input, offset, length), true, true);
                byte[] plain = BigInteger.ModPow(cipher, exponent, modulus).ToByteArray(true, true);
                byte[] block = new byte[blockSize];
                // ToByteArray drops leading zero bytes, so the result is right-aligned into a full
                // block to bring back the leading 00 that the padding check expects.
                Array.Copy(plain, 0, block, blockSize - plain.Length, plain.Length);
                // 00 01 FF..FF 00 数据
                if (block[0] != 0 || block[1] != 1)
                    throw new CryptographicException("bad padding");
                // The first zero from index 2 on ends the padding; for a block 00 01 FF FF 00 41
                // 42, start is 4 and 41 42 are kept.
                int start = Array.IndexOf(block, (byte)0, 2);
                if (start < 0)
                    throw new CryptographicException("bad padding");
                for (int i = start + 1; i < blockSize; i++)
                    output.Add(block[i]);
            }
            return output.ToArray();
        }
    }
}
