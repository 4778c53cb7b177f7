/*
 * Reads and writes one locale's translation file as a list of entries kept in file order. Parse
 * rebuilds the list, collecting the lines after each header as that entry's text. Save writes the
 * list back in the same layout, escaping lines that would be misread.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

// A translation file of a locale. Each entry is a header line "key:<id> <name> <version> <status>" followed by its text lines;
// a text line starting with "key:" or "\" is written with a leading "\".
public class TranslationFile : IEnumerable<TranslationEntry>
{
    public readonly string filepath;
    public readonly List<TranslationEntry> entries = new List<TranslationEntry>();

    public TranslationFile(string filepath)
    {
        this.filepath = filepath;
    }

    public bool Parse()
    {
        // A missing file is not an error; it parses to no entries.
        entries.Clear();
        if (!File.Exists(filepath))
        {
            return true;
        }
        TranslationEntry current = null;
        List<string> lines = new List<string>();
        foreach (string rawLine in File.ReadAllLines(filepath))
        {
            // A line starting with KeyEntryPrefix is a header, and the previous entry's text is
            // closed before the new entry begins.
            if (rawLine.StartsWith(Localization.KeyEntryPrefix))
            {
                Close(current, lines);
                string[] split = rawLine.Substring(Localization.KeyEntryPrefix.Length).Split(' ');
                // Fields are split on single spaces as id, name, version and an optional status.
                // For example, "12 menu_start 3 1" gives id 12, version 3 and status 1. A short or
                // bad header fails the whole parse, and the entries read so far stay in the list.
                if (split.Length < 3 || !long.TryParse(split[0], out long id) || !uint.TryParse(split[2], out uint version))
                {
                    return false;
                }
                // Without a fourth field the status stays Placeholder.
                int status = (int)Localization.TranslationStatus.Placeholder;
                if (split.Length > 3 && !int.TryParse(split[3], out status))
                {
                    return false;
                }
                current = new TranslationEntry { keyID = id, keyName = split[1], version = version, keyStatus = (Localization.TranslationStatus)status };
                entries.Add(current);
            }
            else if (current != null)
            {
                // One leading backslash is removed, undoing the escape Save adds.
                lines.Add(rawLine.StartsWith("\\") ? rawLine.Substring(1) : rawLine);
            }
            else if (rawLine.Trim().Length > 0)
            {
                // Non-blank text before the first header fails the parse, while blank lines there
                // are skipped.
                return false;
            }
        }
        Close(current, lines);
        return true;
    }

    private static void Close(TranslationEntry entry, List<string> lines)
    {
        if (entry != null)
        {
            entry.textContent = string.Join("\n", lines);
        }
        lines.Clear();
    }

    public bool Save()
    {
        try
        {
            string directory = Path.GetDirectoryName(filepath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            StringBuilder builder = new StringBuilder();
            foreach (TranslationEntry entry in entries)
            {
                builder.Append(Localization.KeyEntryPrefix).Append(entry.keyID).Append(' ').Append(entry.keyName).Append(' ').Append(entry.version).Append(' ').Append((int)entry.keyStatus).Append('\n');
                // Empty text writes only the header, which parses back to empty text.
                if (string.IsNullOrEmpty(entry.textContent))
                {
                    continue;
                }
                // CRLF is turned into LF first so that each line is written separately. A line
                // that would look like a header or begins with a backslash gets one backslash in
                // front.
                foreach (string line in entry.textContent.Replace("\r\n", "\n").Split('\n'))
                {
                    builder.Append(line.StartsWith(Localization.KeyEntryPrefix) || line.StartsWith("\\") ? "\\" + line : line).Append('\n');
                }
            }
            File.WriteAllText(filepath, builder.ToString());
            return true;
        }
        catch (IOException)
        {
            // Only IO errors give false; other exceptions, such as access being denied, propagate.
            return false;
        }
    }

    public TranslationEntry Find(long id)
    {
        return entries.Find(entry => entry.keyID == id);
    }

    public IEnumerator<TranslationEntry> GetEnumerator()
    {
        return entries.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
