// Stand-in for Cinemachine (Unity.Cinemachine): virtual cameras with priorities and targets (inert; values kept).
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public struct PrioritySettings
    {
        public bool Enabled;
        public int m_Value;

        public static implicit operator PrioritySettings(int value) => new PrioritySettings { Enabled = true, m_Value = value };
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public PrioritySettings Priority;

        public abstract Transform Follow { get; set; }
        public abstract Transform LookAt { get; set; }
    }

    [Serializable]
    public struct CameraTarget
    {
        public Transform TrackingTarget;
        public Transform LookAtTarget;
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public CameraTarget Target;

        public override Transform Follow { get => Target.TrackingTarget; set => Target.TrackingTarget = value; }
        public override Transform LookAt { get => Target.LookAtTarget; set => Target.LookAtTarget = value; }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineFollow : CinemachineComponentBase
    {
        public Vector3 FollowOffset = new Vector3(0f, 0f, -10f);
    }

    public class CinemachinePositionComposer : CinemachineComponentBase
    {
        public Vector3 TargetOffset;
    }
}
