/*
 * Builds the end-of-run photo scene. It gathers the round participants (the local player plus AI
 * fillers offline, or every networked player once names and indices are known), hands them to
 * UnitManager, and publishes that this client's setup is done. In multiplayer it then waits until
 * every expected player reports setup, spaces the units around a pivot and adds a name tag per
 * unit before the photo. The photo is rendered from a camera into a texture, encoded as PNG and
 * shown on a plane. Disconnect and leave events send players back to the title scene when the host
 * is gone.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MoreMountains.Feedbacks;
using UnityEngine;
using UtilityModule;
using Framework;
using Unity.Services.Multiplayer;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

public class PhotoScene : SingletonBehaviour<PhotoScene>
{
	public List<IRoundParticipant> ParticipantsInScene = new();
	/// <summary>
	/// Null when no participant is local, for example before Start has filled the list.
	/// </summary>
	public static IRoundParticipant LocalParticipant => Instance.ParticipantsInScene.FirstOrDefault(p => p.IsLocalParticipant);

	[SerializeField] private Camera targetCamera;
	[SerializeField] private Vector2Int _photoWidthAndHeight;
	[SerializeField] private SceneReference _titleScene;
	private RenderTexture renderTexture;
	private Texture2D screenshotTexture;
	[SerializeField] private MeshRenderer _photoPlane;
	[SerializeField] private MMF_Player _spawnPhotoFeedback;
	[SerializeField] private PlayerRunStatsUI _runStatsUIScript;

	[SerializeField] private List<Unit> _unitsInScene;
	[SerializeField] private Transform _centerPivot;
	[SerializeField] private float _layoutInterval;
	[SerializeField] private GameObject _wallGlass;
	[SerializeField] private GameObject _nameTagParent;
	[SerializeField] private PhotoSceneNameTag _nameTagPrefab;

	private IEnumerator _photoRoutine;
	/// <summary>
	/// Both start at the interval, so the first re-publish in Update happens five seconds in.
	/// </summary>
	private float _localPlayerSyncInterval = 5;
	private float _localPlayerSyncCounter = 5;

	/// <summary>
	/// Set once the event handlers are attached; from then on Update also re-marks the local player
	/// as set up and waiting.
	/// </summary>
	private bool _inPhotoScene;

	private IEnumerator Start()
	{
		// Every later step reads NetworkGameManager and NetworkGameState, so nothing runs until
		// the manager exists and reports itself initialized.
		while (!NetworkGameManager.HasInstance || !NetworkGameManager.Instance.Initialized)
		{
			yield return null;
		}

		if (NetworkGameState.NetworkMode == NetworkMode.Offline)
		{
			while (Player.LocalPlayer == null)
			{
				yield return null;
			}
			ParticipantsInScene.Add(Player.LocalPlayer);

			// The local player counts toward the total, hence the minus one; with a total of 4 but
			// only 3 units, 2 AIs are added.
			int aisToSpawn = Mathf.Min(EditorPreferences.NumberOfPlayersTotalInOfflineMode, UnitManager.Instance.AllUnits.Count) - 1;

			for (int i = 0; i < aisToSpawn; i++)
			{
				var newAi = new AIPlayer();
				ParticipantsInScene.Add(newAi);
			}
		}
		else if (NetworkGameState.NetworkMode == NetworkMode.Online || NetworkGameState.NetworkMode == NetworkMode.Local)
		{
			while (NetworkGameState.SessionManager?.CurrentSession == null || !NetworkGameState.SessionManager.IsInitialized)
			{
				yield return null;
			}

			// Waits until every expected player has spawned with a name and an assigned index,
			// since the ordering below sorts on that index.
			while (Player.AllPlayers.Count < NetworkGameState.ExpectedPlayerCount || Player.AllPlayers.Any(p => p.PlayerName
				.IsNullOrEmpty() || p.PlayerIndex == -1))
				yield return null;

			foreach (var player in Player.AllPlayers)
			{
				ParticipantsInScene.Add(player);
			}

			// Order on player index because othewise participants from different machines end up in different positions!
			ParticipantsInScene = ParticipantsInScene.OrderBy(p => p.AssociatedPlayer.PlayerIndex).ToList();

			Debug.Log($"[ROUNDMANAGER] - There are {ParticipantsInScene.Count} participants in the game, Their id's are: " +
				string.Join(", ", ParticipantsInScene.Select(p => p.ParticipantClientID)));
		}



		// Runs after both branches, so offline and networked games share one unit assignment path.
		UnitManager.Instance.AssignUnitsFromRoundParticipants(ParticipantsInScene);

		// Other clients count this published flag in their own wait loop below.
		NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.UnitsSetupDone, true, NetworkGameState.SessionManager);


		// Just to catch host disconnect from session, to leave game as well
		NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;

		// Subscribing to events involving leaving the Session by any player
		NetworkGameState.SessionManager.CurrentSession.PlayerLeaving += OnPlayerLeaving;
		NetworkGameState.SessionManager.OnLeftSession += OnLeftSession;

		_inPhotoScene = true;

		if (RoundManager.IsMultiplayer)
		{
			var amountOfPlayersDoneSetup = NetworkGameState.SessionManager.CurrentSession.Players.Count(p => p
				.GetProperty<bool>(PlayerPropertyType.UnitsSetupDone));

			// The count is refreshed each frame from the session's player properties; the loop
			// ends once as many players as expected have flagged setup done.
			while (NetworkGameState.SessionManager?.CurrentSession == null || amountOfPlayersDoneSetup < NetworkGameState.ExpectedPlayerCount)
			{
				amountOfPlayersDoneSetup = NetworkGameState.SessionManager.CurrentSession.Players.Count(p => p
				.GetProperty<bool>(PlayerPropertyType.UnitsSetupDone));

				yield return null;
			}

			// Removes units that got no participant and spaces the rest along the pivot's right
			// axis.
			LayoutRemainingUnits();

			// Sorted from highest to lowest world x, so the name tags created next are added under
			// their parent in that order.
			_unitsInScene = _unitsInScene.OrderByDescending(u => u.transform.position.x).ToList();

			for (int i = 0; i < _unitsInScene.Count; i++)
			{
				var nameTag = Instantiate(_nameTagPrefab, _nameTagParent.transform);

				nameTag.SetupForPlayer(_unitsInScene[i].AssociatedRoundParticipant.AssociatedPlayer);
			}

			// Holds five seconds with the units and name tags in place before the photo;
			// single-player waits only one.
			yield return new WaitForSeconds(5);

			TakePhoto();
		}
		else
		{
			yield return new WaitForSeconds(1);

			TakePhoto();
		}
	}

	private void Update()
	{
		if (RoundManager.IsMultiplayer)
		{
			// The counter is reset to the interval whenever it reaches zero, so this check stays
			// true and the block repeats every five seconds.
			if (_localPlayerSyncCounter > 0)
			{
				_localPlayerSyncCounter -= Time.deltaTime;

				if (_localPlayerSyncCounter <= 0)
				{
					_localPlayerSyncCounter = _localPlayerSyncInterval;

					if (_inPhotoScene)
					{
						// Re-sets the flags locally and then saves the player data to the session,
						// so the setup and waiting state are pushed again on each tick.
						NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.UnitsSetupDone, true);
						NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.WaitingInScene, true);
					}

					NetworkGameState.SessionManager.CurrentSession.SaveCurrentPlayerDataAsync();
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// The leaving handler was attached to CurrentSession, so it is only detached while that
		// still exists; the others are detached even after the session has been left.
		if (NetworkGameState.SessionManager != null)
		{
			if (NetworkManager.Singleton != null)
			{
				NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
			}

			// Removing Subscription to events involving leaving the Session by any player
			NetworkGameState.SessionManager.OnLeftSession -= OnLeftSession;
			if (NetworkGameState.SessionManager.CurrentSession != null)
			{
				NetworkGameState.SessionManager.CurrentSession.PlayerLeaving -= OnPlayerLeaving;
			}
		}
	}

	public void TakePhoto()
	{
		RoutineUtils.Assign(this, ref _photoRoutine, PhotographRoutine());
		StartCoroutine(_photoRoutine);
	}

	private IEnumerator PhotographRoutine()
	{
		// The screenshot must finish before the spawn feedback plays; one second later the wall
		// glass, if set, and the run stats UI are enabled.
		yield return TakeScreenShot(_photoWidthAndHeight.x, _photoWidthAndHeight.y);

		_spawnPhotoFeedback.PlayFeedbacks();

		yield return new WaitForSeconds(1);

		if (_wallGlass != null)
		{
			_wallGlass.SetActive(true);
		}

		_runStatsUIScript.enabled = true;
	}

	private IEnumerator TakeScreenShot(int width, int height, bool saveScreenShot = false)
	{
		// A 24-bit depth buffer lets the camera render the scene with depth testing into the
		// off-screen target.
		renderTexture = new RenderTexture(width, height, 24);
		targetCamera.targetTexture = renderTexture;

		// Create a new Texture2D 
		screenshotTexture = new Texture2D(width, height, TextureFormat.RGB24, false);

		// Wait for the end of frame to ensure all rendering is finished
		yield return new WaitForEndOfFrame();

		// ReadPixels copies from the active RenderTexture, so the target is made active for the
		// read and the previous one is restored afterwards.
		RenderTexture prevRenderTexture = RenderTexture.active;
		RenderTexture.active = renderTexture;

		targetCamera.Render();

		// Read pixels from the RenderTexture to the Texture2D
		screenshotTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		screenshotTexture.Apply();

		RenderTexture.active = prevRenderTexture;

		// The PNG bytes both feed the optional file save and are decoded again by LoadPhoto for
		// display.
		byte[] bytes = screenshotTexture.EncodeToPNG();

		if (saveScreenShot)
		{
			// Specify the path to save the screenshot
			string path = $"{Application.persistentDataPath}/Screenshots/screenshot_{System.DateTime.Now:yyyy-MM-dd_HH-mm-ss}.png";

			// Make sure the directory exists
			string directoryPath = Path.GetDirectoryName(path);
			if (!Directory.Exists(directoryPath))
			{
				Directory.CreateDirectory(directoryPath);
			}

			// Write the screenshot to the file
			File.WriteAllBytes(path, bytes);

			Debug.Log("Screenshot saved to: " + path);
		}

		LoadPhoto(bytes);

		// Detach the texture so the camera renders to the screen again, and free it.
		targetCamera.targetTexture = null;
		Destroy(renderTexture);
	}

	// file loading code
	private void LoadPhoto(string path)
	{
		LoadPhoto(File.ReadAllBytes(path));
	}

	public void LoadPhoto(byte[] bytes)
	{
		// LoadImage resizes the 1x1 placeholder to the decoded image's size.
		Texture2D tex = new Texture2D(1, 1);
		tex.LoadImage(bytes);

		// The plane gets its own material copy, and the photo goes into the texture slot the
		// shader names _BaseMap.
		Material mat = new Material(_photoPlane.material);
		_photoPlane.material = mat;
		mat.SetTexture("_BaseMap", tex);
	}

	private void LayoutRemainingUnits()
	{
		_unitsInScene.RemoveAll(u => u.AssociatedRoundParticipant == null);

		// Centres the row on the pivot: with 3 units and an interval of 2, startX is -2 and the
		// units land at -2, 0 and 2.
		float startX = -((_unitsInScene.Count - 1) * 0.5f * _layoutInterval);

		var pivotPosition = _centerPivot.position;
		var pivotRotation = _centerPivot.rotation;

		var rightInPivotSpace = Vector3.right;

		float xPosition = startX;

		for (int i = 0; i < _unitsInScene.Count; i++)
		{
			// Offsets run along the pivot's own right axis, because Vector3.right is rotated by
			// the pivot rotation before scaling.
			_unitsInScene[i].transform.position = pivotPosition + pivotRotation * rightInPivotSpace * xPosition;
			xPosition += _layoutInterval;
		}
	}

	private IEnumerator CloseEyesAndWaitForNextStep(bool shouldLoadScene, SceneReference sceneToLoad)
	{
		// Passes whether to load a scene, and which one, to the eyelid-closing feedback and waits
		// for it.
		yield return PostProcessingManager.Instance.CloseEyelidsFeedback(shouldLoadScene, sceneToLoad);
	}

	private void OnClientDisconnect(ulong clientDisconnected)
	{
		Debug.Log($"[PHOTOSCENE] - Local client {clientDisconnected} has disconnected.");

		if (NetworkManager.Singleton != null)
		{
			// Leave game for both host and other clients that disconnected from the host
			if (clientDisconnected == NetworkManager.Singleton.LocalClientId)
			{
				// The disconnected id is this machine's own, so the local client leaves the
				// session and goes through the same path as a closed session.
				Debug.Log("[PHOTOSCENE] - Host has left game");
				NetworkGameState.SessionManager?.CurrentSession?.LeaveAsync();
				OnLeftSession(LeftSessionReason.SessionWasClosed);
			}
			else if (NetworkManager.Singleton.IsHost)
			{
				Debug.Log($"[PHOTOSCENE] - Host trying to remove disconnected client {clientDisconnected} from Session.");

				try
				{
					// Looks up the session player whose published ClientId property equals the
					// disconnected network id.
					if (NetworkGameState.SessionManager.CurrentSession != null)
					{
						var disconnectedPlayer = NetworkGameState.SessionManager.CurrentSession.Players
							.FirstOrDefault(p => p.GetProperty<int>(PlayerPropertyType.ClientId) == (int)clientDisconnected);
						if (disconnectedPlayer != null)
						{
							Debug.Log($"[PHOTOSCENE] - Host found ");
							NetworkGameState.SessionManager.CurrentSession.AsHost().RemovePlayerAsync(disconnectedPlayer.Id);
						}
					}
				}
				catch (System.Exception e)
				{
					// Failures thrown while looking up or starting the removal are only logged.
					Debug.Log($"[PHOTOSCENE] - Exception trying to remove client {clientDisconnected} from Session. Exception: {e}");
				}
			}
		}
	}

	private void OnPlayerLeaving(string playerId)
	{
		Debug.Log($"[PHOTOSCENE] - Player {playerId} is leaving the game.");

		if (NetworkManager.Singleton != null)
		{
			// Matches the leaving id against each participant's session player; participants
			// without one give null and are skipped.
			var player = ParticipantsInScene.FirstOrDefault(p => p.AssociatedPlayer?.AssociatedSessionPlayer?.Id == playerId);

			// If host is leaving game, all clients should leave
			if (player != null && player.AssociatedPlayer.IsHost)
			{
				Debug.Log("[PHOTOSCENE] - Host is Leaving game");
				OnLeftSession(LeftSessionReason.SessionWasClosed);
			}
		}
	}

	private void OnLeftSession(LeftSessionReason leftReason)
	{
		Debug.Log("[PHOTOSCENE] - OnLeftSession reason: " + leftReason.ToString());

		// Does nothing while the pause menu reports that it is quitting.
		if (PauseMenu.HasInstance && PauseMenu.Instance.IsQuitting) { return; }

		// Switches to offline mode before closing the eyes and loading the title scene.
		NetworkGameState.SetNetworkMode(NetworkMode.Offline);

		StartCoroutine(CloseEyesAndWaitForNextStep(true, _titleScene));
	}
}
