/*
 * Plays the editor around one modeller object: the bootstrap, the object made through
 * CyneZaEditableMeshUtility.Create, and the modeller's actions of the input lines (see Program). Commands are
 * found by class name among the modeller's ICommand classes and get their ModelerMesh set to the
 * modeller unless the line sets it. A shelf command's shelf is updated after it runs and after each
 * `.Method args` line that calls a public method of the last command (a brush's Assign), as the
 * editor's tools do (a method the command lacks is looked up on the modeller's mesh).
 * `modeller <name>` makes the named modeller object (created if missing) the one the lines work
 * on; `boolean Union|Intersection|Difference <name>` replaces its mesh with the
 * boolean of it and the named object through ReplaceEdMeshCommand; `combine <name>` joins the two
 * into a new modeller object. A modifier is named by its Name in the modeller's stack, and a
 * property command's NewValue is read as the type of the property it sets.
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
        private ICommand lastCommand;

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
                case "modeller":
                    Modeler = FindModeler(Rest(words, 1)) ?? CyneZaEditableMeshUtility.Create(null, Rest(words, 1));
                    output.WriteLine($"modeller: {Modeler.name}");
                    break;
                case "boolean":
                    Boolean(words);
                    break;
                case "combine":
                    Modeler = CombineCyneZaEditableMeshUndoExecutor.CombineCyneZaEditableMesh(new[] { Modeler, OtherModeler(Rest(words, 1)) });
                    output.WriteLine($"modeller: {Modeler.name}");
                    break;
                default:
                    if (words[0].StartsWith("."))
                        Call(words);
                    else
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

        private static string Rest(string[] words, int start)
        {
            if (words.Length <= start)
                throw new ArgumentException($"'{words[0]}' needs a modeller object name.");
            return string.Join(" ", words.Skip(start));
        }

        private static CyneZaEditableMesh FindModeler(string name)
        {
            return GameObject.Find(name)?.GetComponent<CyneZaEditableMesh>();
        }

        private static CyneZaEditableMesh OtherModeler(string name)
        {
            return FindModeler(name) ?? throw new ArgumentException($"no modeller object '{name}'.");
        }

        /// <summary>
        /// The editor's boolean tool: the result of the two solids, in the modeller's space, replaces
        /// the modeller's mesh as one undoable command.
        /// </summary>
        private void Boolean(string[] words)
        {
            var other = OtherModeler(Rest(words, 2));
            EdMesh result;
            List<Material> materials;
            switch (words[1])
            {
                case "Union":
                    result = EdMeshBooleanImpl.Union(Modeler, other, out materials);
                    break;
                case "Intersection":
                    result = EdMeshBooleanImpl.Intersection(Modeler, other, out materials);
                    break;
                case "Difference":
                    result = EdMeshBooleanImpl.Difference(Modeler, other, out materials);
                    break;
                default:
                    throw new ArgumentException($"'{words[1]}' is not Union, Intersection or Difference.");
            }
            // The other object's materials that the modeller lacks come along with its faces.
            Modeler.SourceMesh.JoinMaterial(materials);
            Run(new ReplaceEdMeshCommand(result) { ModelerMesh = Modeler });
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
            var command = (ICommand)Activator.CreateInstance(type, true);
            bool modelerSet = false;
            var untyped = new List<(PropertyInfo property, string text)>();
            foreach (var pair in words.Skip(1))
            {
                int equals = pair.IndexOf('=');
                if (equals <= 0)
                    throw new ArgumentException($"'{pair}' is not Property=value.");
                string name = pair.Substring(0, equals);
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || property.SetMethod == null || !property.SetMethod.IsPublic)
                    throw new ArgumentException($"{type.Name} has no settable property '{name}'.");
                if (property.PropertyType == typeof(object))
                    untyped.Add((property, pair.Substring(equals + 1)));
                else
                    property.SetValue(command, Parse(pair.Substring(equals + 1), property.PropertyType));
                modelerSet |= name == nameof(UMXModelerCommandBase.ModelerMesh);
            }
            // A property command's value takes the type of the property that it sets on its target.
            var propertyCommand = command as PropertyCommand;
            if (propertyCommand != null && propertyCommand.PropertyType == null)
            {
                var target = type.GetProperty("Target")?.GetValue(command);
                propertyCommand.PropertyType = target?.GetType().GetProperty(propertyCommand.PropertyName ?? "")?.PropertyType;
            }
            foreach (var (property, text) in untyped)
            {
                property.SetValue(command, Parse(text, propertyCommand?.PropertyType ?? typeof(string)));
            }
            if (!modelerSet && command is UMXModelerCommandBase modelerCommand)
            {
                modelerCommand.ModelerMesh = Modeler;
            }
            Run(command);
        }

        private void Run(ICommand command)
        {
            UMXCommandService.Execute(command);
            lastCommand = command;
            UpdateShelf(command);
            output.WriteLine($"executed: {command}{Results(command)}");
        }

        /// <summary>
        /// The editor's tools update a shelf command's shelf after it runs and after each change of
        /// its input (a brush's dab), and queue the modeller's rebuild.
        /// </summary>
        private static void UpdateShelf(ICommand command)
        {
            if (command is EdMeshShelfCommand shelfCommand)
            {
                shelfCommand.UpdateMesh();
                shelfCommand.EnqueueLateEdMeshBuilding();
            }
        }

        /// <summary>
        /// `.Method args`: the public method of that name whose parameters the words parse to, of the
        /// last command, else of the modeller's mesh (EnableColors, as the vertex-paint mode does).
        /// </summary>
        private void Call(string[] words)
        {
            string name = words[0].Substring(1);
            var arguments = words.Skip(1).ToArray();
            var methods = new object[] { lastCommand, Modeler.GetEdMesh() }.Where(target => target != null)
                .SelectMany(target => target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.Name == name && m.GetParameters().Length == arguments.Length)
                    .Select(m => (target, method: m)));
            foreach (var (target, method) in methods)
            {
                object[] values;
                try
                {
                    values = method.GetParameters().Select((p, i) => Parse(arguments[i], p.ParameterType)).ToArray();
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException || e is ArgumentException)
                {
                    continue;
                }
                method.Invoke(target, values);
                UpdateShelf(lastCommand);
                output.WriteLine($"called: {target}.{name}");
                return;
            }
            throw new ArgumentException($"no public method '{name}' taking {arguments.Length} such values.");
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
            if (typeof(UMXModifier).IsAssignableFrom(type))
                return Enumerable.Range(0, Modeler.Modifiers.Count).Select(i => Modeler.Modifiers[i]).FirstOrDefault(m => m.Name == text)
                    ?? throw new ArgumentException($"no modifier named '{text}'.");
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
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Parse(text, type.GetGenericArguments()[0].MakeArrayType());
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
                output.WriteLine($"  v{v} {Format(edMesh.VertexPool.GetPos(v))}" + (edMesh.IsColorsEnabled() ? $" colour {edMesh.VertexPool.GetColor(v)}" : ""));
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

            var mesh = Modeler.GetRenderableMesh().SharedMesh;
            if (mesh == null)
            {
                output.WriteLine("built mesh: none");
                return;
            }
            output.WriteLine($"built mesh: vertices {mesh.vertexCount}, triangles {mesh.triangles.Length / 3}, submeshes {mesh.subMeshCount}, normals {mesh.normals.Length}, bounds {Format(mesh.bounds.center)} size {Format(mesh.bounds.size)}");
        }

        private static string Format(object value)
        {
            if (value is Vector3 v)
                return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);
            if (value is IEnumerable items && !(value is string))
                return string.Join(",", items.Cast<object>());
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
