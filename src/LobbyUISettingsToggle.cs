/*
 * Drives one match-setting toggle tied to an unlock. SetupWithUnlockData sets the label and locks
 * or reveals the toggle according to whether the unlock has been earned. SetToggleStateFromState
 * applies a status from the lobby. User changes are passed to the parent lobby together with this
 * toggle.
 */
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyUISettingsToggle : MonoBehaviour
{
    [SerializeField] Toggle _thisToggle = null;
    [SerializeField] TextMeshProUGUI _labelText = null;
    [SerializeField] Image _redactedImage = null;

    public UnlockData LinkedUnlockData { get; private set; } = null;
    private LobbyMenuUI _parentLobby = null;
    public MatchSettings.EMatchSettingStatus Status {get; private set; }

    public void SetupWithUnlockData(UnlockData data, LobbyMenuUI parentLobby)
    {
        LinkedUnlockData = data;
        _parentLobby = parentLobby;


        _labelText.text = data.nameKey.Localise();

        if (data.HasAlreadyUnlocked())
        {
            _thisToggle.interactable = true;
            _redactedImage.gameObject.SetActive(false);
            _labelText.enabled = true;
        }
        else
        {
            _thisToggle.interactable = false;
            _redactedImage.gameObject.SetActive(true);
            _labelText.enabled = false;
        }
    }

    /// <summary>
    /// Records the status, then uses SetIsOnWithoutNotify so that applying it does not raise the
    /// toggle's value-changed event.
    /// </summary>
    public void SetToggleStateFromState(MatchSettings.EMatchSettingStatus status)
    {
        Status = status;
        switch(status)
        {
            // Redacted forces the option off and redacted, even if it has been unlocked.
            case MatchSettings.EMatchSettingStatus.Redacted:
                {
                    _thisToggle.interactable = false;
                    _redactedImage.gameObject.SetActive(true);
                    _thisToggle.SetIsOnWithoutNotify(false);
                    _labelText.enabled = false;
                    break;
                }
            // Any status other than Redacted makes the toggle usable and reveals its label, even
            // for an unlock that has not been earned. The toggle is switched on only for
            // Activated.
            default:
                {
                    _thisToggle.interactable = true;
                    _redactedImage.gameObject.SetActive(false);
                    _thisToggle.SetIsOnWithoutNotify(status == MatchSettings.EMatchSettingStatus.Activated);
                    _labelText.enabled = true;
                    break;
                }
        }
    }

    /// <summary>
    /// Sends this toggle and the new value to the parent; Status is not changed here, only by
    /// SetToggleStateFromState.
    /// </summary>
    public void OnToggleChanged(bool valueChangedTo)
    {
        _parentLobby.UnlockSettingToggleChanged(this, valueChangedTo);
    }
}
