// The level XML as LevelInfo.cs reads it: a tiny reader, the loader and the writer.
#include "libai.h"
#include <algorithm>
#include <cctype>
#include <cstdint>
#include <cstdlib>
#include <cstring>

const std::string* XNode::attr(const char* n) const
{
    for (auto& a : attrs)
        if (a.first == n)
            return &a.second;
    return nullptr;
}

const XNode* XNode::child(const char* n) const
{
    for (auto& k : kids)
        if (k.name == n)
            return &k;
    return nullptr;
}

// Like int.TryParse in Extensions.GetAttribute(node, name, int): the default when the text is
// not a whole int32 (spaces around it allowed).
static int toInt(const std::string& v, int def)
{
    const char* s = v.c_str();
    while (isspace((unsigned char)*s))
        s++;
    char* end;
    long long r = strtoll(s, &end, 10);
    if (end == s || r < INT32_MIN || r > INT32_MAX)
        return def;
    while (isspace((unsigned char)*end))
        end++;
    return *end ? def : (int)r;
}

int XNode::intAttr(const char* n, int def) const
{
    const std::string* v = attr(n);
    return v ? toInt(*v, def) : def;
}

namespace
{
struct Reader
{
    const char* s;

    bool at(const char* p) const { return strncmp(s, p, strlen(p)) == 0; }
    bool skipPast(const char* end)
    {
        const char* e = strstr(s, end);
        s = e ? e + strlen(end) : s + strlen(s);
        return e != nullptr;
    }
    void spaces() { while (isspace((unsigned char)*s)) s++; }

    // Skips text, comments, processing instructions, CDATA and a DOCTYPE; stops at a tag.
    bool toTag()
    {
        for (;;)
        {
            while (*s && *s != '<')
                s++;
            if (!*s)
                return false;
            if (at("<!--")) { if (!skipPast("-->")) return false; }
            else if (at("<![CDATA[")) { if (!skipPast("]]>")) return false; }
            else if (at("<?")) { if (!skipPast("?>")) return false; }
            else if (at("<!"))
            {
                int depth = 0;
                for (; *s && !(*s == '>' && depth == 0); s++)
                    depth += (*s == '[') - (*s == ']');
                if (*s) s++;
            }
            else
                return true;
        }
    }

    static void utf8(std::string& o, unsigned long c)
    {
        if (c < 0x80) o += (char)c;
        else if (c < 0x800) { o += (char)(0xC0 | c >> 6); o += (char)(0x80 | (c & 63)); }
        else if (c < 0x10000) { o += (char)(0xE0 | c >> 12); o += (char)(0x80 | (c >> 6 & 63)); o += (char)(0x80 | (c & 63)); }
        else { o += (char)(0xF0 | c >> 18); o += (char)(0x80 | (c >> 12 & 63)); o += (char)(0x80 | (c >> 6 & 63)); o += (char)(0x80 | (c & 63)); }
    }

    static std::string decode(const std::string& v)
    {
        static const char* names[][2] = { { "lt;", "<" }, { "gt;", ">" }, { "amp;", "&" }, { "quot;", "\"" }, { "apos;", "'" } };
        std::string o;
        for (size_t i = 0; i < v.size(); i++)
        {
            if (v[i] != '&') { o += v[i]; continue; }
            const char* p = v.c_str() + i + 1;
            bool done = false;
            for (auto& n : names)
                if (!strncmp(p, n[0], strlen(n[0])))
                {
                    o += n[1];
                    i += strlen(n[0]);
                    done = true;
                    break;
                }
            if (!done && *p == '#')
            {
                char* end;
                unsigned long c = p[1] == 'x' ? strtoul(p + 2, &end, 16) : strtoul(p + 1, &end, 10);
                if (*end == ';') { utf8(o, c); i = end - v.c_str(); done = true; }
            }
            if (!done)
                o += '&';
        }
        return o;
    }

    std::string name()
    {
        const char* b = s;
        while (*s && !isspace((unsigned char)*s) && !strchr("/>=", *s))
            s++;
        return std::string(b, s);
    }

