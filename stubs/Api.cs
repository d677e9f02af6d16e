// Stand-in for the host application's API, which cannot be had here: the session folder, its
// string table, the error channel and the options heap, as far as the programs in src/ call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop;

namespace Autodesk.Navisworks.Api
{
    public class ApplicationConfig
    {
        public string primary_lang;
    }

    public static class Application
    {
        public static LcUResource Resources { get; } = new LcUResource();
    }

    public class OptionRoot
    {
        public OptionRoot(object document)
        {
        }
    }

    /// A handle to the set of options at a path.
    public class Option
    {
        private readonly string m_path;

        private Option(string path)
        {
            m_path = path;
        }

        public static Option CreateHandle(string path, OptionRoot root)
        {
            return LcUOption.GetSet(path, null) == null ? null : new Option(path);
        }

        public string GetUserName(LcUOptionLock optionLock)
        {
            string name = Application.Resources.GetStringSafe(m_path);
            return name.Length > 0 ? name : m_path.Substring(m_path.LastIndexOf('.') + 1);
        }
    }
}

namespace Autodesk.Navisworks.Api.Interop
{
    public enum LcUSysErrorSeverity
    {
        error,
        eErrorSeverityHalt
    }

    public static class LcUError
    {
        public static void LogWideString(string text)
        {
            Console.Error.Write(text);
        }

        public static void PostWideString(LcUSysErrorSeverity severity, string text)
        {
            Console.Error.WriteLine(severity + ": " + text);
        }
    }

    public static class LcUSession
    {
        internal static string Folder = "";

        /// Takes a session folder, or a session file whose folder is then used.
        public static void OverrideLoadingDir(string path)
        {
            Folder = File.Exists(path) ? Path.GetDirectoryName(path) : path;
        }

        public static string GetWideString(string key)
        {
            return Application.Resources.GetStringSafe(key);
        }
    }

    /// The session's string table and data files.
    public class LcUResource
    {
        internal static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        internal static string Language;

        public string GetStringSafe(string key)
        {
            string text;
            return Strings.TryGetValue(key, out text) ? text : "";
        }

        public static void ReadNameFile(string path)
        {
            ReadNameFile(path, null);
        }

        /// Reads "key=value" lines into the string table; a missing file adds nothing.
        public static void ReadNameFile(string path, object owner)
        {
            if (!File.Exists(path))
            {
                return;
            }
            foreach (KeyValuePair<string, string> pair in Pairs(File.ReadAllLines(path)))
            {
                Strings[pair.Key] = pair.Value;
            }
        }

        /// The "key=value" lines, split at the first "="; other lines are passed over.
        internal static IEnumerable<KeyValuePair<string, string>> Pairs(IEnumerable<string> lines)
        {
            return lines.Where(line => line.Contains("=")).Select(line => new KeyValuePair<string, string>(
                line.Substring(0, line.IndexOf('=')), line.Substring(line.IndexOf('=') + 1)));
        }

        /// The language subfolder of the session that the file was read from.
        public static bool DetermineNavisworksLocaleTag(string file, out string tag)
        {
            tag = Language;
            return Language != null && File.Exists(Path.Combine(LcUSession.Folder, Language, file));
        }

        public static bool FindDataFile(string subdir, string name, out string path, int flags)
        {
            path = Path.Combine(LcUSession.Folder, subdir, name);
            return File.Exists(path);
        }
    }

    /// Holds the heap for one thread while it lives.
    public sealed class LcUOptionLock : IDisposable
    {
        public LcUOptionLock()
        {
            Monitor.Enter(LcUOption.Heap);
        }

        public void Dispose()
        {
            Monitor.Exit(LcUOption.Heap);
        }
    }

    internal class OptionEntry
    {
        public string Value;
        public string Class;

        public OptionEntry Copy()
        {
            return new OptionEntry { Value = Value, Class = Class };
        }
    }

    /// The options of a store whose full names start with the set's path and a dot (all of them
    /// for an empty path): a view of the heap, or a detached set loaded from a file.
    public class LcUOptionSet
    {
        internal readonly Dictionary<string, OptionEntry> Store;
        internal readonly string Prefix;

        internal LcUOptionSet(Dictionary<string, OptionEntry> store, string prefix)
        {
            Store = store;
            Prefix = prefix;
        }

        internal static string Join(string path, string name)
        {
            return path.Length == 0 ? name : path + "." + name;
        }

        internal List<string> Names
        {
            get { return Store.Keys.Where(Contains).ToList(); }
        }

        internal bool Contains(string name)
        {
            return Prefix.Length == 0 || name.StartsWith(Prefix + ".", StringComparison.Ordinal);
        }

        internal string Relative(string name)
        {
            return Prefix.Length == 0 ? name : name.Substring(Prefix.Length + 1);
        }

        /// The string table's entry for the option, else its name relative to the set.
        internal string UserName(string name)
        {
            string text = Application.Resources.GetStringSafe(name);
            return text.Length > 0 ? text : Relative(name);
        }

