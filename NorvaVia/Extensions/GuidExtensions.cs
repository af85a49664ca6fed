/*
 * Encodes a Guid's 16 bytes as Base64, which gives a 24-character string.
 */
using System;

namespace Solnoto.Extensions
{
    public static class GuidExtensions
    {
        public static String ToShortString(this Guid guid)
        {
            return Convert.ToBase64String(guid.ToByteArray());
        }
    }
}
