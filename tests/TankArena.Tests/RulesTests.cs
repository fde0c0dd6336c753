/*
 * Tests two helpers directly, without a scene: the signed short-way angle between two headings,
 * and a pool that hands out every option once per round.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The rules that driving and sound rest on, through the game's own classes.
public class RulesTests
{
	[Fact]
	public void AngleDifferenceTakesTheShortWayAcrossZero()
	{
		float full = MathFunctions.fullCircle;
		// The result is the first angle minus the second, taken the short way: 0.1 against full −
		// 0.1 gives 0.2, not nearly minus a full circle.
		Assert.Equal(0.2f, MathFunctions.angleDifference(0.1f, full - 0.1f), 4);
		Assert.Equal(-0.2f, MathFunctions.angleDifference(full - 0.1f, 0.1f), 4);
		Assert.Equal(-0.2f, MathFunctions.angleDifference(-0.1f, 0.1f), 4);
	}

	[Fact]
	public void RandomPoolHandsOutEveryOptionOnceARound()
	{
		List<string> options = new List<string> { "a", "b", "c" };
		RandomPool<string> pool = new RandomPool<string>(options);
		for (int round = 0; round < 3; round++)
		{
			List<string> drawn = Enumerable.Range(0, 3).Select(i => pool.getItem()).ToList();
			Assert.Equal(options, drawn.OrderBy(s => s));
		}
	}
}
