/*
 * Generic base for types that persist data as one JSON file in a machine-wide application-data
 * folder. Each method builds the same path from ConfigFolder and ConfigFilename. Read and Write
 * store a List<T>, and ReadInstance and WriteInstance store a single T, so a subclass should keep
 * one shape per file. Only the write methods create the folder or the file.
 */
namespace Zenlelin.Domain.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;

    public abstract class JSONActions<T>
        where T : new()
    {
        protected virtual string ConfigFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Bravavan Technologies", "zenlelin-client");

        /// <summary>
        /// This returns null unless a subclass overrides it, and Path.Combine throws
        /// ArgumentNullException on null, so every method here needs the override.
        /// </summary>
        protected virtual string ConfigFilename { get; }

        protected List<T> Read()
        {
            string configFilePath = Path.Combine(this.ConfigFolder, this.ConfigFilename);
            if (File.Exists(configFilePath))
            {
                // A file holding only the JSON literal null deserializes to null, not to an empty
                // list.
                return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(configFilePath));
            }

            // A missing file gives a new empty list, and nothing is written to disk.
            return new List<T>();
        }

        protected void DeleteFile()
        {
            string fullPath = Path.Combine(this.ConfigFolder, this.ConfigFilename);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        protected bool FileExist()
        {
            return File.Exists(Path.Combine(this.ConfigFolder, this.ConfigFilename));
        }

        protected void Write(List<T> data)
        {
            // The folder is created first because File.WriteAllText does not create missing
            // directories.
            if (!Directory.Exists(this.ConfigFolder))
            {
                Directory.CreateDirectory(this.ConfigFolder);
            }

            JsonSerializerSettings settings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };
            var fullPath = Path.Combine(this.ConfigFolder, this.ConfigFilename);
            var serializedObject = JsonConvert.SerializeObject(data, settings);
            File.WriteAllText(fullPath, serializedObject);
        }

        protected virtual T ReadInstance()
        {
            string configFilePath = Path.Combine(this.ConfigFolder, this.ConfigFilename);
            if (File.Exists(configFilePath))
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(configFilePath));
            }

            // The new() constraint allows a default instance to be returned when no file exists.
            return new T();
        }

        protected virtual void WriteInstance(T data)
        {
            if (!Directory.Exists(this.ConfigFolder))
            {
                Directory.CreateDirectory(this.ConfigFolder);
            }

            JsonSerializerSettings settings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };
            var fullPath = Path.Combine(this.ConfigFolder, this.ConfigFilename);
            var serializedObject = JsonConvert.SerializeObject(data, settings);
            // FileMode.Create truncates an existing file, and FileShare.None blocks other handles
            // until the writer is disposed.
            using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(serializedObject);
            }
        }
    }
}
