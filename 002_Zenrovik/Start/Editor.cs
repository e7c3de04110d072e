/*
 * Plays the editor around one modeller object: the bootstrap, the object made through
 * CyneZaEditableMeshUtility.Create, and the modeller's actions of the input lines (see Program). Commands are
 * found by class name among the modeller's ICommand classes and get their ModelerMesh set to the
 * modeller unless the line sets it.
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
            var pairs = new Dictionary<string, string>();
            foreach (var pair in words.Skip(1))
            {
                int equals = pair.IndexOf('=');
                if (equals <= 0)
                    throw new ArgumentException($"'{pair}' is not Property=value.");
                pairs[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
            var command = (ICommand)Create(type, pairs);
            bool modelerSet = false;
            var calls = new List<KeyValuePair<MethodInfo, string>>();
            foreach (var pair in pairs)
            {
                string name = pair.Key;
                var property = type.GetProperty(name.Split('.')[0], BindingFlags.Public | BindingFlags.Instance);
                var field = type.GetField(name.Split('.')[0], BindingFlags.Public | BindingFlags.Instance);
                var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == name && m.DeclaringType != typeof(object));
                if (property != null && property.SetMethod != null && property.SetMethod.IsPublic)
                    property.SetValue(command, SetPart(property.GetValue(command), property.PropertyType, name, pair.Value));
                else if (field != null && !field.IsInitOnly)
                    field.SetValue(command, SetPart(field.GetValue(command), field.FieldType, name, pair.Value));
                else if (method != null)
                    calls.Add(new KeyValuePair<MethodInfo, string>(method, pair.Value));
                else if (!used.Contains(name))
                    throw new ArgumentException($"{type.Name} has no settable property '{name}'.");
                modelerSet |= name == nameof(UMXModelerCommandBase.ModelerMesh);
            }
            if (!modelerSet && command is UMXModelerCommandBase modelerCommand)
            {
                modelerCommand.ModelerMesh = Modeler;
            }

            UMXCommandService.Execute(command);
            // What the editor's tool does with the executed command while the mouse drags, such as
            // UpdatePosition=x,y,z;rx,ry,rz;sx,sy,sz (arguments apart by ';').
            foreach (var call in calls)
            {
                var parameters = call.Key.GetParameters();
                var texts = call.Value.Length == 0 ? new string[0] : call.Value.Split(';');
                call.Key.Invoke(command, parameters.Select((p, i) => i < texts.Length ? Parse(texts[i], p.ParameterType) : p.DefaultValue).ToArray());
            }
            output.WriteLine($"executed: {command}{Results(command)}");
        }

        private readonly HashSet<string> used = new HashSet<string>();

        /// <summary>
        /// The command is made as the editor's tool makes it, by the constructor that takes the
        /// most of the line's values by name (inVertexIDs from VertexIDs=...); the modeller goes to
        /// its mesh arguments and an empty collection to the other arguments.
        /// </summary>
        private object Create(Type type, Dictionary<string, string> pairs)
        {
            used.Clear();
            string Named(ParameterInfo p) => pairs.Keys.FirstOrDefault(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase) || string.Equals("in" + k, p.Name, StringComparison.OrdinalIgnoreCase));
            bool Given(ParameterInfo p) => p.ParameterType == typeof(EdMesh) || p.ParameterType == typeof(CyneZaEditableMesh) || Named(p) != null || p.HasDefaultValue || p.ParameterType.IsGenericType;
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(c => (c.IsPublic || c.GetParameters().Length == 0) && c.GetParameters().All(Given))
                .OrderByDescending(c => c.GetParameters().Count(p => Named(p) != null)).ThenBy(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p =>
            {
                string name = Named(p);
                used.Add(name ?? string.Empty);
                if (p.ParameterType == typeof(EdMesh)) return Modeler.GetEdMesh();
                if (p.ParameterType == typeof(CyneZaEditableMesh)) return Modeler;
                if (name != null) return Parse(pairs[name], p.ParameterType);
                if (p.HasDefaultValue) return p.DefaultValue;
                var collection = p.ParameterType.IsInterface ? typeof(List<>).MakeGenericType(p.ParameterType.GetGenericArguments()) : p.ParameterType;
                return Activator.CreateInstance(collection);
            });
            return constructor.Invoke(arguments.ToArray());
        }

        /// <summary>
        /// The value, or for Name.field=value that field of the struct value.
        /// </summary>
        private static object SetPart(object value, Type type, string name, string text)
        {
            int dot = name.IndexOf('.');
            if (dot < 0)
                return Parse(text, type);
            var field = type.GetField(name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Instance);
            field.SetValue(value, Parse(text, field.FieldType));
            return value;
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

        private static object Parse(string text, Type type)
        {
            var invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string))
                return text;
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
            if (type == typeof(Color32))
                return (Color32)(Color)Parse(text, typeof(Color));
            if (typeof(Component).IsAssignableFrom(type))
                return GameObject.Find(Uri.UnescapeDataString(text))?.GetComponent(type) ?? throw new ArgumentException($"no object '{text}'.");
            // Vectors in an array or list stand apart by ';'.
            var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : type;
            char separator = element.IsValueType && !element.IsPrimitive && !element.IsEnum ? ';' : ',';
            if (type.IsArray)
            {
                var items = text.Length == 0 ? new string[0] : text.Split(separator);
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
                foreach (var item in text.Length == 0 ? new string[0] : text.Split(separator))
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

            var transform = Modeler.transform;
            output.WriteLine($"transform: position {Format(transform.localPosition)} rotation {Format(transform.localRotation.eulerAngles)} scale {Format(transform.localScale)}");

            var selection = Modeler.SourceMesh.ElemSelection;
            output.WriteLine($"selection: vertices [{string.Join(",", selection.GetSelectedVertexIDs())}] edges [{string.Join(",", selection.GetSelectedEdgeIDs())}] faces [{string.Join(",", selection.GetSelectedFaceIDs())}] loops [{string.Join(",", selection.GetSelectedLoopIDs())}] uvs [{string.Join(",", selection.GetSelectedUVIDs())}]");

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
