/*
 * The editor host's Application of the UI framework, standing where the Unity editor part of the
 * extension provided one: transform edits, selection and grid-snap settings, and delayed calls
 * that run on the next update. The host has no windows of its own: a window shown
 * through it is only kept in Windows.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Controls;
using UnityEngine;
using Application = Zenrovik.UModeler.UI.Application;
using ContextMenu = Zenrovik.UModeler.UI.Controls.ContextMenu;
using Object = UnityEngine.Object;
using Transform = UnityEngine.Transform;

namespace Zenrovik.CyneZa.Editor
{
    public class CyneZaEditorApplication : Application
    {
        private readonly Queue<Action> delayCalls = new Queue<Action>();

        public CyneZaEditorApplication()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) Platform = OSPlatform.Windows;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) Platform = OSPlatform.OSX;
            else Platform = OSPlatform.Linux;

            Update += (sender, e) => RunDelayCalls();
            Initialize(false, false);
        }

        public override string DisplayName => "CyneZa";
        public override string Version => "1.0.0";
        public override bool IsEditor => true;
        public override string AssetPath => string.Empty;
        public override float PixelsPerPoint => 1f;
        public override OSPlatform Platform { get; }

        public override void SetDelayCall(Action delayAction)
        {
            delayCalls.Enqueue(delayAction);
        }

        /// <summary>
        /// One editor tick: runs the delayed calls and flushes the log.
        /// </summary>
        public void Tick(float deltaTime)
        {
            UpdateInternal(deltaTime);
        }

        private void RunDelayCalls()
        {
            for (int count = delayCalls.Count; count > 0; count--)
            {
                delayCalls.Dequeue()?.Invoke();
            }
        }

        /// <summary>
        /// There is no asset database to save marked objects to; the start's save command writes
        /// the data pack instead.
        /// </summary>
        internal override void SetDirty(Object assetObject)
        {
        }

        internal override void ApplyTransformModifiedProperties(Transform transform, Vector3 localPostion, Quaternion localRotation, Vector3 localScale)
        {
            transform.localPosition = localPostion;
            transform.localRotation = localRotation;
            transform.localScale = localScale;
        }

        /// <summary>
        /// Objects made here live in the scene, not in the asset database.
        /// </summary>
        internal override string GetAssetPath(Object assetObject) => string.Empty;

        /// <summary>
        /// A new object already lives in the active scene, the only stage there is.
        /// </summary>
        internal override void PlaceGameObjectInCurrentStage(GameObject gameObject)
        {
        }

        protected override void ShowPopup(Popup popup)
        {
        }

        protected override void ShowContextMenu(ContextMenu contextMenu)
        {
        }

        protected override void ShowWindow(Window window, bool isModal)
        {
        }

        protected override void CloseWindow(Window window)
        {
        }

        internal override GameObject SelectionActiveGameObject { get; set; }
        internal override bool incrementalSnapActive { get; set; }
        internal override bool gridSnapActive => gridSnapEnabled;
        internal override bool gridSnapEnabled { get; set; }
        internal override Vector3 gridSize { get; set; } = Vector3.one;
        internal override Vector3 move { get; set; } = Vector3.one;
        internal override float rotate { get; set; } = 15f;
        internal override float scale { get; set; } = 1f;

        /// <summary>
        /// With grid snap on, moves the point (in the transform's space) to the nearest world grid
        /// point.
        /// </summary>
        internal override Vector3 WorldGridPosition(Transform transform, Vector3 localPosition)
        {
            if (!gridSnapActive)
                return localPosition;

            var world = transform != null ? transform.TransformPoint(localPosition) : localPosition;
            var snapped = Snap(world);
            return transform != null ? transform.InverseTransformPoint(snapped) : snapped;
        }

        /// <summary>
        /// Rounds each component to a whole number of grid steps.
        /// </summary>
        internal override Vector3 Snap(Vector3 size)
        {
            var grid = gridSize;
            return new Vector3(
                grid.x > 0f ? Mathf.Round(size.x / grid.x) * grid.x : size.x,
                grid.y > 0f ? Mathf.Round(size.y / grid.y) * grid.y : size.y,
                grid.z > 0f ? Mathf.Round(size.z / grid.z) * grid.z : size.z);
        }
    }
}
