/// <summary>
/// Puts the game into main-menu mode while this object exists. Start pauses the game, prepares save
/// options, disables player input, stops voiceovers and marks the player as flying, and OnDestroy
/// undoes these steps unless the application is quitting. The controller also activates videos that
/// the pause screen requests by name. _playerInputRestored makes sure input is re-enabled once,
/// either through RestorePlayerInput or on destroy.
/// </summary>
public class MainMenuController : UnityEngine.MonoBehaviour
{
    public System.Collections.Generic.List<UnityEngine.GameObject> _availableVideos = new System.Collections.Generic.List<UnityEngine.GameObject>();

    private PauseScreen _pauseScreen;

    private bool _playerInputRestored;

    private void Start()
    {
        PauseScreen.GetInstance().PauseGame(false);
        if (!SaveManager.GetInstance().AreSaveOptionsReady)
        {
            SaveManager.GetInstance().InitiateOptions();
        }
        this._pauseScreen = PauseScreen.GetInstance();
        this._pauseScreen.VideoRequest += new PauseScreen.VideoRequestHandler(this.PlayVideo);
        GameUtil.Input.DisableAllPlayersInput(CategoryType.DEFAULT);
        this._playerInputRestored = false;
        GameUtil.VoiceoverManager.StopAllVoiceovers();
        GameUtil.PlayerObject.GetComponent<PhysicsManager>().isFlying = true;
    }

    private void PlayVideo(string videoName)
    {
        // Every listed object whose name equals videoName is activated; if none match, nothing
        // happens.
        foreach (UnityEngine.GameObject gameObject in this._availableVideos)
        {
            if (videoName == gameObject.name)
            {
                gameObject.SetActive(true);
            }
        }
    }

    private void OnDestroy()
    {
        // On quit, nothing is restored or unsubscribed.
        if (GameUtil.isQuitting)
        {
            return;
        }
        PauseScreen.GetInstance().ResumeGame();
        this._pauseScreen.VideoRequest -= new PauseScreen.VideoRequestHandler(this.PlayVideo);
        // This check avoids enabling input a second time when RestorePlayerInput has already done
        // it.
        if (!this._playerInputRestored)
        {
            GameUtil.Input.EnableAllPlayersInput(CategoryType.DEFAULT);
            this._playerInputRestored = true;
        }
        GameUtil.PlayerObject.GetComponent<PhysicsManager>().isFlying = false;
    }

    public void RestorePlayerInput()
    {
        if (!this._playerInputRestored)
        {
            PauseScreen.GetInstance().ResumeGame();
            GameUtil.Input.EnableAllPlayersInput(CategoryType.DEFAULT);
            this._playerInputRestored = true;
        }
    }
}
