/*
 * Path and file helpers built on System.IO, plus JSON saving through Newtonsoft.Json. Child paths
 * are made with Path.Combine and are neither created nor checked for existence.
 */
using System.IO;
using Newtonsoft.Json;

namespace com.zenterio
{
    public static class IO
    {
        public static DirectoryInfo getDllFolder()
        {
            // The folder of the assembly holding this class, taken from its Location.
            return new FileInfo(typeof(IO).Assembly.Location).Directory;
        }

        public static void saveJson(FileInfo file, object data)
        {
            // The parent folder is created first because File.WriteAllText fails when the folder
            // is missing.
            file.parent().Create();
            File.WriteAllText(file.FullName, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        public static DirectoryInfo getChildDir(this DirectoryInfo self, string name)
        {
            return new DirectoryInfo(Path.Combine(self.FullName, name));
        }

        public static FileInfo getChild(this DirectoryInfo self, string name)
        {
            return new FileInfo(Path.Combine(self.FullName, name));
        }

        public static string fullPath(this FileSystemInfo self)
        {
            return self.FullName;
        }

        public static DirectoryInfo parent(this FileInfo self)
        {
            return self.Directory;
        }

        public static void DeleteV2(this FileInfo self)
        {
            // Checks that the file exists before deleting, so a missing file is a no-op.
            if (File.Exists(self.FullName))
                File.Delete(self.FullName);
        }

        public static void DeleteV2(this DirectoryInfo self)
        {
            // The true flag deletes the folder with all of its contents. A missing folder is
            // skipped.
            if (Directory.Exists(self.FullName))
                Directory.Delete(self.FullName, true);
        }
    }
}
