/*
 * Base for classes that keep one JSON file in a fixed folder under the common application data
 * directory. A subclass supplies the file name; Read and Write handle a list of T, while
 * ReadInstance and WriteInstance handle one T. Both pairs use the same path, so a subclass should
 * keep one shape per file. A missing file reads as an empty list or a new T, which is why T needs
 * a parameterless constructor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zenlelin.Domain
{
    public abstract class JSONActions<T>
    where T : new()
    {

        protected virtual string ConfigFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Bravavan Technologies", "zenlelin-client"); }
        }

        /// <summary>
        /// There is no setter or initializer, so the base value is null; a subclass must override
        /// it, or Path.Combine throws ArgumentNullException.
        /// </summary>
        protected virtual string ConfigFilename
        {
            get;
        }

        protected List<T> Read()
        {
            string pathToFile = Path.Combine(ConfigFolder, ConfigFilename);
            if (File.Exists(pathToFile))
            {
                var fileContent = File.ReadAllText(pathToFile);
                return JsonConvert.DeserializeObject<List<T>>(fileContent);
            }
            else
                return new List<T>();

        }

        protected void DeleteFile()
        {
            string pathToFile = Path.Combine(ConfigFolder, ConfigFilename);
            if (File.Exists(pathToFile))
            {
                File.Delete(pathToFile);
            }
        }

        protected bool FileExist()
        {
            var folder = Path.Combine(ConfigFolder);
            var filePath = Path.Combine(folder, ConfigFilename);
            return File.Exists(filePath);
        }

        /// <summary>
        /// The folder is created on the first write, then the whole file is replaced with the
        /// serialized list; nothing is appended or merged.
        /// </summary>
        protected void Write(List<T> data)
        {
            if (!Directory.Exists(ConfigFolder))
            {

                Directory.CreateDirectory(ConfigFolder);
            }
            string pathToFile = Path.Combine(ConfigFolder, ConfigFilename);
            var fileContent = JsonConvert.SerializeObject(data);
            File.WriteAllText(pathToFile, fileContent);
        }


        protected T ReadInstance()
        {
            string pathToFile = Path.Combine(ConfigFolder, ConfigFilename);
            if (File.Exists(pathToFile))
            {
                var fileContent = File.ReadAllText(pathToFile);
                return JsonConvert.DeserializeObject<T>(fileContent);
            }
            else
                return new T();

        }


        protected void WriteInstance(T data)
        {
            if (!Directory.Exists(ConfigFolder))
            {

                Directory.CreateDirectory(ConfigFolder);
            }
            string pathToFile = Path.Combine(ConfigFolder, ConfigFilename);
            var fileContent = JsonConvert.SerializeObject(data);
            File.WriteAllText(pathToFile, fileContent);
        }
    }

}
