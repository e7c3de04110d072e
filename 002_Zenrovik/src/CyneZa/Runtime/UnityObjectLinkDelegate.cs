/*
 * Two static delegate slots convert between a Unity object and its link data: asset GUID, local
 * file id and path. Both are null until assigned, so callers must check them before invoking.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UnityObjectLinkDelegate
    {
        public delegate bool GetLinkDataFromObjectDelegate(
            UnityEngine.Object targetObject, out string unityGUID, out long unityLocalFileID, out string unityPath);

        public static UnityObjectLinkDelegate.GetLinkDataFromObjectDelegate GetLinkDataFromObject;

        public delegate UnityEngine.Object GetObjectFromLinkDataDelegate(
            string unityGUID, long unityLocalFileID, string unityPath);

        public static UnityObjectLinkDelegate.GetObjectFromLinkDataDelegate GetObjectFromLinkData;
    }
}
