/*
 * A save file: the save tree as JSON, encrypted with AES under a 16-byte key. The file holds the
 * random IV and then the cipher text, so a file that does not open under the given key, or is
 * missing, loads as null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelneDor.Core
{
    public class SaveDocument
    {
        public SaveObject Root = new SaveObject();
        public int Version;

        public static SaveDocument Load(string path, byte[] key)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                byte[] data = File.ReadAllBytes(path);
                using (Aes aes = Aes.Create())
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    byte[] plain = aes.CreateDecryptor(key, iv).TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    // Strings stay strings, even those that look like dates.
                    JObject json = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(plain), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    return new SaveDocument { Version = (int)json["Version"], Root = (SaveObject)SaveValue.FromJson(json["Root"]) };
                }
            }
            catch (Exception)
            {
                // A wrong key fails the padding check or gives text that is not the document.
                return null;
            }
        }

        public bool Save(string path, byte[] key)
        {
            JObject json = new JObject(new JProperty("Version", Version), new JProperty("Root", Root.ToJson()));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using (Aes aes = Aes.Create())
                {
                    aes.GenerateIV();
                    byte[] plain = Encoding.UTF8.GetBytes(json.ToString());
                    byte[] cipher = aes.CreateEncryptor(key, aes.IV).TransformFinalBlock(plain, 0, plain.Length);
                    using (FileStream file = File.Create(path))
                    {
                        file.Write(aes.IV, 0, aes.IV.Length);
                        file.Write(cipher, 0, cipher.Length);
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
