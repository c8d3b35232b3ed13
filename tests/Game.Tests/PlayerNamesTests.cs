/*
 * Checks the random name generator over fixed seeds, and the reader that turns a text asset into a
 * list of names.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PlayerNamesTests
	{
		[Fact]
		public void GeneratedNamesAreCapitalisedSyllablesOfAtMostTwelveLetters()
		{
			for (int seed = 0; seed < 50; seed++)
			{
				// Seeds 0 to 49 make each generated name repeatable, and the assertion message
				// shows the name that failed.
				Random.InitState(seed);
				string name = PlayerNameGenerator.GenerateNewPlayerName();
				Assert.True(char.IsUpper(name[0]), name);
				Assert.InRange(name.Length, 3, 12);
			}
		}

		[Fact]
		public void NamesFetcherReadsOneNamePerLine()
		{
			var names = new NamesFetcher(new TextAsset("Ann\r\nBob\r\nCid")).getList();
			Assert.Equal(new[] { "Ann", "Bob", "Cid" }, names.ToArray());
			// A null asset gives an empty list.
			Assert.Empty(new NamesFetcher(null).getList());
		}
	}
}
