// Host: the online scenes as the built game holds them: JoinBattleScene (the search choices and
// their popup), FindMulti (the room search shown over the main menu) and WaitForMulti (the room,
// BattleGui with its NetworkView and its room animation). Map pictures and slot indicators are
// blank placeholders that show the level name or the slot state as text.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    private static readonly string[][] OnlineMaps =
    {
        new[] { "2p_04", "2p_20", "2p_21", "2p_23" },
        new[] { "3p_03", "3p_05", "3p_15", "3p_16" },
        new[] { "4p_01", "4p_20", "4p_21", "4p_22" }
    };

    static partial void RegisterOnline()
    {
        Scene("JoinBattleScene", JoinBattleScene);
        Scene("FindMulti", () =>
        {
            GameObject go = Build.Go("FindBattleGui");
            RoomFinderGui finder;
            RoomGui room;
            Room(go, out finder, out room);
            FindBattleGui find = go.AddComponent<FindBattleGui>();
            find.roomFinder = finder;
            find.room = room;
            Build.Fill(find, 0);
        });
        Scene("WaitForMulti", () =>
        {
            GameObject go = Build.Go("BattleGui", typeof(NetworkView));
            RoomFinderGui finder;
            RoomGui room;
            Room(go, out finder, out room);
            BattleGui battle = go.AddComponent<BattleGui>();
            battle.roomFinder = finder;
            battle.room = room;
            Build.Fill(battle, 0);
            Build.Clips(battle.animator, null, "Anim_RoomFound", 0.5f);
        });
    }

    /// <summary>The scripts that the owner's Awake reaches are added first, so they wake first.</summary>
    private static void JoinBattleScene()
    {
        GameObject gui = GuiRig();
        Build.Add<GuiManagerExtra>(gui);
        GameObject root = Build.Go("JoinBattle", gui.transform);
        GameObject popupGo = Build.Go("JB_Popup", root.transform);
        Popup_PlayerNo players = Build.Go("Popup_PlayerNo", popupGo.transform, typeof(Popup_PlayerNo)).GetComponent<Popup_PlayerNo>();
        Popup_MatchType types = Build.Go("Popup_MatchType", popupGo.transform, typeof(Popup_MatchType)).GetComponent<Popup_MatchType>();
        GameObject mapsGo = Build.Go("MapSelect", popupGo.transform);
        MapSelect maps = mapsGo.AddComponent<MapSelect>();
        maps.isMoveNeeded = false;
        maps.lRBtn_MapSlots = new List<UIRadioBtn>();
        for (int i = 1; i <= 4; i++)
            maps.lRBtn_MapSlots.Add(Build.Go("rBtn_Map" + i, mapsGo.transform, typeof(UIRadioBtn)).GetComponent<UIRadioBtn>());
        maps.lPpS_2p = MapPics(OnlineMaps[0]);
        maps.lPpS_3p = MapPics(OnlineMaps[1]);
        maps.lPpS_4p = MapPics(OnlineMaps[2]);
        Build.Fill(maps, 0);
        JB_Popup popup = popupGo.AddComponent<JB_Popup>();
        popup.mapSelect = mapsGo;
        popup.playerNoSelect = players.gameObject;
        popup.matchTypeSelect = types.gameObject;
        Build.Fill(popup, 0);
        // The popup waits off screen at its authored place, its panels in it.
        popupGo.transform.localPosition = new Vector3(-10000f, 0f, 0f);
        JoinBattle join = root.AddComponent<JoinBattle>();
        join.popup = popup;
        join.mapSelector = maps;
        join.playerNoSelect = players;
        join.matchTypeSelect = types;
        Build.Fill(join, 0);
    }

    /// <summary>The search slots and the room panel that FindBattleGui and BattleGui share.</summary>
    private static void Room(GameObject owner, out RoomFinderGui finder, out RoomGui room)
    {
        GameObject finderGo = Build.Go("roomFinder", owner.transform);
        List<GameObject> slots = new List<GameObject>();
        for (int i = 1; i <= 4; i++)
            slots.Add(Build.Go("Slot" + i, finderGo.transform));
        finder = finderGo.AddComponent<RoomFinderGui>();
        finder.aSlotParents = slots;
        finder.pPs_EmptyIndicator = SlotIndicator("empty");
        finder.pPs_Filled = SlotIndicator("filled");
        finder.pPs_Ready = SlotIndicator("ready");
        Build.Fill(finder, 0);
        room = Build.Go("room", owner.transform, typeof(RoomGui)).GetComponent<RoomGui>();
        // Ready opens with the room (BattleGui.openRoom).
        room.tBtn_Ready.controlIsEnabled = false;
        room.lMapPics = new List<GameObject>();
        foreach (string[] maps in OnlineMaps)
            room.lMapPics.AddRange(MapPics(maps));
    }

    private static GameObject SlotIndicator(string state)
    {
        return Build.Prefab("Ps_" + state, go => Build.Go("lbl", go.transform, typeof(SpriteText)).GetComponent<SpriteText>().Text = "(" + state + ")", typeof(PackedSprite));
    }

    /// <summary>Map pictures, named after their levels as the scripts find them.</summary>
    private static List<GameObject> MapPics(string[] levels)
    {
        List<GameObject> pics = new List<GameObject>();
        foreach (string level in levels)
            pics.Add(Build.Prefab(level, go => Build.Go("lbl", go.transform, typeof(SpriteText)).GetComponent<SpriteText>().Text = "(map " + level + ")", typeof(PackedSprite)));
        return pics;
    }
}