    // At '<' of a start tag: reads the element and all inside it.
    bool element(XNode& n)
    {
        s++;
        n.name = name();
        if (n.name.empty())
            return false;
        for (;;)
        {
            spaces();
            if (at("/>")) { s += 2; return true; }
            if (*s == '>') { s++; break; }
            std::string an = name();
            spaces();
            if (an.empty() || *s != '=')
                return false;
            s++;
            spaces();
            char q = *s;
            if (q != '"' && q != '\'')
                return false;
            const char* e = strchr(s + 1, q);
            if (!e)
                return false;
            n.attrs.emplace_back(an, decode(std::string(s + 1, e)));
            s = e + 1;
        }
        for (;;)
        {
            if (!toTag())
                return false;
            if (at("</"))
                return skipPast(">");
            n.kids.emplace_back();
            if (!element(n.kids.back()))
                return false;
        }
    }
};

std::string esc(const std::string& v)
{
    std::string o;
    for (char c : v)
        switch (c)
        {
        case '&': o += "&amp;"; break;
        case '<': o += "&lt;"; break;
        case '>': o += "&gt;"; break;
        case '"': o += "&quot;"; break;
        default: o += c;
        }
    return o;
}

std::string localName(const std::string& n)
{
    size_t c = n.find(':');
    return c == std::string::npos ? n : n.substr(c + 1);
}
}

bool parseXml(const char* text, XNode& root)
{
    Reader r{ text };
    if (!strncmp(r.s, "\xEF\xBB\xBF", 3))
        r.s += 3;
    return r.toTag() && !r.at("</") && r.element(root);
}

// Reads Record/Map/Tile as LevelInfo and TileProperty do. Tiles without layers are absent, and
// tile 0 is never played (ActionManager reads index 0 as "no tile"). Neutral tiles hold nothing
// (Map.AddWalkers and AddBarrack ignore them). Optional extras written by writeLevel: the
// Map@ActivePlayer, NrUnits@Built and Record/Players.
bool loadLevel(const char* xml, bool tutorial, World& w, LevelExtras& ex, double& timeElapsed)
{
    XNode root;
    w = World();
    w.setWidth(tutorial ? 10 : 11);   // tutorial maps lie on a 10-wide grid (Tile.cs:75-78)
    ex = LevelExtras();
    if (!xml || !parseXml(xml, root) || root.name != "Record" || !root.child("Map"))
        return false;
    const XNode& map = *root.child("Map");
    if (auto v = root.attr("LevelFilename")) ex.fileName = *v;
    if (auto v = root.attr("TileDistance")) ex.tileDistance = *v;
    if (auto v = map.attr("Number")) ex.number = *v;
    if (auto v = map.attr("Action")) ex.action = *v;
    timeElapsed = map.intAttr("TimeElapsed", 0);
    w.round = map.intAttr("Round", 0);
    for (int s = 1; s < NumSeats; s++)
        w.p[s].credits = StartCredits;
    for (const XNode& k : map.kids)
    {
        const XNode* layers = k.child("NrLayers");
        const std::string* name = k.attr("Name");
        if (localName(k.name) != "Tile" || !layers || layers->intAttr("Value", 0) <= 0 || !name
            || name->compare(0, 9, "Province_") != 0)
            continue;
        int idx = toInt(name->substr(9), 0) - 1;
        if (idx < 1 || idx >= NumTiles)
            continue;
        Tile x;
        x.layers = layers->intAttr("Value", 0);
        const XNode* f = k.child("Faction");
        x.owner = f ? f->intAttr("Id", 0) : 0;
        if (x.owner < 0 || x.owner >= NumSeats)
            x.owner = 0;
        if (f && f->attr("Name") && ex.seatName[x.owner].empty())
            ex.seatName[x.owner] = *f->attr("Name");
        auto count = [&](const char* el, int max, int& total, int& act) {
            const XNode* e = k.child(el);
            total = e ? std::clamp(e->intAttr("Value", 0), 0, max) : 0;
            act = e ? std::clamp(e->intAttr("Active", 0), 0, total) : 0;
        };
        if (x.owner > 0)
        {
            count("NrUnits", MaxSoldiers, x.sol, x.solA);
            count("NrRefineries", 1, x.harv, x.harvA);
            count("NrBarracks", 1, x.bar, x.barA);
            count("NrCannons", 1, x.can, x.canA);
            count("NrShells", MaxShells, x.sh, x.shA);
            if (const XNode* u = k.child("NrUnits"))
                x.built = std::clamp(u->intAttr("Built", 0), 0, MaxBuiltPerTurn);
        }
        if (const XNode* pos = k.child("Position"))
            for (int c = 0; c < 3; c++)
                if (auto v = pos->attr(c == 0 ? "X" : c == 1 ? "Y" : "Z"))
                    ex.pos[idx][c] = *v;
        w.t[idx] = x;
    }
    if (const XNode* players = root.child("Players"))
        for (const XNode& k : players->kids)
        {
            int id = k.intAttr("Id", -1);
            if (k.name != "Player" || id < 0 || id >= NumSeats)
                continue;
            Player& p = w.p[id];
            p.credits = k.intAttr("Credits", p.credits);
            p.taxT = std::clamp(k.intAttr("TotalTaxies", 0), 0, MaxTaxies);
            p.taxA = std::clamp(k.intAttr("ActiveTaxies", 0), 0, p.taxT);
            p.diff = std::clamp(k.intAttr("Difficulty", p.diff), (int)Beginner, (int)Human);
        }
    w.active = std::clamp(map.intAttr("ActivePlayer", 0), 0, NumSeats - 1);
    for (int s = 1; s < NumSeats; s++)
        w.alive[s] = !w.tilesOf(s).empty();
    return true;
}

