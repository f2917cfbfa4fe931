using System.IO;

namespace Assets.Scripts.HelperClasses
{
    public static class FileSystemUtils
    {
        // Copies every file and folder of sourcePath into destinationPath (created if needed), overwriting files already there.
        public static void CopyDirectory(string sourcePath, string destinationPath)
        {
            DirectoryInfo source = new DirectoryInfo(sourcePath);
            Directory.CreateDirectory(destinationPath);

            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destinationPath, file.Name), true);
            }

            foreach (DirectoryInfo directory in source.GetDirectories())
            {
                CopyDirectory(directory.FullName, Path.Combine(destinationPath, directory.Name));
            }
        }
    }
}
