/*
 * Tests the whole-number grid helpers: turning a direction by degrees, mapping a direction to an
 * angle, cutting a step to unit length and bounds checks.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MathUtilsTests
	{
		[Fact]
		public void GridDirectionsRotateAndNormalise()
		{
			Assert.Equal(Vector2Int.up, MathUtils.RotateVector2Int(Vector2Int.right, 90));
			Assert.Equal(Vector2Int.down, MathUtils.RotateVector2Int(Vector2Int.right, 270));
			Assert.Equal(Vector2Int.one, MathUtils.RotateVector2Int(Vector2Int.right, 45));
			Assert.Equal(270, MathUtils.Vector2IntToRotation(Vector2Int.left));
			Assert.Equal(Vector2Int.down, MathUtils.NormalizeDirection(new Vector2Int(0, -7)));
			// An x of 3 equals the array's length.
			Assert.True(MathUtils.IsOutOfBounds(new Vector2Int(3, 0), new int[3, 3]));
		}
	}
}
