/*
 * Switches between three Cinemachine cameras by giving the chosen one priority 1 and the others 0,
 * so the chosen camera becomes the highest-priority one.
 */
using Framework;
using Unity.Cinemachine;
using UnityEngine;

public class StoryCameraController : SingletonBehaviour<StoryCameraController>
{
    [SerializeField] private CinemachineCamera _primaryView;
    [SerializeField] private CinemachineCamera _secondaryView;
    [SerializeField] private CinemachineCamera _teriaryView;
    [SerializeField] private CameraType _currentCameraType;

    /// <summary>
    /// The type is stored even when it matches no branch, and then the priorities stay as they
    /// were; for example, SecondaryView sets the priorities to 0, 1 and 0.
    /// </summary>
    public void ChangeCameraType(CameraType cameraType)
    {
        _currentCameraType = cameraType;

        if(_currentCameraType == CameraType.PrimaryView)
        {
            _primaryView.Priority = 1;
            _secondaryView.Priority = 0;
            _teriaryView.Priority = 0;
        }
        else if (_currentCameraType == CameraType.SecondaryView)
        {
            _primaryView.Priority = 0;
            _secondaryView.Priority = 1;
            _teriaryView.Priority = 0;
        }
        else if (_currentCameraType == CameraType.TertiaryView)
        {
            _primaryView.Priority = 0;
            _secondaryView.Priority = 0;
            _teriaryView.Priority = 1;
        }
    }

    public enum CameraType
    {
        PrimaryView,
        SecondaryView,
        TertiaryView
    }
}
