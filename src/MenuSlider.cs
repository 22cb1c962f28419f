/*
 * A menu slider with min, max and value labels. Setup sets the range and the integer mode, places
 * the start value without firing onValueChanged, and subscribes the handler that keeps the value
 * label in step. Pointer enter and exit reset the scales, and enter also plays an optional
 * feedback.
 */
using MoreMountains.Feedbacks;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuSlider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Slider _thisSlider;

    [SerializeField]
    private TextMeshProUGUI _valueText;

    [SerializeField]
    private TextMeshProUGUI _minText;
    
    [SerializeField]
    private TextMeshProUGUI _maxText;

    [SerializeField]
    private Transform _buttonImageTransform;
    
    [SerializeField]
    private MMF_Player _sliderSelectFeedback;

    private FloatRange _minMaxActualValue;

    public Slider ThisSlider => _thisSlider;

    public void Setup(bool isInteger, float startValue, FloatRange minMaxActual)
    {
        _thisSlider.wholeNumbers = isInteger;
        _minMaxActualValue = minMaxActual;

        // Integer sliders show no decimals and others show two; for example 3.14159 shows as "3"
        // or "3.14".
        _minText.text = minMaxActual.Min.ToString(isInteger ? "0" : "0.00");
        _maxText.text = minMaxActual.Max.ToString(isInteger ? "0" : "0.00");
        
        _thisSlider.minValue = minMaxActual.Min;
        _thisSlider.maxValue = minMaxActual.Max;
        // The start value is clamped into range and set without notifying, so listeners are not
        // triggered during setup.
        _thisSlider.SetValueWithoutNotify(_minMaxActualValue.Clamp(startValue));
        _valueText.text = _thisSlider.value.ToString(isInteger ? "0" : "0.00");
        
        // Removing before adding keeps one subscription when Setup is called more than once.
        _thisSlider.onValueChanged.RemoveListener(OnValueChanged);
        _thisSlider.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnValueChanged(float value)
    {
        // Formats the slider's value using its current wholeNumbers setting, matching the format
        // Setup used.
        _valueText.text = _thisSlider.value.ToString(_thisSlider.wholeNumbers ? "0" : "0.00");
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Enter and exit apply the same scales: x of the image is set to 0, and the slider itself
        // is reset to 1.
        _buttonImageTransform.localScale = Vector3.one.WithX(0);
        transform.localScale = Vector3.one;

        if (_sliderSelectFeedback != null)
        {
            _sliderSelectFeedback.PlayFeedbacks();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _buttonImageTransform.localScale = Vector3.one.WithX(0);
        transform.localScale = Vector3.one;
    }
}
