using Framework;
using UnityEngine;

/// <summary>
/// This is an asset-backed enumeration of unlocks. An unlock is either available from the start or
/// earned once the saved total of games won reaches numberOfWinsRequired.
/// </summary>
[CreateAssetMenu( fileName = "Unlock Data", menuName = "Scriptable Enum/Unlock Data" )]
public class UnlockData : ScriptableEnum
{
	#region Child Types
	#endregion // Child Types

	#region Early Declarations
	protected static UnlockData[] __allUnlockDatas;
	protected static UnlockData __amplifierUnlock;
	protected static UnlockData __centrifugeUnlock;
	protected static UnlockData __coin;
	protected static UnlockData __enemyHealthUnlock;
	protected static UnlockData __enemyResistanceUnlock;
	protected static UnlockData __eyeSpiderAndMouthClamps;
	protected static UnlockData __eyeSpiderUnlock;
	protected static UnlockData __healVaccineUnlock;
	protected static UnlockData __itemTray;
	protected static UnlockData __itemTrayReroll;
	protected static UnlockData __lobotomyUnlock;
	protected static UnlockData __mouthClampUnlock;
	protected static UnlockData __notInDemo1;
	protected static UnlockData __notInDemo2;
	protected static UnlockData __pills;
	protected static UnlockData __pillsRandomized;
	protected static UnlockData __pillTracker;
	protected static UnlockData __prescribedPillUnlock;
	protected static UnlockData __shockTherapyUnlock;
	#endregion // Early Declarations

	#region Unity Methods
	#endregion // Unity Methods

	#region Public Methods
	#endregion // Public Methods

	#region Private Methods
	#endregion // Private Methods

	#region Properties
	public static UnlockData[] AllUnlockDatas{ get { if( __allUnlockDatas == default ){ __allUnlockDatas = GetValues<UnlockData>(); } return __allUnlockDatas; } }
	public static UnlockData AmplifierUnlock{ get { if( __amplifierUnlock == default ){ __amplifierUnlock = GetValue<UnlockData>( "AmplifierUnlock" ); } return __amplifierUnlock; } }
	public static UnlockData CentrifugeUnlock{ get { if( __centrifugeUnlock == default ){ __centrifugeUnlock = GetValue<UnlockData>( "CentrifugeUnlock" ); } return __centrifugeUnlock; } }
	public static UnlockData Coin{ get { if( __coin == default ){ __coin = GetValue<UnlockData>( "Coin" ); } return __coin; } }
	public static UnlockData EnemyHealthUnlock{ get { if( __enemyHealthUnlock == default ){ __enemyHealthUnlock = GetValue<UnlockData>( "EnemyHealthUnlock" ); } return __enemyHealthUnlock; } }
	public static UnlockData EnemyResistanceUnlock{ get { if( __enemyResistanceUnlock == default ){ __enemyResistanceUnlock = GetValue<UnlockData>( "EnemyResistanceUnlock" ); } return __enemyResistanceUnlock; } }
	public static UnlockData EyeSpiderAndMouthClamps{ get { if( __eyeSpiderAndMouthClamps == default ){ __eyeSpiderAndMouthClamps = GetValue<UnlockData>( "EyeSpiderAndMouthClamps" ); } return __eyeSpiderAndMouthClamps; } }
	public static UnlockData EyeSpiderUnlock{ get { if( __eyeSpiderUnlock == default ){ __eyeSpiderUnlock = GetValue<UnlockData>( "EyeSpiderUnlock" ); } return __eyeSpiderUnlock; } }
	public static UnlockData HealVaccineUnlock{ get { if( __healVaccineUnlock == default ){ __healVaccineUnlock = GetValue<UnlockData>( "HealVaccineUnlock" ); } return __healVaccineUnlock; } }
	public static UnlockData ItemTray{ get { if( __itemTray == default ){ __itemTray = GetValue<UnlockData>( "ItemTray" ); } return __itemTray; } }
	public static UnlockData ItemTrayReroll{ get { if( __itemTrayReroll == default ){ __itemTrayReroll = GetValue<UnlockData>( "ItemTrayReroll" ); } return __itemTrayReroll; } }
	public static UnlockData LobotomyUnlock{ get { if( __lobotomyUnlock == default ){ __lobotomyUnlock = GetValue<UnlockData>( "LobotomyUnlock" ); } return __lobotomyUnlock; } }
	public static UnlockData MouthClampUnlock{ get { if( __mouthClampUnlock == default ){ __mouthClampUnlock = GetValue<UnlockData>( "MouthClampUnlock" ); } return __mouthClampUnlock; } }
	/// <summary>
	/// The lookup strings here contain a space and differ from the property names. They must match
	/// the asset names as written.
	/// </summary>
	public static UnlockData NotInDemo1{ get { if( __notInDemo1 == default ){ __notInDemo1 = GetValue<UnlockData>( "NotInDemo 1" ); } return __notInDemo1; } }
	public static UnlockData NotInDemo2{ get { if( __notInDemo2 == default ){ __notInDemo2 = GetValue<UnlockData>( "NotInDemo 2" ); } return __notInDemo2; } }
	public static UnlockData Pills{ get { if( __pills == default ){ __pills = GetValue<UnlockData>( "Pills" ); } return __pills; } }
	public static UnlockData PillsRandomized{ get { if( __pillsRandomized == default ){ __pillsRandomized = GetValue<UnlockData>( "PillsRandomized" ); } return __pillsRandomized; } }
	public static UnlockData PillTracker{ get { if( __pillTracker == default ){ __pillTracker = GetValue<UnlockData>( "PillTracker" ); } return __pillTracker; } }
	public static UnlockData PrescribedPillUnlock{ get { if( __prescribedPillUnlock == default ){ __prescribedPillUnlock = GetValue<UnlockData>( "PrescribedPillUnlock" ); } return __prescribedPillUnlock; } }
	public static UnlockData ShockTherapyUnlock{ get { if( __shockTherapyUnlock == default ){ __shockTherapyUnlock = GetValue<UnlockData>( "ShockTherapyUnlock" ); } return __shockTherapyUnlock; } }
	#endregion // Properties