std::string writeLevel(const World& w, const LevelExtras& ex, int timeElapsed)
{
    auto pair = [](const char* el, int total, int act) {
        return "      <" + std::string(el) + " Value=\"" + std::to_string(total) + "\" Active=\""
            + std::to_string(act) + "\" />\n";
    };
    std::string o = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Record LevelFilename=\""
        + esc(ex.fileName) + "\" TileDistance=\"" + esc(ex.tileDistance) + "\">\n  <Map TimeElapsed=\""
        + std::to_string(timeElapsed) + "\" Number=\"" + esc(ex.number) + "\" Action=\"" + esc(ex.action)
        + "\" Round=\"" + std::to_string(w.round) + "\" ActivePlayer=\"" + std::to_string(w.active) + "\">\n";
    for (int i = 1; i < NumTiles; i++)
    {
        const Tile& x = w.t[i];
        if (!w.standing(i))
            continue;
        o += "    <Tile Name=\"Province_" + std::to_string(i + 1) + "\">\n      <Position";
        for (int c = 0; c < 3; c++)
            o += std::string(c == 0 ? " X=\"" : c == 1 ? " Y=\"" : " Z=\"")
                + (ex.pos[i][c].empty() ? "0" : esc(ex.pos[i][c])) + "\"";
        o += " />\n      <NrLayers Value=\"" + std::to_string(x.layers) + "\" />\n      <Faction Id=\""
            + std::to_string(x.owner) + "\"";
        if (!ex.seatName[x.owner].empty())
            o += " Name=\"" + esc(ex.seatName[x.owner]) + "\"";
        o += " />\n      <NrUnits Value=\"" + std::to_string(x.sol) + "\" Active=\"" + std::to_string(x.solA)
            + "\" Built=\"" + std::to_string(x.built) + "\" />\n";
        o += pair("NrRefineries", x.harv, x.harvA) + pair("NrBarracks", x.bar, x.barA)
            + pair("NrCannons", x.can, x.canA) + pair("NrShells", x.sh, x.shA) + "    </Tile>\n";
    }
    o += "  </Map>\n  <Players>\n";
    for (int s = 0; s < NumSeats; s++)
    {
        const Player& p = w.p[s];
        o += "    <Player Id=\"" + std::to_string(s) + "\" Credits=\"" + std::to_string(p.credits)
            + "\" ActiveTaxies=\"" + std::to_string(p.taxA) + "\" TotalTaxies=\"" + std::to_string(p.taxT)
            + "\" Difficulty=\"" + std::to_string(p.diff) + "\" />\n";
    }
    return o + "  </Players>\n</Record>\n";
}
