// The exports behind every [DllImport("libAI")] in src/ (NativeWrapper.cs, WorldState.cs,
// WorldStateQuery.cs, WorldTopoQuery.cs, Action.cs, NativeDebug.cs). bool is a 4-byte int both
// ways. A result set is an int32 count followed by that many int32, kept in a buffer of its own
// per function until that function is called again. One lock guards the live world: the
// computer player plans on a copy (RunAI runs on a worker thread while the main thread reads).
#include "libai.h"
#include <chrono>
#include <fstream>
#include <mutex>

namespace
{
using Clock = std::chrono::steady_clock;

std::mutex mx;
bool tutorial = false;        // set before the level loads; survives Destroy and Init
World g;                      // no tile stands until a level loads
LevelExtras extras;
Clock::time_point started = Clock::now();
double elapsedAtLoad = 0;
int aiTicks = 1300;
int64_t aiSeed = 0;
unsigned generation = 0;      // a plan made for an older game is dropped
std::vector<Action> aiPlan;
std::atomic<bool> aiAbort{ false };
std::atomic<int> aiRunning{ 0 };
std::vector<int32_t> bufGeneral, bufPlayer, bufTile, bufConstructable, bufCannon, bufConnected;
int32_t bufAlive[NumSeats];

const int32_t* result(std::vector<int32_t>& buf, const std::vector<int>& v)
{
    buf.assign(1, (int32_t)v.size());
    buf.insert(buf.end(), v.begin(), v.end());
    return buf.data();
}

int load(const char* xml)
{
    double elapsed = 0;
    bool ok = loadLevel(xml, tutorial, g, extras, elapsed);
    elapsedAtLoad = elapsed;
    started = Clock::now();
    aiPlan.clear();
    generation++;
    return ok ? 1 : 0;
}

double elapsed() { return elapsedAtLoad + std::chrono::duration<double>(Clock::now() - started).count(); }

bool inGrid(int i) { return i >= 0 && i < NumTiles; }
}

#define LOCK std::lock_guard<std::mutex> lock(mx)

