// Engine stand-in (not the real engine): Scene — the entity registry, level files and the small serializer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using AdvanceMath;

namespace TE
{
    public static class SerializationManager
    {
        static readonly Dictionary<string, Type> registry = new Dictionary<string, Type>();
        static readonly Dictionary<Type, Dictionary<string, MemberInfo>> keyCache = new Dictionary<Type, Dictionary<string, MemberInfo>>();

        // Registers every non-abstract [Editable] class under its Editable name, after filling the
        // [FieldStaticInit] static fields (textures, shader textures, sounds, translated strings by key).
        public static void InitEntities()
        {
            registry.Clear();
            foreach (Type type in GameTypes())
            {
                FillStaticFields(type);
                var attr = (EditableAttribute)Attribute.GetCustomAttribute(type, typeof(EditableAttribute), false);
                if (attr == null || type.IsAbstract || !typeof(Entity).IsAssignableFrom(type)) continue;
                string name = (attr.Name ?? type.Name).Trim();
                if (registry.ContainsKey(name))
                    Log.Write("SerializationManager: Editable name '" + name + "' is used by " + registry[name].FullName + " and " + type.FullName + "; the first is kept.");
                else
                    registry[name] = type;
            }
        }

        internal static Type GetEntityType(string name)
        {
            Type t;
            return registry.TryGetValue(name, out t) ? t : null;
        }

        // A collection item class by its [TrueEngineSerializable] name or its class name.
        internal static Type GetCollectionItemType(string name)
        {
            foreach (Type t in GameTypes())
            {
                if (t.IsAbstract || !typeof(ITrueEngineSerializableEditableCollectionItem).IsAssignableFrom(t)) continue;
                var attr = (TrueEngineSerializableAttribute)Attribute.GetCustomAttribute(t, typeof(TrueEngineSerializableAttribute), false);
                if (t.Name == name || (attr != null && attr.Key == name)) return t;
            }
            return null;
        }

        static IEnumerable<Type> GameTypes()
        {
            Assembly engine = typeof(Entity).Assembly;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                bool uses = asm == engine;
                if (!uses)
                    foreach (AssemblyName r in asm.GetReferencedAssemblies())
                        if (r.Name == engine.GetName().Name) { uses = true; break; }
                if (!uses) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (Type t in types) yield return t;
            }
        }

