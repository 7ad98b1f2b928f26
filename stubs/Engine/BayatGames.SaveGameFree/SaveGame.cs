// Stand-in for BayatGames SaveGameFree: saves and loads JSON under persistentDataPath, AES with the password when encode is true.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace BayatGames.SaveGameFree
{
    public enum SaveGamePath { PersistentDataPath, DataPath }

    public interface ISaveGameSerializer
    {
        string Serialize<T>(T obj);
        T Deserialize<T>(string text);
    }

    public interface ISaveGameEncoder
    {
        string Encode(string input, string password);
        string Decode(string input, string password);
    }

    public class SaveGameJsonSerializer : ISaveGameSerializer
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public string Serialize<T>(T obj) { return JsonSerializer.Serialize(obj, options); }
        public T Deserialize<T>(string text) { return JsonSerializer.Deserialize<T>(text, options); }
    }

    public class SaveGameSimpleEncoder : ISaveGameEncoder
    {
        static Aes Cipher(string password)
        {
            var aes = Aes.Create();
            byte[] k = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes("SaveGameFree"), 1000, HashAlgorithmName.SHA256, 48);
            aes.Key = k[..32];
            aes.IV = k[32..];
            return aes;
        }
        public string Encode(string input, string password)
        {
            using (var aes = Cipher(password))
            {
                byte[] b = Encoding.UTF8.GetBytes(input);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(b, 0, b.Length));
            }
        }
        public string Decode(string input, string password)
        {
            using (var aes = Cipher(password))
            {
                byte[] b = Convert.FromBase64String(input);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(b, 0, b.Length));
            }
        }
    }

    public static class SaveGame
    {
        public static ISaveGameSerializer Serializer { get; set; } = new SaveGameJsonSerializer();
        public static ISaveGameEncoder Encoder { get; set; } = new SaveGameSimpleEncoder();
        public static Encoding DefaultEncoding { get; set; } = Encoding.UTF8;
        public static SaveGamePath SavePath { get; set; } = SaveGamePath.PersistentDataPath;

        static string PathOf(string identifier, SaveGamePath savePath)
        {
            return Path.Combine(savePath == SaveGamePath.PersistentDataPath ? Application.persistentDataPath : Application.dataPath, identifier);
        }

        public static void Save<T>(string identifier, T obj, bool encode, string password, ISaveGameSerializer serializer,
            ISaveGameEncoder encoder, Encoding encoding, SaveGamePath savePath)
        {
            string text = serializer.Serialize(obj);
            if (encode) text = encoder.Encode(text, password);
            string p = PathOf(identifier, savePath);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, text, encoding);
        }

        public static T Load<T>(string identifier, T defaultValue, bool encode, string password, ISaveGameSerializer serializer,
            ISaveGameEncoder encoder, Encoding encoding, SaveGamePath savePath)
        {
            string p = PathOf(identifier, savePath);
            if (!File.Exists(p)) return defaultValue;
            string text = File.ReadAllText(p, encoding);
            try
            {
                if (encode) text = encoder.Decode(text, password);
                return serializer.Deserialize<T>(text);
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is JsonException)
            {
                Debug.LogWarning("SaveGame: " + identifier + " could not be read: " + e.Message);
                return defaultValue;
            }
        }
    }
}
