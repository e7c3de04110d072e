/*
 * The set-up that the create/delete, topology and duplicate/array command tests share: the editor
 * bootstrap with one modeller object, as EditableMeshTests makes it, commands run through
 * UMXCommandService with one editor tick after each, a shelf command's shelf run as the editor's
 * tool runs it (its Assign, then UpdateMesh), undo and redo as the editor flips them, and the
 * vertices, faces and built Unity mesh read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Zenrovik.CyneZa.Editor;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    public abstract class MeshCommandTestBase : IDisposable
    {
        protected readonly CyneZaEditableMesh modeler;

        protected MeshCommandTestBase()
        {
            Engine.Reset();
            Scenes.Register(0, "Untitled", () => { });
            SceneManager.LoadScene(0);
            Engine.Frame(0.05f);
            CyneZaEditorBootstrap.Release();
            CyneZaEditorBootstrap.Initialize();
            modeler = CyneZaEditableMeshUtility.Create(null);
            Tick();
        }

        public void Dispose()
        {
            CyneZaEditorBootstrap.Release();
        }

        protected EdMesh Mesh => modeler.GetEdMesh();

        protected static void Tick()
        {
            Engine.Frame(0.05f);
            CyneZaEditorBootstrap.Update(0.05f);
        }

        protected T Run<T>(T command, Action<T> assign = null) where T : UMXModelerCommandBase
        {
            command.ModelerMesh = modeler;
            UMXCommandService.Execute(command);
            if (command is EdMeshShelfCommand shelfCommand)
            {
                assign?.Invoke(command);
                shelfCommand.UpdateMesh();
            }
            Tick();
            return command;
        }

        protected static void Undo()
        {
            UMXCommandService.GetCommand(UMXCommandService.Commands[UMXCommandService.Commands.CurrentIndex - 1]).IsUndo = true;
            Tick();
        }

        protected static void Redo()
        {
            UMXCommandService.GetCommand(UMXCommandService.Commands[UMXCommandService.Commands.CurrentIndex]).IsUndo = false;
            Tick();
        }

        /// <summary>
        /// Vertices 0..5 and two unit quads side by side on z = 0: face 0 (0,1,2,3) and face 1
        /// (1,4,5,2), sharing the edge from (1,0) to (1,1).
        /// </summary>
        protected void BuildTwoQuads()
        {
            foreach (var corner in new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0) })
            {
                Run(new CreateVertexCommand(corner));
            }
            Run(new CreateFacesCommand(new List<List<int>> { new List<int> { 0, 1, 2, 3 }, new List<int> { 1, 4, 5, 2 } }));
        }

        protected int EdgeBetween(int v0, int v1)
        {
            return Mesh.FindEdgeID(v0, v1);
        }

        protected int VertexAt(Vector3 pos)
        {
            return new VertexIter(Mesh).Single(v => Mesh.VertexPool.GetPos(v) == pos);
        }

        /// <summary>
        /// Each face as its vertex positions in loop order, faces in ID order.
        /// </summary>
        protected Vector3[][] Faces()
        {
            return new FaceIter(Mesh).Select(f => Positions(new FaceVertexIter(Mesh, f))).ToArray();
        }

        /// <summary>
        /// The vertices' positions, rounded to 1e-4 so that sums of float steps compare equal.
        /// </summary>
        protected Vector3[] Positions(IEnumerable<int> vertexIDs)
        {
            return vertexIDs.Select(v => Mesh.VertexPool.GetPos(v)).Select(p => new Vector3(Round(p.x), Round(p.y), Round(p.z))).ToArray();
        }

        private static float Round(float value)
        {
            return (float)Math.Round(value, 4);
        }

        protected int[] Counts()
        {
            return new[] { new VertexIter(Mesh).Count(), new EdgeIter(Mesh).Count(), new FaceIter(Mesh).Count() };
        }

        protected int BuiltTriangles()
        {
            return modeler.GetRenderableMesh().SharedMesh.triangles.Length / 3;
        }
    }
}
