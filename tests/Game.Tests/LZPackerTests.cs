/*
 * Packs a repetitive JSON-like profile, requires the result to be under half the input size, and
 * checks that decoding restores the exact bytes.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace Game.Tests
{
	public class LZPackerTests
	{
		[Fact]
		public void PackedProfileUnpacksToTheSameBytes()
		{
			byte[] profile = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("{\"coins\":120,\"weapons\":[1,2,3]}", 40)) + "end");
			int packedLength = LZPacker.Encode(profile, profile.Length, out byte[] packed);
			Assert.True(packedLength < profile.Length / 2);
			// Only the first packedLength or length bytes of each output buffer count, so both are
			// trimmed.
			int length = LZPacker.Decode(packed.Take(packedLength).ToArray(), packedLength, out byte[] unpacked);
			Assert.Equal(profile, unpacked.Take(length).ToArray());
		}
	}
}
