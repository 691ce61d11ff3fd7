/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the 32-byte digest as 64 lowercase hex
 * characters.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class SHA
{
    public static string ComputeHashSha256(string strToEncrypt)
    {
        var sha256 = new SHA256Managed();

        var encoding = new System.Text.UTF8Encoding();
        var bytes = encoding.GetBytes(strToEncrypt);
        byte[] hash = sha256.ComputeHash(bytes);
        var result = string.Empty;
        foreach (var z in hash) result += string.Format("{0:x2}", z);
        sha256 = null;
        return result;
    }
}
