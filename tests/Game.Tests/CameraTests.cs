/*
 * Checks that a camera shake sets the Perlin noise's amplitude and frequency gains on the virtual
 * camera it references, then sets both back to zero once its time has passed.
 */
using Cinemachine;
using UnityEngine;
using Xunit;

public class CameraTests
{
	[Fact]
	public void CameraShakeDrivesTheNoiseForItsTimeThenStops()
	{
		FrameLoop.Reset();
		var camera = new GameObject("VirtualCamera");
		var virtualCamera = camera.AddComponent<CinemachineVirtualCamera>();
		var noise = camera.AddComponent<CinemachineBasicMultiChannelPerlin>();
		var shake = new GameObject("CameraShake").AddComponent<VirtualCameraShake>();
		shake.CinemachineVirtualCameraRef = virtualCamera;
		FrameLoop.Step();

		// The 2 and 3 show up as the noise's amplitude and frequency gains below, and the third
		// value limits how long they last.
		shake.SetCameraShake(2f, 3f, 0.5f);
		FrameLoop.Run(10);
		Assert.Equal(2f, noise.m_AmplitudeGain);
		Assert.Equal(3f, noise.m_FrequencyGain);

		FrameLoop.Run(30);
		Assert.Equal(0f, noise.m_AmplitudeGain);
		Assert.Equal(0f, noise.m_FrequencyGain);
	}
}
