/*
 * Sends an in-game bug report to a remote work-item service. Activate copies the existing save,
 * saves the game, builds a JSON work item from the form fields and dropdowns, and posts it. When
 * the server returns the new item's id, a second coroutine attaches the saves and a copy of the
 * player log, depending on the toggles. Every step appends progress or errors to _errorText.
 * OnEnable resets the form and OnDisable stops pending coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;
using System.Text;
using System.Linq;

/// <summary>
/// JsonUtility serializes this class, using the public field names as the JSON keys.
/// </summary>
[System.Serializable]
public class WorkItemBody
{ 
    public string Title;
    public string Description;
    public int BoardId;
    public bool IsStory;
    public int CategoryId;
    public int ImportanceLevelId;
    public int[] AssignedUserIds;
    public int[] TagIds;
}

public class BugReportTool : BaseMenuAction
{
    // These field are set at edit time. Edit members of the Hierarchy Controller GameObject.
    public TMP_InputField _titleInputField;
    public TMP_InputField _descriptionInputField;
    public TMP_InputField _expectedResultInputField;
    public TMP_InputField _actualResultInputField;
    public TMP_InputField _reproductionStepsInputField;
    public TMP_InputField _frequencyInputField;
    public Toggle _saveFileToggle;
    public Toggle _playerLogToggle;
    public TMP_Text _errorText;
    public TMP_Dropdown _assignedUsersDropdown;
    public TMP_Dropdown _importanceLevelDropdown;
    public TMP_Dropdown _boardIdDropdown;

    /// <summary>
    /// Base address for the workitems and attachments endpoints built below.
    /// </summary>
    private string _baseUrl = "https://api.hacknplan.com/v0/projects/PROJECT_ID";
    /// <summary>
    /// Sent verbatim as the Authorization header of every request.
    /// </summary>
    private string _apiKey = "ApiKey YOUR_API_KEY";

    /// <summary>
    /// Save names without extension. The editor uses its own name, and the .sav and -copy.sav paths
    /// are built from whichever applies.
    /// </summary>
    private string _saveFileName = "SF_SAVE_GAME0";
    private string _editorSaveFileName = "SF_SAVE_GAME0_EDITOR";

    /// <summary>
    /// Maps a display name to a user id, with -1 meaning unassigned. PopulateDropdown builds the
    /// options by enumerating this dictionary, and BuildRequest maps the selected index back by the
    /// same enumeration position.
    /// </summary>
    private Dictionary<string, int> _users = new Dictionary<string, int>()
    {
        { "None", -1 },
        { "Avery Quill", 101056 },
        { "Blake Rowan", 101054 },
        { "Casey Ferro", 100763 },
        { "Dana Holt", 119551 },
        { "Elliot Vance", 101059 },
        { "Frankie Moss", 101064 },
        { "Gale Orin", 102070 },
        { "Harper Lund", 101145 },
        { "Indy Crane", 101129 },
        { "Jules Palmer", 101063 },
        { "Kai Brooks", 101052 },
        { "Lane Soto", 101075 },
        { "Morgan Reyes", 117660 },
        { "Noel Pike", 101066 },
        { "Oakley Ward", 133503 },
        { "Parker Nash", 100767 },
        { "Quinn Avila", 119545 },
        { "Thunder Bot", 142163 }
    };

    /// <summary>
    /// Insertion order, not id order, sets the dropdown order. Index 0 is therefore Normal, with id
    /// 3.
    /// </summary>
    private Dictionary<string, int> _importanceLevels = new Dictionary<string, int>()
    { 
        { "Normal", 3 },
        { "Urgent", 1 },
        { "High", 2 },
        { "Low", 4 },
        { "Nice to have", 5 }
    };

    private Dictionary<string, int> _boardIds = new Dictionary<string, int>()
    { 
        { "Bug Database - Live", 327892 },
        { "Bug Database - DLC", 343935 }
    };

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Runs each time the panel is shown. It clears messages, rebuilds the options, empties the
    /// fields and turns both upload toggles back on.
    /// </summary>
    private void OnEnable()
    {
        _errorText.text = "";
        PopulateDropdown();
        ClearInputFields();
        _playerLogToggle.isOn = true;
        _saveFileToggle.isOn = true;
    }

    private void OnDisable()
    {
        // Stops the remaining upload steps and messages if the panel closes mid-report.
        StopAllCoroutines();
    }

    private void PopulateDropdown()
    {
        _assignedUsersDropdown.ClearOptions();
        List<string> assignedUsersOptions = new List<string>();
        foreach (var option in _users)
            assignedUsersOptions.Add(option.Key);
        _assignedUsersDropdown.AddOptions(assignedUsersOptions);

        _importanceLevelDropdown.ClearOptions();
        List<string> importanceLevelsOptions = new List<string>();
        foreach (var option in _importanceLevels)
            importanceLevelsOptions.Add(option.Key);
        _importanceLevelDropdown.AddOptions(importanceLevelsOptions);

        _boardIdDropdown.ClearOptions();
        List<string> boardIdsDropdown = new List<string>();
        foreach (var option in _boardIds)
            boardIdsDropdown.Add(option.Key);
        _boardIdDropdown.AddOptions(boardIdsDropdown);
    }

    private void ClearInputFields()
    {
        _titleInputField.text = "";
        _descriptionInputField.text = "";
        _expectedResultInputField.text = "";
        _actualResultInputField.text = "";
        _reproductionStepsInputField.text = "";
        _frequencyInputField.text = "";
    }

    public override void Activate()
    {
        // Runs before the report is built, so the copy made from the existing save predates the
        // new save.
        DuplicateAndSave();
        // += keeps the line that DuplicateAndSave just wrote.
        _errorText.text += "Logging bug...\n";
        ReportBug(_titleInputField.text, 
            _descriptionInputField.text,
            _expectedResultInputField.text,
            _actualResultInputField.text,
            _reproductionStepsInputField.text,
            _frequencyInputField.text);
    }

    private void DuplicateAndSave()
    {
        _errorText.text = "Saving game...\n";
        string saveFileName = Application.isEditor ? _editorSaveFileName : _saveFileName;
        // The existing save is copied to -copy.sav, overwriting any older copy. If no save exists
        // yet, no copy is made.
        if (System.IO.File.Exists(Application.persistentDataPath + "/" + saveFileName + ".sav"))
            System.IO.File.Copy(Application.persistentDataPath + "/" + saveFileName + ".sav", Application.persistentDataPath + "/" + saveFileName + "-copy.sav", true);
        SaveManager.GetInstance().SaveGame(-1, false, true);
    }

    public void ReportBug(string title, string desc, string expectedResults, string actualResults, string reproSteps, string frequency)
    {
        // Joins the sections with blank lines and headings. For example, "Crash" with expected "No
        // crash" starts as "Crash", a blank line, "Expected Results:", then "No crash".
        string fullDescription = desc + "\n\nExpected Results:\n" + expectedResults + "\n\nActual Results:\n" + actualResults + "\n\nReproduction Steps:\n" + reproSteps + "\n\nFrequency:\n" + frequency;
        var request = BuildRequest(title, fullDescription);
        if (request != null)
        {
            // UploadFiles starts only from the success callback, so attachments are sent only once
            // the work item exists and its id is known.
            StartCoroutine(CreateWorkItem(request, (workItemId) => {
                StartCoroutine(UploadFiles(workItemId));
            }));
        }
    }

    private UnityWebRequest BuildRequest(string title, string description)
    {
        // Each dropdown index picks the value at that position in the dictionary's enumeration,
        // matching PopulateDropdown. For example, importance index 1 gives Urgent, id 1.
        int assignedUserIndex = _users.Values.ElementAt(_assignedUsersDropdown.value);
        int importanceLevelId = _importanceLevels.Values.ElementAt(_importanceLevelDropdown.value);
        int boardId = _boardIds.Values.ElementAt(_boardIdDropdown.value);

        // The None entry becomes an empty assignee array rather than one containing -1.
        int[] assignedUserIds = assignedUserIndex != -1 ? new int[] { assignedUserIndex } : new int[] { };

        // The true argument pretty-prints the JSON. CategoryId is fixed at 8.
        string json = JsonUtility.ToJson(new WorkItemBody()
        {
            Title = title,
            Description = description,
            BoardId = boardId,
            CategoryId = 8,
            AssignedUserIds = assignedUserIds,
            ImportanceLevelId = importanceLevelId,
            IsStory = false
        }, true);

        // Put attaches the JSON as a raw upload body, then the method is switched to POST. A
        // DownloadHandlerBuffer is set so the response text can be parsed afterwards.
        UnityWebRequest request = UnityWebRequest.Put(_baseUrl + "/workitems", json);
        request.method = "POST";
        request.SetRequestHeader("Content-Type", "application/json");
        request.downloadHandler = new DownloadHandlerBuffer();
        return request;
    }

    private IEnumerator CreateWorkItem(UnityWebRequest request, System.Action<int> callback)
    {
        _errorText.text += "Creating task...\n";

        // The Authorization header is added here, not in BuildRequest.
        request.SetRequestHeader("Authorization", _apiKey);
        yield return request.SendWebRequest();

        // On failure the callback never runs, so no files are uploaded.
        if (request.isNetworkError || request.isHttpError)
        {
            _errorText.text += "Server error.";
        }
        else
        {
            _errorText.text += "Task created...\n";
            JSONNode node = JSONNode.Parse(request.downloadHandler.text);
            // The response's workItemId field becomes the target for every attachment.
            callback((int)node["workItemId"]);
        }
    }

    private IEnumerator UploadFiles(int workItemId)
    {
        // The day stamp is day, month and year digits; it is appended to each attachment name
        // after the work item id.
        string day = System.DateTime.Now.ToString("ddMMyyyy");
        string url = string.Format("{0}/workitems/{1}/attachments", _baseUrl, workItemId);

        if (_saveFileToggle.isOn)
        {
            //Upload save file 1
            _errorText.text += "Uploading save file 1...\n";
            string saveFileName1 = Application.isEditor ? _editorSaveFileName : _saveFileName;
            // Uploads run one after another, each yield waiting for its request. A failure is only
            // reported, and the next upload still proceeds.
            var saveGameRequest = BuildMimePostRequest(string.Format("{0}/{1}.sav", Application.persistentDataPath, saveFileName1), url, string.Format("Save_{0}_{1}.sav", workItemId, day));
            yield return saveGameRequest.SendWebRequest();
            IsRequestSucceeded(saveGameRequest, "Save file 1 uploaded...\n");

            //Upload save file 2
            _errorText.text += "Uploading save file 2...\n";
            // This uploads the -copy.sav made in DuplicateAndSave, before the report's own save.
            var saveGame2Request = BuildMimePostRequest(string.Format("{0}/{1}-copy.sav", Application.persistentDataPath, saveFileName1), url, string.Format("PreBugSave_{0}_{1}.sav", workItemId, day));
            yield return saveGame2Request.SendWebRequest();
            IsRequestSucceeded(saveGame2Request, "Save file 2 uploaded...\n");
        }

        if (_playerLogToggle.isOn)
        {
            //Upload player log
            _errorText.text += "Uploading player log...\n";
            bool logCopied = true;
            try
            {
                // The log is copied and the copy is uploaded. Any exception from the copy, such as
                // a missing log, skips the log upload.
                System.IO.File.Copy(Application.persistentDataPath + "/Player.log", Application.persistentDataPath + "/Player-copy.log", true);
            }
            catch
            {
                logCopied = false;
                _errorText.text += "Player log does not exists...\n";
            }

            if (logCopied)
            {
                var playerLogRequest = BuildMimePostRequest(string.Format("{0}/Player-copy.log", Application.persistentDataPath), url, string.Format("Log_{0}_{1}.log", workItemId, day));
                yield return playerLogRequest.SendWebRequest();
                IsRequestSucceeded(playerLogRequest, "Player log uploaded...\n");
            }
        }

        // Written even when individual uploads reported errors.
        _errorText.text += "Done!";
    }

    private UnityWebRequest BuildMimePostRequest(string filePath, string url, string fileName)
    {
        // Reads the whole file into memory. ReadAllBytes throws if the file is missing, and that
        // exception ends the calling coroutine.
        byte[] fileData = System.IO.File.ReadAllBytes(filePath);
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        // The file goes out as a single multipart section carrying fileName.
        formData.Add(new MultipartFormFileSection(fileName, fileData));

        var playerLogRequest = UnityWebRequest.Post(url, formData);
        playerLogRequest.SetRequestHeader("Authorization", _apiKey);
        return playerLogRequest;
    }

    private bool IsRequestSucceeded(UnityWebRequest request, string successMsg)
    {
        // Appends either the server error text or successMsg, never both.
        if (request.isNetworkError || request.isHttpError)
        {
            _errorText.text += "Server error with code: " + request.error + ".\n";
            return false;
        }

        _errorText.text += successMsg;
        return true;
    }

    /// <summary>
    /// These setters let other code change which input fields the report reads.
    /// </summary>
    public void SetTitleInputField(TMP_InputField inputField)
    {
        _titleInputField = inputField;
    }

    public void SetDescriptionInputField(TMP_InputField inputField)
    {
        _descriptionInputField = inputField;
    }

    public void SetExpectedResultsInputField(TMP_InputField inputField)
    {
        _expectedResultInputField = inputField;
    }

    public void SetActualResultsInputField(TMP_InputField inputField)
    {
        _actualResultInputField = inputField;
    }

    public void SetReproductionStepsInputField(TMP_InputField inputField)
    {
        _reproductionStepsInputField = inputField;
    }

    public void SetFrequencyInputField(TMP_InputField inputField)
    {
        _frequencyInputField = inputField;
    }

    /// <summary>
    /// Reads every line from reader and writes the last lineCount of them to path as UTF-8. CopyTo
    /// throws if fewer than lineCount lines were read; for example, 3 lines with lineCount 5 gives
    /// a start index of -2.
    /// </summary>
    private void Tail(System.IO.TextReader reader, int lineCount, string path)
    {
        List<string> lines = new List<string>();
        string line;

        while ((line = reader.ReadLine()) != null)
            lines.Add(line);

        int count = lines.Count();
        string[] resultLines = new string[lineCount + 1]; // +1 for a space between
        lines.CopyTo(count - lineCount, resultLines, 0, lineCount);

        System.IO.File.WriteAllLines(path, resultLines, Encoding.UTF8);
    }
}
