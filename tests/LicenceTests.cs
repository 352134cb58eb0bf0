/*
 * Checks that Utils.decryptByPublicKey opens data closed block by block with an RSA private
 * exponent and returns only the payload without padding. It also checks that a corrupted block
 * throws a CryptographicException.
 */
using FtCore;
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using Xunit;

namespace Trough.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Blocks closed with a private key of the test's own, as the licence service closes the
        /// key it hands out.
        /// </summary>
        [Fact]
        public void DecryptByPublicKeyOpensEachBlockAndDropsThePadding()
        {
            using RSA rsa = RSA.Create(1024);
            // The blocks are built by hand, by raw modular exponentiation with the private
            // exponent D and the 128-byte modulus of a 1024-bit key.
            RSAParameters key = rsa.ExportParameters(true);
            var modulus = new BigInteger(key.Modulus, true, true);
            var exponent = new BigInteger(key.D, true, true);
            byte[] data = Enumerable.Range(0, 150).Select(i => (byte)(i + 1)).ToArray();
            byte[] closed = new byte[256];
            for (int b = 0; b < 2; b++)
            {
                // Each block carries at most 117 bytes, which is 128 less 11 bytes of padding, so
                // the 150 bytes split into 117 and 33.
                byte[] part = data.Skip(b * 117).Take(117).ToArray();
                byte[] block = new byte[128];
                block[1] = 1;
                // The block layout is 0x00, 0x01, 0xFF filler, one 0x00 separator, then the data;
                // for 33 bytes the filler spans indices 2 to 93, the separator is at 94 and the
                // data starts at 95.
                for (int i = 2; i < 128 - part.Length - 1; i++)
                {
                    block[i] = 0xFF;
                }
                part.CopyTo(block, 128 - part.Length);
                byte[] c = BigInteger.ModPow(new BigInteger(block, true, true), exponent, modulus).ToByteArray(true, true);
                // The result can be shorter than 128 bytes, so it is right-aligned in its block
                // slot behind leading zeros.
                c.CopyTo(closed, b * 128 + 128 - c.Length);
            }

            byte[] opened = Utils.decryptByPublicKey(Convert.ToBase64String(closed), rsa.ExportSubjectPublicKeyInfoPem());

            Assert.Equal(data, opened);
            // Flipping one bit in the first block leaves it with padding that no longer checks,
            // and the call is expected to throw.
            closed[5] ^= 1;
            Assert.Throws<CryptographicException>(() => Utils.decryptByPublicKey(Convert.ToBase64String(closed), rsa.ExportSubjectPublicKeyInfoPem()));
        }
    }
}
