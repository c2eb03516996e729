// Stands in for the iOS key-chain plug-in's IosKeyChainStore: strings stored under a key. The
// values are kept in PlayerPrefs under a prefix of their own, so that a fresh PlayerPrefs is a
// device with an empty key-chain.
using UnityEngine;

public static class IosKeyChainStore
{
    private const string Prefix = "IosKeyChainStore.";

    public static string GetString(string key)
    {
        return PlayerPrefs.GetString(Prefix + key, string.Empty);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(Prefix + key, value);
    }
}
