// The rules: topology, actions and their checks, end of turn, elimination and the winner.
#include "libai.h"
#include <algorithm>
#include <cstdlib>

void World::setWidth(int w)
{
    width = w;
    for (int i = 0; i < NumTiles; i++)
    {
        nbn[i] = 0;
        for (int j = 0; j < NumTiles; j++)
            if (dist(i, j) == 1 && nbn[i] < 6)
                nb[i][nbn[i]++] = j;
    }
}

// Map.Distance (Map.cs:5276): odd rows sit half a column to the left. Columns are doubled here
// so the arithmetic stays in integers.
int World::dist(int a, int b) const
{
    int ra = a / width, rb = b / width;
    int xa = 2 * (a % width) - ra % 2, xb = 2 * (b % width) - rb % 2;
    int dr = std::abs(ra - rb), dc = std::abs(xa - xb) - dr;
    return dr + (dc > 0 ? dc / 2 : 0);
}

std::vector<int> World::neighbours(int i) const
{
    std::vector<int> r;
    if (i < 0 || i >= NumTiles)
        return r;
    for (int k = 0; k < nbn[i]; k++)
        if (standing(nb[i][k]))
            r.push_back(nb[i][k]);
    return r;
}

// Map.Chain: every 1-layer tile linked to i through 1-layer tiles.
std::vector<int> World::chain(int i) const
{
    std::vector<int> r;
    bool seen[NumTiles] = {};
    seen[i] = true;
    std::vector<int> todo{ i };
    while (!todo.empty())
    {
        int v = todo.back();
        todo.pop_back();
        for (int n : neighbours(v))
            if (!seen[n] && t[n].layers == 1)
            {
                seen[n] = true;
                r.push_back(n);
                todo.push_back(n);
            }
    }
    return r;
}

// ScriptedAI.CalculateTilesInMoveRange: own tiles up to 3 steps through own land, and the
// foreign tiles next to the source.
std::vector<int> World::reachableOnFoot(int s) const
{
    std::vector<int> r;
    if (!standing(s))
        return r;
    int depth[NumTiles];
    std::fill(depth, depth + NumTiles, -1);
    depth[s] = 0;
    std::vector<int> queue{ s };
    for (size_t q = 0; q < queue.size(); q++)
    {
        int v = queue[q];
        for (int n : neighbours(v))
        {
            if (depth[n] != -1)
                continue;
            if (t[n].owner == t[s].owner)
            {
                depth[n] = depth[v] + 1;
                r.push_back(n);
                if (depth[n] < 3)
                    queue.push_back(n);
            }
            else if (v == s)
            {
                depth[n] = 1;
                r.push_back(n);
            }
        }
    }
    return r;
}

bool World::inCannonRange(int cannon, int target) const
{
    return cannon != target && dist(cannon, target) <= CannonRange;
}

std::vector<int> World::inCannonRange(int i) const
{
    std::vector<int> r;
    if (i < 0 || i >= NumTiles)
        return r;
    for (int j = 1; j < NumTiles; j++)
        if (standing(j) && inCannonRange(i, j))
            r.push_back(j);
    return r;
}

// Map.AnimateHarvest: each harvester tile and each neighbour of one, once.
std::vector<int> World::harvestTiles(int seat) const
{
    std::vector<int> r;
    bool seen[NumTiles] = {};
    auto add = [&](int i) { if (!seen[i]) { seen[i] = true; r.push_back(i); } };
    for (int i : tilesOf(seat, &Tile::harv))
    {
        add(i);
        for (int n : neighbours(i))
            add(n);
    }
    return r;
}

int World::income(int seat) const
{
    return seat > 0 ? TurnIncome + HarvestPerTile * (int)harvestTiles(seat).size() : 0;
}

std::vector<int> World::tilesOf(int seat, int Tile::*what) const
{
    std::vector<int> r;
    for (int i = 1; i < NumTiles; i++)
        if (standing(i) && t[i].owner == seat && t[i].*what > 0)
            r.push_back(i);
    return r;
}

