// Stand-in for MelonLoader: the mod base class, its logger and attributes, the loader call,
// the preferences file (TOML, through Tomlet) and coroutines on game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tomlet;
using Tomlet.Models;
using UnityEngine;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; private set; }

        public virtual void OnInitializeMelon() { }

        /// <summary>
        /// Loads a mod as MelonLoader does: from its assembly's MelonInfo.
        /// </summary>
        public static void Load(Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            mod.OnInitializeMelon();
        }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;

            public Instance(string name) => _name = name;

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
            public void Error(string text) => Msg("[Error] " + text);
        }
    }

    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null) =>
            (SystemType, Name) = (type, name);
    }

    public class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer = null, string name = null) { }
    }

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier) => new(identifier);
    }

    public class MelonPreferences_Category
    {
        private readonly string _identifier;
        private readonly List<MelonPreferences_Entry> _entries = new();
        private string _filePath;

        internal MelonPreferences_Category(string identifier) => _identifier = identifier;

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null,
            string description = null, bool is_hidden = false, bool dont_save_default = false)
        {
            var entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = default_value };
            _entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Loads the values this file already holds for the category's entries.
        /// </summary>
        public void SetFilePath(string filePath)
        {
            _filePath = filePath;
            if (File.Exists(filePath) && TomlParser.ParseFile(filePath).TryGetValue(_identifier, out var table))
                foreach (var entry in _entries)
                    if (((TomlTable)table).TryGetValue(entry.Identifier, out var value))
                        entry.Load(value);
        }

        /// <summary>
        /// Rewrites this category's table and keeps every other table already in the file.
        /// </summary>
        public void SaveToFile(bool printmsg = true)
        {
            TomlDocument doc = File.Exists(_filePath) ? TomlParser.ParseFile(_filePath) : TomlDocument.CreateEmpty();
            var table = new TomlTable();
            foreach (var entry in _entries)
                table.PutValue(entry.Identifier, entry.Save());
            doc.Entries[_identifier] = table;
            foreach (var t in doc.Entries.Values.OfType<TomlTable>())
                t.ForceNoInline = true;

            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, doc.SerializedValue);
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }

        internal abstract void Load(TomlValue value);
        internal abstract TomlValue Save();
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }

        internal override void Load(TomlValue value) => Value = TomletMain.To<T>(value);

        // An enum goes by its name, or its number when it has none, which Tomlet refuses.
        internal override TomlValue Save() => Value is Enum ? TomletMain.ValueFrom(Value.ToString()) : TomletMain.ValueFrom(Value);
    }

    /// <summary>
    /// Runs coroutines on game time, one step a frame, as the game's frame loop does.
    /// </summary>
    public static class MelonCoroutines
    {
        /// <summary>
        /// Each running routine with the game time at which it resumes.
        /// </summary>
        private static readonly Dictionary<IEnumerator, double> Running = new();
        private static double _time;

        public static object Start(IEnumerator routine)
        {
            Step(routine);
            return routine;
        }

        public static void Stop(object routine) => Running.Remove((IEnumerator)routine);

        /// <summary>
        /// Runs one frame of deltaTime seconds of game time; routines waiting for its end (-1) run
        /// last, when it is drawn.
        /// </summary>
        public static void Tick(double deltaTime)
        {
            _time += deltaTime;
            foreach (bool end in new[] { false, true })
            {
                Screen.drawn = end;
                foreach (var routine in Running.Keys.ToArray())
                    if (Running.TryGetValue(routine, out double resumeAt) && resumeAt < 0 == end && _time + 1e-6 >= resumeAt)
                        Step(routine);
            }
            Screen.drawn = false;
        }

        private static void Step(IEnumerator routine)
        {
            if (!routine.MoveNext())
            {
                Running.Remove(routine);
                return;
            }

            // Anything else, null among it, resumes on the next frame.
            Running[routine] = routine.Current switch { WaitForSeconds wait => _time + wait.Seconds, WaitForEndOfFrame => -1, _ => 0 };
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        public static string UserDataDirectory => "UserData";
    }
}
