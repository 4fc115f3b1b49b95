/*
 * Supplies the XOR-based IEncryptionProvider and the event args that carry a scanned card.
 */
using System;
using System.Text;
using SylaFen.Abstractions;
using SylaFen.Models.AAAA.Payment;

namespace Common.Mobile.Application
{
    /// <summary>
    /// XORs the UTF-8 bytes of the data with the key's, repeated, and keeps the result as Base64.
    /// </summary>
    public class EncryptionProviderXor : IEncryptionProvider
    {
        public string EncryptData(string data, string key)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(data), key));
        }

        public string DecryptData(string data, string key)
        {
            // XOR with the same key undoes itself, so this reverses EncryptData. For example, byte
            // 0x41 with key byte 0x6B gives 0x2A, and 0x2A with 0x6B gives 0x41 again.
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(data), key));
        }

        static byte[] Xor(byte[] bytes, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key);
            // The array is changed in place, which is harmless here because both callers pass a
            // fresh array. An empty key makes the modulo divide by zero as soon as the data has a
            // byte.
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= keyBytes[i % keyBytes.Length];

            return bytes;
        }
    }

    public class EventArgsCardScanned : EventArgs
    {
        public ModelScannedCard ScannedCard { get; set; }
    }
}
