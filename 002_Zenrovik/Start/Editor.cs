/*
 * Plays the editor around one modeller object: the bootstrap, the object made through
 * CyneZaEditableMeshUtility.Create, and the modeller's actions of the input lines (see Program). Commands are
 * found by class name among the modeller's ICommand classes and get their ModelerMesh set to the
 * modeller unless the line sets it; those that the editor makes with the modeller or its rigging
 * data are made through that constructor (see Create). Bones are GameObjects under the modeller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Zenrovik.CyneZa.Editor;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Start
{
    public class Editor
    {
        private const float FrameTime = 0.05f;
        private readonly TextWriter output;

        public CyneZaEditableMesh Modeler { get; private set; }

        public Editor(TextWriter output)
        {
            this.output = output;
            Engine.Reset();
            // The editor has a scene open: an empty one, where the modeller object is made.
            Scenes.Register(0, "Untitled", () => { });
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            Engine.Frame(FrameTime);
            if (CyneZaEditorBootstrap.IsInitialized)
            {
                CyneZaEditorBootstrap.Release();
            }
            CyneZaEditorBootstrap.Initialize();
            Modeler = CyneZaEditableMeshUtility.Create(null);
            Tick();
        }

        /// <summary>
        /// One editor frame: the engine's frame, then the editor's update.
        /// </summary>
        public void Tick()
        {
            Engine.Frame(FrameTime);
            CyneZaEditorBootstrap.Update(FrameTime);
        }

        public void Do(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "undo":
                    SetUndo(UMXCommandService.Commands.CurrentIndex - 1, true, "undo");
                    break;
                case "redo":
                    SetUndo(UMXCommandService.Commands.CurrentIndex, false, "redo");
                    break;
                case "save":
                    Save(Argument(words));
                    break;
                case "load":
                    Load(Argument(words));
                    break;
                case "print":
                    Print();
                    break;
                case "bone":
                    AddBone(words);
                    break;
                default:
                    Execute(words);
                    break;
            }
        }

        private static string Argument(string[] words)
        {
            if (words.Length < 2)
                throw new ArgumentException($"'{words[0]}' needs a file name.");
            return words[1];
        }

        /// <summary>
        /// The editor's undo and redo only flip a command's undo mark; the service replays the
        /// change on the next update.
        /// </summary>
        private void SetUndo(int index, bool isUndo, string action)
        {
            var commands = UMXCommandService.Commands;
            if (index < 0 || index >= commands.Count)
            {
                output.WriteLine($"nothing to {action}");
                return;
            }
            var command = UMXCommandService.GetCommand(commands[index]);
            command.IsUndo = isUndo;
            output.WriteLine($"{action}: {command}");
        }

        public void Execute(string[] words)
        {
            var type = FindCommandType(words[0]);
            var pairs = words.Skip(1).Select(Pair).ToList();
            var command = Create(type, pairs);
            bool modelerSet = false;
            foreach (var (name, text) in pairs)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.SetMethod != null && property.SetMethod.IsPublic)
                    property.SetValue(command, Parse(text, property.PropertyType));
                else if (field != null && !field.IsInitOnly)
                    field.SetValue(command, Parse(text, field.FieldType));
                else
                    throw new ArgumentException($"{type.Name} has no settable property '{name}'.");
                modelerSet |= name == nameof(UMXModelerCommandBase.ModelerMesh);
            }
            if (!modelerSet && command is UMXModelerCommandBase modelerCommand)
            {
                modelerCommand.ModelerMesh = Modeler;
            }

            UMXCommandService.Execute(command);
            // The editor's weight brush hands its dab to the command's shelf after the command runs.
            if (command is BoneWeightBrushCommand brush)
            {
                brush.UpdateMesh();
            }
            output.WriteLine($"executed: {command}{Results(command)}");
        }

        private static (string, string) Pair(string pair)
        {
            int equals = pair.IndexOf('=');
            if (equals <= 0)
                throw new ArgumentException($"'{pair}' is not Property=value.");
            return (pair.Substring(0, equals), pair.Substring(equals + 1));
        }

        /// <summary>
        /// A command is made through its parameterless constructor, unless it has none or has one
        /// that takes the modeller or its rigging data (as the editor makes the rigging commands):
        /// then through the longest such constructor whose other parameters the line names (an
        /// "in" prefix and case aside). The pairs given to the constructor are taken off the list.
        /// </summary>
        private ICommand Create(Type type, List<(string Name, string Text)> pairs)
        {
            var modelerValues = new Dictionary<Type, object> { [typeof(CyneZaEditableMesh)] = Modeler, [typeof(RiggingData)] = Modeler.SourceMesh.RiggingData };
            bool hasDefault = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null;
            string Named(ParameterInfo p) => pairs.Select(q => q.Name).FirstOrDefault(n => string.Equals(n, p.Name.StartsWith("in") && p.Name.Length > 2 && char.IsUpper(p.Name[2]) ? p.Name.Substring(2) : p.Name, StringComparison.OrdinalIgnoreCase));
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().Length > 0 && (!hasDefault || c.GetParameters().Any(p => modelerValues.ContainsKey(p.ParameterType))))
                .Where(c => c.GetParameters().All(p => modelerValues.ContainsKey(p.ParameterType) || Named(p) != null))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                return (ICommand)Activator.CreateInstance(type, true);

            var arguments = constructor.GetParameters().Select(p =>
            {
                string name = Named(p);
                if (name == null)
                    return modelerValues[p.ParameterType];
                var pair = pairs.First(q => q.Name == name);
                pairs.Remove(pair);
                return Parse(pair.Text, p.ParameterType);
            }).ToArray();
            return (ICommand)constructor.Invoke(arguments);
        }

        /// <summary>
        /// bone &lt;name&gt; &lt;x,y,z&gt; [parent path]: puts the bone under the bone at the path (under the
        /// modeller when none is given) at a world position, as the editor's move tool does; a bone
        /// that isn't there yet is made as the editor's Add Bone makes it.
        /// </summary>
        private void AddBone(string[] words)
        {
            if (words.Length < 3)
                throw new ArgumentException("'bone' needs a name and a position.");
            var parent = (Transform)Parse(words.Length > 3 ? words[3] : "", typeof(Transform));
            var f = Floats(words[2]);
            var position = new Vector3(f[0], f[1], f[2]);
            var bone = parent.Find(words[1]) ?? BoneUndoExecutor.CreateObject(parent, words[1], position, Quaternion.identity, Vector3.one, true);
            bone.position = position;
            output.WriteLine($"bone {bone.name} at {Format(bone.position)} under {parent.name}");
        }

        /// <summary>
        /// The command's public read-only results (such as NewVertexID), as name=value.
        /// </summary>
        private static string Results(ICommand command)
        {
            var results = command.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name.StartsWith("New") && p.GetMethod != null && p.GetIndexParameters().Length == 0)
                .Select(p => $" {p.Name}={Format(p.GetValue(command))}");
            return string.Concat(results);
        }

        private static Type FindCommandType(string name)
        {
            var type = typeof(ICommand).Assembly.GetTypes().FirstOrDefault(t =>
                t.Name == name && typeof(ICommand).IsAssignableFrom(t) && !t.IsAbstract);
            return type ?? throw new ArgumentException($"unknown command or action '{name}'.");
        }

        private object Parse(string text, Type type)
        {
            var invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string))
                return text;
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(Matrix4x4))
            {
                // An object by its path under the modeller (the modeller itself when empty), else by
                // name; a matrix is the object's local-to-world matrix.
                var transform = text.Length == 0 ? Modeler.transform : Modeler.transform.Find(text) ?? GameObject.Find(text)?.transform;
                if (transform == null)
                    throw new ArgumentException($"no object '{text}'.");
                if (type == typeof(Matrix4x4))
                    return transform.localToWorldMatrix;
                return type == typeof(Transform) ? transform : transform.gameObject.GetComponent(type);
            }
            if (type == typeof(PlaneEx))
            {
                var p = Floats(text);
                return new PlaneEx(new Vector3(p[0], p[1], p[2]), p[3]);
            }
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Type))
                return typeof(ICommand).Assembly.GetTypes().FirstOrDefault(t => t.Name == text || t.FullName == text)
                    ?? throw new ArgumentException($"unknown type '{text}'.");
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color))
            {
                var f = Floats(text);
                if (type == typeof(Vector2)) return new Vector2(f[0], f[1]);
                if (type == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
                if (type == typeof(Vector4)) return new Vector4(f[0], f[1], f[2], f[3]);
                if (type == typeof(Quaternion)) return Quaternion.Euler(f[0], f[1], f[2]);
                return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            }
            if (type.IsArray)
            {
                var items = text.Length == 0 ? new string[0] : text.Split(',');
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Parse(items[i], type.GetElementType()), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in text.Length == 0 ? new string[0] : text.Split(','))
                {
                    list.Add(Parse(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            return Convert.ChangeType(text, type, invariant);
        }

        private static float[] Floats(string text)
        {
            return text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        public void Save(string file)
        {
            var objectData = ScriptableObject.CreateInstance<UMXObjectData>();
            if (!UMXObjectDataSerializer.SaveObjectModifierStack(Modeler, objectData))
                throw new InvalidOperationException("the data pack could not be written.");
            File.WriteAllBytes(file, objectData.DataStream);
            output.WriteLine($"saved {file} ({objectData.DataStream.Length} bytes, version {(int)objectData.DataVersion})");
        }

        public void Load(string file)
        {
            var objectData = ScriptableObject.CreateInstance<UMXObjectData>();
            objectData.DataType = UMXObjectData.UMXObjectDataType.UMXModifierStackList;
            objectData.DataVersion = UMXObjectData.UMXObjectDataVersion.Version5;
            objectData.DataStream = File.ReadAllBytes(file);
            UMXObjectDataSerializer.LoadObject(Modeler, objectData);
            Modeler.Build(true);
            output.WriteLine($"loaded {file}");
        }

        public void Print()
        {
            var edMesh = Modeler.GetEdMesh();
            var vertices = new VertexIter(edMesh).ToList();
            var edges = new EdgeIter(edMesh).ToList();
            var faces = new FaceIter(edMesh).ToList();
            output.WriteLine($"vertices {vertices.Count}, edges {edges.Count}, faces {faces.Count}");
            foreach (int v in vertices)
            {
                output.WriteLine($"  v{v} {Format(edMesh.VertexPool.GetPos(v))}");
            }
            foreach (int e in edges)
            {
                output.WriteLine($"  e{e} v{edMesh.EdgePool.GetV0ID(e)}-v{edMesh.EdgePool.GetV1ID(e)}");
            }
            foreach (int f in faces)
            {
                output.WriteLine($"  f{f} {string.Join(" ", new FaceVertexIter(edMesh, f).Select(v => "v" + v))}");
            }

            var selection = Modeler.SourceMesh.ElemSelection;
            output.WriteLine($"selection: vertices [{string.Join(",", selection.GetSelectedVertexIDs())}] edges [{string.Join(",", selection.GetSelectedEdgeIDs())}] faces [{string.Join(",", selection.GetSelectedFaceIDs())}]");

            var modifiers = Modeler.Modifiers;
            output.WriteLine($"modifiers: {modifiers.Count}" + string.Concat(Enumerable.Range(0, modifiers.Count)
                .Select(i => $" [{i}] {modifiers[i].GetType().Name}{(modifiers[i].IsEnabled ? "" : " (disabled)")}")));

            var operated = Modeler.SourceMesh.GetOperatedEdMesh();
            if (operated != null && operated != edMesh)
            {
                output.WriteLine($"after modifiers: vertices {new VertexIter(operated).Count()}, faces {new FaceIter(operated).Count()}");
            }

            if (Modeler.SourceMesh.EnableRiggingData)
            {
                PrintRigging(edMesh, vertices);
            }

            var mesh = Modeler.GetRenderableMesh().SharedMesh;
            if (mesh == null)
            {
                output.WriteLine("built mesh: none");
                return;
            }
            output.WriteLine($"built mesh: vertices {mesh.vertexCount}, triangles {mesh.triangles.Length / 3}, submeshes {mesh.subMeshCount}, normals {mesh.normals.Length}, bounds {Format(mesh.bounds.center)} size {Format(mesh.bounds.size)}");
            if (mesh.boneWeights.Length > 0)
            {
                var skin = Modeler.GetComponent<SkinnedMeshRenderer>();
                output.WriteLine($"  skinned: bones [{string.Join(",", skin.bones.Select(b => b.name))}], bind poses {mesh.bindposes.Length}, weights [{string.Join(" ", mesh.boneWeights.Select(w => Format(w)))}]");
            }
        }

        /// <summary>
        /// The rigging data: its bones in index order with the extra data each carries, the stored
        /// weights of each vertex and the humanoid bones of the description built from it.
        /// </summary>
        private void PrintRigging(EdMesh edMesh, List<int> vertices)
        {
            var rigging = Modeler.SourceMesh.RiggingData;
            var bones = rigging.AllBonesTransform ?? new Transform[0];
            var collections = rigging.RiggingExtraDataCollection;
            output.WriteLine($"rigging: root {rigging.RootBone?.name}, bones {bones.Length}");
            for (int i = 0; i < bones.Length; i++)
            {
                var extraData = i < collections.Length ? collections[i].Collections.Select(d => d.GetType().Name) : new string[0];
                output.WriteLine($"  bone {i} {bones[i]?.name} {Format(bones[i]?.position ?? Vector3.zero)} {string.Join(" ", extraData)}");
            }
            if (edMesh.VertexPool.IsBoneWeightsDataEnabled)
            {
                output.WriteLine($"  weights {string.Join(" ", vertices.Select(v => $"v{v}:{Format(edMesh.VertexPool.GetBoneWeight(v))}"))}");
            }
            var human = bones.Length > 0 ? rigging.GetHumanDescription()?.human : null;
            output.WriteLine($"  humanoid [{string.Join(",", (human ?? new HumanBone[0]).Select(h => $"{h.humanName}={h.boneName}"))}]");
        }

        private static string Format(object value)
        {
            if (value is BoneWeight w)
                return string.Join("+", new[] { (w.boneIndex0, w.weight0), (w.boneIndex1, w.weight1), (w.boneIndex2, w.weight2), (w.boneIndex3, w.weight3) }
                    .Where(b => b.Item2 > 0f).Select(b => string.Format(CultureInfo.InvariantCulture, "{0}*{1:0.###}", b.Item1, b.Item2)));
            if (value is Vector3 v)
                return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);
            if (value is IEnumerable items && !(value is string))
                return string.Join(",", items.Cast<object>());
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
