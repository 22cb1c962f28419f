using System.Collections.Generic;
using Framework;
using UnityEngine;

/// <summary>
/// This is an asset-backed enumeration of pill kinds. Each asset holds the prefab, counts,
/// tolerance effect and full-screen effects for one pill.
/// </summary>
[CreateAssetMenu(fileName = "Pill Data", menuName = "Scriptable Enum/Pill Data")]
public class PillData : ScriptableEnum
{
	#region Child Types
	/// <summary>
	/// Describes one named full-screen effect together with its increase, ramp-up and decay
	/// amounts.
	/// </summary>
	[System.Serializable]
	public class FullScreenEffect
	{ 
		public string fullScreenEffectName;
		public float increaseEffect;
		public float rampUpEffect;
		public float decayEffect;
	}
	#endregion // Child Types

	#region Early Declarations
	protected static PillData[] __allPillDatas;
	protected static PillData __bluePill;
	protected static PillData __bluePillDeadly;
	protected static PillData __greenPill;
	protected static PillData __greenPillDeadly;
	protected static PillData __redPill;
	protected static PillData __redPillDeadly;
	#endregion // Early Declarations

	#region Unity Methods
	#endregion // Unity Methods

	#region Public Methods
	#endregion // Public Methods

	#region Private Methods
	#endregion // Private Methods

	#region Properties
	public static PillData[] AllPillDatas{ get { if( __allPillDatas == default ){ __allPillDatas = GetValues<PillData>(); } return __allPillDatas; } }
	public static PillData BluePill{ get { if( __bluePill == default ){ __bluePill = GetValue<PillData>( "BluePill" ); } return __bluePill; } }
	/// <summary>
	/// Some asset names use a space before Deadly ("BluePill Deadly") and some do not
	/// ("RedPillDeadly"). Each lookup string must match its asset name exactly.
	/// </summary>
	public static PillData BluePillDeadly{ get { if( __bluePillDeadly == default ){ __bluePillDeadly = GetValue<PillData>( "BluePill Deadly" ); } return __bluePillDeadly; } }
	public static PillData GreenPill{ get { if( __greenPill == default ){ __greenPill = GetValue<PillData>( "GreenPill" ); } return __greenPill; } }
	public static PillData GreenPillDeadly{ get { if( __greenPillDeadly == default ){ __greenPillDeadly = GetValue<PillData>( "GreenPill Deadly" ); } return __greenPillDeadly; } }
	public static PillData RedPill{ get { if( __redPill == default ){ __redPill = GetValue<PillData>( "RedPill" ); } return __redPill; } }
	public static PillData RedPillDeadly{ get { if( __redPillDeadly == default ){ __redPillDeadly = GetValue<PillData>( "RedPillDeadly" ); } return __redPillDeadly; } }
	#endregion // Properties

	#region Public Fields
	public Pill pillPrefab;
	public Sprite pillSprite;
	public int numberOfPills;
	/// <summary>
	/// Both special counts default to zero, so a new asset has no death or health pills unless they
	/// are set.
	/// </summary>
	public int numberOfDeathPills = 0;
	public int numberOfHealthPills = 0;

	[Space]
	public string pillName;

	public int toleranceInfluence;
	public LocalisedString descriptionKey;

	[Space]
	public bool influenceVeins = false;
	public bool influenceBumps = false;

	[Space]
	public bool rotatePillInPrescribedPill = false;

	[Space]
	public List<FullScreenEffect> fullScreenEffects;
	#endregion // Public Fields

	#region Private
	#endregion // Private

	#region Public IEnumerators and IEnumerables
	#endregion // Public IEnumerators and IEnumerables
}
