// Stand-in for the lzip native zip plugin: compressDir zips a folder's files with System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

#pragma warning disable CS8981 // the plugin's class name is lower-case
public static class lzip
{
    // Zips every file under sourceDir into zipArchive (replaced if present), entries relative to sourceDir, or prefixed with
    // the folder's name when includeRoot is set. Level 0 stores, 9 compresses smallest. Returns the number of files written,
    // or -1 when the folder is missing or the archive cannot be written (nothing is thrown).
    public static int compressDir(string sourceDir, int level, string zipArchive, bool includeRoot, int[] progress, bool append, int reserved)
    {
        if (string.IsNullOrEmpty(sourceDir) || string.IsNullOrEmpty(zipArchive) || !Directory.Exists(sourceDir))
        {
            return -1;
        }
        CompressionLevel compression = level <= 0 ? CompressionLevel.NoCompression
            : level >= 9 ? CompressionLevel.SmallestSize
            : level <= 3 ? CompressionLevel.Fastest
            : CompressionLevel.Optimal;
        string root = Path.GetFullPath(sourceDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string prefix = includeRoot ? Path.GetFileName(root) + "/" : "";
        string zipFull = Path.GetFullPath(zipArchive);
        int count = 0;
        try
        {
            string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            using (FileStream stream = new FileStream(zipFull, append && File.Exists(zipFull) ? FileMode.Open : FileMode.Create))
            using (ZipArchive zip = new ZipArchive(stream, append ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    if (string.Equals(Path.GetFullPath(file), zipFull, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    string entryName = prefix + Path.GetRelativePath(root, file).Replace('\\', '/');
                    zip.CreateEntryFromFile(file, entryName, compression);
                    count++;
                    if (progress != null && progress.Length > 0)
                    {
                        progress[0] = count;
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("lzip.compressDir failed for " + sourceDir + ": " + e.Message);
            return -1;
        }
        return count;
    }
}