        public void SetValues(LcUOptionSet other)
        {
            OptionEntry entry;
            foreach (string name in other.Names)
            {
                if (Contains(name) && Store.TryGetValue(name, out entry))
                {
                    entry.Value = other.Store[name].Value;
                }
            }
        }

        public void Unite(LcUOptionSet other)
        {
            foreach (string name in other.Names)
            {
                Store[name] = other.Store[name].Copy();
            }
        }
    }

    public static class LcUOption
    {
        internal static readonly Dictionary<string, OptionEntry> Heap = new Dictionary<string, OptionEntry>();

        public static LcUOptionSet GetRoot(LcUOptionLock optionLock)
        {
            return new LcUOptionSet(Heap, "");
        }

        public static LcUOptionSet GetSet(string path, LcUOptionLock optionLock)
        {
            LcUOptionSet set = new LcUOptionSet(Heap, path);
            return set.Names.Count > 0 ? set : null;
        }

        /// Replaces the options under path by the set's, named relative to path.
        public static void DefineSet(string path, LcUOptionSet set)
        {
            Dictionary<string, OptionEntry> defined = set.Names.ToDictionary(
                name => LcUOptionSet.Join(path, set.Relative(name)),
                name => set.Store[name].Copy());
            foreach (string name in new LcUOptionSet(Heap, path).Names)
            {
                Heap.Remove(name);
            }
            foreach (KeyValuePair<string, OptionEntry> option in defined)
            {
                Heap[option.Key] = option.Value;
            }
        }
    }

    /// Option files: <options><option name="full.name" class="...">value</option></options>
    public static class LcOpRegistry
    {
        internal static string GlobalOptionsFile
        {
            get { return Path.Combine(LcUSession.Folder, "global_options.xml"); }
        }

        public static LcUOptionSet LoadXMLOptions(string file)
        {
            try
            {
                Dictionary<string, OptionEntry> store = new Dictionary<string, OptionEntry>();
                foreach (XElement option in XDocument.Load(file).Root.Elements("option"))
                {
                    store[(string)option.Attribute("name")] = new OptionEntry { Value = option.Value, Class = (string)option.Attribute("class") };
                }
                return new LcUOptionSet(store, "");
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool SaveXMLOptions(LcUOptionSet set, string file)
        {
            try
            {
                // Made whole before the file is opened, so a failure leaves no file behind.
                string text = new XElement("options", set.Names.Select(name => new XElement("option",
                    new XAttribute("name", name),
                    set.Store[name].Class == null ? null : new XAttribute("class", set.Store[name].Class),
                    set.Store[name].Value))).ToString();
                File.WriteAllText(file, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SaveGlobalOptions()
        {
            using (LcUOptionLock optionLock = new LcUOptionLock())
            {
                SaveXMLOptions(LcUOption.GetRoot(optionLock), GlobalOptionsFile);
            }
        }
    }

    public class LcOpPlugin
    {
    }

    public static class LcOpDB
    {
        /// Loads "name=value" lines as the options path.name.
        public static LcOpPlugin LoadOptionSetFromConfig(string file, string path)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file);
            }
            catch (Exception)
            {
                return null;
            }
            foreach (KeyValuePair<string, string> pair in LcUResource.Pairs(lines))
            {
                string name = LcUOptionSet.Join(path, pair.Key);
                OptionEntry entry;
                if (!LcUOption.Heap.TryGetValue(name, out entry))
                {
                    LcUOption.Heap[name] = entry = new OptionEntry();
                }
                entry.Value = pair.Value;
            }
            return new LcOpPlugin();
        }
    }

    public static class LcOpOptionSet
    {
        public static string ElementItemPathClass()
        {
            return "ElementItemPath";
        }

        public static string FindSelectionClass()
        {
            return "FindSelection";
        }
    }
}

namespace Autodesk.Navisworks.Internal.ApiImplementation
{
    public static class ApplicationImpl
    {
        /// Reads the session's strings in the configured language, else en-US, and the global
        /// options.
        public static void InitialiseApi(ApplicationConfig config)
        {
            string language = config.primary_lang;
            if (string.IsNullOrEmpty(language) || !File.Exists(Path.Combine(LcUSession.Folder, language, "lcodapi.name")))
            {
                language = "en-US";
            }
            LcUResource.Language = language;
            LcUResource.ReadNameFile(Path.Combine(LcUSession.Folder, language, "lcodapi.name"));
            LcUOptionSet global = LcOpRegistry.LoadXMLOptions(LcOpRegistry.GlobalOptionsFile);
            if (global != null)
            {
                LcUOption.GetRoot(null).Unite(global);
            }
        }

        public static void TerminateApi()
        {
            LcUOption.Heap.Clear();
            LcUResource.Strings.Clear();
            LcUResource.Language = null;
        }
    }
}
