/*
 * Plays the editor around one modeller object: the bootstrap, the object made through
 * CyneZaEditableMeshUtility.Create, and the modeller's actions of the input lines (see Program). Commands are
 * found by class name among the modeller's ICommand classes and get their ModelerMesh set to the
 * modeller unless the line sets it. A command without a parameterless constructor, or named with
 * values that are no property or public field of it, is made by the constructor whose parameters
 * the values name (VertexIDs= for inVertexIDs). A shelf command's values that name the parameters of
 * its Assign are handed to Assign after it executes, and its shelf is then run (UpdateMesh), as the
 * editor's tools do.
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
            var values = new Dictionary<string, string>();
            foreach (var pair in words.Skip(1))
            {
                int equals = pair.IndexOf('=');
                if (equals <= 0)
                    throw new ArgumentException($"'{pair}' is not Property=value.");
                values[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
            var command = (ICommand)Construct(type, values);
            // A shelf command takes the tool's settings through Assign, once its shelf is set up.
            var assign = type.GetMethods().FirstOrDefault(m => m.Name == "Assign" && m.GetParameters().All(p => Key(values, p) != null || p.IsOptional));
            var assignArguments = assign?.GetParameters().Select(p => Key(values, p) != null ? Parse(values[Key(values, p)], p.ParameterType) : p.DefaultValue).ToArray();
            foreach (var p in assign?.GetParameters() ?? new ParameterInfo[0])
            {
                values.Remove(Key(values, p) ?? "");
            }
            bool modelerSet = false;
            foreach (var pair in values)
            {
                string name = pair.Key;
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.SetMethod != null && property.SetMethod.IsPublic)
                    property.SetValue(command, Parse(pair.Value, property.PropertyType));
                else if (field != null && !field.IsInitOnly)
                    field.SetValue(command, Parse(pair.Value, field.FieldType));
                else
                    throw new ArgumentException($"{type.Name} has no settable property '{name}'.");
                modelerSet |= name == nameof(UMXModelerCommandBase.ModelerMesh);
            }
            if (!modelerSet && command is UMXModelerCommandBase modelerCommand)
            {
                modelerCommand.ModelerMesh = Modeler;
            }

            UMXCommandService.Execute(command);
            // A shelf command only sets up its shelf when executed; the editor's tool then runs it.
            if (command is EdMeshShelfCommand shelfCommand)
            {
                assign?.Invoke(command, assignArguments);
                shelfCommand.UpdateMesh();
            }
            output.WriteLine($"executed: {command}{Results(command)}");
        }

        /// <summary>
        /// The line's name for a parameter: its own name, or Name for inName and bInName.
        /// </summary>
        private static bool Names(string name, ParameterInfo p)
        {
            return string.Equals(name, p.Name, StringComparison.OrdinalIgnoreCase)
                || string.Equals("in" + name, p.Name, StringComparison.OrdinalIgnoreCase) || string.Equals("bIn" + name, p.Name, StringComparison.OrdinalIgnoreCase);
        }

        private static string Key(Dictionary<string, string> values, ParameterInfo p)
        {
            return values.Keys.FirstOrDefault(k => Names(k, p));
        }

        /// <summary>
        /// The command made with its parameterless constructor, or else with the constructor whose
        /// parameters the line names or leaves to their defaults; the values a constructor takes
        /// are removed from the line's values.
        /// </summary>
        private static object Construct(Type type, Dictionary<string, string> values)
        {
            bool settable(string name) =>
                type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.SetMethod?.IsPublic == true
                || type.GetField(name, BindingFlags.Public | BindingFlags.Instance) != null
                || type.GetMethods().Any(m => m.Name == "Assign" && m.GetParameters().Any(p => Names(name, p)));
            var plain = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (plain != null && values.Keys.All(settable))
                return plain.Invoke(null);

            string key(ParameterInfo p) => Key(values, p);
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => key(p) != null || p.IsOptional)
                    && values.Keys.All(k => settable(k) || c.GetParameters().Any(p => key(p) == k)))
                .OrderByDescending(c => c.GetParameters().Count(p => key(p) != null))
                .FirstOrDefault()
                ?? throw new ArgumentException($"{type.Name} has no constructor for '{string.Join(" ", values.Keys)}'.");
            var parameters = constructor.GetParameters();
            var arguments = parameters.Select(p => key(p) != null ? Parse(values[key(p)], p.ParameterType) : p.DefaultValue).ToArray();
            foreach (var p in parameters.Where(p => key(p) != null).ToList())
            {
                values.Remove(key(p));
            }
            return constructor.Invoke(arguments);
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
            if (type.IsArray)
            {
                var items = Items(text, type.GetElementType());
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Parse(items[i], type.GetElementType()), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Parse(text, type.GetGenericArguments()[0].MakeArrayType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in Items(text, type.GetGenericArguments()[0]))
                {
                    list.Add(Parse(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            return Convert.ChangeType(text, type, invariant);
        }

        /// <summary>
        /// A list's items, split by ';' where the items hold commas themselves (vectors, lists),
        /// else by ','.
        /// </summary>
        private static string[] Items(string text, Type elementType)
        {
            bool composite = elementType.IsArray || elementType.IsGenericType || (elementType.IsValueType && !elementType.IsPrimitive && !elementType.IsEnum);
            return text.Length == 0 ? new string[0] : text.Split(composite ? ';' : ',');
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
