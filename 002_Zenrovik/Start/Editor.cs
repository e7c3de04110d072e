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
            var pairs = words.Skip(1).Select(SplitPair).ToList();
            var command = Create(type, pairs);
            // A public method of one parameter (the move brush's Translation) is the tool's call
            // after executing the command.
            var calls = new List<(MethodInfo method, object value)>();
            bool modelerSet = false;
            foreach (var (name, text) in pairs)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                // A public field (the 2D booleans' FaceIDs and BooleanPlane) is set as a property is.
                var field = property == null ? type.GetField(name, BindingFlags.Public | BindingFlags.Instance) : null;
                var method = property == null && field == null ? type.GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1) : null;
                if (field != null)
                    field.SetValue(command, Parse(text, field.FieldType));
                else if (method != null)
                    calls.Add((method, Parse(text, method.GetParameters()[0].ParameterType)));
                else if (property == null || property.SetMethod == null || !property.SetMethod.IsPublic)
                    throw new ArgumentException($"{type.Name} has no settable property '{name}'.");
                else
                    property.SetValue(command, Parse(text, property.PropertyType));
                modelerSet |= name == nameof(UMXModelerCommandBase.ModelerMesh);
            }
            if (!modelerSet && command is UMXModelerCommandBase modelerCommand)
            {
                modelerCommand.ModelerMesh = Modeler;
            }

            UMXCommandService.Execute(command);
            foreach (var (method, value) in calls)
            {
                method.Invoke(command, new[] { value });
            }
            // A shelf command's tool applies it after executing it, as after each Assign.
            if (command is EdMeshShelfCommand shelfCommand && shelfCommand.GetShelfStageClear() != EdMeshShelf.ShelfStage.Done)
            {
                shelfCommand.UpdateMesh();
            }
            output.WriteLine($"executed: {command}{Results(command)}");
        }

        private static (string name, string text) SplitPair(string pair)
        {
            int equals = pair.IndexOf('=');
            if (equals <= 0)
                throw new ArgumentException($"'{pair}' is not Property=value.");
            return (pair.Substring(0, equals), pair.Substring(equals + 1));
        }

        /// <summary>
        /// A command is made by the public constructor that takes the most of the line's names (the
        /// modeller and left-out optional ones filled in; those pairs are used up), else by its
        /// parameterless one.
        /// </summary>
        private ICommand Create(Type type, List<(string name, string text)> pairs)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Count(p => pairs.Any(pair => pair.name == p.Name)))
                .FirstOrDefault(c => c.GetParameters().Any(p => pairs.Any(pair => pair.name == p.Name))
                && c.GetParameters().All(p => p.ParameterType == typeof(CyneZaEditableMesh) || p.HasDefaultValue || pairs.Any(pair => pair.name == p.Name)));
            if (constructor == null)
                return (ICommand)Activator.CreateInstance(type, true);
            var arguments = constructor.GetParameters().Select(p => p.ParameterType == typeof(CyneZaEditableMesh) ? Modeler
                : pairs.Any(pair => pair.name == p.Name) ? Parse(pairs.First(pair => pair.name == p.Name).text, p.ParameterType) : p.DefaultValue).ToArray();
            pairs.RemoveAll(pair => constructor.GetParameters().Any(p => p.Name == pair.name));
            return (ICommand)constructor.Invoke(arguments);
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
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Type))
                return typeof(ICommand).Assembly.GetTypes().FirstOrDefault(t => t.Name == text || t.FullName == text)
                    ?? Type.GetType("System." + text) ?? throw new ArgumentException($"unknown type '{text}'.");
            // A modifier by its index in the modeller's stack; a value typed object (a property
            // command's NewValue) as a whole number, a number, a truth value or else text.
            if (typeof(UMXModifier).IsAssignableFrom(type))
                return Modeler.Modifiers[int.Parse(text, invariant)];
            if (type == typeof(object))
                return int.TryParse(text, NumberStyles.Integer, invariant, out int whole) ? whole
                    : float.TryParse(text, NumberStyles.Float, invariant, out float number) ? number
                    : bool.TryParse(text, out bool truth) ? (object)truth : text;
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
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Parse(text, type.GetGenericArguments()[0].MakeArrayType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in text.Length == 0 ? new string[0] : text.Split(','))
                {
                    list.Add(Parse(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            if (text.Contains(';'))
                return Construct(text.Split(';'), type);
            return Convert.ChangeType(text, type, invariant);
        }

        /// <summary>
        /// A value given as its constructor's arguments separated by ';' (a plane as normal;point):
        /// the first public constructor of that many parameters whose arguments parse.
        /// </summary>
        private object Construct(string[] arguments, Type type)
        {
            foreach (var constructor in type.GetConstructors().Where(c => c.GetParameters().Length == arguments.Length))
            {
                try
                {
                    var parameters = constructor.GetParameters();
                    return constructor.Invoke(arguments.Select((a, i) => Parse(a, parameters[i].ParameterType)).ToArray());
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException)
                {
                }
            }
            // A plain struct (a face's UV parameters) takes the values in the order of its fields.
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            if (type.IsValueType && fields.Length == arguments.Length)
            {
                object value = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i].SetValue(value, Parse(arguments[i], fields[i].FieldType));
                }
                return value;
            }
            throw new ArgumentException($"no constructor of {type.Name} takes '{string.Join(";", arguments)}'.");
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
                // The UV of each loop in the first channel, where the face is unwrapped.
                if (new EdFaceHelper(edMesh, f).GetUnwrappedChannel(0))
                {
                    output.WriteLine($"    uv {string.Join(" ", new FaceLoopIter(edMesh, f).Select(l => new EdLoopHelper(edMesh, l)).Select(l => $"uv{l.GetUVID(0)} {Format((Vector2)l.GetUV(0))}"))}");
                }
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
            if (value is Vector2 uv)
                return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", uv.x, uv.y);
            if (value is Vector3 v)
                return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);
            if (value is IEnumerable items && !(value is string))
                return string.Join(",", items.Cast<object>());
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
