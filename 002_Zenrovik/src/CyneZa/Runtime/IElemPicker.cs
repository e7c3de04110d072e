/*
 * Static hooks for creating, adding components to, destroying, recording and reparenting Unity
 * objects. Alongside them is the contract an element picker uses to reach a transform, an editable
 * mesh, a picking mesh, a build version, and the OnlyVertices and OnlyEdges lists. Most hooks take
 * an undo name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    static public class GameObjectDelegate
    {
        /// <summary>
        /// Each hook starts null, and calling one that was never assigned throws
        /// NullReferenceException.
        /// </summary>
        static public CreateObjectDelegate CreateObject;
        static public AddComponentDelegate AddComponent;
        static public DestroyObjectDelegate DestroyObject;
        static public RecordObjectDelegate RecordObject;
        static public RecordCompleteObjectDelegate RecordCompleteObject;
        static public SetTransformParentDelegate SetTransformParent;

        public delegate Component AddComponentDelegate(GameObject gameObject, System.Type type);
        /// <summary>
        /// Takes a source object, a parent, whether the world position stays, and an undo name.
        /// </summary>
        public delegate UnityEngine.Object CreateObjectDelegate(UnityEngine.Object unityObject, Transform parent, bool worldPositionStay, string undoName);
        public delegate void DestroyObjectDelegate(UnityEngine.Object unityObject);       
        public delegate void RecordCompleteObjectDelegate(UnityEngine.Object unityObject, string undoName);
        public delegate void RecordObjectDelegate(UnityEngine.Object unityObject, string undoName);
        public delegate void SetTransformParentDelegate(Transform transform, Transform newParent, bool worldPositionStay, string undoName);
    }

    public interface IElemPickerMethods
	{
        Transform GetTM();
		EdMesh GetEdMesh();
        bool ApplyAnimation { get; }
        List<int> OnlyVertices { get; }
        List<int> OnlyEdges { get; }
		Mesh GetPickingMesh();
        EdBuildVersion GetBuildVersion();
    }  
}
