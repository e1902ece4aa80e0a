// libAI: the game's native rules library (world state, actions, queries, computer player).
// The C# side reaches it through [DllImport("libAI")]; api.cpp holds the exports.
#pragma once
#include <atomic>
#include <cstdint>
#include <string>
#include <utility>
#include <vector>

// Marshalled structs: all int32 in the C# declaration order (Action.cs, TileState.cs,
// PlayerState.cs).
struct Action { int32_t type, number, source, target; };
struct TileState
{
    int32_t Index, NumLayers, NumPlayerIndex, NumActiveSoldiers, NumActiveHarvesters,
        NumActiveBarracks, NumActiveCannons, NumActiveShells, NumTotalSoldiers, NumTotalHarvesters,
        NumTotalBarracks, NumTotalCannons, NumTotalShells, NumBuiltSoldiersInTurn;
};
struct PlayerState { int32_t Id, NumCredits, NumActiveTaxies, NumTotalTaxies, DifficultyLevel; };

// ActionTypes.cs
enum ActionType
{
    BuildBarrack, BuildCannon, BuildHarvester, BuildShells, BuildSoldiers, BuildTaxies,
    PowerHarvest, MoveSoldiers, UseShells, UseTaxi, EndTurn, EnumEnd, Cancel, Wait, Harvest
};
enum Difficulty { Beginner, Skilled, Expert, Human };

const int NumTiles = 121, NumSeats = 5;
const int HarvesterPrice = 5, BarrackPrice = 10, CannonPrice = 25, SoldierPrice = 2,
    ShellPrice = 20, TaxiPrice = 50;                         // Map.cs:30-35
const int MaxSoldiers = 16, MaxBuiltPerTurn = 8, MaxShells = 9, MaxTaxies = 3;
const int TurnIncome = 10, HarvestPerTile = 2;               // BuildHarvesterTutorialDetector.cs:90
// Open rules (the callers leave them undecided):
const int StartCredits = 20;   // not in the level file; enough for an armory and walkers
const int PowerHarvestPerLayer = 2; // same rate as the harvest: 2 credits per layer removed
const int CannonRange = 5;     // FireCannonTutorialDetector fires 92 -> 65 (distance 5, 10-wide)
const int ShellKills = 5;      // CannonAnim.cs:171 removes 5 walkers per shell

struct Tile
{
    int layers = 0, owner = 0, sol = 0, solA = 0, harv = 0, harvA = 0, bar = 0, barA = 0,
        can = 0, canA = 0, sh = 0, shA = 0, built = 0;
};
struct Player { int credits = 0, taxA = 0, taxT = 0, diff = Beginner; };

struct World
{
    Tile t[NumTiles];
    Player p[NumSeats];
    int active = 0, round = 0, width = 11, winner = -1;
    bool alive[NumSeats] = {};
    int nb[NumTiles][6] = {}, nbn[NumTiles] = {};   // grid neighbours, standing or not

    void setWidth(int w);
    bool standing(int i) const { return i > 0 && i < NumTiles && t[i].layers > 0; }
    int dist(int a, int b) const;
    std::vector<int> neighbours(int i) const;       // standing neighbours
    std::vector<int> chain(int i) const;            // 1-layer tiles chained to i, without i
    std::vector<int> reachableOnFoot(int s) const;
    bool inCannonRange(int cannon, int target) const;   // by distance alone, 1 to CannonRange
    std::vector<int> inCannonRange(int i) const;
    std::vector<int> harvestTiles(int seat) const;  // harvester tiles and their neighbours
    int income(int seat) const;
    // The seat's standing tiles whose `what` count is above 0 (by default all of them).
    std::vector<int> tilesOf(int seat, int Tile::*what = &Tile::layers) const;

    static int cost(const Action& a);
    bool valid(const Action& a) const;              // every rule but the price
    bool canAfford(const Action& a) const { return cost(a) == 0 || p[active].credits >= cost(a); }
    bool canExecute(const Action& a) const { return valid(a) && canAfford(a); }
    bool execute(const Action& a);

    void collapse(int i) { t[i] = Tile(); }
    void takeOver(int i, int seat);
    void startTurn(int seat);
    void updateAlive();
};

// A tiny XML reader/writer, just what the level files need.
struct XNode
{
    std::string name;
    std::vector<std::pair<std::string, std::string>> attrs;
    std::vector<XNode> kids;
    const std::string* attr(const char* n) const;
    const XNode* child(const char* n) const;
    int intAttr(const char* n, int def) const;
};
bool parseXml(const char* text, XNode& root);

// Level data kept for WriteGameToFile besides the world.
struct LevelExtras
{
    std::string fileName, tileDistance = "27.5", number = "1", action = "Start";
    std::string pos[NumTiles][3];
    std::string seatName[NumSeats];
};
bool loadLevel(const char* xml, bool tutorial, World& w, LevelExtras& ex, double& timeElapsed);
std::string writeLevel(const World& w, const LevelExtras& ex, int timeElapsed);

// Computer player: plans a turn for w.active on w (a private copy), ends with EndTurn.
std::vector<Action> planTurn(World w, uint64_t seed, int maxActions, const std::atomic<bool>& abort);
