using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class TutorialStepTests
	{
		public TutorialStepTests() { FrameLoop.Reset(); }

		[Fact]
		public void EndButtonEndsTheStepOnlyOnce()
		{
			var button = new GameObject("next").AddComponent<Button>();
			var step = new TutorialStep();
			int executed = 0, ended = 0;
			step.AddOnExecuteAction(() => executed++);
			step.SetEndButton(button, () => ended++);
			step.Execute();
			button.onClick.Invoke();
			button.onClick.Invoke();
			Assert.Equal(1, executed);
			Assert.Equal(1, ended);
		}
	}
}