        static void FillStaticFields(Type type)
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var attr = (FieldStaticInitAttribute)Attribute.GetCustomAttribute(f, typeof(FieldStaticInitAttribute));
                if (attr == null) continue;
                try
                {
                    object value = null;
                    if (f.FieldType == typeof(ISound)) value = SoundManager.Get(attr.Key);
                    else if (f.FieldType == typeof(ITexture)) value = GraphicsManager.GetTexture(attr.Key);
                    else if (f.FieldType == typeof(IShaderTexture)) value = GraphicsManager.GetShaderTexture(attr.Key);
                    else if (f.FieldType == typeof(TranslatedString)) value = TranslationManager.GetWrapped(attr.Key);
                    else { Log.Write("FieldStaticInit: unsupported field type " + f.FieldType.Name + " on " + type.Name + "." + f.Name); continue; }
                    f.SetValue(null, value);
                }
                catch (Exception e) { Log.Write("FieldStaticInit failed on " + type.Name + "." + f.Name + ": " + e.Message); }
            }
        }

        // The [Editable] properties and fields of a type by key; a subclass's key hides the same key of its base.
        internal static Dictionary<string, MemberInfo> GetEditableMembers(Type type)
        {
            Dictionary<string, MemberInfo> map;
            if (keyCache.TryGetValue(type, out map)) return map;
            map = new Dictionary<string, MemberInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MemberInfo m in t.GetMembers(flags))
                {
                    if (!(m is PropertyInfo) && !(m is FieldInfo)) continue;
                    var attr = (EditableAttribute)Attribute.GetCustomAttribute(m, typeof(EditableAttribute), false);
                    if (attr == null) continue;
                    string key = attr.Name ?? m.Name;
                    if (!map.ContainsKey(key)) map[key] = m;
                }
            keyCache[type] = map;
            return map;
        }

        internal static Type MemberType(MemberInfo m) { return m is PropertyInfo ? ((PropertyInfo)m).PropertyType : ((FieldInfo)m).FieldType; }

        internal static bool CanWrite(MemberInfo m)
        {
            var p = m as PropertyInfo;
            return p != null ? p.GetSetMethod(true) != null : !((FieldInfo)m).IsInitOnly;
        }

        internal static void SetMember(object target, MemberInfo m, object value)
        {
            if (m is PropertyInfo) ((PropertyInfo)m).SetValue(target, value, null);
            else ((FieldInfo)m).SetValue(target, value);
        }

        internal static object GetMember(object target, MemberInfo m)
        {
            var p = m as PropertyInfo;
            if (p != null) return p.GetGetMethod(true) != null ? p.GetValue(target, null) : null;
            return ((FieldInfo)m).GetValue(target);
        }

        // Applies each [Editable] DefaultValue that fits its member's type, and gives empty data-object members
        // (scripts, collections, settings data) a new object, as a saved level always holds them.
        internal static void ApplyDefaults(Entity entity)
        {
            foreach (var pair in GetEditableMembers(entity.GetType()))
            {
                var attr = (EditableAttribute)Attribute.GetCustomAttribute(pair.Value, typeof(EditableAttribute), false);
                if (!CanWrite(pair.Value)) continue;
                Type type = MemberType(pair.Value);
                try { if (GetMember(entity, pair.Value) == null && IsDataObjectType(type)) SetMember(entity, pair.Value, Activator.CreateInstance(type)); }
                catch (Exception) { }
                if (attr.DefaultValue == null) continue;
                object value = attr.DefaultValue;
                try
                {
                    if (!type.IsInstanceOfType(value))
                    {
                        if (value is string) value = ValueText.Parse((string)value, type);
                        else if (type.IsPrimitive && type != typeof(bool) && value.GetType().IsPrimitive && !(value is bool))
                            value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                        else continue;
                    }
                    SetMember(entity, pair.Value, value);
                }
                catch (Exception) { }
            }
        }

        // A plain class (not an entity, controller or polygon) a loader may create empty.
        internal static bool IsDataObjectType(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(Entity).IsAssignableFrom(type) && type != typeof(Polygon2D) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        // A member of a nested object by its [Editable] or [TrueEngineSerializable] key, or by its name.
        internal static MemberInfo FindMember(Type type, string key)
        {
            MemberInfo m;
            if (GetEditableMembers(type).TryGetValue(key, out m)) return m;
            foreach (MemberInfo c in type.GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                var attr = (TrueEngineSerializableAttribute)Attribute.GetCustomAttribute(c, typeof(TrueEngineSerializableAttribute));
                if ((c is PropertyInfo || c is FieldInfo) && attr != null && attr.Key == key) return c;
            }
            foreach (MemberInfo c in type.GetMember(key, BindingFlags.Instance | BindingFlags.Public))
                if (c is PropertyInfo || c is FieldInfo) return c;
            return null;
        }
    }

    // Level file format (plain text, UTF-8), one entity per line:
    //
    //   <EditableName> key=value key=value ...
    //
    // * <EditableName> is the name in the class's [Editable("...")] attribute (e.g. CollisionTrigger, DoorInvisible).
    //   A line whose name is the level header of the game controller passed to LoadFromFile (or of any class the
    //   controller is an instance of, e.g. LevelHeaderSp) sets values on that controller instead of creating one.
    // * key is an [Editable] key of the class or of a base (a subclass's key wins). The Entity base has
    //   Position (x,y,z), ZAngle (degrees), Scale (x,y), Enabled, EntityGroup and UniqueID. "Key.Member=value"
    //   sets a member (by its key or name) of the object an [Editable] member holds, e.g. ParticleSettings.emits=false.
    // * Values: text without spaces, or "double quoted" with \" \\ \n \t escapes. Numbers use '.'; bools are
    //   true/false; enums by member name (or number); Vector2D "x,y"; Vector3D "x,y,z"; ColorF "r,g,b[,a]" (0..1);
    //   Polygon2D "x,y;x,y;x,y"; ScriptSourceCode and DynamicValue are their text; ITexture/IShaderTexture/ISound a
    //   key; ITrueEngineSerializableDataType its serialized string. A TrueEngineSerializableEditableCollection is its
    //   items separated by ';', each the item's [TrueEngineSerializable] name then key=value pairs, e.g.
    //   TimeTriggers="MusicPlayerTimeTrigger TimeSeconds=2 TriggerGroup=cue; MusicPlayerTimeTrigger TimeSeconds=4".
    // * Blank lines and lines starting with '#' or '//' are ignored.
    // Each entity is created with its parameterless constructor (which adds it to the current scene), gets its
    // [Editable] DefaultValues, UniqueID = its line number, IsPartOfLevel = true, then the values in the order
    // written. Unknown names or keys and bad values are logged and skipped. A missing file is logged and nothing
    // is loaded; a loaded file is logged with the count of entities made from it. While loading, CurrentlyLoadingLevelFromFile is above zero.
    public static class LevelFile
    {
        public static int CurrentlyLoadingLevelFromFile;
        public static bool CurrentlySavingLevelToFromFile;

        public static void LoadFromFile(string path, GameControllerBase gameController)
        {
            if (!File.Exists(path))
            {
                Log.Write("LevelFile: level file not found: " + path);
                return;
            }
            if (SceneManager.CurrentScene != null) SceneManager.CurrentScene.LevelName = Path.GetFileNameWithoutExtension(path);
            CurrentlyLoadingLevelFromFile++;
            int made = 0;
            try
            {
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                    if (LoadLine(lines[i], i + 1, path, gameController)) made++;
            }
            finally { CurrentlyLoadingLevelFromFile--; }
            Log.Write("LevelFile: loaded " + path + ": " + made + " entities made");
        }

        // One line; true when it made an entity (not for the controller's header line).
        static bool LoadLine(string line, int lineNumber, string path, GameControllerBase gameController)
        {
            string trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith("#") || trimmed.StartsWith("//")) return false;
            List<string> tokens;
            try { tokens = ValueText.Tokenize(trimmed); }
            catch (FormatException e) { Log.Write(path + ":" + lineNumber + ": " + e.Message); return false; }

            string name = tokens[0];
            Type type = SerializationManager.GetEntityType(name);
            if (type == null) { Log.Write(path + ":" + lineNumber + ": unknown entity '" + name + "'"); return false; }

            Entity entity;
            if (gameController != null && type.IsInstanceOfType(gameController))
                entity = gameController;
            else
            {
                try { entity = (Entity)Activator.CreateInstance(type); }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Log.Write(path + ":" + lineNumber + ": could not create '" + name + "': " + (inner is MissingMethodException ? inner.Message : inner.ToString()));
                    return false;
                }
                SerializationManager.ApplyDefaults(entity);
                entity.UniqueID = lineNumber;
                entity.IsPartOfLevel = true;
            }

            for (int t = 1; t < tokens.Count; t++)
            {
                string token = tokens[t];
                int eq = token.IndexOf('=');
                if (eq <= 0) { Log.Write(path + ":" + lineNumber + ": expected key=value, got '" + token + "'"); continue; }
                string key = token.Substring(0, eq);
                try
                {
                    if (!SetByPath(entity, key, token.Substring(eq + 1)))
                        Log.Write(path + ":" + lineNumber + ": '" + name + "' has no editable key '" + key + "'");
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Log.Write(path + ":" + lineNumber + ": could not set " + name + "." + key + ": " + inner.Message);
                }
            }
            return entity != gameController;
        }

        // "Key" sets an [Editable] member; "Key.Member" a member of the object held there (made when empty).
        static bool SetByPath(object target, string path, string text)
        {
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                MemberInfo m = null;
                if (i > 0) m = SerializationManager.FindMember(target.GetType(), parts[i]);
                else SerializationManager.GetEditableMembers(target.GetType()).TryGetValue(parts[0], out m);
                if (m == null) return false;
                Type type = SerializationManager.MemberType(m);
                if (i == parts.Length - 1)
                {
                    if (!SerializationManager.CanWrite(m)) return false;
                    SerializationManager.SetMember(target, m, ValueText.Parse(text, type));
                    return true;
                }
                object inner = SerializationManager.GetMember(target, m);
                if (inner == null)
                {
                    if (!SerializationManager.IsDataObjectType(type) || !SerializationManager.CanWrite(m)) return false;
                    inner = Activator.CreateInstance(type);
                    SerializationManager.SetMember(target, m, inner);
                }
                target = inner;
            }
            return false;
        }
    }

    // Writes and reads the [TrueEngineSerializable] members of an object as "key=value" lines (values as in level files).
    public static class ClassSerializer
    {
        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            foreach (var pair in Members(obj.GetType()))
            {
                object value = SerializationManager.GetMember(obj, pair.Value);
                if (value == null) continue;
                sb.Append(pair.Key).Append('=').Append(ValueText.Quote(ValueText.Format(value))).Append('\n');
            }
            return sb.ToString();
        }

        public static void DeserializeFromString(string text, object target)
        {
            var members = Members(target.GetType());
            foreach (string line in text.Split('\n'))
            {
                if (line.Trim().Length == 0) continue;
                int eq = line.IndexOf('=');
                MemberInfo m;
                if (eq <= 0 || !members.TryGetValue(line.Substring(0, eq), out m) || !SerializationManager.CanWrite(m)) continue;
                List<string> value = ValueText.Tokenize(line.Substring(eq + 1));
                SerializationManager.SetMember(target, m, ValueText.Parse(value.Count > 0 ? value[0] : "", SerializationManager.MemberType(m)));
            }
        }

        static Dictionary<string, MemberInfo> Members(Type type)
        {
            var map = new Dictionary<string, MemberInfo>();
            foreach (MemberInfo m in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!(m is PropertyInfo) && !(m is FieldInfo)) continue;
                var attr = (TrueEngineSerializableAttribute)Attribute.GetCustomAttribute(m, typeof(TrueEngineSerializableAttribute));
                if (attr != null && !map.ContainsKey(attr.Key)) map[attr.Key] = m;
            }
            return map;
        }
    }

    // Text form of values in level files and ClassSerializer strings.
    internal static class ValueText
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Splits on whitespace; a "quoted" part may hold spaces and \" \\ \n \t escapes.
        internal static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var sb = new StringBuilder();
            bool inToken = false, quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '\\' && i + 1 < line.Length)
                    {
                        char n = line[++i];
                        sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
                    }
                    else if (c == '"') quoted = false;
                    else sb.Append(c);
                }
                else if (c == '"') { quoted = true; inToken = true; }
                else if (char.IsWhiteSpace(c))
                {
                    if (inToken) { tokens.Add(sb.ToString()); sb.Length = 0; inToken = false; }
                }
                else { sb.Append(c); inToken = true; }
            }
            if (quoted) throw new FormatException("unclosed quote");
            if (inToken) tokens.Add(sb.ToString());
            return tokens;
        }

        internal static string Quote(string s)
        {
            if (s.Length > 0 && s.IndexOfAny(new[] { ' ', '\t', '\n', '"', '\\' }) < 0) return s;
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
        }

        static float F(string s) { return float.Parse(s.Trim(), NumberStyles.Float, Inv); }

        static float[] Floats(string s)
        {
            string[] parts = s.Split(',');
            var result = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++) result[i] = F(parts[i]);
            return result;
        }

        internal static object Parse(string text, Type type)
        {
            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) return text.Length == 0 ? null : Parse(text, nullable);
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type == typeof(bool)) return text == "1" || bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(float)) return F(text);
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(text.Trim(), type, Inv);
            if (type == typeof(Vector2D)) { float[] v = Floats(text); return new Vector2D(v[0], v[1]); }
            if (type == typeof(Vector3D)) { float[] v = Floats(text); return new Vector3D(v[0], v[1], v.Length > 2 ? v[2] : 0f); }
            if (type == typeof(ColorF)) { float[] v = Floats(text); return new ColorF(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f); }
            if (type == typeof(DynamicValue)) return (DynamicValue)text;
            if (type == typeof(ScriptSourceCode)) return new ScriptSourceCode { Text = text };
            if (type == typeof(ITexture)) return GraphicsManager.GetTexture(text);
            if (type == typeof(IShaderTexture)) return GraphicsManager.GetShaderTexture(text);
            if (type == typeof(ISound)) return SoundManager.Get(text);
            if (type == typeof(Polygon2D))
            {
                var poly = new Polygon2D();
                foreach (string point in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    float[] v = Floats(point);
                    poly.AddVertice(new Vector2D(v[0], v[1]));
                }
                return poly;
            }
            if (type == typeof(TrueEngineSerializableEditableCollection)) return ParseCollection(text);
            if (typeof(ITrueEngineSerializableDataType).IsAssignableFrom(type) && !type.IsAbstract)
                return ((ITrueEngineSerializableDataType)Activator.CreateInstance(type)).DeSerialize(text);
            throw new FormatException("values of type " + type.Name + " cannot be read from text");
        }

        static TrueEngineSerializableEditableCollection ParseCollection(string text)
        {
            var collection = new TrueEngineSerializableEditableCollection();
            foreach (string part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                List<string> tokens = Tokenize(part);
                if (tokens.Count == 0) continue;
                Type type = SerializationManager.GetCollectionItemType(tokens[0]);
                if (type == null) throw new FormatException("unknown collection item '" + tokens[0] + "'");
                object item = Activator.CreateInstance(type);
                for (int i = 1; i < tokens.Count; i++)
                {
                    int eq = tokens[i].IndexOf('=');
                    MemberInfo m = eq > 0 ? SerializationManager.FindMember(type, tokens[i].Substring(0, eq)) : null;
                    if (m == null || !SerializationManager.CanWrite(m)) throw new FormatException(tokens[0] + " has no key in '" + tokens[i] + "'");
                    SerializationManager.SetMember(item, m, Parse(tokens[i].Substring(eq + 1), SerializationManager.MemberType(m)));
                }
                collection.Add(item);
            }
            return collection;
        }

        internal static string Format(object value)
        {
            if (value is float) return ((float)value).ToString("R", Inv);
            if (value is double) return ((double)value).ToString("R", Inv);
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is Vector2D) { var v = (Vector2D)value; return Format(v.X) + "," + Format(v.Y); }
            if (value is Vector3D) { var v = (Vector3D)value; return Format(v.X) + "," + Format(v.Y) + "," + Format(v.Z); }
            if (value is ColorF) { var c = (ColorF)value; return Format(c.R) + "," + Format(c.G) + "," + Format(c.B) + "," + Format(c.A); }
            if (value is ScriptSourceCode) return ((ScriptSourceCode)value).Text ?? "";
            if (value is DynamicValue) return value.ToString() ?? "";
            if (value is ITrueEngineSerializableDataType) return ((ITrueEngineSerializableDataType)value).Serialize();
            if (value is IFormattable) return ((IFormattable)value).ToString(null, Inv);
            return value.ToString();
        }
    }
}
