/*
 * Hidden MonoBehaviour that keeps command objects and a counter in serialized fields on its own
 * GameObject, so they can be handed back later. Create makes that hidden GameObject with a
 * GUID-based name. Backup snapshots the counter and the UMXCommandObject entries of a collection,
 * and Restore writes them into a name-keyed dictionary. Dispose destroys the component and its
 * GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.CyneZa.Runtime
{
    internal class UMXCommandServiceCache : MonoBehaviour
    {
        [SerializeField]
        List<object> nonCommandObjects = new List<object>();

        [SerializeField]
        UMXCommandObject[] commandObjects = new UMXCommandObject[0];

        [SerializeField]
        private int counter;

        public void Backup(int counter, UMXCommandCollection commands)
        {
            this.counter = counter;
            // OfType drops items that are not UMXCommandObject, and the previous snapshot is
            // replaced, not merged.
            commandObjects = commands.OfType<UMXCommandObject>().ToArray();

            UMLogger.Debug($"{nameof(UMXCommandServiceCache)}.{nameof(Backup)} {commandObjects.Length} Commands", "Cache");
        }

        public void PushNonCommandObject(object nonCommand)
        {
            nonCommandObjects.Add(nonCommand);
        }

        public void Restore(Dictionary<string, UMXCommandObject> commandByName)
        {
            UMLogger.Debug($"{nameof(UMXCommandServiceCache)}.{nameof(Restore)} {commandObjects.Length} Commands", "Cache");

            for (int i = 0; i < commandObjects.Length; ++i)
            {
                var command = commandObjects[i];
                // An entry overwrites any existing dictionary value with the same name, including
                // earlier entries in this array. Null slots are only logged.
                if (command != null)
                    commandByName[command.name] = command;
                else
                    Debug.LogWarning($"The value of the '{i}-th' item is null during the restoration process of the command object.");
            }
        }

        public int Counter
        {
            get { return counter; }
        }

        public static UMXCommandServiceCache Create()
        {
            var go = new GameObject($"{nameof(UMXCommandServiceCache)}_{Guid.NewGuid()}")
            {
                hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector
            };
            UMLogger.Debug("UMXCommandServiceCache Create " + go.name + " ", "Cache");
            return go.AddComponent<UMXCommandServiceCache>();
        }

        public void Dispose()
        {
            var go = base.gameObject;
            UMLogger.Debug("UMXCommandServiceCache Dispose " + go.name + " ", "Cache");
            // Destroys the component before its GameObject; the instance must not be used after
            // this.
            UnityEngine.Object.DestroyImmediate(this);
            UnityEngine.Object.DestroyImmediate(go);
        }
    }
}
