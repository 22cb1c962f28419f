using Framework;
using UnityEngine;

/// <summary>
/// This is an asset-backed enumeration of passives. Each one has a trigger kind, a chance to
/// trigger, and optional unlock and item requirements.
/// </summary>
[CreateAssetMenu( fileName = "Passive Data", menuName = "Scriptable Enum/Passive Data" )]
public class PassiveData : ScriptableEnum
{
	#region Child Types
	/// <summary>
	/// Values are grouped in tens by kind of trigger. Unity stores enum fields by number, so
	/// renumbering a member silently changes existing assets. Add new members in the gap of their
	/// group.
	/// </summary>
	public enum ETriggerType
	{
		None = 0,
		Instant = 1,

		Reroll = 10,
		InfluenceNextItemChoice = 11,
		
		OnPillSwallow = 20,
		
		OnItemUse = 30,
	}
	#endregion // Child Types

	#region Early Declarations
	protected static PassiveData[] __allPassiveDatas;
	protected static PassiveData __destroySwap_OnItemUse;
	protected static PassiveData __doubleDMGPliers_OnItemUse;
	protected static PassiveData __gainTolerance_OnPillSwallow;
	protected static PassiveData __heal_Instant;
	protected static PassiveData __heal_OnReroll;
	protected static PassiveData __increasePassiveChance_Instant;
	protected static PassiveData __increasePassiveChance_OnPillSwallow;
	#endregion // Early Declarations

	#region Unity Methods
	#endregion // Unity Methods

	#region Public Methods
	#endregion // Public Methods

	#region Private Methods
	#endregion // Private Methods

	#region Properties
	/// <summary>
	/// Each name ends with its trigger kind, and the lookup strings must match the asset names
	/// exactly.
	/// </summary>
	public static PassiveData[] AllPassiveDatas{ get { if( __allPassiveDatas == default ){ __allPassiveDatas = GetValues<PassiveData>(); } return __allPassiveDatas; } }
	public static PassiveData DestroySwap_OnItemUse{ get { if( __destroySwap_OnItemUse == default ){ __destroySwap_OnItemUse = GetValue<PassiveData>( "DestroySwap_OnItemUse" ); } return __destroySwap_OnItemUse; } }
	public static PassiveData DoubleDMGPliers_OnItemUse{ get { if( __doubleDMGPliers_OnItemUse == default ){ __doubleDMGPliers_OnItemUse = GetValue<PassiveData>( "DoubleDMGPliers_OnItemUse" ); } return __doubleDMGPliers_OnItemUse; } }
	public static PassiveData GainTolerance_OnPillSwallow{ get { if( __gainTolerance_OnPillSwallow == default ){ __gainTolerance_OnPillSwallow = GetValue<PassiveData>( "GainTolerance_OnPillSwallow" ); } return __gainTolerance_OnPillSwallow; } }
	public static PassiveData Heal_Instant{ get { if( __heal_Instant == default ){ __heal_Instant = GetValue<PassiveData>( "Heal_Instant" ); } return __heal_Instant; } }
	public static PassiveData Heal_OnReroll{ get { if( __heal_OnReroll == default ){ __heal_OnReroll = GetValue<PassiveData>( "Heal_OnReroll" ); } return __heal_OnReroll; } }
	public static PassiveData IncreasePassiveChance_Instant{ get { if( __increasePassiveChance_Instant == default ){ __increasePassiveChance_Instant = GetValue<PassiveData>( "IncreasePassiveChance_Instant" ); } return __increasePassiveChance_Instant; } }
	public static PassiveData IncreasePassiveChance_OnPillSwallow{ get { if( __increasePassiveChance_OnPillSwallow == default ){ __increasePassiveChance_OnPillSwallow = GetValue<PassiveData>( "IncreasePassiveChance_OnPillSwallow" ); } return __increasePassiveChance_OnPillSwallow; } }
	#endregion // Properties

	#region Public Fields
	public UnlockData requiredUnlock;
	public ETriggerType triggerType;
	/// <summary>
	/// Range limits the value to 0 to 1 only in the Inspector. Values assigned from code are not
	/// clamped.
	/// </summary>
	[Range( 0, 1 )]
	public float chanceToTrigger;
	public ItemData requiredItem;
	#endregion // Public Fields

	#region Private
	#endregion // Private

	#region Public IEnumerators and IEnumerables
	#endregion // Public IEnumerators and IEnumerables
}
