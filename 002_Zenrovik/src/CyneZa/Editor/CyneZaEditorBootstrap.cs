/*
 * What the editor part of the extension does when the editor loads it, before any modeller
 * object wakes up: start the logger on the editor thread, make the editor Application current,
 * start the command service on it, give the runtime its ways to create, parent, destroy and
 * record objects, and tell CyneZaEditableMesh which objects are live modellers (those in a loaded
 * scene, not in a prefab asset). After each command the editor queues a rebuild of the meshes it
 * touched; Update is the editor's tick that replays undo/redo, runs the queued rebuilds and the
 * delayed calls. Release undoes the set-up.
 */
using System;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.UModeler.Loggings;
using UnityEngine;
using Application = Zenrovik.UModeler.UI.Application;
using Object = UnityEngine.Object;

namespace Zenrovik.CyneZa.Editor
{
    public static class CyneZaEditorBootstrap
    {
        public static CyneZaEditorApplication Application { get; private set; }

        public static bool IsInitialized => Application != null;

        public static CyneZaEditorApplication Initialize()
        {
            if (IsInitialized)
                throw new InvalidOperationException($"'{nameof(CyneZaEditorBootstrap)}' has already been initialized.");

            UMLogger.Initialize();

            Application = new CyneZaEditorApplication();
            Zenrovik.UModeler.UI.Application.Current = Application;

            UMXCommandService.Initialize(Application, new string[0], new string[0]);

            GameObjectDelegate.CreateObject = (unityObject, parent, worldPositionStay, undoName) =>
                Object.Instantiate(unityObject, parent, worldPositionStay);
            GameObjectDelegate.AddComponent = (gameObject, type) => gameObject.AddComponent(type);
            GameObjectDelegate.DestroyObject = Object.DestroyImmediate;
            // The editor's own undo records object states; here undo replays commands through
            // UMXCommandService, so there is nothing to record.
            GameObjectDelegate.RecordObject = (unityObject, undoName) => { };
            GameObjectDelegate.RecordCompleteObject = (unityObject, undoName) => { };
            GameObjectDelegate.SetTransformParent = (transform, newParent, worldPositionStay, undoName) =>
                transform.SetParent(newParent, worldPositionStay);

            UMXCommandService.Executed += OnCommandExecuted;

            CyneZaEditableMesh.CheckActivateDelegate = IsLiveModeler;
            CyneZaEditableMesh.OnEdMeshModifiedDelegate = (edMesh, modificationType) => Application.SetDirty(edMesh);

            return Application;
        }

        public static void Release()
        {
            if (!IsInitialized)
                return;

            CyneZaEditableMesh.CheckActivateDelegate = null;
            CyneZaEditableMesh.OnEdMeshModifiedDelegate = null;
            UMXCommandService.Executed -= OnCommandExecuted;
            UMXCommandService.Release(false);
            Zenrovik.UModeler.UI.Application.Current = null;
            Application = null;
        }

        /// <summary>
        /// One editor tick.
        /// </summary>
        public static void Update(float deltaTime)
        {
            UMXCommandService.Update();
            UMXLateProcessor.Update();
            Application.Tick(deltaTime);
        }

        private static void OnCommandExecuted(object sender, UMXCommandExecutedEventArgs e)
        {
            EnqueueBuild(e.Command);
        }

        private static void EnqueueBuild(ICommand command)
        {
            if (command is UMXModelerCommandBase modelerCommand)
            {
                modelerCommand.EnqueueLateEdMeshBuilding();
            }
            else if (command is ICommandGroup commandGroup)
            {
                foreach (var child in commandGroup.Commands)
                {
                    EnqueueBuild(child);
                }
            }
        }

        /// <summary>
        /// A modeller is live when its object is in a loaded scene; an object of a prefab asset
        /// belongs to no scene.
        /// </summary>
        private static bool IsLiveModeler(CyneZaEditableMesh modeler)
        {
            var scene = modeler.gameObject.scene;
            return scene.IsValid() && scene.isLoaded;
        }
    }
}
