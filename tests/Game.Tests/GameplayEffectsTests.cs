using UnityEngine;
using UnityEngine.UI;
using Xunit;

// In-level effects that animate through iTween on the frame loop.
public class GameplayEffectsTests
{
	[Fact]
	public void MortarShotRisesOverThreeSecondsThenIsDestroyed()
	{
		FrameLoop.Reset();
		var shot = new GameObject("Shot").AddComponent<MortarShot>();
		FrameLoop.Run(91);
		Assert.Equal(5f, shot.transform.localPosition.y, 1);
		FrameLoop.Run(100);
		Assert.True(shot == null);
	}

	[Fact]
	public void FrogAttackIndicatorFillsItsTimerThenFadesAndGoes()
	{
		FrameLoop.Reset();
		var go = new GameObject("Indicator");
		var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
		sprite.transform.SetParent(go.transform);
		var indicator = go.AddComponent<FrogAreaAttackIndicator>();
		var timer = new GameObject("Timer");
		timer.AddComponent<RectTransform>();
		indicator.TimerImage = timer.AddComponent<Image>();
		indicator.ExplosionTime = 1f;

		FrameLoop.Run(31);
		Assert.Equal(Vector3.one, go.transform.localScale);
		Assert.InRange(indicator.TimerImage.fillAmount, 0.4f, 0.6f);
		FrameLoop.Run(45);
		Assert.True(indicator == null);
		Assert.True(sprite.color.a < 0.5f);
	}

	[Fact]
	public void ChargeArrowFadesInOverAndOver()
	{
		FrameLoop.Reset();
		var arrow = new GameObject("Arrow");
		var image = arrow.AddComponent<Image>();
		var charge = new GameObject("Charge").AddComponent<ChargeIndicatorArrow>();
		charge.Arrow = arrow.AddComponent<RectTransform>();
		FrameLoop.Step();
		Assert.Equal(0f, image.color.a);

		FrameLoop.Run(30);
		Assert.True(image.color.a > 0.5f);
		FrameLoop.Run(33);
		Assert.True(image.color.a < 0.5f);
	}
}
