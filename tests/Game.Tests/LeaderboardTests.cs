/*
 * Builds a three-line leaderboard inside scrollable content, animates the bottom player advancing,
 * and checks the resulting ranks, positions, child order and scroll offset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class LeaderboardTests
	{
		/// <summary>
		/// xUnit constructs the class for each test, so frame-loop state is reset before every run.
		/// </summary>
		public LeaderboardTests() { FrameLoop.Reset(); }

		internal static RectTransform Rect(string name, Transform parent = null)
		{
			var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
			rect.SetParent(parent);
			return rect;
		}

		internal static LeaderboardPlayerHandler Line(string name, Transform parent)
		{
			var line = Rect(name, parent).gameObject.AddComponent<LeaderboardPlayerHandler>();
			line.Name = new GameObject("name").AddComponent<Text>();
			line.Time = new GameObject("time").AddComponent<Text>();
			line.Rank = new GameObject("rank").AddComponent<Text>();
			line.DecreaseIcon = new GameObject("down");
			line.IncreaseIcon = new GameObject("up");
			line.Background = new GameObject("bg").AddComponent<Image>();
			line.circle = Rect("circle");
			line.textsBoxes = Rect("texts");
			return line;
		}

		[Fact]
		public void AdvancingPlayerOvertakesTheOnesAboveAndTakesTheirRank()
		{
			RectTransform content = Rect("content");
			content.sizeDelta = new Vector2(100, 300);
			var scroll = Rect("scroll").gameObject.AddComponent<ScrollRect>();
			scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
			var lines = new List<RectTransform>();
			for (int i = 0; i < 3; i++)
			{
				LeaderboardPlayerHandler line = Line("player" + i, content);
				// Lines sit 100 units apart, at y 0, -100 and -200, holding ranks 1, 2 and 3.
				line.transform.localPosition = new Vector3(0, -100 * i, 0);
				line.ChangeRank(i + 1);
				lines.Add(line.GetComponent<RectTransform>());
			}
			content.localPosition = new Vector3(0, 200, 0);
			var animation = Add<LeaderboardAnimation>("animation", "ScrollRect", scroll, "ScrollContent", content);
			FrameLoop.Step();
			animation.AnimatePlayerAdvancement(lines, new List<float>(), 3, 1);
			// Runs 540 frames so the advancement animation can finish.
			FrameLoop.Run(9 * 60);
			// Player2 moves from rank 3 to rank 1, and players 0 and 1 each drop by one rank.
			Assert.Equal(new[] { "2", "3", "1" }, lines.ConvertAll(l => l.GetComponent<LeaderboardPlayerHandler>().Rank.text));
			// The overtaken lines each move down one 100-unit slot while player2 takes the top
			// slot.
			Assert.Equal(-100f, lines[0].localPosition.y, 3);
			Assert.Equal(-200f, lines[1].localPosition.y, 3);
			Assert.Equal(0f, lines[2].localPosition.y, 3);
			// Player2's transform is expected to be the content's last child, at index 2.
			Assert.Same(lines[2], content.GetChild(2));
			Assert.Equal(0f, content.localPosition.y, 3);
		}
	}
}
