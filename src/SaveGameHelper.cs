/*
 * Saves and loads values through SaveGameFree, naming the file after the identifier's hash code,
 * e.g. "-42.sav".
 */
using System;
using UnityEngine;
using BayatGames.SaveGameFree;

public static class SaveGameHelper
{
    public static void Save<T>(string identifier, T obj)
    {
        string file_name = String.Format("{0}.sav", identifier.GetHashCode());

        // Encoding is on and the identifier is passed as the password, so Load must use the same
        // identifier.
        BayatGames.SaveGameFree.SaveGame.Save<T>(file_name, obj,
            true, identifier, SaveGame.Serializer, SaveGame.Encoder, SaveGame.DefaultEncoding, SaveGame.SavePath);
    }

    public static T Load<T>(string identifier, T defaultValue)
    {
        string file_name = String.Format("{0}.sav", identifier.GetHashCode());

        return BayatGames.SaveGameFree.SaveGame.Load<T>(file_name, defaultValue,
            true, identifier, SaveGame.Serializer, SaveGame.Encoder, SaveGame.DefaultEncoding, SaveGame.SavePath);
    }
}
