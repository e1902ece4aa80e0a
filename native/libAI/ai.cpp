// The computer player. It plans one turn on its own copy of the world, so every action it lists
// is legal after the ones before it, and it ends with EndTurn. After ScriptedAI.CreateAIMoves:
// shoot, capture what it can take, bring walkers to the front and out of collapsing land, then
// build (armories, harvesters, carriers, walkers). Difficulty: Beginner attacks with a wider
// margin and all its walkers, skips chances, builds one armory and few walkers, and never flies;
// Skilled plays the plain plan with carriers; Expert adds cannons, shells and power harvests.
// A Human seat (a player who left) plays as Skilled.
#include "libai.h"
#include <algorithm>

namespace
{
struct Planner
{
    World w;
    int me, diff, budget;
    uint64_t rng;
    const std::atomic<bool>& abort;
    std::vector<Action> plan;

    int rand(int n)
    {
        rng += 0x9E3779B97F4A7C15ull;   // splitmix64
        uint64_t z = rng;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ull;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBull;
        return n > 0 ? (int)((z ^ (z >> 31)) % (uint64_t)n) : 0;
    }

    bool done() const { return abort.load() || (int)plan.size() >= budget - 1; }

    // Runs the action on the copy and keeps it, unless it is illegal or would end the seat.
    bool act(int type, int n, int s, int t = 0)
    {
        Action a{ type, n, s, t };
        if (done() || !w.canExecute(a))
            return false;
        World before = w;
        w.execute(a);
        if (!w.alive[me])
        {
            w = before;
            return false;
        }
        plan.push_back(a);
        return true;
    }

    const Tile& T(int i) const { return w.t[i]; }
    bool mine(int i) const { return w.standing(i) && T(i).owner == me; }
    bool enemy(int i) const { return w.standing(i) && T(i).owner != me && T(i).owner != 0; }
    std::vector<int> myTiles() const { return w.tilesOf(me); }
    int threat(int i, int except = 0) const
    {
        int m = 0;
        for (int n : w.neighbours(i))
            if (enemy(n) && n != except)
                m = std::max(m, T(n).sol + 1);
        return m;
    }
    bool border(int i) const
    {
        for (int n : w.neighbours(i))
            if (!mine(n))
                return true;
        return false;
    }
    // ScriptedAI.IsTileCriticalAndWithinAutoHarvestRange: the next harvest takes it.
    bool doomed(int i) const
    {
        if (T(i).layers != 1)
            return false;
        if (T(i).harv)
            return true;
        for (int n : w.neighbours(i))
            if (T(n).harv)
                return true;
        return false;
    }
    int value(int i) const { return 12 * (T(i).harv + T(i).bar + T(i).can) + 3 * T(i).sh; }

    void shoot()
    {
        for (int s : myTiles())
            while (T(s).canA && T(s).shA > 0 && !done())
            {
                int best = 0, bestScore = diff == Expert ? 5 : 9;
                for (int t : w.inCannonRange(s))
                {
                    if (!enemy(t))
                        continue;
                    int score = std::min(T(t).sol, ShellKills) * 2 + value(t) / 2 + rand(3);
                    if (T(t).layers == 1)   // the last layer: it falls with its chain
                    {
                        score += 8 + value(t);
                        for (int c : w.chain(t))
                            score += mine(c) ? -15 : enemy(c) ? 5 + value(c) : 0;
                    }
                    if (score > bestScore)
                        best = t, bestScore = score;
                }
                if (!best || !act(UseShells, 1, s, best))
                    break;
            }
    }

    // Captures what a source can take and hold: on foot, or by carrier anywhere off foot reach.
    // A full tile (16) is taken by a tie when Skilled or Expert.
    void attack(bool byTaxi)
    {
        while (!done())
        {
            int bs = 0, bt = 0, bn = 0, bestScore = 0;
            for (int s : myTiles())
            {
                if (T(s).solA == 0)
                    continue;
                std::vector<int> foot = w.reachableOnFoot(s), targets = foot;
                if (byTaxi)
                {
                    targets.clear();
                    for (int t = 1; t < NumTiles; t++)
                        if (w.standing(t) && std::find(foot.begin(), foot.end(), t) == foot.end())
                            targets.push_back(t);
                }
                for (int t : targets)
                {
                    if (mine(t))
                        continue;
                    int need = T(t).sol + (diff == Beginner ? 2 : 1);
                    if (need > MaxSoldiers && diff > Beginner)
                        need = T(t).sol;
                    if (T(s).solA < need)
                        continue;
                    int score = (T(t).owner ? 30 : 10) + value(t) + 2 * T(t).layers + rand(5)
                        - (doomed(t) ? 25 : 0);
                    // Beginner sends all; the others keep what holds the source and send the rest.
                    int send = std::max(need, T(s).solA - threat(s, t));
                    if (score > bestScore)
                        bs = s, bt = t, bestScore = score, bn = diff == Beginner ? T(s).solA : send;
                }
            }
            if (!bs || (diff == Beginner && rand(3) == 0))
                return;
            if (!act(byTaxi ? UseTaxi : MoveSoldiers, bn, bs, bt) || (byTaxi && !w.p[me].taxA))
                return;
        }
    }

    // No walker of the seat can reach a tile that is not its own.
    bool landlocked() const
    {
        for (int s : myTiles())
            for (int t : w.reachableOnFoot(s))
                if (!mine(t))
                    return false;
        return true;
    }

