/*
 * Base class for settings stored as a JSON file in the uploader folder. loadDefaultSettings always
 * returns an object bound to its file, whether or not the file could be read. saveToFile writes it
 * back to that file.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace com.zenterio
{
    /// <summary>
    /// Data kept as a JSON file in the obdemex folder
    /// </summary>
    public class PersistentData
    {
        /// <summary>
        /// JsonIgnore keeps the path out of the JSON. It is set again on each load.
        /// </summary>
        [JsonIgnore]
        public FileInfo filePath;

        public static bool fileExists(string name)
        {
            return getFile(name).Exists;
        }

        /// <summary>
        /// The saved object, else a new one
        /// </summary>
        public static T loadDefaultSettings<T>(string name) where T : PersistentData, new()
        {
            var file = getFile(name);
            T data = null;
            if (file.Exists)
            {
                try
                {
                    // A file that holds "null" deserializes to null and is then treated like a
                    // missing file.
                    data = JsonConvert.DeserializeObject<T>(File.ReadAllText(file.FullName));
                }
                catch (Exception e)
                {
                    // A read or parse failure is only logged, and defaults are used. The next
                    // saveToFile then overwrites the bad file.
                    e.printStacktrace("Could not read " + file.FullName);
                }
            }

            data = data ?? new T();
            // Set on both paths, so saveToFile works even for a fresh object.
            data.filePath = file;
            return data;
        }

        /// <summary>
        /// Needs filePath, which only loadDefaultSettings sets. An object made with new has no file
        /// to save to.
        /// </summary>
        public void saveToFile()
        {
            IO.saveJson(filePath, this);
        }

        private static FileInfo getFile(string name)
        {
            return DataModelHelper.GetObdemexFolder().getChild(name);
        }
    }
}
