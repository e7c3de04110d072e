/*
 * Plays the editor around one modeller object: the bootstrap, the object made through
 * CyneZaEditableMeshUtility.Create, and the modeller's actions of the input lines (see Program). Commands are
 * found by class name among the modeller's ICommand classes and get their ModelerMesh set to the
 * modeller unless the line sets it. A settings class (such as PaintBrushSettings) by name with
 * Property=value pairs sets its static properties, and `paint` lines play the editor's texture paint
 * tool (see Paint). Commands that the editor makes with the modeller or its rigging data are
 * made through that constructor (see Create). Bones are GameObjects under the modeller.
 * A shelf command's shelf is updated after it runs and after each
 * `.Method args` line that calls a public method of the last command (a brush's Assign), as the
 * editor's tools do (a method the command lacks is looked up on the modeller's mesh).
 * `modeller <name>` makes the named modeller object (created if missing) the one the lines work
 * on; `boolean Union|Intersection|Difference <name>` replaces its mesh with the
 * boolean of it and the named object through ReplaceEdMeshCommand; `combine <name>` joins the two
 * into a new modeller object. A modifier is named by its Name in the modeller's stack, and a
 * property command's NewValue is read as the type of the property it sets.
 * A shelf command's values that name the parameters of its Assign are handed to Assign after it
 * executes, before its shelf is updated, as the editor's tools do; the command's own Check of them
 * runs first. `select` walks the selection trackers into the selection, `material` adds a
 * material slot, and `load` takes the pack's version.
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
using Zenrovik.UModeler.Models;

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
            // The hotspot layout open in the editor, which the Hotspot* commands work on.
            CyneZaEditableMeshEvents.ActiveHotspot = ScriptableObject.CreateInstance<CyneZaHotspot>();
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
            if (SetSettings(words))
                return;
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
                    Load(Argument(words), words.Length > 2 ? (UMXObjectData.UMXObjectDataVersion)int.Parse(words[2], CultureInfo.InvariantCulture) : UMXObjectData.UMXObjectDataVersion.Version5);
                    break;
                case "print":
                    Print();
                    break;
                case "paint":
                    Paint(words);
                    break;
                case "hotspot":
                    AutoHotspot(byte.Parse(Argument(words), CultureInfo.InvariantCulture));
                    break;
                case "drag":
                    Drag((Vector2)Parse(Argument(words), typeof(Vector2)));
                    break;
                case "classic":
                    Classic(Argument(words));
                    break;
                case "material":
                    AddMaterial(Rest(words, 1, "material name"));
                    break;
                case "select":
                    Select(words);
                    break;
                case "bone":
                    AddBone(words);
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

        private static string Rest(string[] words, int start, string what = "modeller object name")
        {
            if (words.Length <= start)
                throw new ArgumentException($"'{words[0]}' needs a {what}.");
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
            var pairs = words.Skip(1).Select(SplitPair).ToList();
            var command = Create(type, pairs);
            // A shelf command takes the tool's settings through Assign, once its shelf is set up.
            var assign = typeof(EdMeshShelfCommand).IsAssignableFrom(type)
                ? type.GetMethods().FirstOrDefault(m => m.Name == "Assign" && m.GetParameters().All(p => Named(pairs, p) != null || p.IsOptional)) : null;
            var assignArguments = assign?.GetParameters().Select(p => Take(pairs, p) ?? p.DefaultValue).ToArray();
            bool modelerSet = false;
            // A property command's value (an object) is read once its target's property is known.
            var untyped = new List<(PropertyInfo property, string text)>();
            foreach (var (name, text) in pairs)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.PropertyType == typeof(object))
                    untyped.Add((property, text));
                else
                    SetMember(command, name, text);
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
            // The tool runs the command's own Check of the Assign values first and drops a refused one.
            var check = assign == null ? null : type.GetMethod("Check");
            if (check != null && !(bool)check.Invoke(command, check.GetParameters().Select(p => p.ParameterType == typeof(EdMesh)
                ? Modeler.GetEdMesh() : assignArguments[Array.FindIndex(assign.GetParameters(), a => a.Name == p.Name)]).ToArray()))
            {
                output.WriteLine($"refused: {type.Name}.Check({string.Join(" ", assignArguments.Select(Format))})");
                return;
            }
            Run(command, () =>
            {
                StartModify(command, assignArguments);
                assign?.Invoke(command, assignArguments);
            });
        }

        private void Run(ICommand command, Action executed = null)
        {
            UMXCommandService.Execute(command);
            executed?.Invoke();
            lastCommand = command;
            UpdateShelf(command);
            output.WriteLine($"executed: {command}{Results(command)}");
        }

        private static (string name, string text) SplitPair(string pair)
        {
            int equals = pair.IndexOf('=');
            if (equals <= 0)
                throw new ArgumentException($"'{pair}' is not Property=value.");
            return (pair.Substring(0, equals), pair.Substring(equals + 1));
        }

        private void SetStaticProperty(Type type, string name, string text)
        {
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            if (property == null || property.SetMethod == null || !property.SetMethod.IsPublic)
                throw new ArgumentException($"{type.Name} has no settable property '{name}'.");
            property.SetValue(null, Parse(text, property.PropertyType));
        }

        /// <summary>
        /// A settings class by name with Property=value pairs: sets its static properties, as the
        /// editor's settings panels do, then prints its [UMProperty] values. False when the name is
        /// no settings class.
        /// </summary>
        private bool SetSettings(string[] words)
        {
            var type = typeof(ICommand).Assembly.GetTypes().FirstOrDefault(t => t.Name == words[0] && t.IsDefined(typeof(UMSettingsAttribute), false));
            if (type == null)
                return false;
            foreach (var (name, text) in words.Skip(1).Select(SplitPair))
            {
                SetStaticProperty(type, name, text);
            }
            output.WriteLine($"set: {type.Name} {string.Join(" ", words.Skip(1))}");
            output.WriteLine("  " + string.Join(" ", type.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.IsDefined(typeof(UMPropertyAttribute), false)).Select(p => $"{p.Name}={Format(p.GetValue(null))}")));
            return true;
        }

        /// <summary>
        /// `paint Member [name=value ...] [&gt; file]` plays the editor's texture paint tool on the paint
        /// data of the modeller's current material, which is made (when missing) and initialised on first use. A
        /// method of TexturePaintData is called with its parameters by name (omitted ones take their
        /// default); `paint Path=value` sets a property on a path from the paint data (such as
        /// Layers.CurrentIndex=0, which selects the layer that brushes paint into). A result is
        /// printed, a PNG as its pixels, and with `&gt; file` written to the file: bytes as they are, a
        /// writer (TiffWriter) through its Save. Then the paint data's state is printed.
        /// </summary>
        private void Paint(string[] words)
        {
            // Read from the modeller's own list, which a load refills.
            int index = Modeler.PaintingDatas.CurrentIndex;
            var paint = Modeler.TexturePaintDataArray[index];
            if (paint == null)
            {
                paint = ScriptableObject.CreateInstance<TexturePaintData>();
                Modeler.PaintingDatas[index] = paint;
            }
            if (!paint.IsActivate)
            {
                paint.Init(Modeler.SourceMesh, null, null);
            }

            if (words.Length > 1 && words[1].Contains('='))
            {
                var (path, text) = SplitPair(words[1]);
                SetMember(paint, path, text);
            }
            else if (words.Length > 1)
            {
                CallPaint(paint, words);
            }

            output.WriteLine($"paint: resolution {paint.Resolution}, channels [{string.Join(",", paint.Channels.Select(c => c.name))}], history {paint.HistoryPos}, selected layer {paint.GetSelectedLayer()?.id ?? 0}");
            foreach (var layer in paint.Layers)
            {
                output.WriteLine($"  layer {layer.id} {layer.name} {layer.type} opacity {layer.opacity}{(layer.visible ? "" : " hidden")} group {layer.Group}: "
                    + string.Join("; ", layer.Bitmaps.Select(b => b.channel + (b.bitmap_image?.Length > 0 ? " " + Pixels(b.bitmap_image) : ""))));
            }
        }

        /// <summary>
        /// Calls the paint data's method named by the line with its parameters by name, prints the
        /// result and writes it to the file after '&gt;'.
        /// </summary>
        private void CallPaint(TexturePaintData paint, string[] words)
        {
            var arguments = words.Skip(2).TakeWhile(w => w != ">").Select(SplitPair).ToList();
            var method = typeof(TexturePaintData).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == words[1] && arguments.All(a => m.GetParameters().Any(p => p.Name == a.name)))
                .OrderBy(m => m.GetParameters().Count(p => !p.HasDefaultValue && arguments.All(a => a.name != p.Name)))
                .FirstOrDefault() ?? throw new ArgumentException($"TexturePaintData has no method '{words[1]}' with the parameters given.");
            var values = method.GetParameters().Select(p => Take(arguments, p)
                ?? (p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)).ToArray();
            var result = method.Invoke(paint, values);
            if (result != null)
            {
                output.WriteLine($"result: {(result is byte[] png ? Pixels(png) : Format(result))}");
            }

            int redirect = Array.IndexOf(words, ">");
            if (redirect > 0)
            {
                using (var file = File.Create(Argument(words.Skip(redirect).ToArray())))
                {
                    if (result is byte[] bytes)
                        file.Write(bytes, 0, bytes.Length);
                    else
                        result.GetType().GetMethod("Save", new[] { typeof(Stream) }).Invoke(result, new object[] { file });
                    output.WriteLine($"wrote {file.Name} ({file.Length} bytes)");
                }
            }
        }

        /// <summary>
        /// A PNG's size and its pixels, counted by colour.
        /// </summary>
        private static string Pixels(byte[] png)
        {
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(png))
                return $"{png.Length} bytes";
            var colours = texture.GetPixels().Select(c => (Color32)c).GroupBy(c => (c.r, c.g, c.b, c.a)).Select(g => $"{g.Count()} x {g.Key}");
            return $"png {texture.width}x{texture.height}: {string.Join(", ", colours)}";
        }

        /// <summary>
        /// Sets a public field or a property with a public or internal setter (the editor's own
        /// code sets those); a dotted name sets a member of that member's object (UpdateRule.YPlus).
        /// </summary>
        private void SetMember(object target, string name, string text)
        {
            int dot = name.IndexOf('.');
            string first = dot < 0 ? name : name.Substring(0, dot);
            var type = target.GetType();
            var property = type.GetProperty(first, BindingFlags.Public | BindingFlags.Instance);
            var field = property == null ? type.GetField(first, BindingFlags.Public | BindingFlags.Instance) : null;
            var setter = property?.SetMethod;
            if (field == null && (property == null || dot < 0 && (setter == null || !(setter.IsPublic || setter.IsAssembly))))
                throw new ArgumentException($"{type.Name} has no settable property '{first}'.");
            if (dot >= 0)
            {
                var part = property != null ? property.GetValue(target) : field.GetValue(target);
                SetMember(part, name.Substring(dot + 1), text);
                // A struct's copy goes back (UVParam.uvScale=2,2).
                if (part.GetType().IsValueType)
                {
                    if (property != null)
                        property.SetValue(target, part);
                    else
                        field.SetValue(target, part);
                }
                return;
            }
            if (property != null)
                property.SetValue(target, Parse(text, property.PropertyType));
            else
                field.SetValue(target, Parse(text, field.FieldType));
        }

        /// <summary>
        /// A command is made as the editor's tools make it: by the constructor that takes the most of
        /// the line's values by name (inVertexIDs from VertexIDs=..., case aside), then the most of the
        /// modeller's own values (the modeller, its EdMesh, its rigging data), then the fewest
        /// parameters; other arguments take their default or an empty collection. The pairs given to
        /// the constructor are taken off the list.
        /// </summary>
        private ICommand Create(Type type, List<(string Name, string Text)> pairs)
        {
            var modelerValues = new Dictionary<Type, object> { [typeof(CyneZaEditableMesh)] = Modeler, [typeof(EdMesh)] = Modeler.GetEdMesh(), [typeof(RiggingData)] = Modeler.SourceMesh.RiggingData };
            string Named(ParameterInfo p) => Editor.Named(pairs, p);
            bool Given(ParameterInfo p) => modelerValues.ContainsKey(p.ParameterType) || Named(p) != null || p.HasDefaultValue || p.ParameterType.IsGenericType;
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(c => (c.IsPublic || c.GetParameters().Length == 0) && c.GetParameters().All(Given))
                .OrderByDescending(c => c.GetParameters().Count(p => Named(p) != null))
                .ThenByDescending(c => c.GetParameters().Count(p => modelerValues.ContainsKey(p.ParameterType)))
                .ThenBy(c => c.GetParameters().Length)
                .FirstOrDefault() ?? throw new ArgumentException($"{type.Name} has no constructor that the line's values fill.");

            var arguments = constructor.GetParameters().Select(p =>
            {
                if (Named(p) != null)
                    return Take(pairs, p);
                if (modelerValues.TryGetValue(p.ParameterType, out var value))
                    return value;
                if (p.HasDefaultValue)
                    return p.DefaultValue;
                var collection = p.ParameterType.IsInterface ? typeof(List<>).MakeGenericType(p.ParameterType.GetGenericArguments()) : p.ParameterType;
                return Activator.CreateInstance(collection);
            }).ToArray();
            return (ICommand)constructor.Invoke(arguments);
        }

        /// <summary>
        /// The line's name for a parameter: its own name, or Name for inName and bInName (case aside).
        /// </summary>
        private static string Named(List<(string Name, string Text)> pairs, ParameterInfo p)
        {
            return pairs.Select(q => q.Name).FirstOrDefault(n => string.Equals(n, p.Name, StringComparison.OrdinalIgnoreCase)
                || string.Equals("in" + n, p.Name, StringComparison.OrdinalIgnoreCase) || string.Equals("bIn" + n, p.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The value that the line gives for a parameter, taken off the list; null when none.
        /// </summary>
        private object Take(List<(string Name, string Text)> pairs, ParameterInfo p)
        {
            string name = Named(pairs, p);
            if (name == null)
                return null;
            var pair = pairs.First(q => q.Name == name);
            pairs.Remove(pair);
            return Parse(pair.Text, p.ParameterType);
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
        /// The editor's tools update a shelf command's shelf after it runs and after each change of
        /// its input (a brush's dab, a drag step), and queue the modeller's rebuild.
        /// </summary>
        private static void UpdateShelf(ICommand command)
        {
            (command as EdMeshShelfCommand)?.UpdateMesh();
            (command as UMXModelerCommandBase)?.EnqueueLateEdMeshBuilding();
        }

        /// <summary>
        /// The weight-paint tool starts each vertex that a dab reaches for the first time before
        /// the brush's Assign takes the dab's vertices.
        /// </summary>
        private static void StartModify(object command, object[] arguments)
        {
            if (command is BoneWeightBrushCommand brush && arguments?.FirstOrDefault() is Dictionary<int, float> vertices)
            {
                foreach (int vertexID in vertices.Keys.Where(v => !brush.startValue.ContainsKey(v)))
                {
                    brush.StartModify(vertexID);
                }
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
                    .Where(m => m.Name == name && m.GetParameters().Length >= arguments.Length && m.GetParameters().Skip(arguments.Length).All(p => p.HasDefaultValue))
                    .Select(m => (target, method: m)));
            foreach (var (target, method) in methods)
            {
                object[] values;
                try
                {
                    values = method.GetParameters().Select((p, i) => i < arguments.Length ? Parse(arguments[i], p.ParameterType) : p.DefaultValue).ToArray();
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException || e is ArgumentException)
                {
                    continue;
                }
                StartModify(target, values);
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
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(Matrix4x4))
            {
                // An object by its path under the modeller (the modeller itself when empty), else by
                // name (%20 for a space); a matrix is the object's local-to-world matrix.
                text = Uri.UnescapeDataString(text);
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
            // An EdMesh by a modifier's name is that FFD's cage (whose points the FFD tool drags).
            if (type == typeof(EdMesh))
                return text.Length == 0 ? Modeler.GetEdMesh() : (Parse(text, typeof(UMXModifier)) as FFDModifier)?.CageMesh.GetEdMesh()
                    ?? throw new ArgumentException($"modifier '{text}' has no cage.");
            // Another command's new faces (IBoolean2DShelf) by its class: the last such command run.
            if (type == typeof(IBoolean2DShelf))
                return Enumerable.Range(0, UMXCommandService.Commands.CurrentIndex).Reverse().Select(i => UMXCommandService.GetCommand(UMXCommandService.Commands[i]))
                    .FirstOrDefault(c => c.GetType().Name == text && c is IBoolean2DShelf) ?? throw new ArgumentException($"no {text} has run whose new faces to take.");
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
            if (type == typeof(Color32))
                return (Color32)(Color)Parse(text, typeof(Color));
            // A curve's keys as time:value, a dictionary's entries as key:value, apart by ','.
            var entries = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(entry => entry.Split(':'));
            if (type == typeof(AnimationCurve))
                return new AnimationCurve(entries.Select(k => new Keyframe(float.Parse(k[0], invariant), float.Parse(k[1], invariant))).ToArray());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (var entry in entries)
                {
                    dictionary.Add(Parse(entry[0], type.GetGenericArguments()[0]), Parse(entry[1], type.GetGenericArguments()[1]));
                }
                return dictionary;
            }
            // Vectors and lists in an array or list stand apart by ';'.
            var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : type;
            char separator = element.IsArray || element.IsGenericType || element.IsValueType && !element.IsPrimitive && !element.IsEnum ? ';' : ',';
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Parse(text, type.GetGenericArguments()[0].MakeArrayType());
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
                return Activator.CreateInstance(type, Parse(text, element.MakeArrayType()));
            if (text.Contains(';'))
                return Construct(text.Split(';'), type);
            if (type.IsClass && type != typeof(object))
            {
                var named = typeof(ICommand).Assembly.GetTypes().FirstOrDefault(t => t.Name == text && type.IsAssignableFrom(t) && !t.IsAbstract);
                return Activator.CreateInstance(named ?? throw new ArgumentException($"no {type.Name} named '{text}'."));
            }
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

        /// <summary>
        /// Reads the data pack in the file as the UMXObjectData asset holds it: the stream with its
        /// version beside it, which picks the loader (an older pack's by OldDataPack).
        /// </summary>
        public void Load(string file, UMXObjectData.UMXObjectDataVersion version)
        {
            var objectData = ScriptableObject.CreateInstance<UMXObjectData>();
            objectData.DataType = UMXObjectData.UMXObjectDataType.UMXModifierStackList;
            objectData.DataVersion = version;
            objectData.DataStream = File.ReadAllBytes(file);
            UMXObjectDataSerializer.LoadObject(Modeler, objectData);
            Modeler.Build(true);
            output.WriteLine($"loaded {file} (version {(int)version})");
        }

        /// <summary>
        /// What the modeller's inspector does when the open hotspot layout is picked for automatic
        /// hotspot UVs on the UV channels of the mask: set the options and the hotspot object and
        /// hand them on to the EdMesh, as loading the data pack does.
        /// </summary>
        public void AutoHotspot(byte channelMask)
        {
            Modeler.localOptions.AutoHotspotChannel = channelMask;
            Modeler.HotspotObject = CyneZaEditableMeshEvents.ActiveHotspot;
            Modeler.GetEdMesh().autoHotspotUVChannel = channelMask;
            Modeler.GetEdMesh().autoHotspot = Modeler.HotspotObject;
            output.WriteLine($"auto hotspot on channel mask {channelMask}");
        }

        /// <summary>
        /// The UV editor's drag of a hotspot layout: moves the layout that the last command, a
        /// HotspotLayoutTranslateCommand, took, and has the command record where it went.
        /// </summary>
        public void Drag(Vector2 delta)
        {
            var commands = UMXCommandService.Commands;
            var command = commands.CurrentIndex > 0 ? UMXCommandService.GetCommand(commands[commands.CurrentIndex - 1]) as HotspotLayoutTranslateCommand : null;
            if (command == null)
                throw new InvalidOperationException("'drag' follows a HotspotLayoutTranslateCommand.");
            command.GetModifyHotspotLayout().MoveDelta(delta);
            command.UpdateHotspotData();
            output.WriteLine($"dragged layout {command.SelectedHotspotIndexing} by {Format((Vector3)delta)}");
        }

        /// <summary>
        /// `select &lt;walker&gt; [id ...]`: the selection tool's loop, ring, grow and isolate picks. The
        /// walker is a tracker class (EdgeLoopTracker 3) or a static method of ElementSelectionImpl or
        /// EdMeshUtility (ExecuteIsolateFaceSelect, FindRingEdges 3), given the modeller's mesh, its
        /// selection and the IDs; the elements it yields, up to the first repeat, are of the kind its
        /// name starts with (Vertex, Edge, Face) and become the selection through ElemSelectionCommand.
        /// </summary>
        private void Select(string[] words)
        {
            var edMesh = Modeler.GetEdMesh();
            var ids = new Queue<int>(words.Skip(2).Select(w => int.Parse(w, CultureInfo.InvariantCulture)));
            object Value(ParameterInfo p) => p.ParameterType == typeof(EdMesh) ? edMesh : p.ParameterType == typeof(EdElemSelection) ? Modeler.SourceMesh.ElemSelection
                : p.ParameterType == typeof(int) && ids.Count > 0 ? ids.Dequeue() : p.HasDefaultValue ? p.DefaultValue : throw new ArgumentException($"'{words[1]}' needs a value for {p.Name}.");
            bool Fills(ParameterInfo[] parameters) => parameters.Count(p => p.ParameterType == typeof(int) && !p.HasDefaultValue) <= ids.Count
                && parameters.All(p => p.ParameterType == typeof(EdMesh) || p.ParameterType == typeof(EdElemSelection) || p.ParameterType == typeof(int) || p.HasDefaultValue);
            var tracker = typeof(UMXTracker).Assembly.GetTypes().FirstOrDefault(t => t.Name == words.ElementAtOrDefault(1) && typeof(UMXTracker).IsAssignableFrom(t))
                ?.GetConstructors().FirstOrDefault(c => Fills(c.GetParameters()));
            var method = typeof(ElementSelectionImpl).GetMethods().Concat(typeof(EdMeshUtility).GetMethods())
                .FirstOrDefault(m => m.IsStatic && m.Name == words.ElementAtOrDefault(1) && m.ReturnType == typeof(List<int>) && Fills(m.GetParameters()));
            if (tracker == null && method == null)
                throw new ArgumentException($"'select' needs a tracker or selection method and its IDs, not '{string.Join(" ", words.Skip(1))}'.");
            var walked = (IEnumerable<int>)(tracker != null ? tracker.Invoke(tracker.GetParameters().Select(Value).ToArray()) : method.Invoke(null, method.GetParameters().Select(Value).ToArray()));
            var seen = new HashSet<int>();
            var elements = walked.TakeWhile(seen.Add).ToArray();
            string kind = new[] { "Vertex", "Edge", "Face" }.Where(k => words[1].Contains(k)).OrderBy(k => words[1].IndexOf(k)).First();
            Run(new ElemSelectionCommand
            {
                ModelerMesh = Modeler,
                VertexIDs = kind == "Vertex" ? elements : new int[0],
                EdgeIDs = kind == "Edge" ? elements : new int[0],
                FaceIDs = kind == "Face" ? elements : new int[0],
            });
            output.WriteLine($"selected {(kind == "Vertex" ? "vertices" : kind.ToLowerInvariant() + "s")} [{string.Join(",", elements)}]");
        }

        /// <summary>
        /// The modeller's inspector adding a material slot: a copy of the default material by the
        /// name given goes into the modeller's materials, and the modeller is rebuilt with it.
        /// </summary>
        public void AddMaterial(string name)
        {
            Modeler.Materials.Add(new Material(EditorMaterials.DefaultMaterial) { name = name });
            UMXLateProcessor.EnqueueLateEdMeshBuilding(Modeler, Modeler.SourceMesh);
            output.WriteLine($"materials: {string.Join(", ", Modeler.Materials.Select((m, i) => $"[{i}] {m.name}"))}");
        }

        /// <summary>
        /// Makes a classic modeller object from its JSON in the file and migrates it into the
        /// modeller, as the editor's conversion does.
        /// </summary>
        public void Classic(string file)
        {
            var classic = new GameObject("UModeler").AddComponent<zenrovik.UModeler.UModeler>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), classic);
            output.WriteLine(UModelerClassicMigration.Migrate(classic, Modeler) ? $"migrated {file}" : "not migrated: no classic library");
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
                // The UV of each loop in the first channel, where the face is unwrapped.
                if (new EdFaceHelper(edMesh, f).GetUnwrappedChannel(0))
                {
                    output.WriteLine($"    uv {string.Join(" ", new FaceLoopIter(edMesh, f).Select(l => new EdLoopHelper(edMesh, l)).Select(l => $"uv{l.GetUVID(0)} {Format(l.GetUV(0))}"))}");
                }
            }

            var transform = Modeler.transform;
            output.WriteLine($"transform: position {Format(transform.localPosition)} rotation {Format(transform.localRotation.eulerAngles)} scale {Format(transform.localScale)}");

            var selection = Modeler.SourceMesh.ElemSelection;
            output.WriteLine($"selection: vertices [{string.Join(",", selection.GetSelectedVertexIDs())}] edges [{string.Join(",", selection.GetSelectedEdgeIDs())}] faces [{string.Join(",", selection.GetSelectedFaceIDs())}] loops [{string.Join(",", selection.GetSelectedLoopIDs())}] uvs [{string.Join(",", selection.GetSelectedUVIDs())}]");

            var modifiers = Modeler.Modifiers;
            output.WriteLine($"modifiers: {modifiers.Count}" + string.Concat(Enumerable.Range(0, modifiers.Count)
                .Select(i => $" [{i}] {modifiers[i].GetType().Name}{(modifiers[i].IsEnabled ? "" : " (disabled)")}")));
            foreach (var ffd in Enumerable.Range(0, modifiers.Count).Select(i => modifiers[i]).OfType<FFDModifier>())
            {
                var cage = ffd.CageMesh.GetEdMesh();
                output.WriteLine($"  cage of {ffd.Name}: {string.Join(" ", new VertexIter(cage).Select(v => $"v{v} {Format(cage.VertexPool.GetPos(v))}"))}");
            }

            var operated = Modeler.SourceMesh.GetOperatedEdMesh();
            if (operated != null && operated != edMesh)
            {
                output.WriteLine($"after modifiers: vertices {new VertexIter(operated).Count()}, faces {new FaceIter(operated).Count()}");
            }

            PrintHotspot();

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
            output.WriteLine($"built normals: {string.Join(" ", mesh.normals.Select(n => Format(n)))}");
            if (Modeler.HotspotObject != null)
            {
                output.WriteLine($"built uv: {string.Join(" ", mesh.uv.Select(uv => Format((Vector3)uv)))}");
            }
            if (mesh.boneWeights.Length > 0)
            {
                var skin = Modeler.GetComponent<SkinnedMeshRenderer>();
                output.WriteLine($"  skinned: bones [{string.Join(",", skin.bones.Select(b => b.name))}], bind poses {mesh.bindposes.Length}, weights [{string.Join(" ", mesh.boneWeights.Select(w => Format(w)))}]");
            }
        }

        /// <summary>
        /// The open hotspot layout, when it has any: its settings, each layout's rectangle and
        /// rules, and the faces of the UV overlay that the UV editor draws of it.
        /// </summary>
        private void PrintHotspot()
        {
            var hotspot = CyneZaEditableMeshEvents.ActiveHotspot;
            if (hotspot == null || hotspot.hotspotLayouts.Count == 0)
                return;
            var overlay = new CyneZaHotspotMesh();
            overlay.Build(hotspot);
            int overlayTriangles = overlay.EditorMeshes.GetEditorMesh(EditorMeshes.EditorMeshIndex.UVFace).editorMesh.triangles.Length / 3;
            output.WriteLine($"hotspot: magnification {Format(hotspot.DefaultMagnification)}, selected {hotspot.SelectedHotspotLayout}, overlay triangles {overlayTriangles}");
            foreach (var layout in hotspot.hotspotLayouts)
            {
                var rect = layout.GetRectangle();
                output.WriteLine($"  layout {layout.LayoutIndex} {Format(rect.Min)}-{Format(rect.Max)} rules [{string.Join(",", layout.limitRules.Select(r => r.GetType().Name))}]");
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