int World::cost(const Action& a)
{
    int n = std::max(0, (int)a.number);
    switch (a.type)
    {
    case BuildHarvester: return HarvesterPrice;
    case BuildBarrack: return BarrackPrice;
    case BuildCannon: return CannonPrice;
    case BuildShells: return ShellPrice * n;
    case BuildSoldiers: return SoldierPrice * n;
    case BuildTaxies: return TaxiPrice * n;
    default: return 0;
    }
}

bool World::valid(const Action& a) const
{
    if (winner != -1)
        return false;   // a finished game takes no more actions
    if (a.type == EndTurn)
        return true;
    if (a.type < 0 || a.type > EndTurn || active < 1)
        return false;   // Wait, Cancel, EnumEnd, Harvest; seat 0 plays nothing
    int s = a.source, n = a.number;
    if (!standing(s) || t[s].owner != active)
        return false;
    const Tile& src = t[s];
    switch (a.type)
    {
    case BuildHarvester: return src.harv == 0;
    case BuildBarrack: return src.bar == 0;
    case BuildCannon: return src.can == 0;
    case BuildShells: return n >= 1 && src.canA > 0 && src.sh + n <= MaxShells;
    case BuildSoldiers:
        return n >= 1 && src.barA > 0 && src.sol + n <= MaxSoldiers && src.built + n <= MaxBuiltPerTurn;
    // Number is how many carriers to add (the UI sends 1), up to 3 a seat.
    case BuildTaxies: return n >= 1 && src.barA > 0 && p[active].taxT + n <= MaxTaxies;
    case PowerHarvest: return src.harvA > 0;
    case MoveSoldiers:
    case UseTaxi:
    {
        int tg = a.target;
        if (n < 1 || src.solA < n || !standing(tg) || tg == s)
            return false;
        if (t[tg].owner == active && t[tg].sol + n > MaxSoldiers)
            return false;
        if (a.type == UseTaxi)
            return p[active].taxA > 0;
        std::vector<int> r = reachableOnFoot(s);
        return std::find(r.begin(), r.end(), tg) != r.end();
    }
    case UseShells:
        return n >= 1 && src.canA > 0 && src.shA >= n && standing(a.target) && inCannonRange(s, a.target);
    default: return false;
    }
}

// A tile changing hands keeps its buildings and shells, inactive; its walkers are gone
// (Map.ChangeOwner). A tile going neutral keeps nothing but its layers.
void World::takeOver(int i, int seat)
{
    Tile& x = t[i];
    x.owner = seat;
    x.sol = x.solA = x.built = x.harvA = x.barA = x.canA = x.shA = 0;
    if (seat == 0)
        x.harv = x.bar = x.can = x.sh = 0;
}

