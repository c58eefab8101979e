/*
 * Builds a random key of numChar characters from an alphabet that leaves out lowercase l and
 * uppercase I.
 */
using System.Linq;
using UnityEngine;

public class GARRANEXUtils
{
    private static readonly System.Random Random = new System.Random();
    public static string GenerateShortKey(int numChar)
    {
        return new string(Enumerable.Repeat("abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ0123456789", numChar)
          .Select(s => s[Random.Next(s.Length)]).ToArray());
    }   
}
