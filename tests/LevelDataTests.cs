/*
 * Loads every map listed for two, three and four seats from its level resource and sums the
 * starting walkers per faction id across its tiles, skipping null tile entries. Each seat from 1
 * to the seat count needs walkers above zero, no tile may belong to faction id one past the seat
 * count, and every listed tile needs an index above zero.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelDataTests
{
    [Fact]
    public void EveryMapOfEachSeatCountGivesEachSeatAStart()
    {
        for (int seats = 2; seats <= 4; seats++)
        {
            foreach (MultiMapInfo map in PlayerCommon.GetMultiMaps(seats))
            {
                string level = map.Level;
                TextAsset asset = Resources.Load(level) as TextAsset;
                Assert.True(asset != null, level);
                LevelInfo info = new LevelInfo(asset.text);
                Dictionary<int, int> walkers = new Dictionary<int, int>();
                foreach (TileProperty tile in info.TileProperties)
                {
                    if (tile == null)
                        continue;
                    Assert.True(tile.TileIndex > 0, level);
                    walkers[tile.Faction] = (walkers.ContainsKey(tile.Faction) ? walkers[tile.Faction] : 0) + tile.TotalSoldiers;
                }
                for (int seat = 1; seat <= seats; seat++)
                    Assert.True(walkers.ContainsKey(seat) && walkers[seat] > 0, level + " seat " + seat);
                Assert.False(walkers.ContainsKey(seats + 1), level);
            }
        }
    }
}
