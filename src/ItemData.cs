using System.Collections.Generic;
using Framework;
using UnityEngine;

/// <summary>
/// This is an asset-backed enumeration of items. Each asset holds the use, display and offering
/// settings for one item.
/// </summary>
[CreateAssetMenu(fileName = "Item Data", menuName = "Scriptable Enum/Item Data")]
public class ItemData : ScriptableEnum
{
	#region Child Types
	#endregion // Child Types

	#region Early Declarations
	protected static ItemData[] __allItemDatas;
	protected static ItemData __centrifuge;
	protected static ItemData __copyCat;
	protected static ItemData __doublePillEffects;
	protected static ItemData __drugTest;
	protected static ItemData __eyeSpider;
	protected static ItemData __forceFeed;
	protected static ItemData __hammer;
	protected static ItemData __healVaccine;
	protected static ItemData __lobotomy;
	protected static ItemData __pliers;
	protected static ItemData __prescribedPill;
	protected static ItemData __shockTherapy;
	protected static ItemData __skip;
	protected static ItemData __swapItems;
	protected static ItemData __vaccine;
	#endregion // Early Declarations

	#region Unity Methods
	#endregion // Unity Methods

	#region Public Methods
	#endregion // Public Methods

	#region Private Methods
	#endregion // Private Methods

	#region Properties
	/// <summary>
	/// Each accessor looks up its asset by name on first use and caches it. The string must match
	/// the asset name exactly. A lookup that returns nothing is not cached, so it is repeated on
	/// the next call.
	/// </summary>
	public static ItemData[] AllItemDatas{ get { if( __allItemDatas == default ){ __allItemDatas = GetValues<ItemData>(); } return __allItemDatas; } }
	public static ItemData Centrifuge{ get { if( __centrifuge == default ){ __centrifuge = GetValue<ItemData>( "Centrifuge" ); } return __centrifuge; } }
	public static ItemData CopyCat{ get { if( __copyCat == default ){ __copyCat = GetValue<ItemData>( "CopyCat" ); } return __copyCat; } }
	public static ItemData DoublePillEffects{ get { if( __doublePillEffects == default ){ __doublePillEffects = GetValue<ItemData>( "DoublePillEffects" ); } return __doublePillEffects; } }
	public static ItemData DrugTest{ get { if( __drugTest == default ){ __drugTest = GetValue<ItemData>( "DrugTest" ); } return __drugTest; } }
	public static ItemData EyeSpider{ get { if( __eyeSpider == default ){ __eyeSpider = GetValue<ItemData>( "EyeSpider" ); } return __eyeSpider; } }
	public static ItemData ForceFeed{ get { if( __forceFeed == default ){ __forceFeed = GetValue<ItemData>( "ForceFeed" ); } return __forceFeed; } }
	public static ItemData Hammer{ get { if( __hammer == default ){ __hammer = GetValue<ItemData>( "Hammer" ); } return __hammer; } }
	public static ItemData HealVaccine{ get { if( __healVaccine == default ){ __healVaccine = GetValue<ItemData>( "HealVaccine" ); } return __healVaccine; } }
	public static ItemData Lobotomy{ get { if( __lobotomy == default ){ __lobotomy = GetValue<ItemData>( "Lobotomy" ); } return __lobotomy; } }
	public static ItemData Pliers{ get { if( __pliers == default ){ __pliers = GetValue<ItemData>( "Pliers" ); } return __pliers; } }
	public static ItemData PrescribedPill{ get { if( __prescribedPill == default ){ __prescribedPill = GetValue<ItemData>( "PrescribedPill" ); } return __prescribedPill; } }
	public static ItemData ShockTherapy{ get { if( __shockTherapy == default ){ __shockTherapy = GetValue<ItemData>( "ShockTherapy" ); } return __shockTherapy; } }
	public static ItemData Skip{ get { if( __skip == default ){ __skip = GetValue<ItemData>( "Skip" ); } return __skip; } }
	public static ItemData SwapItems{ get { if( __swapItems == default ){ __swapItems = GetValue<ItemData>( "SwapItems" ); } return __swapItems; } }
	public static ItemData Vaccine{ get { if( __vaccine == default ){ __vaccine = GetValue<ItemData>( "Vaccine" ); } return __vaccine; } }
	#endregion // Properties

	#region Public Fields
	[Header( "General Settings" )]
	public LocalisedString itemNameKey;
	public LocalisedString descriptionKey;
	public bool needsToChooseTargetUnit;
	public bool isTwoStepItem;
	public List<ItemData> itemsNeededForUse;
	public bool canBeSwapped = true;
	public bool canBeCopied = true;
	public Item itemObject;
	public bool hasLives;
	public int maxLives;
	
	[Space, Header( "Display Settings" )]
	public bool turnOnPodiumLight;
	public bool rotateItemInUse;
	public float rotateItemInUseAmount = -90f;
	public bool scaleWhenInUse = true;
	public float scaleWhenInUseAmount = 2;
	public UnitIK.EIKUpdateMode headIKModeDuringUse;
	public UnitIK.EIKUpdateMode handIKModeDuringUse;
	public List<UnlockData> requiredUnlockDatas;
	[Space, Header( "Offering Conditions")]
	public float chanceToOfferItem = 1;
	public bool onlyOfferOnePerTray = true;
	#endregion // Public Fields

	#region Private
	#endregion // Private

	#region Public IEnumerators and IEnumerables
    #endregion // Public IEnumerators and IEnumerables

    /// <summary>
    /// Returns true only when every required unlock is both unlocked and in the current match. An
    /// empty list means there is no requirement, so it returns true.
    /// </summary>
    public bool HasRequiredUnlockDatas()
    {
        // A null list throws here rather than counting as empty.
        if( requiredUnlockDatas.Count <= 0 ) { return true; }

        bool result = true;
        // The loop does not stop at the first failure and checks every entry. The result is the
        // same as it would be with an early exit.
        foreach( UnlockData unlockData in requiredUnlockDatas )
        {
            if( !MatchSettings.IsUnlockedAndIsInMatch( unlockData, RoundManager.IsMultiplayer ) )
            {
                result = false;
            }
        }

        return result;
    }
}