    // Walkers leave land that the next harvest takes, and inland walkers walk toward the front
    // (the own tile nearest to foreign land, counted in steps through own land).
    void regroup()
    {
        int front[NumTiles];
        std::fill(front, front + NumTiles, 99);
        std::vector<int> queue;
        for (int i : myTiles())
            if (border(i))
                front[i] = 0, queue.push_back(i);
        for (size_t q = 0; q < queue.size(); q++)
            for (int n : w.neighbours(queue[q]))
                if (mine(n) && front[n] == 99)
                    front[n] = front[queue[q]] + 1, queue.push_back(n);
        for (int s : myTiles())
        {
            int n = T(s).solA;
            bool leave = doomed(s);
            if (!n || done() || (!leave && (front[s] == 0 || diff == Beginner)))
                continue;
            int best = 0, bestScore = -1000;
            for (int t : w.reachableOnFoot(s))
            {
                if (!mine(t) || doomed(t) || T(t).sol >= MaxSoldiers || (!leave && front[t] >= front[s]))
                    continue;
                int score = threat(t) * 3 - front[t] * 10 + T(t).layers + rand(3);
                if (score > bestScore)
                    best = t, bestScore = score;
            }
            if (best)
                act(MoveSoldiers, std::min(n, MaxSoldiers - T(best).sol), s, best);
        }
    }

    // A harvester whose tile falls at the next harvest anyway is blown up for its credits.
    void powerHarvest()
    {
        for (int s : myTiles())
        {
            if (!T(s).harvA || T(s).layers != 1 || T(s).sol > 0)
                continue;
            int gain = 0;
            for (int c : w.chain(s))
                gain += mine(c) ? -10 : enemy(c) ? 3 : 0;
            if (gain >= 0)
                act(PowerHarvest, 1, s);
        }
    }

    int bestTile(int (Planner::*score)(int) const)
    {
        int best = 0, bestScore = 0;
        for (int i : myTiles())
        {
            int sc = (this->*score)(i);
            if (sc > 0 && (sc = sc * 4 + rand(4)) > bestScore)
                best = i, bestScore = sc;
        }
        return best;
    }
    int barrackSpot(int i) const
    {
        return T(i).bar || doomed(i) ? 0 : 1 + T(i).layers * 2 + (border(i) ? 0 : 3) - threat(i);
    }
    int harvesterSpot(int i) const
    {
        if (T(i).harv || T(i).layers < 2)
            return 0;
        int sc = T(i).layers;
        for (int n : w.neighbours(i))
            sc += !mine(n) ? 3 : T(n).layers == 1 ? -4 : T(n).harv ? -2 : 0;
        return sc - (T(i).bar || T(i).can ? 3 : 0);
    }
    int cannonSpot(int i) const
    {
        if (T(i).can || T(i).layers < 2)
            return 0;
        int sc = 0;
        for (int t : w.inCannonRange(i))
            sc += enemy(t);
        return sc;
    }

    int count(int Tile::*field) const { return (int)w.tilesOf(me, field).size(); }
    int credits() const { return w.p[me].credits; }

    void build()
    {
        // One armory, and more while the credits outgrow what the armories can spend.
        while ((!count(&Tile::bar) || (diff > Beginner && credits() >= 40 * count(&Tile::bar))) && !done())
            if (!act(BuildBarrack, 1, bestTile(&Planner::barrackSpot)))
                break;
        int wantHarvesters = diff == Expert && myTiles().size() >= 3 ? 2 : 1;
        while (count(&Tile::harv) < wantHarvesters && credits() >= HarvesterPrice + 2 * diff && !done())
            if (!act(BuildHarvester, 1, bestTile(&Planner::harvesterSpot)))
                break;
        if (diff == Expert)
        {
            if (!count(&Tile::can) && credits() >= CannonPrice + ShellPrice)
                act(BuildCannon, 1, bestTile(&Planner::cannonSpot));
            for (int s : myTiles())
                if (T(s).canA && credits() >= ShellPrice + 10)
                    act(BuildShells, std::min({ 2, credits() / ShellPrice, 3 - T(s).sh }), s);
        }
        // Carriers: a first one when landlocked or well off, up to 3 when rich (Expert).
        int taxies = w.p[me].taxT;
        if (diff > Beginner && ((!taxies && (credits() >= TaxiPrice + 20 || landlocked()))
            || (diff == Expert && credits() >= 2 * TaxiPrice)))
            for (int s : myTiles())
                if (T(s).barA && act(BuildTaxies, 1, s))
                    break;
        std::vector<int> barracks;
        for (int s : myTiles())
            if (T(s).barA)
                barracks.push_back(s);
        std::stable_sort(barracks.begin(), barracks.end(),
            [&](int a, int b) { return threat(a) > threat(b); });
        for (int s : barracks)
        {
            int n = std::min({ MaxSoldiers - T(s).sol, MaxBuiltPerTurn - T(s).built, credits() / SoldierPrice });
            if (diff == Beginner)
                n = std::min(n, 2 + rand(3));
            if (n > 0)
                act(BuildSoldiers, n, s);
        }
    }
};
}

std::vector<Action> planTurn(World w, uint64_t seed, int maxActions, const std::atomic<bool>& abort)
{
    int me = w.active, diff = w.p[me].diff;
    Planner pl{ w, me, diff < Beginner || diff > Expert ? Skilled : diff, std::max(2, maxActions),
        seed ^ ((uint64_t)w.round << 32) ^ (uint64_t)me * 0x2545F4914F6CDD1Dull, abort, {} };
    if (me > 0 && w.alive[me])
    {
        if (pl.diff > Beginner)
            pl.shoot();
        pl.attack(false);
        if (pl.diff > Beginner && pl.w.p[me].taxA > 0)
            pl.attack(true);
        pl.regroup();
        if (pl.diff == Expert)
            pl.powerHarvest();
        pl.build();
    }
    pl.plan.push_back(Action{ EndTurn, 1, 0, 0 });
    return pl.plan;
}