	#region Public Fields
	public UnlockObject unlockObjectPrefab;
	public LocalisedString nameKey;
	public LocalisedString descriptionKey;
	public int numberOfWinsRequired;
	public bool unlockedAtStart = false;
	public bool canBeEditedInMultiplayerLobby;
	#endregion // Public Fields

	#region Private
	#endregion // Private

	#region Public IEnumerators and IEnumerables
	#endregion // Public IEnumerators and IEnumerables

	#region Custom
	/// <summary>
	/// Start unlocks count even before save data exists. Other unlocks are matched against the save
	/// by asset name, so renaming an asset stops its saved unlock from being found.
	/// </summary>
	public bool HasAlreadyUnlocked()
	{
		if( unlockedAtStart ) { return true; }

		// Until the save controller is initialised, only unlockedAtStart entries report as
		// unlocked.
		if( GameSaveDataController.IsInitialised && GameSaveDataController.GetMainData().AlreadyUnlockedUnlocks.Contains( name ) )
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false whenever the save controller is not initialised or no data is given, even for
	/// unlockedAtStart. The comparison is inclusive: with 3 wins required, 3 games won qualifies.
	/// </summary>
	public bool CanBeUnlocked( MainGameData currentSaveData )
	{
		return GameSaveDataController.IsInitialised && currentSaveData != null && ( unlockedAtStart || currentSaveData.TotalGamesWon >= numberOfWinsRequired );
	}

	/// <summary>
	/// Only unlocks that need at least one win are ever recorded. Those needing zero wins always
	/// return false here and rely on unlockedAtStart instead.
	/// </summary>
	public bool SetIfCanBeUnlockedAndUnlock()
	{
		if( numberOfWinsRequired > 0 )
		{
			MainGameData mainGameData = GameSaveDataController.GetMainData();
			if( CanBeUnlocked( mainGameData ) )
			{
				// The name is recorded first so that the match-settings rebuild and the save that
				// follow both include this unlock.
				mainGameData.AlreadyUnlockedUnlocks.Add( name );
				MatchSettings.PopulateNewMatchSettingUnlocks();
				GameSaveDataController.Instance.PerformSave( null );
				return true;
			}
		}
		return false;
	}
	#endregion // Custom
}
