/*
 * Dev-mode debug controls: an all-items inventory cheat driven by a game flag, a cheat display
 * opened by holding two buttons, a toggle that hides all UI, and a free-move mode. Free-move turns
 * off physics on the player and cat and moves both with the direction input. The component listens
 * to GameFlagManager while enabled and turns itself off outside dev mode.
 */
using UnityEngine;

public class CheatsManager : MonoBehaviour, IFlagListener
{
    public GameObject _display;
    private float _holdTimer;
    /// <summary>
    /// Zero means the display opens on the first frame both cheat buttons are held.
    /// </summary>
    private const float HOLD_TIME_REQUIRED = 0;
    private bool _teleportPressed = false;
    private bool _teleportActive = false;

    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        if (flag == GameFlag.DEBUG_CHEAT_ALL_ITEMS)
        {
            Debug.Log(hasFlag ? flag + " enabled" : flag + " disabled");
            GameUtil.MainInventory.ToggleAllItemsCheat(hasFlag);
        }
    }

    public bool IsTemporary()
    {
        return false;
    }

    void OnEnable()
    {
        GameFlagManager flagManager = GameFlagManager.GetInstance();
        flagManager.AddFlagListener(this);
    }

    void OnDisable()
    {
        GameFlagManager flagManager = GameFlagManager.GetInstance();
        flagManager.RemoveFlagListener(this);
    }

    void Update()
    {
        if (!PlatformManager.Instance.isDevMode)
        {
            // Disabling runs OnDisable, which also removes the flag listener.
            this.enabled = false;
            return;
        }

        if (!_display.activeSelf && GameUtil.MainPlayerController.GetAction(InputType.CHEAT_0) && GameUtil.MainPlayerController.GetAction(InputType.CHEAT_1))
        {
            _holdTimer += Time.deltaTime;
            if (_holdTimer >= HOLD_TIME_REQUIRED)
            {
                ShowDisplay();
                _holdTimer = 0;
            }
        }

        if (_display.activeSelf && GameUtil.MainPlayerController.GetActionStart(InputType.ACTION_CANCEL))
        {
            HideDisplay();
        }

        if (GameUtil.MainPlayerController.GetActionStart(InputType.DEBUG_DISABLE_UI))
        {

            // Toggles the temporary flag that hides all UI.
            if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_DISABLE_ALL_UI))
            {
                GameUtil.RemoveTempFlag(GameFlag.DEBUG_DISABLE_ALL_UI);
            }
            else
            {
                GameUtil.AddTempFlag(GameFlag.DEBUG_DISABLE_ALL_UI);
            }
        }

        // Turning free-move on needs CHEAT_0 with CHEAT_TELEPORT. While it is active, pressing
        // CHEAT_0 alone turns it off. _teleportPressed latches, so holding the buttons toggles
        // only once until they are released.
        if (GameUtil.MainPlayerController.GetAction(InputType.CHEAT_0))
        {
            if (_teleportActive || GameUtil.MainPlayerController.GetAction(InputType.CHEAT_TELEPORT))
            {
                if (!_teleportPressed)
                {
                    _teleportActive = !_teleportActive;
                    // Turning the mode on stops both bodies from being simulated; turning it off
                    // simulates them again with zero velocity.
                    GameUtil.PlayerObject.GetComponent<Rigidbody2D>().simulated = !_teleportActive;
                    GameUtil.CatObject.GetComponent<Rigidbody2D>().simulated = !_teleportActive;
                    if (!_teleportActive)
                    {
                        GameUtil.PlayerObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                        GameUtil.CatObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    }
                    _teleportPressed = true;
                }
            }
            else
            {
                _teleportPressed = false;
            }
        }
        else
        {
            _teleportPressed = false;
        }

        // Movement is skipped on the frame that toggles and while the toggle buttons stay held.
        if (_teleportActive && !_teleportPressed)
        {
            Vector2 direction = GameUtil.MainPlayerController.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL);
            // Moves at 75 units per second: direction (1,0) with a 0.02 second frame moves 1.5
            // units. The cat is placed at the player's new x and y, and each keeps its own z.
            Vector2 newPos = (Vector2)GameUtil.PlayerObject.transform.position + direction * 75 * Time.deltaTime;
            GameUtil.PlayerObject.transform.position = new Vector3(newPos.x, newPos.y, GameUtil.PlayerObject.transform.position.z);
            GameUtil.CatObject.transform.position = new Vector3(newPos.x, newPos.y, GameUtil.CatObject.transform.position.z);
        }
    }

    public void ShowDisplay()
    {
        _display.SetActive(true);
        //if input isnt locked, lock it
        if (GameUtil.Input.IsEnabled(0, CategoryType.DEFAULT))
        {
            GameUtil.Input.DisableAllPlayersInput(CategoryType.DEFAULT);
        }
    }

    public void HideDisplay()
    {
        _display.SetActive(false);
        //if input is locked, unlock it
        if (!GameUtil.Input.IsEnabled(0, CategoryType.DEFAULT))
        {
            GameUtil.Input.EnableAllPlayersInput(CategoryType.DEFAULT);
        }
    }
}
