/*
 * A left/right option picker that holds an array of strings and a current index, and shows the
 * current string in the value label. Initialise sets the title, the options and the start index.
 * Each arrow press moves the index by one, clamps it, refreshes the label and the arrow states,
 * and then raises OnOptionSelected with the new index. SetOptions and SetCurrentIndex change the
 * same state but never raise the event. The left arrow is interactable only above index 0 and the
 * right arrow only below the last index, and SetSelectionDisabledExplicitly can hide both arrows.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ArrowSelectorBase : MonoBehaviour
{
    [SerializeField]
    private RectTransform _highlightRect;
    [SerializeField]
    private Selectable _middleSelectable;

    [Space]
    
    [SerializeField]
    private TextMeshProUGUI _labelText;
    [SerializeField]
    private TextMeshProUGUI _valueText;
    
    [Space]
    
    [SerializeField]
    private Selectable _leftButton;

    [Space]
    
    [SerializeField]
    private Selectable _rightButton;

    /// <summary>
    /// Starts as an empty array rather than null, so Length can be read in Awake before Initialise
    /// runs.
    /// </summary>
    private string[] _selectionOptions = new string[0];
    private int _currentIndex;

    public string CurrentOption
    {
        get
        {
            // Returns an empty string when there are no options or the index is past the end,
            // instead of throwing.
            if (_selectionOptions == null || _selectionOptions.Length == 0 || _selectionOptions.Length <= _currentIndex)
            {
                return string.Empty;
            }
            return _selectionOptions[_currentIndex];
        }
    }

    public int CurrentIndex => _currentIndex;

    private bool _selectionDisabledExplicitly;
    
    private void Awake()
    {
        // With the default empty array, both arrows start non-interactable: 0 > 0 is false, and 0
        // < -1 is false.
        SetButtonInteractabilityForState();
    }

    public void PressLeftButton()
    {
        _currentIndex--;
        // The clamp pins the index at the first option, so pressing left at index 0 gives -1 and
        // then 0 again, and the event still fires with 0.
        _currentIndex = Mathf.Clamp(_currentIndex, 0, _selectionOptions.Length - 1);
        
        if (_valueText != null)
        {
            _valueText.text = _selectionOptions[_currentIndex];
        }

        SetButtonInteractabilityForState();
        
        // Raised only after the label and the arrows have been updated, so listeners see the new
        // state.
        OnOptionSelected?.Invoke(_currentIndex);
    }

    public void PressRightButton()
    {
        _currentIndex++;
        _currentIndex = Mathf.Clamp(_currentIndex, 0, _selectionOptions.Length - 1);
        
        if (_valueText != null)
        {
            _valueText.text = _selectionOptions[_currentIndex];
        }
        
        SetButtonInteractabilityForState();
        
        OnOptionSelected?.Invoke(_currentIndex);
    }

    public void Initialise(string titleLabel, string[] options, int startIndex)
    {
        if (_labelText != null)
        {
            _labelText.text = titleLabel;
        }
        if (_valueText != null)
        {
            _valueText.text = options[startIndex];
        }

        _selectionOptions = options;
        _currentIndex = startIndex;

        SetButtonInteractabilityForState();
    }

    public void SetOptions(string[] options)
    {
        _selectionOptions = options;
        // Keeps the current index if it is still in range and otherwise pulls it to the last
        // option; for example, index 4 with 3 new options becomes 2. The value label is not
        // refreshed here.
        _currentIndex = Mathf.Clamp(_currentIndex, 0, _selectionOptions.Length - 1);
        
        SetButtonInteractabilityForState();
    }
    public void SetOptions(List<string> options)
    {
        SetOptions(options.ToArray());
    }

    public int GetIndexForOption(string option)
    {
        // Returns -1 when the string is not in the options; strings are compared by value.
        return Array.IndexOf(_selectionOptions, option);
    }
    
    public void SetCurrentIndex(int index)
    {
        _currentIndex = index;
        // Out-of-range requests are clamped rather than rejected, and no OnOptionSelected is
        // raised.
        _currentIndex = Mathf.Clamp(_currentIndex, 0, _selectionOptions.Length - 1);

        if (_valueText != null)
        {
            _valueText.text = _selectionOptions[_currentIndex];
        }

        SetButtonInteractabilityForState();
    }

    public void SetButtonInteractabilityForState()
    {
        // With 3 options: at index 0 only the right arrow is interactable, at 1 both are, and at 2
        // only the left arrow is.
        _leftButton.interactable = _currentIndex > 0;
        _rightButton.interactable = _currentIndex < _selectionOptions.Length - 1;
    }

    public void SetSelectionDisabledExplicitly(bool shouldDisable)
    {
        // Repeated calls with the current value do nothing.
        if (shouldDisable == _selectionDisabledExplicitly)
        {
            return;
        }

        _selectionDisabledExplicitly = shouldDisable;
        
        // Hides the arrow GameObjects instead of changing interactable, so a later
        // SetButtonInteractabilityForState does not bring them back.
        _leftButton?.gameObject?.SetActive(!_selectionDisabledExplicitly);
        _rightButton?.gameObject?.SetActive(!_selectionDisabledExplicitly);
    }

    /// <summary>
    /// Receives the new index after each arrow press.
    /// </summary>
    public UnityEventWithInt OnOptionSelected = new UnityEventWithInt();
}
