/*
 * The editor as the modeller's start sets it up, shared by every test that drives the modeller:
 * an open scene, the editor bootstrap and one modeller object. Commands run through
 * UMXCommandService as the start runs them (a shelf command's shelf updated and its rebuild
 * queued) with one editor tick after each, and undo and redo flip the command's mark as the
 * editor does. Test classes derive from it or hold one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Zenrovik.CyneZa.Editor;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.CyneZa
{
    public class ModelerEditor : IDisposable
    {
        internal readonly CyneZaEditableMesh modeler;

        public ModelerEditor()
        {
            Engine.Reset();
            Scenes.Register(0, "Untitled", () => { });
            SceneManager.LoadScene(0);
            Engine.Frame(0.05f);
            CyneZaEditorBootstrap.Release();
            CyneZaEditorBootstrap.Initialize();
            modeler = NewModeler();
        }

        public void Dispose()
        {
            CyneZaEditorBootstrap.Release();
        }

        internal CyneZaEditableMesh NewModeler(string name = null)
        {
            var newModeler = name == null ? CyneZaEditableMeshUtility.Create(null) : CyneZaEditableMeshUtility.Create(null, name);
            Tick();
            return newModeler;
        }

        internal void Tick()
        {
            Engine.Frame(0.05f);
            CyneZaEditorBootstrap.Update(0.05f);
        }

        /// <summary>
        /// Executes the command on the modeller (or on target); a tool's drag on it goes before
        /// the next Tick.
        /// </summary>
        internal T Execute<T>(T command, CyneZaEditableMesh target = null) where T : ICommand
        {
            if (command is UMXModelerCommandBase modelerCommand)
            {
                modelerCommand.ModelerMesh = target ?? modeler;
            }
            UMXCommandService.Execute(command);
            return command;
        }

        internal T Run<T>(T command, CyneZaEditableMesh target = null) where T : ICommand
        {
            return Run(command, null, target);
        }

        /// <summary>
        /// Executes the command; a shelf command's tool input is set by assign before its shelf
        /// is updated. Then one tick.
        /// </summary>
        internal T Run<T>(T command, Action<T> assign, CyneZaEditableMesh target = null) where T : ICommand
        {
            Execute(command, target);
            if (command is EdMeshShelfCommand)
            {
                assign?.Invoke(command);
            }
            UpdateShelf(command);
            Tick();
            return command;
        }

        /// <summary>
        /// Creates the vertices, then the faces, one command each.
        /// </summary>
        internal void Build(Vector3[] vertices, params int[][] faces)
        {
            foreach (var vertex in vertices)
            {
                Run(new CreateVertexCommand(vertex));
            }
            foreach (var face in faces)
            {
                Run(new CreateFaceCommand(new List<int>(face)));
            }
        }

        /// <summary>
        /// What the editor's tools do after a shelf command runs or its input changes (a dab).
        /// </summary>
        internal static void UpdateShelf(ICommand command)
        {
            if (command is EdMeshShelfCommand shelfCommand)
            {
                shelfCommand.UpdateMesh();
                shelfCommand.EnqueueLateEdMeshBuilding();
            }
        }

        /// <summary>
        /// The editor's undo (or redo) of the last (next) command, replayed on the next tick.
        /// </summary>
        internal void Undo(bool isUndo = true)
        {
            int index = UMXCommandService.Commands.CurrentIndex - (isUndo ? 1 : 0);
            UMXCommandService.GetCommand(UMXCommandService.Commands[index]).IsUndo = isUndo;
            Tick();
        }

        internal void Redo()
        {
            Undo(false);
        }

        internal static Vector3[] Positions(EdMesh edMesh)
        {
            return new VertexIter(edMesh).Select(v => edMesh.VertexPool.GetPos(v)).ToArray();
        }
    }
}
