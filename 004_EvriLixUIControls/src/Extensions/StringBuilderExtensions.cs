/*
 * Converts a StringBuilder to a byte array, one byte per character, in order.
 */
using System;
using System.Text;

#nullable enable

namespace EvriLix.UIControls.Extensions
{
    public static class StringBuilderExtensions
    {
        public static byte[] ToBytes(this StringBuilder value)
        {
            var content = new byte[value.Length];
            for (var i = 0; i < value.Length; i++)
            {

                // Convert.ToByte throws OverflowException for any character above 255.
                content[i] = Convert.ToByte(value[i]);
            }
            return content;
        }
    }
}
