using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using Xunit;

// The simulation (job 3). SGame and the GameSimulator files do not build yet (SGame needs GameController and Presentation):
// these tests cover the card set that the simulation plays with, read the way the game reads it.
public class SimulationTests
{
	[Fact]
	public void CardSetLoadsFromResourcesWithEveryKindOfCardThatIsPlayed()
	{
		var db = CardDatabase.Instance;

		var types = db.byguid.Values.Select(c => c.type).ToList();
		foreach (var type in new[] { CardType.Creature, CardType.Spell, CardType.Artifact, CardType.LaneEnchantment, CardType.Path, CardType.Power })
		{
			Assert.Contains(type, types);
		}
		var whelp = db.GetCardData(new GUID(1001), "test");
		Assert.Equal(CardType.Creature, whelp.type);
		Assert.Equal(ManaType.Red, whelp.burn);
		Assert.Equal(1, whelp.GetCost((int)ManaType.Red));
		Assert.Equal(CardType.Token, db.GetCardData(whelp.token, "test").type);
		Assert.Same(db, CardDatabase.Instance);
	}

	[Fact]
	public void UnknownCardGuidIsNotFound()
	{
		Assert.Null(CardDatabase.Instance.GetCardData(new GUID(424242), "test"));
	}
}
