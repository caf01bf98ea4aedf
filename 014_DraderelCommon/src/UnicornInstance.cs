/*
 * Derives instance names of the form "Instanz N" from folder paths. It checks the given path and
 * then its parent directories for the first folder whose name contains the folder prefix. When no
 * such folder is found, the caller's fallback id is used. GetNextFreeInstanceName instead counts
 * up from the registry's last instance until it finds a folder name that is not in use.
 */
using System.IO;
using Draderel.Utils;

namespace Draderel.Common {

    public static class UnicornInstance {

        private const int Error = -1;
        private const int Default = 1;
        private const string FolderName = "Instanz";

        private static int Id => GetInstanceId(UnicornEnvironment.LocalPath, Default);
        public static string InstanceName => GetInstanceName(Id);

        public static string GetInstanceName(int id) {
            return $"{FolderName} {id}";
        }

        public static string GetInstanceNameOrElse(string fallback) {
            int instanceId = GetInstanceId(UnicornEnvironment.LocalPath, Error);
            return instanceId == Error ? fallback : GetInstanceName(instanceId);
        }

        public static string InstanceNameFromPath(string path) {
            return GetInstanceName(GetInstanceId(path, Default));
        }

        public static string GetNextFreeInstanceName(string basepath) {
            var lastInstance = RegistryAccess.GetLastInstance();
            for (var i = lastInstance + 1; i < int.MaxValue; i++) {
                var instanceName = GetInstanceName(i);
                if (!Directory.Exists(Path.Combine(basepath, instanceName))) {
                    return instanceName;
                }
            }
            return GetInstanceName(Error);
        }

        private static int GetInstanceId(string path, int fallback) {
            var folderName = Path.GetFileName(path);
            var id = fallback;
            if (TextUtils.Contains(folderName, false, new[] { FolderName })) {
                // The text after the prefix is parsed. For example, C:\Data\Instanz 3\bin recurses
                // once and reads " 3" as 3. Text that does not parse leaves id at 0, not the
                // fallback.
                int.TryParse(folderName.Substring(FolderName.Length), out id);
            } else if (TextUtils.HasContent(path)) {
                id = GetInstanceId(Path.GetDirectoryName(path), fallback);
            }
            return id;
        }
    }
}
