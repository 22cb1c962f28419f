/*
 * Sizes a title menu button to its label and handles hover. At start, and again after each
 * language change, the layout width is set from the text's preferred width and the child image is
 * collapsed horizontally. Pointer entry and exit reset both scales, and entry also plays the hover
 * sound and the select feedback.
 */
using Framework;
using MoreMountains.Feedbacks;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TitleSceneButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	private TMP_Text _buttonText;
	private Image _buttonImage;

	[SerializeField] Button _thisButton = null;

	[SerializeField] MMF_Player _buttonSelectFeedback = null;

	[SerializeField] EffectSoundBank _hoverSound = null;

	 [SerializeField] EffectSoundBank _pressedSound = null;

	private void Awake()
	{
		// Paired with the removal in OnDestroy so that the static event stops calling this button
		// once it is destroyed.
		I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalise;
	}

	private void OnDestroy()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalise;
	}

	private void OnLocalise()
	{
		SetupButtonTransform();
	}

	private void Start()
	{
		SetupButtonTransform();

		if (!_thisButton.interactable)
		{
			// Dims the label of a non-interactable button once, at start; later changes to
			// interactable do not update it.
			_buttonText.color = _buttonText.color.WithAlpha(0.25f);
		}
	}

	void SetupButtonTransform()
	{
		_buttonText = GetComponentInChildren<TMP_Text>();
		float defaultWidth = _buttonText.preferredWidth;
		GetComponent<LayoutElement>().preferredWidth = defaultWidth;

		_buttonImage = GetComponentInChildren<Image>();

		// WithX(0) gives the scale (0, 1, 1), so the image has no width until something widens it.
		_buttonImage.transform.localScale = Vector3.one.WithX(0.0f);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		_buttonImage.transform.localScale = Vector3.one.WithX(0.0f);
		transform.localScale = Vector3.one;
		if (_hoverSound != null)
		{
			_hoverSound.Play();
		}

		_buttonSelectFeedback.PlayFeedbacks();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_buttonImage.transform.localScale = Vector3.one.WithX(0.0f);
		transform.localScale = Vector3.one;
	}

	public void PlayPressedSound()
    {
		if (_pressedSound != null)
        {
			_pressedSound.Play();
        }
    }
}
