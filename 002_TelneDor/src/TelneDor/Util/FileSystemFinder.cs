/*
 * Gives three save-data folder paths by joining fixed subfolder names onto Unity's persistent data
 * path; the paths are only built, not created on disk.
 */
using UnityEngine;

namespace TelneDor.Util
{
    public class FileSystemFinder
    {
        public static string InternalDataPath
        {
            get { return System.IO.Path.Combine(GetFilePath(), "internalData"); }
        }

        public static string ExternalDataPath
        {
            get { return System.IO.Path.Combine(GetFilePath(), "externalData"); }
        }

        public static string TraditionalDataPath
        {
            get { return System.IO.Path.Combine(GetFilePath(), "traditionalData"); }
        }

        public static string GetFilePath()
        {
            return Application.persistentDataPath;
        }
    }
}
