/*
 * Computes 32-bit FNV-1a over a string's UTF-16 chars. It XORs each whole char, then multiplies
 * with wraparound. Null hashes to 0.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal sealed class Fnv1aHash
    {
        internal static uint RegisterReference(string text)
        {
            uint result = default;
            if (text != null)
            {
                result = 2166136261u;
                for (int i = 0; i < text.Length; i++)
                {
                    result = (text[i] ^ result) * 16777619u;
                }
            }

            return result;
        }
    }
}