bool World::execute(const Action& a)
{
    if (!canExecute(a))
        return false;
    if (a.type == EndTurn)
    {
        // The next alive seat in order; a seat that dies by its own harvest passes the turn on.
        for (int guard = 0; guard < NumSeats; guard++)
        {
            int next = 0;
            for (int k = 1; k <= 4 && !next; k++)
            {
                int c = (active + k - 1) % 4 + 1;
                if (alive[c])
                    next = c;
            }
            if (!next)
                break;
            if (active == 0 || next <= active)
                round++;
            active = next;
            startTurn(next);
            updateAlive();
            if (alive[next])
                break;
        }
        return true;
    }
    Tile& src = t[a.source];
    Player& pl = p[active];
    pl.credits -= cost(a);
    int n = a.number;
    switch (a.type)
    {
    case BuildHarvester: src.harv = 1; break;
    case BuildBarrack: src.bar = 1; break;
    case BuildCannon: src.can = 1; break;
    case BuildShells: src.sh += n; break;
    case BuildSoldiers: src.sol += n; src.built += n; break;
    case BuildTaxies: pl.taxT += n; break;
    case PowerHarvest:
    {
        // The tile collapses, its 1-layer chain with it (read before anything drops), and every
        // other neighbour loses a layer (ActionManager.cs:151-190).
        int removed = src.layers;
        std::vector<int> ch = chain(a.source), nbs = neighbours(a.source);
        collapse(a.source);
        for (int c : ch)
        {
            removed += t[c].layers;
            collapse(c);
        }
        for (int x : nbs)
            if (standing(x))
            {
                removed++;
                if (--t[x].layers == 0)
                    collapse(x);
            }
        pl.credits += PowerHarvestPerLayer * removed;
        break;
    }
    case MoveSoldiers:
    case UseTaxi:
    {
        Tile& tg = t[a.target];
        src.sol -= n;
        src.solA -= n;
        if (a.type == UseTaxi)
            pl.taxA--;
        if (tg.owner == active)
            tg.sol += n;
        else if (n >= tg.sol)
        {
            // Map.PutDownSoldiers: a tie captures; the survivors stand inactive.
            int left = n - tg.sol;
            takeOver(a.target, active);
            tg.sol = left;
        }
        else
        {
            tg.sol -= n;
            tg.solA = std::min(tg.solA, tg.sol);
        }
        break;
    }
    case UseShells:
        // Shell by shell: 5 walkers and a layer each; the last layer takes the 1-layer chain
        // along (CannonAnim.cs:171-177). Shells stop once the target is gone.
        for (int k = 0; k < n && standing(a.target); k++)
        {
            Tile& tg = t[a.target];
            src.sh--;
            src.shA--;
            tg.sol = std::max(0, tg.sol - ShellKills);
            tg.solA = std::min(tg.solA, tg.sol);
            if (tg.layers == 1)
            {
                for (int c : chain(a.target))
                    collapse(c);
                collapse(a.target);
            }
            else
                tg.layers--;
        }
        break;
    }
    updateAlive();
    return true;
}

// The turn of `seat` begins: its harvest lowers its harvester tiles and their neighbours by one
// (collapsing those at 0), it earns 10 plus 2 per lowered tile, and all it has becomes active.
void World::startTurn(int seat)
{
    p[seat].credits += income(seat);
    for (int i : harvestTiles(seat))
        if (--t[i].layers <= 0)
            collapse(i);
    for (int i : tilesOf(seat))
    {
        Tile& x = t[i];
        x.solA = x.sol;
        x.harvA = x.harv;
        x.barA = x.bar;
        x.canA = x.can;
        x.shA = x.sh;
        x.built = 0;
    }
    p[seat].taxA = p[seat].taxT;
}

// Elimination (open rule): a seat is out when it has no standing tile, or when it has no walker,
// no armory and fewer credits than an armory and a walker cost. Its standing tiles, credits and
// carriers (up to 3) go to the active seat (Map.LootTiles, the loot panel); without an alive
// active seat its tiles turn neutral. The winner is the last seat alive; when the last ones fall
// together, the active seat if it was among them, else the lowest of them.
void World::updateAlive()
{
    bool before[NumSeats], out[NumSeats] = {};
    std::copy(alive, alive + NumSeats, before);
    for (int s = 1; s < NumSeats; s++)
        if (alive[s] && (tilesOf(s).empty() || (tilesOf(s, &Tile::sol).empty()
            && tilesOf(s, &Tile::bar).empty() && p[s].credits < BarrackPrice + SoldierPrice)))
            out[s] = true, alive[s] = false;
    int looter = (active > 0 && alive[active]) ? active : 0;
    for (int s = 1; s < NumSeats; s++)
    {
        if (!out[s])
            continue;
        for (int i : tilesOf(s))
            takeOver(i, looter);
        if (looter)
        {
            Player &l = p[looter], &d = p[s];
            l.credits += d.credits;
            l.taxT += std::min(d.taxT, MaxTaxies - l.taxT);
            d.credits = d.taxA = d.taxT = 0;
        }
    }
    if (winner != -1)
        return;
    int count = 0, last = -1;
    for (int s = 1; s < NumSeats; s++)
        if (alive[s])
            count++, last = s;
    if (count == 1)
        winner = last;
    else if (count == 0)
        for (int s = NumSeats - 1; s >= 1; s--)
            if (before[s])
                winner = (active > 0 && before[active]) ? active : s;
}