extern "C"
{
// Returns 1 when the level was read, else 0 (the world is then empty).
int32_t Init(int32_t aiTicksPerTurn, const char* levelContent)
{
    LOCK;
    aiTicks = aiTicksPerTurn;
    return load(levelContent);
}

int32_t InitGameRecord(const char* levelContent)
{
    LOCK;
    return load(levelContent);
}

int32_t Destroy()
{
    LOCK;
    load(nullptr);            // an empty world
    aiAbort = true;
    return 1;
}

void SetAIBehaviorSeed(int64_t seed)
{
    LOCK;
    aiSeed = seed;
}

// Plans the active seat's turn; the count of actions, the last being EndTurn. aiTicksPerTurn
// bounds a turn to one action per 10 ticks (no bound under 1 tick: 200).
int32_t RunAI()
{
    World copy;
    uint64_t seed;
    int maxActions;
    unsigned gen;
    {
        LOCK;
        copy = g;
        seed = (uint64_t)aiSeed;
        maxActions = aiTicks > 0 ? aiTicks / 10 : 200;
        gen = generation;
        aiAbort = false;
        aiRunning++;
    }
    std::vector<Action> plan = planTurn(copy, seed, maxActions, aiAbort);
    LOCK;
    aiRunning--;
    if (gen != generation)
        return 0;
    aiPlan = plan;
    return (int32_t)aiPlan.size();
}

// Makes a running RunAI stop early (its plan still ends with EndTurn); 1 if one was running.
int32_t AbortAI()
{
    aiAbort = true;
    return aiRunning > 0 ? 1 : 0;
}

// Out of range: a Wait, which ExecuteAction refuses without a change.
Action GetAction(int32_t idx)
{
    LOCK;
    return idx >= 0 && idx < (int)aiPlan.size() ? aiPlan[idx] : Action{ Wait, 0, 0, 0 };
}

int32_t ExecuteAction(Action* action)
{
    LOCK;
    return action && g.execute(*action) ? 1 : 0;
}

int32_t GetActionCostByType(int32_t type)
{
    return World::cost(Action{ type, 1, 0, 0 });
}

int32_t GetActionCost(Action act) { return World::cost(act); }

int32_t CanAffordAction(Action act)
{
    LOCK;
    return g.canAfford(act);
}

int32_t IsActionValid(Action act)
{
    LOCK;
    return g.valid(act);
}

int32_t CanExecuteAction(Action act)
{
    LOCK;
    return g.canExecute(act);
}

int32_t GetActivePlayerIndex()
{
    LOCK;
    return g.active;
}

// The round counts up each time the turn passes back to an earlier seat (and at the first turn).
int32_t GetNumRound()
{
    LOCK;
    return g.round;
}

void SetNumRound(int32_t round)
{
    LOCK;
    g.round = round;
}

// Seconds since Init, plus the Map@TimeElapsed of the level loaded.
double GetTimeElapsed()
{
    LOCK;
    return elapsed();
}

TileState GetTileState(int32_t i)
{
    LOCK;
    TileState s{};
    s.Index = i;
    if (!g.standing(i))
        return s;
    const Tile& x = g.t[i];
    s = TileState{ i, x.layers, x.owner, x.solA, x.harvA, x.barA, x.canA, x.shA, x.sol, x.harv, x.bar,
        x.can, x.sh, x.built };
    return s;
}

static PlayerState playerState(int p)
{
    if (p < 0 || p >= NumSeats)
        return PlayerState{ p, 0, 0, 0, Beginner };
    const Player& x = g.p[p];
    return PlayerState{ p, x.credits, x.taxA, x.taxT, x.diff };
}

PlayerState GetPlayerState(int32_t p)
{
    LOCK;
    return playerState(p);
}

PlayerState GetPlayerStateForCurrentPlayer()
{
    LOCK;
    return playerState(g.active);
}

void SetPlayerDifficultyLevel(int32_t p, int32_t difficulty)
{
    LOCK;
    if (p >= 0 && p < NumSeats)
        g.p[p].diff = difficulty;
}

void SetPlayerState(PlayerState s)
{
    LOCK;
    if (s.Id < 0 || s.Id >= NumSeats)
        return;
    Player& x = g.p[s.Id];
    x.credits = s.NumCredits;
    x.taxA = s.NumActiveTaxies;
    x.taxT = s.NumTotalTaxies;
    x.diff = s.DifficultyLevel;
}

void SetTutorialMode(int32_t isInTutorial)
{
    LOCK;
    tutorial = isInTutorial != 0;
}

int32_t GetTutorialMode()
{
    LOCK;
    return tutorial;
}

int32_t GetHarvesterIncome()
{
    LOCK;
    return g.income(g.active);
}

// -1 while two or more seats are alive (or none ever was).
int32_t GetWinnerPlayerIndex()
{
    LOCK;
    return g.winner;
}

// Exactly five flags, no count: 1 for an alive seat; slot 0 (neutral) is 0.
const int32_t* GetAlivePlayerIndexes()
{
    LOCK;
    for (int s = 0; s < NumSeats; s++)
        bufAlive[s] = g.alive[s] ? 1 : 0;
    return bufAlive;
}

// Map.Distance; 0 for an index off the grid, as Map.Distance answers for a missing tile.
int32_t GetDistance(int32_t a, int32_t b)
{
    LOCK;
    return inGrid(a) && inGrid(b) ? g.dist(a, b) : 0;
}

// By distance alone (1 to CannonRange), whatever stands on either tile.
int32_t IsInCannonRange(int32_t cannonTile, int32_t targetTile)
{
    LOCK;
    return inGrid(cannonTile) && inGrid(targetTile) && g.inCannonRange(cannonTile, targetTile);
}

// The standing tiles in range of any tile i, without i.
const int32_t* GetTileIndexSetInCannonRange(int32_t i)
{
    LOCK;
    return result(bufCannon, g.inCannonRange(i));
}

// The standing neighbours of i.
const int32_t* GetConnectedTileIndexes(int32_t i)
{
    LOCK;
    return result(bufConnected, g.neighbours(i));
}

// No general query is read by the scripts: every one answers an empty set.
const int32_t* GetQueryResultGeneral(int32_t)
{
    LOCK;
    return result(bufGeneral, {});
}

// TilesOwnedBy (0): p's standing tiles; the other queries answer an empty set.
const int32_t* GetQueryResultPerPlayer(int32_t query, int32_t p)
{
    LOCK;
    return result(bufPlayer, query == 0 ? g.tilesOf(p) : std::vector<int>());
}

// TilesReachableOnFoot (0), as MoveSoldiers checks it; the other queries answer an empty set.
const int32_t* GetQueryResultPerTile(int32_t query, int32_t i)
{
    LOCK;
    return result(bufTile, query == 0 ? g.reachableOnFoot(i) : std::vector<int>());
}

// ConstructableType X: p's standing tiles whose X count is above 0.
const int32_t* GetQueryResultConstructable(int32_t query, int32_t p)
{
    LOCK;
    static int Tile::*const fields[] = { &Tile::solA, &Tile::harvA, &Tile::barA, &Tile::canA, &Tile::shA,
        &Tile::sol, &Tile::harv, &Tile::bar, &Tile::can, &Tile::sh, &Tile::built };
    return result(bufConstructable,
        query >= 0 && query < 11 ? g.tilesOf(p, fields[query]) : std::vector<int>());
}

// Writes the live state as a level file that Init and LevelInfo read back.
void WriteGameToFile(const char* fileName)
{
    LOCK;
    if (!fileName)
        return;
    std::ofstream(fileName, std::ios::binary) << writeLevel(g, extras, (int)elapsed());
}
}
