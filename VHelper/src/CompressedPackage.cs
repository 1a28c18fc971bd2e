/*
 * Packs a file on disk into a gzip-compressed byte payload, with a Base64 SHA-256 checksum and
 * metadata, and checks a package before use. FromFile compresses the file and records the
 * checksum. Validate checks the required fields, the content type, the checksum and every offset
 * entry. OpenPayloadStream gives back the decompressed content. Offsets holds entries of the form
 * "a,b" separated by semicolons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// A file stored as a gzip payload with a SHA-256 checksum and a list of offset entries.
/// </summary>
internal sealed class CompressedPackage
{
    internal string Name;
    internal string Category;
    internal string ContentType;
    internal string Offsets;
    internal string Checksum;
    internal DateTime CreatedUtc;
    internal byte[] Payload;
    internal bool IsEnabled;

    internal static string ComputeChecksum(byte[] data)
    {
        using (SHA256 sha = SHA256.Create())
        {
            // The hash covers the compressed bytes, so it checks the stored payload rather than
            // the original file.
            return Convert.ToBase64String(sha.ComputeHash(data));
        }
    }

    internal static CompressedPackage FromFile(string path, string name, string category, string offsets)
    {
        using (MemoryStream buffer = new MemoryStream())
        {
            // leaveOpen keeps the buffer usable after the gzip stream is disposed. Disposing the
            // gzip stream writes the final compressed block, which is why ToArray comes after this
            // using block.
            using (GZipStream gzip = new GZipStream(buffer, CompressionMode.Compress, true))
            {
                using (FileStream file = File.OpenRead(path))
                {
                    file.CopyTo(gzip);
                }
            }
            byte[] payload = buffer.ToArray();
            return new CompressedPackage
            {
                Name = name,
                Category = category,
                Offsets = offsets ?? string.Empty,
                ContentType = Path.GetExtension(path).Equals(RuntimeGuard.Lookup(1924329642), StringComparison.OrdinalIgnoreCase)
                    ? RuntimeGuard.Lookup(1924322243)
                    : RuntimeGuard.Lookup(1924322265),
                CreatedUtc = DateTime.UtcNow,
                Payload = payload,
                Checksum = ComputeChecksum(payload)
            };
        }
    }

    internal void Validate()
    {
        // Offsets may be empty but not null. The checksum is computed again here, so any change to
        // Payload after creation makes the package invalid.
        bool invalid = string.IsNullOrEmpty(Name)
            || string.IsNullOrEmpty(Category)
            || Offsets == null
            || (ContentType != RuntimeGuard.Lookup(1924322265) && ContentType != RuntimeGuard.Lookup(1924322243))
            || Payload == null || Payload.Length == 0
            || Checksum != ComputeChecksum(Payload);
        if (invalid)
        {
            throw new InvalidDataException(RuntimeGuard.Lookup(1924322101));
        }

        foreach (string entry in GetOffsetEntries())
        {
            string[] parts = entry.Split(',');
            int first, second;
            // Each entry needs exactly two invariant-culture integers, the first in [-18000,
            // 18000) and the second in [-36000, 36000). For example "17999,-36000" passes and
            // "18000,0" fails. A trailing semicolon gives an empty entry, which fails.
            bool badEntry = parts.Length != 2
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out first)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out second)
                || first < -18000 || first >= 18000
                || second < -36000 || second >= 36000;
            if (badEntry)
            {
                throw new InvalidDataException(RuntimeGuard.Lookup(1924322124));
            }
        }
    }

    internal Stream OpenPayloadStream()
    {
        // The payload is wrapped read-only; the caller owns the returned stream and must dispose
        // it.
        return new GZipStream(new MemoryStream(Payload, false), CompressionMode.Decompress);
    }

    internal IEnumerable<string> GetOffsetEntries()
    {
        if (!string.IsNullOrEmpty(Offsets))
        {
            // Empty entries are kept, so Validate sees and rejects them.
            return Offsets.Split(';');
        }
        return Enumerable.Empty<string>();
    }
}
