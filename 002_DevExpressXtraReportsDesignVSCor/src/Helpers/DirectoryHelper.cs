using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace DevExpress.XtraReports.Design.VSCore.Helpers {
    public static class DirectoryHelper {
        /// <summary>
        /// Copies the files whose names match one of includeFileNames (all files when it is null) and
        /// none of excludeFileNames, overwriting what is there; with recursive, sub-folders too.
        /// </summary>
        public static void Copy(string sourceDirectory, string targetDirectory, bool recursive, List<string> includeFileNames, List<string> excludeFileNames = null) {
            Directory.CreateDirectory(targetDirectory);
            foreach(string file in Directory.GetFiles(sourceDirectory)) {
                string name = Path.GetFileName(file);
                if((includeFileNames == null || includeFileNames.Any(x => Regex.IsMatch(name, x, RegexOptions.IgnoreCase)))
                    && (excludeFileNames == null || !excludeFileNames.Any(x => Regex.IsMatch(name, x, RegexOptions.IgnoreCase))))
                    File.Copy(file, Path.Combine(targetDirectory, name), true);
            }
            if(!recursive)
                return;
            foreach(string directory in Directory.GetDirectories(sourceDirectory))
                Copy(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)), true, includeFileNames, excludeFileNames);
        }

        /// <summary>Deletes the folder with all it holds, read-only files included.</summary>
        public static void Delete(string directory) {
            foreach(string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(directory, true);
        }

        /// <summary>Delete, tried again for up to about ten seconds while files are still held by an ending process.</summary>
        public static void DeleteWithRetry(string directory) {
            for(int attempt = 1; ; attempt++) {
                try {
                    if(Directory.Exists(directory))
                        Delete(directory);
                    return;
                }
                catch(Exception ex) when((ex is IOException || ex is UnauthorizedAccessException) && attempt < 20) {
                    Thread.Sleep(500);
                }
            }
        }
    }

    public static class SystemHelper {
        /// <summary>The newest "Components\Offline Packages" folder of an installed DevExpress version, or null.</summary>
        public static string GetDevExpressOfflinePackagesDirectory() {
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if(string.IsNullOrEmpty(programFiles) || !Directory.Exists(programFiles))
                return null;
            return Directory.GetDirectories(programFiles, "DevExpress*").OrderByDescending(x => x)
                .Select(x => Path.Combine(x, "Components", "Offline Packages")).FirstOrDefault(Directory.Exists);
        }
    }

    public static class ExternalDesignerToolHelper {
        /// <summary>The folder under which each designer id has its own log folder.</summary>
        public static string GetLogRootDirectory() => Path.Combine(Path.GetTempPath(), "XtraReportsDesignerLogs");
    }
}
