// Stand-in for MelonLoader: the mod base class with its callbacks, the named logger, the
// MelonInfo registration attribute, and preferences kept in categories of entries and saved to
// a plain "key = value" file (read back when an entry is created).
using System.Globalization;

namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public MelonInfoAttribute(Type type, string name, string version, string author)
    {
        SystemType = type;
        Name = name;
        Version = version;
        Author = author;
    }

    public Type SystemType { get; }
    public string Name { get; }
    public string Version { get; }
    public string Author { get; }
}

public abstract class MelonMod
{
    protected MelonMod()
    {
        var info = (MelonInfoAttribute)Attribute.GetCustomAttribute(GetType().Assembly, typeof(MelonInfoAttribute));
        LoggerInstance = new MelonLogger.Instance(info?.Name ?? GetType().Name);
    }

    public MelonLogger.Instance LoggerInstance { get; }

    public virtual void OnInitializeMelon() { }
    public virtual void OnLateInitializeMelon() { }
    public virtual void OnDeinitializeMelon() { }
    public virtual void OnUpdate() { }
    public virtual void OnLateUpdate() { }
    public virtual void OnFixedUpdate() { }
}

public static class MelonLogger
{
    /// <summary>Every line logged, newest last, as "[name] level: text".</summary>
    public static List<string> Lines { get; } = new();

    public sealed class Instance
    {
        readonly string _name;
        public Instance(string name) => _name = name;

        public void Msg(string text) => Write("", text);
        public void Warning(string text) => Write("Warning: ", text);
        public void Error(string text) => Write("Error: ", text);

        /// <summary>
        /// Lines carry no timestamp here, unlike MelonLoader's console, which prefixes each line
        /// with the time.
        /// </summary>
        void Write(string level, string text)
        {
            string line = $"[{_name}] {level}{text}";
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }
}

public static class MelonPreferences
{
    /// <summary>Where every category is saved.</summary>
    public static string FilePath { get; set; } = Path.Combine("UserData", "MelonPreferences.cfg");

    public static MelonPreferences_Category CreateCategory(string identifier, string displayName) =>
        new(identifier, displayName);

    /// <summary>
    /// Reads a flat format of [section] headers and key = value lines, skipping lines before the
    /// first header and keeping the last value of a repeated key; MelonLoader itself keeps this
    /// file as TOML.
    /// </summary>
    internal static Dictionary<string, Dictionary<string, string>> ReadFile()
    {
        var sections = new Dictionary<string, Dictionary<string, string>>();
        if (!File.Exists(FilePath)) return sections;
        Dictionary<string, string> current = null;
        foreach (string raw in File.ReadAllLines(FilePath))
        {
            string line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
                sections[line[1..^1]] = current = new Dictionary<string, string>();
            else if (current != null && line.Contains('='))
                current[line[..line.IndexOf('=')].Trim()] = line[(line.IndexOf('=') + 1)..].Trim();
        }
        return sections;
    }
}

public abstract class MelonPreferences_Entry
{
    public string Identifier { get; protected set; }
    public string DisplayName { get; protected set; }
    public string Description { get; protected set; }
    internal abstract string Text { get; }
}

public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    internal MelonPreferences_Entry(string identifier, T value, string displayName, string description)
    {
        Identifier = identifier;
        Value = value;
        DisplayName = displayName;
        Description = description;
    }

    public T Value { get; set; }

    internal override string Text => Convert.ToString(Value, CultureInfo.InvariantCulture);

    internal static T Parse(string text) => typeof(T).IsEnum
        ? (T)Enum.Parse(typeof(T), text)
        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
}

public sealed class MelonPreferences_Category
{
    readonly List<MelonPreferences_Entry> _entries = new();

    internal MelonPreferences_Category(string identifier, string displayName)
    {
        Identifier = identifier;
        DisplayName = displayName;
    }

    public string Identifier { get; }
    public string DisplayName { get; }

    /// <summary>Creates the entry, taking its saved value when the file holds a valid one.</summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName,
        string description)
    {
        T value = defaultValue;
        if (MelonPreferences.ReadFile().TryGetValue(Identifier, out var saved) && saved.TryGetValue(identifier, out string text))
        {
            try { value = MelonPreferences_Entry<T>.Parse(text); }
            catch (Exception e) when (e is FormatException or ArgumentException or InvalidCastException or OverflowException) { }
        }
        var entry = new MelonPreferences_Entry<T>(identifier, value, displayName, description);
        _entries.Add(entry);
        return entry;
    }

    /// <summary>Writes this category into the preferences file, keeping the other categories.</summary>
    public void SaveToFile(bool printmsg = true)
    {
        var sections = MelonPreferences.ReadFile();
        sections[Identifier] = _entries.ToDictionary(e => e.Identifier, e => e.Text);
        string dir = Path.GetDirectoryName(Path.GetFullPath(MelonPreferences.FilePath));
        Directory.CreateDirectory(dir!);
        // Values are written bare, without the quotes TOML puts around strings.
        File.WriteAllLines(MelonPreferences.FilePath,
            sections.SelectMany(s => new[] { $"[{s.Key}]" }.Concat(s.Value.Select(kv => $"{kv.Key} = {kv.Value}")).Append("")));
    }
}
