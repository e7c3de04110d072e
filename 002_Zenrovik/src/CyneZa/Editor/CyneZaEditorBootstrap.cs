/*
 * What the editor part of the extension does when the editor loads it, before any modeller
 * object wakes up: start the logger on the editor thread with the editor console's appender
 * (every tag shown), make the editor Application current, start the command service on it, give
 * the runtime its ways to create, parent, destroy and record objects, and tell CyneZaEditableMesh
 * which objects are live modellers (those in a loaded scene, not in a prefab asset), start the
 * modeller registry, let data packs link to assets, and keep a property context over each
 * [UMSettings] class (no store: each starts at its defaults). After each command the editor
 * queues a rebuild of the meshes it touched; Update is the editor's tick that replays undo/redo,
 * runs the queued rebuilds and the delayed calls. Release undoes the set-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Loggings.Appenders;
using Zenrovik.UModeler.Models;
using UnityEngine;
using Application = Zenrovik.UModeler.UI.Application;
using Object = UnityEngine.Object;

namespace Zenrovik.CyneZa.Editor
{
    public static class CyneZaEditorBootstrap
    {
        public static CyneZaEditorApplication Application { get; private set; }

        public static bool IsInitialized => Application != null;

        private static UnityLogAppender logAppender;

        private static readonly List<UMPropertyContext> settingsContexts = new List<UMPropertyContext>();

        public static CyneZaEditorApplication Initialize()
        {
            if (IsInitialized)
                throw new InvalidOperationException($"'{nameof(CyneZaEditorBootstrap)}' has already been initialized.");

            UMLogger.Initialize();
            LoggingTags.IsTagsEnabled = true;
            // The console's appender links to files under the project folder, the parent of Assets.
            UMLogger.Appenders.Add(logAppender = new UnityLogAppender(System.IO.Path.GetDirectoryName(UnityEngine.Application.dataPath)));

            Application = new CyneZaEditorApplication();
            Zenrovik.UModeler.UI.Application.Current = Application;

            UMXCommandService.Initialize(Application, new string[0], new string[0]);

            GameObjectDelegate.CreateObject = CreateObject;
            GameObjectDelegate.AddComponent = (gameObject, type) => gameObject.AddComponent(type);
            GameObjectDelegate.DestroyObject = Object.DestroyImmediate;
            // The editor's own undo records object states; here undo replays commands through
            // UMXCommandService, so there is nothing to record.
            GameObjectDelegate.RecordObject = (unityObject, undoName) => { };
            GameObjectDelegate.RecordCompleteObject = (unityObject, undoName) => { };
            GameObjectDelegate.SetTransformParent = (transform, newParent, worldPositionStay, undoName) =>
                transform.SetParent(newParent, worldPositionStay);

            UMXCommandService.Executed += OnCommandExecuted;

            // The editor has no prefab stage open here.
            CyneZaEditableMeshEvents.Initialize(() => false, Application, false);

            UnityObjectLinkDelegate.GetLinkDataFromObject = GetLinkDataFromObject;
            UnityObjectLinkDelegate.GetObjectFromLinkData = GetObjectFromLinkData;

            CyneZaEditableMesh.CheckActivateDelegate = IsLiveModeler;
            CyneZaEditableMesh.OnEdMeshModifiedDelegate = (edMesh, modificationType) => Application.SetDirty(edMesh);

            // The editor's contexts read the settings store; with the context's empty serializer
            // nothing is stored, so Reset gives each setting its default.
            foreach (var type in typeof(CyneZaEditorBootstrap).Assembly.GetTypes().Where(t => t.IsDefined(typeof(UMSettingsAttribute), false)))
            {
                var context = new UMPropertyContext(type);
                context.Reset();
                settingsContexts.Add(context);
            }

            return Application;
        }

        public static void Release()
        {
            if (!IsInitialized)
                return;

            UMLogger.Appenders.Remove(logAppender);
            settingsContexts.ForEach(context => context.Dispose());
            settingsContexts.Clear();
            CyneZaEditableMesh.CheckActivateDelegate = null;
            CyneZaEditableMesh.OnEdMeshModifiedDelegate = null;
            UMXCommandService.Executed -= OnCommandExecuted;
            UMXCommandService.Release(false);
            CyneZaEditableMeshEvents.Release(false);
            UnityObjectLinkDelegate.GetLinkDataFromObject = null;
            UnityObjectLinkDelegate.GetObjectFromLinkData = null;
            Zenrovik.UModeler.UI.Application.Current = null;
            Application = null;
        }

        /// <summary>
        /// The assets that data packs link to, by the GUID each got when first linked (the editor
        /// takes it from the asset database; here assets live as long as the process).
        /// </summary>
        private static readonly Dictionary<string, Object> linkedAssets = new Dictionary<string, Object>();

        private static bool GetLinkDataFromObject(Object targetObject, out string unityGUID, out long unityLocalFileID, out string unityPath)
        {
            unityGUID = linkedAssets.FirstOrDefault(pair => pair.Value == targetObject).Key;
            if (unityGUID == null)
            {
                unityGUID = Guid.NewGuid().ToString("N");
                linkedAssets[unityGUID] = targetObject;
            }
            unityLocalFileID = 0;
            unityPath = targetObject.name;
            return true;
        }

        /// <summary>
        /// The asset of that GUID, else the only one of that name, else none (a missing asset).
        /// </summary>
        private static Object GetObjectFromLinkData(string unityGUID, long unityLocalFileID, string unityPath)
        {
            if (unityGUID != null && linkedAssets.TryGetValue(unityGUID, out var asset) && asset != null)
                return asset;
            return linkedAssets.Values.FirstOrDefault(item => item != null && item.name == unityPath);
        }

        /// <summary>
        /// The editor registers the object that the runtime has just made (no copy) and puts it
        /// under the parent.
        /// </summary>
        private static Object CreateObject(Object unityObject, Transform parent, bool worldPositionStay, string undoName)
        {
            var gameObject = unityObject as GameObject ?? (unityObject as Component)?.gameObject;
            if (parent != null && gameObject != null)
            {
                gameObject.transform.SetParent(parent, worldPositionStay);
            }
            return unityObject;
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
