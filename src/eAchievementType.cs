using System.Linq;

    /// <summary>
    /// The numeric values are explicit, so changing one changes the identity of that achievement.
    /// EnumEnd marks the count.
    /// </summary>
    public enum eAchievementType
    {
        LostInTheWave = 0,                                          // Lose the game by losing all your tiles to the enemy.
        IslandOfDoom = 1,                                           // Have one of your island regions collapse due to tiles colliding or getting undermined.
        WithCannonYouCan = 2,                                       // Destroy your opponents whole island region with one of your cannons.
        FearOfFlying = 3,                                           // Lose all taxishots of one type without using them on the same turn.
        GlobalWarfare = 4,                                          // Land soldiers in each and every one of the seven regions on day one out of your home region.
        MovingThroughTheRanks = 5,                                  // Reach the end of a campaign mission 50 tiles away from where you started using nothing but legal moves.
        DaylightSaving = 6,                                         // Regain the territory you lost to the sea level rising.
        GotItCovered = 7,                                           // Defend all of your critical tiles (except self destruct tiles) with cannons.
        FinanciallyIndependent = 8,                                 // Have more credits than the rest of the players combined.
        UseItWisely = 9,                                            // Win a multiplayer game by winning a single battle using no more then one soldier, taxi or shot per player.
        OneAtATime = 10,                                            // Complete a campaign mission using only taxishots (no harvesters, soldiers or cannons).
        ManualOverride = 11,                                        // Compete in a tournament.
        EnumEnd = 12
    }
