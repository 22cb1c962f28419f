/*
 * Shows one lobby player slot. SetupForSlot binds the row to a slot index and a parent lobby and
 * clears it. Each RefreshState call then reads the current session and hides the row, blanks it as
 * an open seat, or shows the player's name with a connecting marker and a host-only kick button.
 */
using Framework;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class LobbyUIPlayerListItem : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI _slotText = null;
    [SerializeField] GameObject _kickButtonObject = null;
    [SerializeField] GameObject _connectingGameObject = null;

    /// <summary>
    /// Stays -1 until SetupForSlot runs. Both slot checks require an index above -1, so an unbound
    /// row stays visible but blank.
    /// </summary>
    int _slotIndex = -1;
    LobbyMenuUI _parentLobbyUI;


    public void SetupForSlot(int slotIndex, LobbyMenuUI parentUI)
    {
        _slotIndex = slotIndex;

        _slotText.text = string.Empty;
        _parentLobbyUI = parentUI;

        _kickButtonObject.SetActive(false);
        _connectingGameObject.SetActive(false);
    }

	

    public void RefreshState()
    {
        // Hides the row when there is no session or the slot is past the last seat; with
        // MaxPlayers 4, slot 4 is hidden and slots 0 to 3 stay visible.
        if (NetworkGameState.SessionManager.CurrentSession == null || _slotIndex > -1 && _slotIndex > NetworkGameState.SessionManager.CurrentSession.MaxPlayers -1)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

		if (_slotIndex > -1 && _slotIndex < NetworkGameState.SessionManager.CurrentSession.PlayerCount)
        {
            int clientId = NetworkGameState.SessionManager.CurrentSession.Players[_slotIndex].GetProperty<int>(PlayerPropertyType.ClientId);

            // A client id of -1, or one the NetworkManager does not list as connected, dims the
            // name to quarter alpha.
            if (clientId == -1 || !NetworkManager.Singleton.ConnectedClients.ContainsKey((ulong)clientId))
            {
                _connectingGameObject.SetActive(true);
                _slotText.color = Color.white.WithAlpha(0.25f);
            }
            else
            {
                _connectingGameObject.SetActive(false);
                _slotText.color = Color.white;
            }

            _slotText.text = NetworkGameState.SessionManager.CurrentSession.Players[_slotIndex].GetProperty<string>(PlayerPropertyType.Name);
            // The host sees a kick button on every row except its own.
            _kickButtonObject.SetActive(NetworkGameState.SessionManager.IsHost && NetworkGameState.SessionManager.CurrentSession.Players[_slotIndex] != NetworkGameState.SessionManager.LocalPlayer);
        }
        else
        {
            _connectingGameObject.SetActive(false);
            _slotText.text = string.Empty;
            _kickButtonObject.SetActive(false);
        }
    }

    public void KickButtonPressed()
    {
        _parentLobbyUI.OnKickPlayerPressed(_slotIndex);
    }
}
