// Stand-in for Cinemachine's virtual camera and its noise component: they keep their values.
using UnityEngine;

namespace Cinemachine
{
	public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
	{
		public float m_AmplitudeGain = 1f;
		public float m_FrequencyGain = 1f;
	}

	/// <summary>
	/// Cinemachine keeps the pipeline components on a hidden child object, but this stub looks on
	/// the camera's own object.
	/// </summary>
	public class CinemachineVirtualCamera : MonoBehaviour
	{
		// The camera's pipeline components sit on its object.
		public T GetCinemachineComponent<T>() where T : MonoBehaviour { return GetComponent<T>(); }
	}
}
