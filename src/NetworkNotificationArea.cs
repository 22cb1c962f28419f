/*
 * Shows localised notifications that the host broadcasts to every client. ShowMessageAsHost sends
 * an RPC to everyone, and each receiver adds the message to a static queue. Update starts one
 * display at a time: fade in over 0.3 s, hold 2 s, fade out over 0.3 s, about 2.6 s per message.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UtilityModule;

public class NetworkNotificationArea : NetworkSingletonBehaviour<NetworkNotificationArea>
{
    [SerializeField]
    private TextMeshProUGUI _messageText;
    [SerializeField]
    private CanvasGroup _messageGroup;

    /// <summary>
    /// Static, so queued messages are shared by every instance and remain when the instance is
    /// replaced.
    /// </summary>
    private static List<(string MessageKey, string MessageParameter)> _messageQueue = new List<(string MessageKey, string MessageParameter)>();
    private bool _messageBeingDisplayed;
    private IEnumerator _messageRoutine;
    
    public void ShowMessageAsHost(string messageKey, string messageParameter)
    {
        AddMessageRPC(messageKey, messageParameter);
    }
    
    [Rpc(SendTo.Everyone)]
    private void AddMessageRPC(string messageKey, string messageParameter)
    {
        // Messages that arrive while the network is not listening are dropped, not queued.
        if (NetworkManager == null || NetworkManager.IsListening == false)
        {
            return;
        }

        _messageQueue.Add((messageKey, messageParameter));
    }

    private void Update()
    {
        if (_messageQueue.Count > 0 && _messageBeingDisplayed == false)
        {
            var message = _messageQueue[0];
            // Takes the oldest message first, so messages show in arrival order.
            _messageQueue.RemoveAt(0);

            this.Assign(ref _messageRoutine, DisplayMessage(message.MessageKey, message.MessageParameter));
            StartCoroutine(_messageRoutine);
        }
    }

    private IEnumerator DisplayMessage(string messageKey, string messageParameter)
    {
        // The flag stays set until the fade-out ends, which stops Update from starting the next
        // message early.
        _messageBeingDisplayed = true;
        
        // The parameter fills format slot 0 of the localised text.
        _messageText.text = string.Format(LocalisationManager.LocaliseKey(messageKey), messageParameter);
        yield return _messageGroup.FadeRoutine(1, 0.3f);

        yield return new WaitForSeconds(2);

        yield return _messageGroup.FadeRoutine(0, 0.3f);
        
        _messageBeingDisplayed = false;
    }
}
