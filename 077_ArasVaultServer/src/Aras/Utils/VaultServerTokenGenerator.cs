/*
 * Creates and checks opaque 40-byte tokens encoded as URL-safe Base64. A token holds a random GUID
 * XORed with the current UTC time, then the GUID itself, then the time's 8 bytes. Checking redoes
 * the XOR and compares the result, so it confirms that the token's layout is self-consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace Aras.Utils
{
    internal static class VaultServerTokenGenerator
    {
        /// <summary>
        /// Generates a token from the current date and time with
        /// a Guid added for increased entropy
        /// </summary>
        public static string GenerateToken()
        {
            byte[] dataArray = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());                
            
            //adding some sauce            
            byte[] randomToken = Guid.NewGuid().ToByteArray();
            // The XOR repeats the 8 time bytes across the 16 GUID bytes, which produces the
            // 16-byte first segment.
            var seedBytes = XorEncryptDecrypt(randomToken, dataArray).ToArray();
            
            var rawBytes = seedBytes.Concat(randomToken).Concat(dataArray).ToArray();
                
            return Base64UrlTextEncoder.Encode(rawBytes);
        }

        /// <summary>
        ///  Validates that the token is the one that the server would generate.
        ///  Returns false if the token could not pass safety checks.
        /// </summary>
        public static bool CheckToken(string token)
        {
            try
            {            
                //reverse the work done in GenerateToken()
                var seedBytes = Base64UrlTextEncoder.Decode(token);
                // Offsets mirror GenerateToken: bytes 0–15 are the XORed seed, bytes 16–31 the
                // GUID, and bytes 32 onward the time.
                var dataArray = seedBytes.Skip(32).ToArray();
                var tokenOne = new Guid(seedBytes.Take(16).ToArray());                
                var tokenTwoBytes = XorEncryptDecrypt(seedBytes.Skip(16).Take(16), dataArray).ToArray();                
                var tokenTwo = new Guid(tokenTwoBytes);

                //only valid if both tokens are the same
                return tokenOne == tokenTwo;
            }
            catch
            {
                // Malformed input ends up here. Examples are a decode error, a segment shorter
                // than 16 bytes for a Guid, or no time bytes at all, which makes the XOR's modulo
                // divide by zero.
                return false;
            }
        }        
        
        /// <summary>
        /// performs the XOR operation between the pattern and the token
        /// XOR encryption is symmetric. Using the pattern twice should give you the original text.
        /// </summary>
        private static IEnumerable<byte> XorEncryptDecrypt(IEnumerable<byte> input, IList<byte> pattern)
        {
            return input.Select((b, i) => (byte)(b ^ pattern[i % pattern.Count]));
        }
    }
}
