/*
 * Holds a primary string, a secondary string and an optional unit for a popup. When the inspector
 * flag is set, both strings come from localised keys at Start and again after every language
 * change. Otherwise they keep their serialized values or whatever AssignStrings last set.
 */
using Framework;
using UnityEngine;

public class UIPopUp : MonoBehaviour
{
    [SerializeField] string _primaryString = null;
    [SerializeField] string _secondaryString = null;
    public string PrimaryString => _primaryString;
    public string SecondaryString => _secondaryString;

    Unit _assignedUnit = null;
    public Unit AssignedUnit => _assignedUnit;

    [SerializeField] bool _useInspectorLocalisedKey = false;
    [SerializeField] LocalisedString _primaryLocalisedKey = null;
    [SerializeField] LocalisedString _secondaryLocalisedKey = null;

    private void Awake()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalise;
    }

    private void OnDestroy()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalise;
    }

    private void OnLocalise()
    {
        if (_useInspectorLocalisedKey)
        {
            _primaryString = _primaryLocalisedKey.Localise();

            // Only the secondary key is optional: a null reference or an empty key makes the
            // secondary string empty instead of being localised.
            if (_secondaryLocalisedKey != null && !_secondaryLocalisedKey.key.IsNullOrEmpty())
            {
                _secondaryString = _secondaryLocalisedKey.Localise();
            }
            else
            {
                _secondaryString = string.Empty;
            }
        }
    }

    private void Start()
    {
        if (_useInspectorLocalisedKey)
        {
            _primaryString = _primaryLocalisedKey.Localise();

            if (_secondaryLocalisedKey != null && !_secondaryLocalisedKey.key.IsNullOrEmpty())
            {
                _secondaryString = _secondaryLocalisedKey.Localise();
            }
            else
            {
                _secondaryString = string.Empty;
            }
        }
    }

    /// <summary>
    /// Overwrites both strings, but with the inspector flag on, the next language change replaces
    /// them with the localised keys.
    /// </summary>
    public void AssignStrings(string primary, string secondaryString, Unit assignedUnit = null)
    {
        _primaryString = primary;
        _secondaryString = secondaryString;

        _assignedUnit = assignedUnit;
    }
}
