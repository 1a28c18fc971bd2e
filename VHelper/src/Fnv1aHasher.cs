/// <summary>
/// Computes a 32-bit FNV-1a hash by XOR-ing each UTF-16 character into the running value and then
/// multiplying; a null string yields 0.
/// </summary>
internal sealed class Fnv1aHasher
{
    internal static uint ComputeHash(string text)
    {
        uint hash = default(uint);
        bool flag = text != null;
        if (flag)
        {
            hash = 2166136261u;
            for (int num = 0; num < text.Length; num++)
            {
                hash = (text[num] ^ hash) * 16777619u;
            }
        }
        return hash;
    }
}
