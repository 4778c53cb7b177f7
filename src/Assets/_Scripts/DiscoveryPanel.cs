/*
 * Shows a banner when a destination is learned, discovered or reached. It subscribes to those
 * three events at Start and unsubscribes in OnDestroy. Each handler runs only if its bool is on
 * and the event carries destination params. It then fills _text by replacing the "[destination]"
 * token in the matching localized string with the destination's name. Finally it activates the
 * sequence object.
 */
using UnityEngine;

public class DiscoveryPanel : MonoBehaviour
{
    public LocalizedString _onFindText = new LocalizedString("New Destination Found!");
    public LocalizedString _onDiscoveryText = new LocalizedString("[destination] Discovered!");
    public LocalizedString _onReachedText = new LocalizedString("[destination]");

    /// <summary>
    /// Turn each banner type on or off. Learned banners are off unless _onDestinationLearned is set
    /// in the inspector.
    /// </summary>
    public bool _onDestinationDiscovered = true;
    public bool _onDestinationReached = true;

    public bool _onDestinationLearned;
    public PlaySequence _sequence;

    public TMPro.TMP_Text _text;

    void Start()
    {
        GameUtil.EventManager.SubscribeToEvent(GameEventType.DESTINATION_LEARNED, OnDestinationLearned);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.DESTINATION_DISCOVERED, OnDestinationDiscovered);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.DESTINATION_REACHED, OnDestinationReached);
    }

    void OnDestroy()
    {
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DESTINATION_LEARNED, OnDestinationLearned);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DESTINATION_DISCOVERED, OnDestinationDiscovered);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DESTINATION_REACHED, OnDestinationReached);
    }

    private void OnDestinationLearned(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if (!_onDestinationLearned)
        {
            return;
        }
        // Params that are not destination params are ignored, so the banner does not change.
        DestinationGameEventParams gameEventParams = eventParams as DestinationGameEventParams;
        if (gameEventParams != null)
        {
            // When the localized text has no "[destination]" token, Replace leaves it unchanged,
            // as with the default find text.
            _text.text = _onFindText.Value.Replace("[destination]", (string)gameEventParams.destination._displayBoxInfo._nameLOC);
            // The sequence plays by activating its object. An object that is already active is not
            // restarted here.
            _sequence.gameObject.SetActive(true);
        }
    }

    private void OnDestinationDiscovered(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if (!_onDestinationDiscovered)
        {
            return;
        }
        DestinationGameEventParams gameEventParams = eventParams as DestinationGameEventParams;
        if (gameEventParams != null)
        {
            _text.text = _onDiscoveryText.Value.Replace("[destination]", (string)gameEventParams.destination._displayBoxInfo._nameLOC);
            _sequence.gameObject.SetActive(true);
        }
    }

    private void OnDestinationReached(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if (!_onDestinationReached)
        {
            return;
        }
        DestinationGameEventParams gameEventParams = eventParams as DestinationGameEventParams;
        if (gameEventParams != null)
        {
            _text.text = _onReachedText.Value.Replace("[destination]", (string)gameEventParams.destination._displayBoxInfo._nameLOC);
            _sequence.gameObject.SetActive(true);
        }
    }
}
