/*
 * Keeps a static, in-memory localization store for a Unity project and edits the text files behind
 * it. Initialize scans a root folder for locale subfolders and reads the key database file, which
 * holds one line per key mapping its name to a numeric id, a version and a status. LoadLocale then
 * fills the translation table for one locale from that locale's .txt files, read through
 * TranslationFile. Translate reads only these in-memory tables. The editing methods parse, change
 * and save the translation files of every available locale, update the key tables and rewrite the
 * key database. Most operations require Initialize first, and most edits end by invoking
 * LocaleChanged so listeners can refresh.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;


/// <summary>
/// Localization.Localization wrapper.
/// Filenames are important! All keys are case insensitve. Use only snake case characters! No spaces! Use a dash to separate words.
/// Example1/example2/exampleFile.textFile.examplekey
/// Key paths ARE case sensative! Please make sure of this.
/// </summary>
public class Localization : MonoBehaviour {
  public const string KeyEntryPrefix = "key:";
  /// <summary>
  /// Name of the key database file, which is read from and written to directly under the
  /// localization root.
  /// </summary>
  public const string KeyDatabaseFile = "keys.kdb";
  public const string DefaultTranslationText = "";
  // locale used for lookup
  public static string CurrentRoot { get; private set; }
  /// <summary>
  /// Lower-cased code of the locale whose translations are in _translationDatabase. Only LoadLocale
  /// sets it, after the table has been filled.
  /// </summary>
  public static string CurrentLocale { get; private set; }
  /// <summary>
  /// Set at the end of a successful Initialize. It stays false when no root could be found, and
  /// most public methods then return early.
  /// </summary>
  public static bool Initialized { get; private set; }
  public static bool LocaleLoaded { get; private set; }
  public static LocalizationSettings Settings { get; private set; }
  private static bool _debugMode;
  /// <summary>
  /// current _debugMode. This will copy the key when searching for them.
  /// </summary>
  /// <value><c>true</c> if debug mode; otherwise, <c>false</c>.</value>
  public static bool DebugMode {
    get { return _debugMode; }
    set {
      // Only a real change of value notifies listeners; assigning the current value again does
      // nothing further.
      bool diff = (_debugMode != value);
      _debugMode = value;
      if (diff) {
        LocaleChanged.Invoke();
      }
    }
  }

  /// <summary>
  /// Invoked after a locale is loaded and after edits to keys, statuses, versions or the locale
  /// list, so that displayed text can be refreshed.
  /// </summary>
  public static ActionDelegate<Action> LocaleChanged = new ActionDelegate<Action>();
  /// <summary>
  /// While true, Record adds the key of each LocalizedString passed to it to recordingBuffer.
  /// </summary>
  public static bool Recording { get; private set; }
  /// <summary>
  /// Lower-case key pattern: zero or more folder segments ending in '/', then one or more segments
  /// ending in '.', then a final segment. Each segment uses a-z, digits, '_' or '-'. For example
  /// 'menu/main.title.play' matches, while 'title' (no dot) and 'Menu/x.y' (upper case) do not.
  /// </summary>
  public static Regex _keyRegex = new Regex(@"^([a-z_0-9\-]+\/)*([a-z_0-9\-]+\.)+[a-z_0-9\-]+$");
  /// <summary>
  /// Lower-cased locale codes found under the root. Initialize fills it, and AddNewLocale and
  /// RemoveLocale change it. Every per-locale file operation loops over this list.
  /// </summary>
  public static List<string> AvailableLocales = new List<string>();
  /// <summary>
  /// Filled from the key database file together with _keyDatabase. KeyExists requires both the name
  /// mapping here and the KeyInfo for its id.
  /// </summary>
  static Dictionary<string, long> _keyLookup = new Dictionary<string, long>();// Key id lookup table
  /// <summary>
  /// Holds one KeyInfo per id as read from the key database file. Loading a locale does not change
  /// its contents.
  /// </summary>
  static Dictionary<long, KeyInfo> _keyDatabase = new Dictionary<long, KeyInfo>();// KeyInfos of the current locale
  /// <summary>
  /// Filled by LoadLocale from ParseLocale, so it also holds empty placeholder entries for keys
  /// that have no text in that locale.
  /// </summary>
  static Dictionary<long, Translation> _translationDatabase = new Dictionary<long, Translation>();// Translations of the current locale
  /// <summary>
  /// Filled by AddAvailableLocale and SaveLocaleInfo. It stores whatever LocaleInfo.Parse returned
  /// for a folder, including null.
  /// </summary>
  static Dictionary<string, LocaleInfo> _localeDatabase = new Dictionary<string, LocaleInfo>();// Translations of the current locale

  [Serializable]
  public class LocaleInfo {
    /// <summary>
    /// JsonUtility serializes public fields but not properties, so only displayName goes to and
    /// from the file. AddAvailableLocale fills in code from the folder name.
    /// </summary>
    public string code { get; set; }
    public string displayName;
    public static readonly string FileName = "info.json";
    /// <summary>
    /// Reads path/info.json. File.ReadAllText throws if that file does not exist.
    /// </summary>
    public static LocaleInfo Parse(string path) {
      LocaleInfo l = JsonUtility.FromJson<LocaleInfo>(File.ReadAllText(path + "/" + FileName));
      return l;
    }
    public void Save(string path) {
      File.WriteAllText(path + "/" + FileName, JsonUtility.ToJson(this));
    }
  }

  #region Initialization

  /// <summary>
  /// Initialize a localization at root.
  /// </summary>
  /// <param name="root">Root.</param>
  public static void Initialize (string root = null) {
    // Settings are reloaded on every call. An explicit root takes precedence over
    // Settings.LocalizationRoot. With neither one, the method logs and returns without changing
    // any state.
    Settings = LocalizationSettings.Load();
    if (string.IsNullOrEmpty(root)) {
      root = Settings.LocalizationRoot;
      if (string.IsNullOrEmpty(root)) {
        Debug.Log("Failed to initialize Localization. No valid root has been set");
        return;
      }
    }


    // Clearing first makes a second Initialize rebuild the locale lists instead of appending
    // duplicates.
    AvailableLocales.Clear();
    _localeDatabase.Clear();


    // Only direct subfolders count as locales, and only those with a file whose path contains
    // 'info.json'. The folder name becomes the locale code.
    foreach (string dir in Directory.GetDirectories(root)) {
      bool isDir = false;
      foreach (string file in Directory.GetFiles(dir)) {
        if (file.Contains("info.json")) {
          isDir = true;
          break;
        }
      }
      if (isDir) {
        string l = Path.GetFileNameWithoutExtension(dir);
        AddAvailableLocale(dir, l);
      }
    }

    // The key database lives at root/keys.kdb; LoadKeyDatabase creates it empty if it is absent.
    LoadKeyDatabase(root + "/" + KeyDatabaseFile);
    
    CurrentRoot = root;
    // Initialized is set last, after the tables are filled. SaveKeyDatabase refuses to write until
    // this flag is set.
    Initialized = true;
  }
  /// <summary>
  /// Registers a locale code in lower case. Without an info file, a LocaleInfo is made that uses
  /// the code as its display name. Otherwise the parsed info has its code overwritten with the
  /// folder name. An empty name is ignored.
  /// </summary>
  private static void AddAvailableLocale(string dirPath, string locale) {
    if (string.IsNullOrEmpty(locale)) {
      return;
    }
    locale = locale.ToLower();
    if (!File.Exists(dirPath + "/" + LocaleInfo.FileName)) {
      AvailableLocales.Add(locale);
      _localeDatabase[locale] = new LocaleInfo() {
        code = locale,
        displayName = locale
      };
      return;
    }
    LocaleInfo info = LocaleInfo.Parse(dirPath);
    if (info != null) {
      info.code = locale;
    }
    AvailableLocales.Add(locale);
    _localeDatabase[locale] = info;
  }
  /// <summary>
  /// A null or unknown locale falls back to Settings.DefaultLocale. For example, LoadLocale("xx")
  /// with default "EN" loads "en" if an 'en' folder was found. If it was not, the method logs and
  /// returns, and the previously loaded table and CurrentLocale are kept.
  /// </summary>
  public static void LoadLocale(string locale) {
    if (!Initialized) {
      Debug.LogError("Failed to load locale. Localization has not yet been initialized.");
      return;
    }
    if (locale == null || !AvailableLocales.Contains(locale.ToLower())) {
      locale = Settings.DefaultLocale.ToLower();
      if (!AvailableLocales.Contains(locale)) {
        Debug.LogError("Failed to load localization, default locale does not exist!!");
        return;
      }
    } else {
      locale = locale.ToLower();
    }

    // The table is cleared before parsing, so it ends up holding only the new locale's files plus
    // placeholders for keys without text.
    _translationDatabase.Clear();
    Dictionary<string, Translation> translations = ParseLocale(locale);

    // ParseLocale keys its result by name. Re-indexing by keyID matches the lookup path in
    // Translate, which goes from name to id to translation.
    foreach (var item in translations.Values) {
      _translationDatabase[item.keyID] = item;
    }

    // Recompute status in master
    if (Settings.HasMasterLocale && locale == Settings.MasterLocale) {
      // When the master locale is loaded, the statuses stored in its entries are copied into the
      // key database, which is then saved.
      OverriteTranslationStatus();
    }

    // CurrentLocale changes only here, after the table is filled and before listeners are
    // notified.
    LocaleLoaded = true;
    CurrentLocale = locale;
    LocaleChanged.Invoke();
  }
  /// <summary>
  /// Copies each loaded translation's keyStatus into the matching KeyInfo. KeyInfo is a struct, so
  /// the changed copy must be written back to the dictionary. Every loaded translation has a key
  /// entry, because ParseLocale keeps only ids that are present in _keyDatabase.
  /// </summary>
  static void OverriteTranslationStatus() {
    foreach (var item in _translationDatabase.Values) {
      KeyInfo info = _keyDatabase[item.keyID];
      info.status = item.keyStatus;
      _keyDatabase[item.keyID] = info;
    }
    SaveKeyDatabase();
  }

  #endregion

  #region Localizaion

  /// <summary>
  /// Case-insensitive lookup. Returns null for empty input or an unknown locale.
  /// </summary>
  public static LocaleInfo GetLocaleInfo(string locale) {
    if (string.IsNullOrEmpty(locale)) {
      return null;
    }
    locale = locale.ToLower();
    if (!_localeDatabase.ContainsKey(locale)) {
      return null;
    }
    return _localeDatabase[locale];
  }
  /// <summary>
  /// Writes info.json into CurrentRoot/locale and replaces the cached entry. The folder must
  /// already exist for the write to succeed. AvailableLocales is not touched.
  /// </summary>
  public static void SaveLocaleInfo(string locale, LocaleInfo info) {
    if (string.IsNullOrEmpty(locale)) {
      return;
    }
    locale = locale.ToLower();
    info.Save(CurrentRoot + "/" + locale);
    _localeDatabase[locale] = info;
  }


  /// <summary>
  /// Translate the provided key.
  /// </summary>
  /// <param name="key">Key.</param>
  public static string Translate (string key) {
    // Keys are lower-cased before lookup, so 'Menu/Main.Title' and 'menu/main.title' resolve the
    // same way. Missing keys, missing translations and never-set entries all return null rather
    // than DefaultTranslationText, leaving the caller to choose a fallback.
    if (string.IsNullOrEmpty(key)) {
      return null;
    }
    key = key.ToLower();
    // In debug mode an '@' is put before each line break and one more is appended. For example,
    // "Hi\nThere" becomes "Hi@\nThere@", so every line of translated text visibly ends with '@'.
    if (DebugMode) {
      if (!_keyLookup.ContainsKey(key)) {
        return null;
      }
      string content = _translationDatabase[_keyLookup[key]].textContent;
      if (string.IsNullOrEmpty(content)) {
        return null;
      } else {
        return content.Replace("\n", "@\n") + "@";
      }
    }
    if (_keyLookup.ContainsKey(key)) {
      if (!_translationDatabase.ContainsKey(_keyLookup[key])) {
        Debug.LogError("A translation was found in the key database, but it's translation file was not found! key: " + key);
        return null;
      }
      Translation translation = _translationDatabase[_keyLookup[key]];
      // An entry with version 0 and no text counts as untranslated. Text at version 0, or empty
      // text at a higher version, is returned as it is.
      if (translation.version == 0 && string.IsNullOrEmpty(translation.textContent)) {
        return null;
      } else {
        return translation.textContent;
      }
    }
    return null;

  }

  /// <summary>
  /// Reverse lookup from id to name through the key database. Returns null for unknown ids.
  /// </summary>
  public static string GetNameFromID(long id) {
    if (!_keyDatabase.ContainsKey(id)) {
      return null;
    }
    return _keyDatabase[id].name;
  }

  /// <summary>
  /// Maps a key to its translation file using everything before the first '.'. For example,
  /// 'ui/menu.title.play' in locale 'fr' gives CurrentRoot/fr/ui/menu.txt. Only the locale is
  /// lower-cased here; the key is used as passed.
  /// </summary>
  public static string GetFileFromKeyName (string key, string locale) {
    if (string.IsNullOrEmpty(locale)) {
      return null;
    }
    locale = locale.ToLower();
    string[] split = key.Split('.');
    return CurrentRoot + "/" + locale + "/" + split[0] + ".txt";
  }
  /// <summary>
  /// Starts a fresh recording. recordingBuffer is a set, so each key is stored once however often
  /// it is recorded.
  /// </summary>
  public static void BeginRecording() {
    recordingBuffer.Clear();
    Recording = true;
  }
  public static void Record(LocalizedString str) {
    if (Recording) {
      recordingBuffer.Add(str.TranslationKey);
    }
  }
  /// <summary>
  /// Stops collecting but keeps the buffer, so SaveRecording can still write it.
  /// </summary>
  public static void EndRecording() {
    Recording = false;
  }
  /// <summary>
  /// Creates the target folder, then writes one key per line in the set's enumeration order, which
  /// is not sorted.
  /// </summary>
  public static void SaveRecording(string filename) {
    Directory.CreateDirectory(Path.GetDirectoryName(filename));
    using (StreamWriter sw = new StreamWriter(filename)) {
      foreach (string line in recordingBuffer) {
        sw.WriteLine(line);
      }
    }
  }
  #endregion

  #region EditorUtility

  /// <summary>
  /// Returns a copy, so callers may remove keys while iterating over the result.
  /// </summary>
  public static List<string> GetLoadedKeys() {
    return new List<string>(_keyLookup.Keys);
  }

  /// <summary>
  /// True only when the loaded locale has a translation whose version is at least the key's
  /// version. For example, with key version 3, a translation at 3 or 4 is up to date and one at 2
  /// is not. A placeholder from ParseLocale has version 0, so it counts as up to date only while
  /// the key version is also 0.
  /// </summary>
  public static bool IsKeyUpToDateInCurrentLocale (string key) {
    if (!Initialized) {
      return false;
    }
    if (string.IsNullOrEmpty(key)) {
      return false;
    }
    key = key.ToLower();
    if (!_keyLookup.ContainsKey(key)) {
      return false;
    }
    long id = _keyLookup[key];
    if (!_translationDatabase.ContainsKey(id)) {
      return false;
    }
    return _keyDatabase[id].version <= _translationDatabase[id].version ;
  }


  /// <summary>
  /// Writes the string's current Value as the text of its key in the loaded locale.
  /// </summary>
  public static bool SetTranslationForCurrentLocal(LocalizedString localizedString) {
    return SetTranslation(localizedString.TranslationKey, CurrentLocale, localizedString.Value);
  }

  /// <summary>
  /// Sets the translation of a particular key.
  /// If the key doesn't exist, this function fails
  /// If the translation doesn't exist, it will create a new translation.
  /// </summary>
  /// <returns><c>true</c>, if translation was set, <c>false</c> otherwise.</returns>
  /// <param name="key">Key.</param>
  /// <param name="locale">Locale.</param>
  /// <param name="value">Value.</param>
  /// <param name="updateStatus">If set to <c>true</c> update status.</param>
  public static bool SetTranslation(string key, string locale, string value, bool updateStatus = true) {
    // The locale's translation file is edited on disk first, and the change is then mirrored into
    // memory and the key database. The file is parsed fresh on each call, so other entries already
    // in it are kept.
    if (!Initialized) {
      return false;
    }
    if (!KeyExists(key)) {
      return false;
    }
    if (string.IsNullOrEmpty(locale)) {
      return false;
    }
    // KeyExists lower-cases internally. The key is lower-cased here as well, so the dictionary
    // lookups and any new entry use the stored form.
    key = key.ToLower();
    locale = locale.ToLower();
    KeyInfo keyInfo = _keyDatabase[_keyLookup[key]];
    bool updateKeyDB = false;
    bool hasChanged = false;

    // Load Translation file
    TranslationFile file = new TranslationFile(GetFileFromKeyName(key, locale));
    if (!file.Parse()) {
      Debug.LogError("Failed to parse translation file while setting translation! Click for more info...\n" +
        "file: " + file.filepath + "\n" +
        "key: " + key + "\n" +
        "locale:" + locale);
      return false;
    }

    TranslationEntry entry = file.Find(keyInfo.id);
    if (entry == null) {
      if (string.IsNullOrEmpty(value)) {
        return true; //No need to create a new entry if we're setting empty text. We have "not yet translated" for that
      }
      entry = new TranslationEntry();
      entry.keyID = keyInfo.id;
      entry.keyName = key;
      entry.version = 0;
      entry.keyStatus = keyInfo.status;
      file.entries.Add(entry);
    }
    // hasChanged compares the text before it is overwritten. It later decides whether a master
    // edit moves the status to Rush.
    if (entry.textContent != value) {
      hasChanged = true;
    }
    entry.textContent = value; //We're setting the entry, so it must contain this anyway
    // With no master locale, every locale acts as master. In the master, the entry version becomes
    // the larger of keyInfo.version and entry.version + 1. With key version 5, entry version 2
    // gives 5 and entry version 5 gives 6. Other locales copy the key version, which marks them as
    // up to date.
    if (!Settings.HasMasterLocale || Settings.MasterLocale.ToLower() == locale) {
      // This is the master localetb
      // Increment version. We don't use file version because translationentries are shared between languages, but need the same version
      entry.version = keyInfo.version > entry.version + 1 ?
      keyInfo.version : entry.version + 1;
    } else {
      // Ensure there's no desync between a non-master locale and the current one
      // This should never really happen due to tool usage, but who knows
      entry.version = keyInfo.version;
    }
    // A save failure is only logged. The method goes on to update memory and return true.
    if (!file.Save()) {
      Debug.LogError("Failed to save translation file while settings translation! Click for more info...\n" +
        "file: " + file.filepath + "\n" +
        "key: " + key + "\n" +
        "locale:" + locale);
    }

    // If we are current locale, adjust in memory
    if (locale == Localization.CurrentLocale) {
      // Only the loaded locale's table is refreshed; other locales are read from disk when they
      // are loaded.
      _translationDatabase[entry.keyID] = Translation.FromTranslationEntry(entry);
    }

    // A master edit that produced a higher version raises the key version, so other locales now
    // compare as outdated. For example, key 5 with entry 6 sets the key to 6, and a translation
    // still at 5 is no longer up to date.
    if (entry.version > keyInfo.version) {
      keyInfo.version = entry.version;
      updateKeyDB = true;
    }

    // if the set translation is hte master locale, and we're setting a key to anything but Rush or Obsolete mark it as rush
    // On a default revision workflow, this will ensure moved forward text will be marked as rush
    // We just don't add rush if you're actively rushing something, no need to edit the keydb then
    if (updateStatus && Settings.HasMasterLocale && locale == Settings.MasterLocale.ToLower() && (keyInfo.status == TranslationStatus.Revised || keyInfo.status == TranslationStatus.ReadyForRevision) && hasChanged) {
      // SetTranslationStatus saves the key database and writes the status into every locale's
      // file. The local copy is changed as well, so the later write-back in this method keeps Rush
      // instead of restoring the old status.
      SetTranslationStatus(key, TranslationStatus.Rush);
      keyInfo.status = TranslationStatus.Rush;
    }
    // Only a version increase rewrites the key database here.
    if (updateKeyDB) {
      _keyDatabase[keyInfo.id] = keyInfo;
      SaveKeyDatabase();
    }

    LocaleChanged.Invoke();
    return true;
  }

  /// <summary>
  /// Resolves the key to its KeyInfo and removes it everywhere. Returns false when not initialized
  /// or when the key is unknown.
  /// </summary>
  public static bool RemoveTranslation(string key) {
    if (!Initialized) {
      return false;
    }
    if (!KeyExists(key)) {
      return false;
    }
    key = key.ToLower();
    return RemoveTranslation(_keyDatabase[_keyLookup[key]]);
  }

  /// <summary>
  /// Builds a KeyInfo from an entry so that a key can be removed starting from one file's entry.
  /// The entry's keyID and keyName identify the key.
  /// </summary>
  public static bool RemoveTranslation(TranslationEntry entry, TranslationFile sourceFile) {
    return RemoveTranslation(new KeyInfo() {
      id = entry.keyID,
      name = entry.keyName,
      status = entry.keyStatus,
      version = entry.version
    }, sourceFile);
  }

  /// <summary>
  /// Removes a key from all translation files, and the keydb.
  /// </summary>
  /// <returns><c>true</c>, if translation was removed, <c>false</c> otherwise.</returns>
  /// <param name="key">Key.</param>
  /// <param name="keyInfo">Key info.</param>
  public static bool RemoveTranslation(KeyInfo keyInfo, TranslationFile sourceFile = null) {
    // success turns false on any per-locale parse or save failure. Either way, the key is still
    // removed from memory and the key database, and empty folders under the root are deleted.
    bool success = true;
    foreach (string locale in AvailableLocales) {
      TranslationFile file = null;
      // With a source file, the same relative path is used in each locale. A path under
      // CurrentRoot/CurrentLocale gets that prefix swapped, so root/en/ui/menu.txt becomes
      // root/fr/ui/menu.txt. Otherwise the locale code is replaced wherever it appears in the
      // path. Without a source file, the path comes from the key name.
      if (sourceFile != null) {
        string localePrefix = CurrentRoot + "/" + CurrentLocale;
        file = new TranslationFile(sourceFile.filepath.StartsWith(localePrefix) ?
          CurrentRoot + "/" + locale + sourceFile.filepath.Substring(localePrefix.Length) :
          sourceFile.filepath.Replace(CurrentLocale, locale));
      } else {
        file = new TranslationFile(GetFileFromKeyName(keyInfo.name, locale));
      }


      if (!file.Parse()) {
        Debug.LogError("Failed to parse translation file while removing translation! This translation is now headless! Click for more info...\n" +
          "file: " + file.filepath + "\n" +
          "key: " + keyInfo.name + "\n" +
          "locale:" + locale);
        success = false;
        continue;
      }

      // Removes every entry with this id, including duplicates within the file.
      file.entries.RemoveAll(entry => entry.keyID == keyInfo.id);

      if (!file.Save()) {
        Debug.LogError("Failed to save translation file while removing translation! This translation is now headless! Click for more info...\n" +
          "file: " + file.filepath + "\n" +
          "key: " + keyInfo.name + "\n" +
          "locale:" + locale);
        success = false;
      }

    }


    // The lookup table is keyed by name; the other two tables are keyed by id.
    _keyLookup.Remove(keyInfo.name);
    _translationDatabase.Remove(keyInfo.id);
    _keyDatabase.Remove(keyInfo.id);
    SaveKeyDatabase();
    RemoveEmptyDirectories(CurrentRoot);

    LocaleChanged.Invoke();
    return success;
  }

  /// <summary>
  /// This will ensure the database has a valid match for any  translation
  /// Used for debugging, but worth keeping for just in case
  /// </summary>
  /// <param name="validEntry"></param>
  public static void RepairKey(TranslationEntry validEntry) {
    // There are three cases. An unknown name adds the entry to all three tables. A name already
    // mapped to the same id does nothing. A name mapped to another id drops the old KeyInfo and
    // points the name at the entry's id. In the first case Dictionary.Add throws if the id is
    // already present under another name.
    if (!_keyLookup.ContainsKey(validEntry.keyName)) {
      _keyLookup.Add(validEntry.keyName, validEntry.keyID);
      _keyDatabase.Add(validEntry.keyID, new KeyInfo() {
        id = validEntry.keyID,
        name = validEntry.keyName,
        status = validEntry.keyStatus,
        version = validEntry.version
      }
     );
      _translationDatabase.Add(validEntry.keyID, Translation.FromTranslationEntry(validEntry));
      SaveKeyDatabase();
    } else {
      long existingID = _keyLookup[validEntry.keyName];
      if (existingID == validEntry.keyID) {
        return;
      } else {
        _translationDatabase[validEntry.keyID] = Translation.FromTranslationEntry(validEntry);
        _keyLookup[validEntry.keyName] = validEntry.keyID;
        _keyDatabase.Remove(existingID);
        _keyDatabase.Add(validEntry.keyID, new KeyInfo() {
          id = validEntry.keyID,
          name = validEntry.keyName,
          status = validEntry.keyStatus,
          version = validEntry.version
        }
       );
        SaveKeyDatabase();
      }
    }
  }
  public static bool CreateKey(string key) {
    // The id comes from HashUtility.LongHash over the key joined with a new GUID. A new key starts
    // at version 0 with status Rush and gets an empty placeholder in the loaded table. No
    // translation file is written until text is set.
    if (!Initialized) {
      return false;
    }
    if (string.IsNullOrEmpty(key)) {
      return false;
    }
    if (KeyExists(key)) {
      return false;
    }
    key = key.ToLower();
    // Validation runs on the lower-cased key, so upper-case input is accepted and stored in lower
    // case.
    if (!ValidateKey(key)) {
      return false;
    }
    KeyInfo newKey = new KeyInfo() {
      id = HashUtility.LongHash(string.Format("{0}-{1}", key, System.Guid.NewGuid())),
      name = key,
      version = 0,
      status = TranslationStatus.Rush
    };
    Translation newTranslation = new Translation() {
      keyID = newKey.id,
      keyName = newKey.name,
      version = 0,
      textContent = "",
      keyStatus = newKey.status
    };
    _translationDatabase[newKey.id] = newTranslation;
    _keyDatabase[newKey.id] = newKey;
    _keyLookup[newKey.name] = newKey.id;
    SaveKeyDatabase();
    LocaleChanged.Invoke();
    return true;
  }

  /// <summary>
  /// Empty or unknown keys report Placeholder.
  /// </summary>
  public static TranslationStatus GetTranslationStatus(string key) {
    if (string.IsNullOrEmpty(key)) {
      return TranslationStatus.Placeholder;
    }
    if (!KeyExists(key)) {
      return TranslationStatus.Placeholder;
    }
    key = key.ToLower();
    return _keyDatabase[_keyLookup[key]].status;
  }

  public static void SetTranslationStatus(string key, TranslationStatus status) {
    // Status is kept in three places: the key database, each locale file's entry, and the loaded
    // table. All three are updated. Locales whose file lacks an entry for the key are left
    // untouched.
    if (string.IsNullOrEmpty(key)) {
      return;
    }
    if (!KeyExists(key)) {
      return;
    }
    key = key.ToLower();
    KeyInfo keyInfo = _keyDatabase[_keyLookup[key]];
    keyInfo.status = status;
    _keyDatabase[_keyLookup[key]] = keyInfo;
    SaveKeyDatabase();
    // Save to all active translations
    foreach (string locale in AvailableLocales) {
      TranslationFile file = new TranslationFile(GetFileFromKeyName(key, locale));
      if (!file.Parse()) {
        Debug.LogError("Failed to parse translation file while setting translation status! Click for more info...\n" +
          "file: " + file.filepath + "\n" +
          "key: " + key + "\n" +
          "locale:" + locale);
      } else {
        TranslationEntry entry = file.Find(keyInfo.id);
        if (entry != null) {
          entry.keyStatus = status;
          if (!file.Save()) {
            Debug.LogError("Failed to save translation file while setting translation status! Click for more info...\n" +
              "file: " + file.filepath + "\n" +
              "key: " + key + "\n" +
              "locale:" + locale);
          }
        }
      }
    }
    // Save to any memory cache for active locale
    Translation translation = _translationDatabase[keyInfo.id];
    // Translation is a struct, so the changed copy is stored back into the table.
    translation.keyStatus = status;
    _translationDatabase[keyInfo.id] = translation;
    LocaleChanged.Invoke();
  }

  /// <summary>
  /// relativePath is relative to the locale folder and has no extension. For example, 'ui/menu'
  /// targets root/&lt;locale&gt;/ui/menu.txt in each locale. Every entry in that file gets the
  /// status, but memory and the key database are updated only for entries whose id is in the loaded
  /// table.
  /// </summary>
  public static void SetTranslationStatusForFile(string relativePath, TranslationStatus status) {
    if (string.IsNullOrEmpty(relativePath)) {
      return;
    }

    // Save to all active translations
    foreach (string locale in AvailableLocales) {
      TranslationFile file = new TranslationFile(CurrentRoot + "/" + locale + "/" + relativePath + ".txt");
      if (!file.Parse()) {
        Debug.LogError("Failed to parse translation file while setting translation status! Click for more info...\n" +
          "file: " + file.filepath + "\n" +
          "locale:" + locale);
      } else {
        foreach (TranslationEntry entry in file) {
          entry.keyStatus = status;
          // Also memory
          if (_translationDatabase.ContainsKey(entry.keyID)) {
            Translation mem = _translationDatabase[entry.keyID];
            mem.keyStatus = status;
            _translationDatabase[entry.keyID] = mem;
            KeyInfo info = _keyDatabase[entry.keyID];
            info.status = status;
            _keyDatabase[entry.keyID] = info;
          }
        }
        if (!file.Save()) {
          Debug.LogError("Failed to save translation file while setting translation status! Click for more info...\n" +
            "file: " + file.filepath + "\n" +
            "locale:" + locale);
        }
      }
    }
    // The key database is saved once after all files have been handled, not once per locale.
    SaveKeyDatabase();
    LocaleChanged.Invoke();
  }

  /// <summary>
  /// Resets each key's version to the version of its entry in the master locale file, or to 0 when
  /// the master has no entry. SetKeyMasterVersion then lowers higher versions in other locales.
  /// Each key saves the key database and raises LocaleChanged separately. A parse failure in any
  /// master file stops the whole pass, leaving earlier keys already clamped.
  /// </summary>
  public static void ClampVersionsToMasterLocale() {
    if (!Settings.HasMasterLocale) {
      return;
    }
    foreach (string key in GetLoadedKeys()) {
      KeyInfo keyInfo = _keyDatabase[_keyLookup[key]];
      TranslationFile master = new TranslationFile(GetFileFromKeyName(key, Settings.MasterLocale.ToLower()));
      if (!master.Parse()) {
        Debug.LogError("Failed to parse master loc, cannot clamp");
        return;
      }
      TranslationEntry entry = master.Find(keyInfo.id);
      uint version = 0;
      if (entry != null) {
        version = entry.version;
      }
      SetKeyMasterVersion(key, version);
    }
  }

  /// <summary>
  /// Sets the key version and lowers, but never raises, any locale entry above it. For example,
  /// version 3 turns an entry at 5 into 3 and leaves one at 2 alone. The loaded table is refreshed
  /// only for the current locale, and only when the save succeeded.
  /// </summary>
  public static void SetKeyMasterVersion(string key, uint version) {
    if (!Initialized) {
      return;
    }
    if (!KeyExists(key)) {
      return;
    }
    key = key.ToLower();
    KeyInfo keyInfo = _keyDatabase[_keyLookup[key]];
    keyInfo.version = version;

    foreach (string locale in AvailableLocales) {
      TranslationFile file = new TranslationFile(GetFileFromKeyName(key, locale));
      if (!file.Parse()) {
        Debug.LogError("Failed to parse translation file while setting master key version! Click for more info...\n" +
          "file: " + file.filepath + "\n" +
          "key: " + key + "\n" +
          "locale:" + locale);
      } else {
        TranslationEntry entry = file.Find(keyInfo.id);
        if (entry != null) {
          if (entry.version > version) {
            entry.version = version;
            if (!file.Save()) {
              Debug.LogError("Failed to save translation file while setting master key version! Click for more info...\n" +
                "file: " + file.filepath + "\n" +
                "key: " + key + "\n" +
                "locale:" + locale);
            } else {
              if (locale == CurrentLocale) {
                _translationDatabase[keyInfo.id] = Translation.FromTranslationEntry(entry);
              }
            }
          }
        }
      }
    }

    _keyDatabase[keyInfo.id] = keyInfo;
    SaveKeyDatabase();
    LocaleChanged.Invoke();
  }

  /// <summary>
  /// Sets one locale's entry version directly, without touching the key version. A missing entry is
  /// created with that version and no text assigned. If the version is 0, nothing is written.
  /// Listeners are notified only when the loaded locale changed.
  /// </summary>
  public static void SetTranslationVersion(string key, string locale, uint version) {
    if (!Initialized) {
      return;
    }
    if (!KeyExists(key)) {
      return;
    }
    key = key.ToLower();
    if (string.IsNullOrEmpty(locale)) {
      return;
    }
    locale = locale.ToLower();

    KeyInfo keyInfo = _keyDatabase[_keyLookup[key]];
    TranslationFile file = new TranslationFile(GetFileFromKeyName(key, locale));
    if (!file.Parse()) {
      Debug.LogError("Failed to parse translation file while setting translation version! Click for more info...\n" +
        "file: " + file.filepath + "\n" +
        "key: " + key + "\n" +
        "locale:" + locale);
      return;
    }
    TranslationEntry entry = file.Find(keyInfo.id);
    if (entry == null) {
      if (version == 0) {
        return;

      }
      entry = new TranslationEntry();
      entry.keyID = keyInfo.id;
      entry.keyName = key;
      file.entries.Add(entry);
    }
    entry.version = version;
    if (!file.Save()) {
      Debug.LogError("Failed to save translation file while setting translation version! Click for more info...\n" +
        "file: " + file.filepath + "\n" +
        "key: " + key + "\n" +
        "locale:" + locale);
      return;
    }
    if (locale == CurrentLocale) {
      _translationDatabase[keyInfo.id] = Translation.FromTranslationEntry(entry);
      LocaleChanged.Invoke();
    }
  }

  /// <summary>
  /// Moves the key's entry in each locale from the old name's file to the new name's file. It then
  /// renames the key in memory and the key database, keeping its id. allowRestore permits an
  /// existing newKey; RestoreKeyFromKdb relies on this. newKey must already be lower case, since
  /// ValidateKey matches only lower-case characters.
  /// </summary>
  public static bool RenameKey(string key, string newKey, bool allowRestore = false) {
    if (!Initialized) {
      return false;
    }
    if (!KeyExists(key)) {
      return false;
    }
    if (string.IsNullOrEmpty(newKey)) {
      return false;
    }
    if (!allowRestore && KeyExists(newKey)) {
      return false;
    }
    if (!ValidateKey(newKey)) {
      return false;
    }

    KeyInfo keyInfo = _keyDatabase[_keyLookup[key]];
    bool success = true;
    foreach (string locale in AvailableLocales) {
      string oldFilePath = GetFileFromKeyName(key, locale);
      string newFilePath = GetFileFromKeyName(newKey, locale);
      TranslationFile oldFile = new TranslationFile(oldFilePath);
      if (!oldFile.Parse()) {
        Debug.LogError("Failed to parse translation file while renaming key! RESOLVE IMMEDIATELY! Click for more info...\n" +
          "file: " + oldFile.filepath + "\n" +
          "key: " + key + "\n" +
          "locale:" + locale);
        success = false;
      } else {
        TranslationEntry entry = oldFile.Find(keyInfo.id);
        if (entry != null) {
          entry.keyName = newKey;
          // When both names map to the same file, only the entry's name changes. Otherwise the
          // entry is taken out of the old file and added to the new one.
          if (oldFilePath == newFilePath) {
            if (!oldFile.Save()) {
              Debug.LogError("Failed to save translation file while renaming key! RESOLVE IMMEDIATELY! Click for more info...\n" +
                "file: " + oldFile.filepath + "\n" +
                "key: " + key + "\n" +
                "locale:" + locale);
              success = false;
            }
          } else {
            TranslationFile newFile = new TranslationFile(newFilePath);
            if (!newFile.Parse()) {
              Debug.LogError("Failed to parse translation file while renaming key! RESOLVE IMMEDIATELY! Click for more info...\n" +
                "file: " + newFile.filepath + "\n" +
                "key: " + key + "\n" +
                "locale:" + locale);
              success = false;
            } else {
              oldFile.entries.Remove(entry);
              // An entry at version 0 with no text is dropped instead of moved, because a missing
              // entry reads the same in Translate and ParseLocale.
              if (entry.version != 0 || !string.IsNullOrEmpty(entry.textContent)) {
                // Only migrate the key to the new location if it actually needs to be migrated
                newFile.entries.Add(entry);
              }
              // The new file is saved before the old one. If a save fails between the two, the
              // entry is left in both files rather than in neither.
              if (!newFile.Save()) {
                Debug.LogError("Failed to save translation file while renaming key! RESOLVE IMMEDIATELY! Click for more info...\n" +
                  "file: " + newFile.filepath + "\n" +
                  "key: " + key + "\n" +
                  "locale:" + locale);
                success = false;
              } else {
                if (!oldFile.Save()) {
                  Debug.LogError("Failed to save translation file while renaming key! RESOLVE IMMEDIATELY! Click for more info...\n" +
                    "file: " + oldFile.filepath + "\n" +
                    "key: " + key + "\n" +
                    "locale:" + locale);
                  success = false;
                }
              }

            }
          }
        }
      }
    }

    // Memory and the key database are renamed even if some locale files failed; the return value
    // reports those failures.
    keyInfo.name = newKey;
    _keyDatabase[keyInfo.id] = keyInfo;
    _keyLookup.Remove(key);
    _keyLookup[newKey] = keyInfo.id;
    SaveKeyDatabase();

    LocaleChanged.Invoke();
    return success;
  }

  /// <summary>
  /// Renaming a key to its own name re-runs the per-locale rewrite for that id. Each entry found
  /// then gets the stored name written as its keyName.
  /// </summary>
  public static bool RestoreKeyFromKdb(long id) {
    if (!_keyDatabase.ContainsKey(id)) {
      return false;
    }
    string key = _keyDatabase[id].name;
    return RenameKey(key, key, true);
  }

  /// <summary>
  /// Adds a new locale to the project. It does not need to be available in settings.
  /// </summary>
  /// <param name="locale">Locale.</param>
  public static void AddNewLocale(string locale) {
    // Creates an empty folder and lists the locale, but writes no info.json and caches no
    // LocaleInfo. Initialize lists only folders that contain an info.json.
    if (string.IsNullOrEmpty(locale)) {
      return;
    }
    locale = locale.ToLower();
    if (AvailableLocales.Contains(locale)) {
      return;
    }
    Directory.CreateDirectory(CurrentRoot + "/" + locale);
    AvailableLocales.Add(locale);
    LocaleChanged.Invoke();
  }

  /// <summary>
  /// Deletes the locale folder and everything in it. _localeDatabase and any loaded table for that
  /// locale are left as they are.
  /// </summary>
  public static void RemoveLocale(string locale) {
    if (string.IsNullOrEmpty(locale)) {
      return;
    }
    locale = locale.ToLower();
    if (!AvailableLocales.Contains(locale)) {
      return;
    }
    Directory.Delete(CurrentRoot + "/" + locale, true);
    AvailableLocales.Remove(locale);
    LocaleChanged.Invoke();
  }
  /// <summary>
  /// Removes all loaded empty keys.
  /// </summary>
  public static void RemoveEmptyAndUntranslatedKeys () {
    // We don't rely on keydatabase here
    List<Translation> removeList = new List<Translation>();
    // Entries are collected first and removed afterwards, because RemoveTranslation deletes from
    // _translationDatabase and would break this enumeration. A translation counts as empty when it
    // has no text or is exactly '<name> has not yet been translated'.
    foreach (var item in _translationDatabase.Values) {
      if (string.IsNullOrEmpty(item.textContent) || item.textContent == _keyDatabase[item.keyID].name + " has not yet been translated") {
        removeList.Add(item);
      }
    }
    // The count is logged before the removals run. Each removal saves the key database and raises
    // LocaleChanged on its own.
    Debug.Log(string.Format("{0} keys have been removed!", removeList.Count));
    foreach (var item in removeList) {
      RemoveTranslation(_keyDatabase[item.keyID].name);
    }
  }
  /// <summary>
  /// Deletes, from every translation file of every locale, each entry whose id is not in the key
  /// database. Every parsed file is saved, even when nothing was removed.
  /// </summary>
  public static void RemoveHeadlessTranslations() {
    foreach (string locale in AvailableLocales) {
      foreach (var file in Directory.GetFiles(CurrentRoot + "/" + locale, "*.*txt", SearchOption.AllDirectories)) {
        TranslationFile tfile = new TranslationFile(file);
        if (!tfile.Parse()) {
          Debug.LogError("Failed to parse translation file removing headless translations! Click for more info...\n" +
            "file: " + tfile.filepath + "\n" +
            "locale:" + locale);
          continue;
        } else {
          List<TranslationEntry> removeList = new List<TranslationEntry>();
          foreach (TranslationEntry entry in tfile) {
            if (!_keyDatabase.ContainsKey(entry.keyID)) {
              removeList.Add(entry);
            }
          }
          foreach (TranslationEntry entry in removeList) {
            tfile.entries.Remove(entry);
          }
          if (!tfile.Save()) {
            Debug.LogError("Failed to save translation file removing headless translations! Click for more info...\n" +
              "file: " + tfile.filepath + "\n" +
              "locale:" + locale);
            continue;
          }
        }
      }
    }
  }
  /// <summary>
  /// Finds the entry with the given id in every locale's files; when several files hold it, the
  /// last one found wins for that locale. It then creates the key again under a new id and
  /// re-applies each locale's text and version. The key version ends as the highest version found.
  /// </summary>
  public static void RecoverHeadlessTranslation(long id, string key) {
    Dictionary<string, TranslationEntry> entries = new Dictionary<string, TranslationEntry>();
    uint version = 0;
    foreach (string locale in AvailableLocales) {
      foreach (var file in Directory.GetFiles(CurrentRoot + "/" + locale, "*.*txt", SearchOption.AllDirectories)) {
        TranslationFile tfile = new TranslationFile(file);
        if (!tfile.Parse()) {
          Debug.LogError("Failed to parse translation file while recovering a headless translation! Click for more info...\n" +
            "file: " + tfile.filepath + "\n" +
            "locale:" + locale);
          continue;
        } else {

          TranslationEntry foundEntry = tfile.Find(id);
          if (foundEntry != null) {
            entries[locale] = foundEntry;
            if (foundEntry.version > version) {
              version = foundEntry.version;
            }
            tfile.entries.Remove(foundEntry);
          }
        }
      }
    }

    CreateKey(key);
    foreach (var item in entries) {
      SetTranslation(key, item.Key, item.Value.textContent);
      // SetTranslationVersion runs after SetTranslation, so the recovered version replaces the one
      // SetTranslation computed.
      SetTranslationVersion(key, item.Key, item.Value.version);

    }

    // Set last, because SetTranslation in the master locale raises the key version as it writes.
    KeyInfo keyInfo = _keyDatabase[_keyLookup[key]];
    keyInfo.version = version;
    _keyDatabase[_keyLookup[key]] = keyInfo;
    SaveKeyDatabase();
  }

  /// <summary>
  /// Returns stats for all loaded keys and locales.
  /// </summary>
  /// <returns>The statistics.</returns>
  public static Stats ComputeStatistics() {

    // Every key starts as outdated and never translated in every locale, and counters are
    // decremented for entries found. An entry that reaches the key version counts as up to date. A
    // lower nonzero version stays outdated but counts as translated. For example, 10 keys and 3
    // locales give totalTranslations 30. A French entry at version 2 for a key at version 4 drops
    // neverTranslated to 29, while outdated stays at 30.
    Stats stats = new Stats();
    stats.totalKeys = _keyDatabase.Count;
    foreach (string key in GetLoadedKeys()) {
      stats.keys[key] = new Stats.KeyStats();
      stats.keys[key].info = _keyDatabase[_keyLookup[key]];
      foreach (string locale in AvailableLocales) {
        // Each locale gets an empty placeholder, so a key without an entry still has text to read
        // in the word count below.
        stats.keys[key].translations[locale] = new Translation() {
          keyID = _keyDatabase[_keyLookup[key]].id,
          keyName = key,
          version = 0,
          textContent = ""
        };
      }
      stats.keys[key].neverTranslatedTranslations = AvailableLocales.Count;
      stats.keys[key].outdatedTranslations = AvailableLocales.Count;
    }
    // Headless ids are entries whose id is absent from the key database. The set stores each such
    // id once.
    stats.headlessTranslationIDs = new HashSet<long>();
    stats.totalTranslations = _keyDatabase.Count * AvailableLocales.Count;
    stats.neverTranslatedTranslations = stats.totalTranslations;
    stats.outdatedTranslations = stats.totalTranslations;

    HashSet<long> found = new HashSet<long>();

    foreach (string locale in AvailableLocales) {
      stats.locales[locale] = new Stats.LocaleStats();
      stats.locales[locale].neverTranslatedTranslations = stats.totalKeys;
      stats.locales[locale].outdatedTranslations = stats.totalKeys;
      // found is reset for each locale. Duplicate entries within one locale therefore count once,
      // and the same key is counted once per locale.
      found.Clear();
      foreach (var file in Directory.GetFiles(CurrentRoot + "/" + locale, "*.*txt", SearchOption.AllDirectories)) {
        TranslationFile tfile = new TranslationFile(file);
        if (!tfile.Parse()) {
          Debug.LogError("Failed to parse translation file computing statistics! Click for more info...\n" +
            "file: " + tfile.filepath + "\n" +
            "locale:" + locale);
          continue;
        } else {
          foreach (TranslationEntry entry in tfile) {
            if (!_keyDatabase.ContainsKey(entry.keyID)) {
              stats.headlessTranslationIDs.Add(entry.keyID);
              continue;
            }

            KeyInfo keyInfo = _keyDatabase[entry.keyID];
            if (!found.Contains(keyInfo.id)) {
              found.Add(keyInfo.id);
              stats.keys[keyInfo.name].translations[locale] = Translation.FromTranslationEntry(entry);
              if (_keyDatabase[entry.keyID].version <= entry.version) {
                stats.upToDateTranslations++;
                stats.outdatedTranslations--;
                stats.neverTranslatedTranslations--;
                stats.keys[keyInfo.name].upToDateTranslations++;
                stats.keys[keyInfo.name].outdatedTranslations--;
                stats.keys[keyInfo.name].neverTranslatedTranslations--;
                stats.locales[locale].upToDateTranslations++;
                stats.locales[locale].outdatedTranslations--;
                stats.locales[locale].neverTranslatedTranslations--;
              } else if (entry.version > 0) {
                stats.neverTranslatedTranslations--;
                stats.keys[keyInfo.name].neverTranslatedTranslations--;
                stats.locales[locale].neverTranslatedTranslations--;
              }
            }
          }
        }
      }
    }

    // since unused translations will be duplicated across files with the same key, only accept a key once
    foreach (var key in stats.keys) {
      // Each key is tallied once under its key-database status.
      if (!stats.statusKeyCount.ContainsKey(key.Value.info.status)) {
        stats.statusKeyCount[key.Value.info.status] = 0;
      }
      stats.statusKeyCount[key.Value.info.status]++;
      // The master text is looked up by Settings.MasterLocale exactly as written, which must match
      // a listed lower-case code. A stack tracks open '{' and '['. Characters outside any bracket
      // go to b, and a '}' or ']' that does not close the innermost opener logs an error and ends
      // the scan.
      if (Settings.HasMasterLocale) {
        StringBuilder b = new StringBuilder();
        Stack<char> o_stack = new Stack<char>();
        string content = key.Value.translations[Settings.MasterLocale].textContent;
        for (int i = 0; i < content.Length; i++) {
          char c = content[i];
          if (c == '{' || c == '[') {
            o_stack.Push(c);
          } else if (o_stack.Count == 0) {
            b.Append(c);
          } else if (c == '}') {
            if (o_stack.Peek() != '{') {
              Debug.LogError("Malformatted text. Could not process word count. Falling back to naive count. Key: " + key.Value.info.name);
              break;
            } else {
              o_stack.Pop();
            }
          } else if (c == ']') {
            if (o_stack.Peek() != '[') {
              Debug.LogError("Malformatted text. Could not process word count. Falling back to naive count. Key: " + key.Value.info.name);
              break;
            } else {
              o_stack.Pop();
            }
          }
        }
        string str = key.Value.translations[Settings.MasterLocale].textContent;
        // Splits on spaces, carriage returns and line feeds, dropping empty pieces. For example,
        // 'Press  [A] to\njump' counts 4.
        int wordCount = str.Split(new char[] { ' ', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Length;
        if (!stats.statusMasterWordCount.ContainsKey(key.Value.info.status)) {
          stats.statusMasterWordCount[key.Value.info.status] = 0;
        }
        stats.statusMasterWordCount[key.Value.info.status] += wordCount;
        stats.totalWordCount += wordCount;
      }
    }



    foreach (var key in stats.keys) {
      // A key is complete when no locale is outdated for it. A locale is complete when none of its
      // keys is outdated.
      key.Value.complete = key.Value.outdatedTranslations == 0;
      if (key.Value.complete) {
        stats.completeKeys++;
      }
    }
    foreach (var locale in stats.locales) {
      locale.Value.complete = locale.Value.outdatedTranslations == 0;

    }
    stats.incompleteKeys = stats.totalKeys - stats.completeKeys;
    return stats;

  }

  /// <summary>
  /// Rewrites every translation file so that each entry's stored status matches the key database.
  /// Entries with unknown ids keep their status. Every parsed file is saved.
  /// </summary>
  public static void RebuildTranslationFiles() {
    foreach (string locale in AvailableLocales) {
      foreach (var file in Directory.GetFiles(CurrentRoot + "/" + locale, "*.*txt", SearchOption.AllDirectories)) {
        TranslationFile tfile = new TranslationFile(file);
        if (!tfile.Parse()) {
          Debug.LogError("Failed to parse translation file while rebuilding! Click for more info...\n" +
            "file: " + tfile.filepath + "\n" +
            "locale:" + locale);
          continue;
        } else {
          foreach (TranslationEntry entry in tfile) {
            if (_keyDatabase.ContainsKey(entry.keyID)) {
              entry.keyStatus = _keyDatabase[entry.keyID].status;
            }
          }
          if (!tfile.Save()) {
            Debug.LogError("Failed to save translation file while rebuilding! Click for more info...\n" +
              "file: " + tfile.filepath + "\n" +
              "locale:" + locale);
            continue;
          }
        }
      }
    }
  }
  /// <summary>
  /// Keydatabase will lose comments on every save
  /// </summary>
  static void SaveKeyDatabase () {
    // Writes all KeyInfos sorted by id, one 'id name version status' line each, replacing the
    // file. Writing is skipped before initialization and while the application is playing, so
    // runtime edits change only memory.
    if (!Initialized) {
      return;
    }
    if (Application.isPlaying) {
      return;
    }
    SortedList<long, KeyInfo> list = new SortedList<long, KeyInfo>(_keyDatabase);
    using (StreamWriter sw = new StreamWriter(CurrentRoot + "/" + KeyDatabaseFile)) {
      foreach (var item in list.Values) {
        sw.WriteLine(item.ToDataString());
      }
    }
  }

  #endregion
  #region Utility

  /// <summary>
  /// Case-insensitive check. It needs both the name mapping and the KeyInfo for the mapped id.
  /// </summary>
  public static bool KeyExists(string key) {
    if (string.IsNullOrEmpty(key)) {
      return false;
    }
    key = key.ToLower();
    return _keyLookup.ContainsKey(key) && _keyDatabase.ContainsKey(_keyLookup[key]);
  }

  /// <summary>
  /// Returns a full dictionary of steup with correct values, and dummy data for items that need it
  /// Dummy data is generated from the keydatabase
  /// </summary>
  /// <param name="locale"></param>
  /// <returns></returns>
  public static Dictionary<string, Translation> ParseLocale (string locale) {
    // Returns null before initialization and an empty dictionary for an empty locale. Entries
    // whose id is missing from the key database are skipped. The rest are keyed by the
    // key-database name, and a later file or duplicate entry overwrites an earlier one. Keys
    // without an entry then get a version-0 placeholder with empty text, and its keyStatus stays
    // at the enum default, Obsolete.
    if (!Initialized) {
      return null;
    }
    Dictionary<string,Translation> parsedText = new Dictionary<string, Translation>();
    if (string.IsNullOrEmpty(locale)) {
      return parsedText;
    }
    locale = locale.ToLower();
    // Searches all subfolders with the '*.*txt' pattern, as the other scans in this class do.
    // Directory.GetFiles throws if the locale folder does not exist.
    foreach (var file in Directory.GetFiles(CurrentRoot + "/" + locale, "*.*txt", SearchOption.AllDirectories)) {
      TranslationFile tfile = new TranslationFile(file);
      if (!tfile.Parse()) {
        Debug.LogError("Failed to parse translation file when parsing locale! Click for more info...\n" +
          "file: " + tfile.filepath + "\n" +
          "locale:" + locale);
        continue;
      } else {
        foreach (var entry in tfile) {
          if (_keyDatabase.ContainsKey(entry.keyID)) {
            parsedText[_keyDatabase[entry.keyID].name] = Translation.FromTranslationEntry(entry);
          }
        }
      }
    }
    // generate dummy data for nonexisting keys
    foreach (var item in _keyDatabase.Values) {
      if (!parsedText.ContainsKey(item.name)) {
        parsedText[item.name] = new Translation() {
          keyID = item.id,
          keyName = item.name,
          textContent = ""
        };
      }
    }
    return parsedText;
  }

  /// <summary>
  /// Removes any duplicate entries from the translation files
  /// This is a dangerous operation. Please quadruple check the validity of the game files afterwards!
  /// </summary>
  public static void DangerDeleteDuplicates() {
    // In each file, keeps one entry per id: the first one seen, unless a later one has a strictly
    // higher version. For example, versions 2, 5, 5 keep the first 5. Files are rewritten in the
    // order the dictionary yields the entries. Duplicates spread across different files are not
    // touched.
    foreach (string locale in AvailableLocales) {

      foreach (var file in Directory.GetFiles(CurrentRoot + "/" + locale, "*.*txt", SearchOption.AllDirectories)) {
        TranslationFile tfile = new TranslationFile(file);
        if (!tfile.Parse()) {
          Debug.LogError("Failed to parse translation file while removing duplicates! Click for more info...\n" +
            "file: " + tfile.filepath + "\n" +
            "locale:" + locale);
          continue;
        } else {
          Dictionary<long, TranslationEntry> foundIDs = new Dictionary<long, TranslationEntry>();
          foreach (TranslationEntry entry in tfile) {
            if (!foundIDs.ContainsKey(entry.keyID) || foundIDs[entry.keyID] == null || foundIDs[entry.keyID].version < entry.version) {
              foundIDs[entry.keyID] = entry;
            }

          }
          tfile.entries.Clear();
          tfile.entries.AddRange(foundIDs.Values);
          if (!tfile.Save()) {
            Debug.LogError("Failed to save translation file while removing duplicates! Click for more info...\n" +
              "file: " + tfile.filepath + "\n" +
              "locale:" + locale);
            continue;
          }
        }
      }
    }
  }

  /// <summary>
  /// Compares each entry in the locale's files, line by line, with the master text for the same key
  /// name. Entries whose line counts differ are reported with both counts; otherwise
  /// GenerateReportFor lists lines whose bracketed commands differ. With filterByStatus, only keys
  /// whose master status is in the list are checked. Returns null without a master locale or when
  /// asked for the master itself. Neither locale string is lower-cased.
  /// </summary>
  public static string GenerateInvalidEffectsReport (string locale, List<TranslationStatus> filterByStatus = null) {
    if (!Settings.HasMasterLocale) {
      return null;
    }
    Dictionary<string, Translation> sourceMaterial = ParseLocale(Settings.MasterLocale);

    StringBuilder effectReportBuilder = new StringBuilder();
    int invalidCount = 0;
    int unequalCount = 0;
    if (locale == Settings.MasterLocale) {
      return null;
    }
    foreach (var file in Directory.GetFiles(CurrentRoot + "/" + locale, "*.*txt", SearchOption.AllDirectories)) {
      TranslationFile tfile = new TranslationFile(file);
      if (!tfile.Parse()) {
        Debug.LogError("Failed to parse translation file while correcting translated effects! Click for more info...\n" +
          "file: " + tfile.filepath + "\n" +
          "locale:" + locale);
        continue;
      } else {
        foreach (TranslationEntry entry in tfile) {
          if (sourceMaterial.ContainsKey(entry.keyName)) {
            if (filterByStatus != null && !filterByStatus.Contains(sourceMaterial[entry.keyName].keyStatus)) {
              continue;
            }
            string strMaster = sourceMaterial[entry.keyName].textContent;
            string strTarget = entry.textContent;
            // Splitting on '\n' and then trimming removes a trailing '\r', so 'a\r\nb' and 'a\nb'
            // both give the lines 'a' and 'b'.
            string[] masterPar = strMaster.Split('\n');
            for (int i = 0; i < masterPar.Length; i++) {
              masterPar[i] = masterPar[i].Trim('\n', '\r', '\t');
            }
            string[] targetPar = strTarget.Split('\n');
            for (int i = 0; i < targetPar.Length; i++) {
              targetPar[i] = targetPar[i].Trim('\n', '\r', '\t');
            }
            if (masterPar.Length != targetPar.Length) {
              effectReportBuilder.Append(string.Format("{0} {1}", entry.keyID, entry.keyName));
              effectReportBuilder.Append('\n');
              effectReportBuilder.Append(string.Format("source material has {0} lines which does not match translation's {1}", masterPar.Length, targetPar.Length));
              effectReportBuilder.Append('\n');
              effectReportBuilder.Append('\n');
              unequalCount++;
            } else {
              string line = GenerateReportFor(masterPar, targetPar);
              // GenerateReportFor returns an empty string when nothing differs, so only a
              // non-empty report counts as invalid.
              if (!string.IsNullOrEmpty(line)) {
                effectReportBuilder.Append(string.Format("{0} {1}", entry.keyID, entry.keyName));
                effectReportBuilder.Append('\n');
                effectReportBuilder.Append(line);
                effectReportBuilder.Append('\n');
                invalidCount++;
              }
            }
          }
        }
      }
    }
    Debug.Log(string.Format("{0} lines had mismatched effects", invalidCount));
    Debug.Log(string.Format("{0} entries had different line counts", unequalCount));
    return effectReportBuilder.ToString();
  }



  /// <summary>
  /// For each line pair, compares the first [...], {...} and (...) spans of the source and the
  /// target. A target line with a missing or out-of-order bracket is reported as invalid and
  /// skipped. Otherwise any differing span is reported along with both lines. Returns an empty
  /// string when every line matches, and null when the arrays differ in length.
  /// </summary>
  static string GenerateReportFor(string[] sourceLines, string[] targetLines) {
    StringBuilder reportBuilder = new StringBuilder();
    if (sourceLines.Length != targetLines.Length) {
      return null;
    }
    for (int i = 0; i < sourceLines.Length; i++) {
      string soureValueSquare = ExtractCommandText(sourceLines[i], '[', ']');
      string targetValueSquare = ExtractCommandText(targetLines[i], '[', ']');
      string soureValueCurly = ExtractCommandText(sourceLines[i], '{', '}');
      string targetValueCurly = ExtractCommandText(targetLines[i], '{', '}');
      string soureValueParen = ExtractCommandText(sourceLines[i], '(', ')');
      string targetValueParen = ExtractCommandText(targetLines[i], '(', ')');
      if (targetValueSquare == null || targetValueCurly == null || targetValueParen == null) {
        reportBuilder.Append(string.Format("line {0} has invalid conversation commands! make sure your brackets match!", i));
        reportBuilder.Append('\n');
        continue;

      }
      if (soureValueSquare != targetValueSquare || soureValueCurly != targetValueCurly || soureValueParen != targetValueParen) {
        reportBuilder.Append("commands diff in " + sourceLines[i] + " => " + targetLines[i]);
        reportBuilder.Append('\n');
      }
    }
    return reportBuilder.ToString();
  }



  /// <summary>
  /// Extracts command strings from a line
  /// If the resulting value is "" it means the line has balanced command strings
  /// if the resulting value is null it means the line has malformatted command strings
  /// If the resulting value has content, this is a valid command string
  /// </summary>
  /// <param name="text"></param>
  /// <param name="entryToken"></param>
  /// <param name="exitToken"></param>
  /// <returns></returns>
  static string ExtractCommandText(string text, char entryToken, char exitToken) {
    // Only the first opener and the first closer are examined. With '[' and ']', 'Say [wave] now'
    // returns '[wave', running from the opener up to but not including the closer. A line with
    // neither bracket gives ''. A closer before the opener, or only one of the two, gives null.
    // For '(', a line whose first '(' starts a '((' returns '' at once.
    int indexFoundEntry = text.IndexOf(entryToken);
    int indexFoundExit = text.IndexOf(exitToken);
    int indexNotOpener = text.IndexOf("((");
    if (entryToken == '(' && indexFoundEntry == indexNotOpener && indexFoundEntry >= 0) {
      return "";
    }
    if (indexFoundEntry >= 0 && indexFoundExit >= 0 && indexFoundExit > indexFoundEntry) {
      return text.Substring(indexFoundEntry, indexFoundExit - indexFoundEntry);
    } else {
      if (indexFoundEntry < 0 && indexFoundExit < 0) {
        return "";
      } else {
        return null;
      }
    }
  }


  #endregion

  #region Private

  /// <summary>
  /// Creates an empty file when none exists, then reads it line by line. A line that fails to parse
  /// yields a KeyInfo with a null name and is skipped; blank lines also end up here. A later line
  /// whose name or id was already seen is logged and skipped, so the first one wins. Names are
  /// stored as written, and Translate and KeyExists lower-case their input, so only lower-case
  /// names can be found.
  /// </summary>
  static void LoadKeyDatabase(string dbPath) {
    if (!File.Exists(dbPath)) {
      File.CreateText(dbPath).Close();
    }
    StreamReader input = File.OpenText(dbPath);
    string data = "";

    _keyDatabase.Clear();
    _keyLookup.Clear();
    while ((data = input.ReadLine()) != null) {
      KeyInfo info = KeyInfo.FromDataString(data);
      if (info.name == null) {
        continue;
      }
      if (_keyLookup.ContainsKey(info.name)) {
        Debug.LogError(string.Format("Duplicate key name! Failed to load key! This is likely due to a version control error!\nKey: {0}, IDs: ({1}, {2})", 
        info.name, info.id, _keyLookup[info.name]));
        continue;
      }
      if (_keyDatabase.ContainsKey(info.id)) {
        Debug.LogError(string.Format("Duplicate key id! Failed to load key! This is likely due to a version control error!\nKey: {0}, IDs: ({1}, {2})", 
        info.name, info.id, _keyDatabase[info.id].name));
        continue;
      }
      _keyDatabase.Add(info.id, info);
      _keyLookup.Add(info.name, info.id);
    }
    input.Close();
  }
  /// <summary>
  /// Works depth first: children are cleaned first, so a folder holding only empty folders is
  /// removed in the same pass. The Unity '.meta' file beside each removed folder is deleted as
  /// well. The start folder itself is never removed.
  /// </summary>
  static void RemoveEmptyDirectories (string startLocation) {
    foreach (var directory in Directory.GetDirectories(startLocation)) {
      RemoveEmptyDirectories(directory);
      if (Directory.GetFiles(directory).Length == 0 &&
          Directory.GetDirectories(directory).Length == 0) {
        Directory.Delete(directory, false);
        File.Delete(directory + ".meta");
      }
    }
  }
  
  /// <summary>
  /// Validate the specified Key.
  /// </summary>
  /// <param name="key">Key.</param>
  public static bool ValidateKey(string key) {
    // Performs the same check as KeyIsValid but also logs an error. No lower-casing happens here.
    if (!_keyRegex.IsMatch(key)) {
      Debug.LogError("Invalid key format! Keys are composed of slashes for file path, and dots for file locations. I.e. example/example.example" +
        "\nFailed Key: " + key);
      return false;
    }
    return true;
  }
  
  public static bool KeyIsValid(string key) {
    return _keyRegex.IsMatch(key);
  }
  #endregion

  #region DataTypes
  /// <summary>
  /// Per-key record stored in the key database as one line of 'id name version status'. Fields are
  /// split on single spaces, so a name must not contain spaces; the key pattern enforces this for
  /// validated keys. KeyInfo is a struct, so callers that change one must store it back into
  /// _keyDatabase.
  /// </summary>
  public struct KeyInfo {
    public long id;
    public string name;
    public uint version;
    public TranslationStatus status;
    /// <summary>
    /// Uses the same mapping as GetFileFromKeyName, but relative to the locale folder:
    /// 'ui/menu.title' gives 'ui/menu.txt'.
    /// </summary>
    public string GetFilePath () {
      return name.Split('.')[0] + ".txt";
    }
    public string ToDataString () {
      return string.Format("{0} {1} {2} {3}", id, name, version, (int)status);
    }
    /// <summary>
    /// A three-field line parses with status Placeholder; for example, '42 ui/menu.title 3' gives
    /// id 42, version 3 and Placeholder. Any parse failure logs and returns a default KeyInfo,
    /// whose null name tells LoadKeyDatabase to skip it.
    /// </summary>
    public static KeyInfo FromDataString(string str) {
      try {
        str = str.TrimEnd('\n', '\t', '\r');
        string[] split = str.Split(' ');
        TranslationStatus status = TranslationStatus.Placeholder;
        if (split.Length > 3) {
          status = (TranslationStatus)int.Parse(split[3]);
        } 
        KeyInfo info = new KeyInfo() {
          id = long.Parse(split[0]),
          name = split[1],
          version = uint.Parse(split[2]),
          status = status
        };
        return info;
      } catch {
        Debug.LogError("Failed to parse " + str);
        KeyInfo info = new KeyInfo();  
        return info;
      }
    }
  }
  /// <summary>
  /// One key's text in one locale as held in memory, copied field by field from a TranslationEntry.
  /// </summary>
  public struct Translation {
    public string keyName;
    public long keyID;
    public uint version;
    public string textContent;
    public TranslationStatus keyStatus;

    public static Translation FromTranslationEntry (TranslationEntry entry) {
      Translation translation = new Translation {
        keyName = entry.keyName,
        keyID = entry.keyID,
        version = entry.version,
        textContent = entry.textContent,
        keyStatus = entry.keyStatus
      };
      return translation;
    }
  }
  /// <summary>
  /// Statuses are stored as integers in the key database, with Obsolete as 0 up to Demo as 5.
  /// Reordering or inserting members changes the meaning of existing files.
  /// </summary>
  public enum TranslationStatus {
    Obsolete,
    Placeholder,
    ReadyForRevision,
    Revised,
    Rush,
    Demo
  }
  /// <summary>
  /// Keys collected between BeginRecording and EndRecording. Only BeginRecording clears it.
  /// </summary>
  static HashSet<string> recordingBuffer = new HashSet<string>();
  /// <summary>
  /// Result of ComputeStatistics. It holds overall counters, per-key counters in keys (indexed by
  /// name) and per-locale counters in locales (indexed by code). complete means no outdated
  /// translation remains.
  /// </summary>
  public class Stats {
    public class KeyStats {
      public bool complete;
      public KeyInfo info;
      public int upToDateTranslations;
      public int outdatedTranslations;
      public int neverTranslatedTranslations;
      public Dictionary<string, Translation> translations = new Dictionary<string, Translation>();
    }
    public class LocaleStats {
      public bool complete;
      public int upToDateTranslations;
      public int outdatedTranslations;
      public int neverTranslatedTranslations;
    }
    public int totalKeys;
    public int incompleteKeys;
    public int completeKeys;
    public int totalWordCount;
    public int totalTranslations;
    public int upToDateTranslations;
    public int outdatedTranslations;
    public int neverTranslatedTranslations;
    public Dictionary<TranslationStatus, int> statusKeyCount = new Dictionary<TranslationStatus, int>();
    public Dictionary<TranslationStatus, int> statusMasterWordCount = new Dictionary<TranslationStatus, int>();
    public Dictionary<string, LocaleStats> locales = new Dictionary<string, LocaleStats>();
    public Dictionary<string, KeyStats> keys = new Dictionary<string, KeyStats>();
    public HashSet<long> headlessTranslationIDs = new HashSet<long>();
  }
  #endregion
}
