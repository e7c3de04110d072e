/*
 * Parses Application.unityVersion, such as "2022.3.10f1", into numbers and compares them with a
 * requested version.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class UnityVersionChecker
    {
        public static bool IsVersionOrNewer(int major, int minor, int patch)
        {
            string[] versionParts = Application.unityVersion.Split('.');
            int currentMajor = int.Parse(versionParts[0]);
            int currentMinor = int.Parse(versionParts[1]);
            int currentPatch;

            // The third part drops its suffix: "10f1" split on 'f' gives 10, while a beta "0b5"
            // fails that split and gives 0 on 'b'. If no split parses, an error is logged and
            // false is returned.
            if (!int.TryParse(versionParts[2].Split('f')[0], out currentPatch) &&
                !int.TryParse(versionParts[2].Split('b')[0], out currentPatch) &&
                !int.TryParse(versionParts[2].Split('a')[0], out currentPatch))
            {
                Debug.LogError("The Unity version check failed");
                return false;
            }

            // Major 버전을 먼저 체크
            if (currentMajor > major) return true;
            if (currentMajor < major) return false;

            // Major가 같다면 Minor 버전 체크
            if (currentMinor > minor) return true;
            if (currentMinor < minor) return false;

            // Minor까지 같다면 Patch 버전 체크
            return currentPatch >= patch;
        }

        /// <summary>
        /// Only the major number is compared, so 2022 against a requested 2021 gives true.
        /// </summary>
        public static bool IsUnityMajorVersionAtLeast(int major)
        {
            string[] versionParts = Application.unityVersion.Split('.');
            int currentMajor = int.Parse(versionParts[0]);

            return currentMajor >= major;
        }
    }
}
