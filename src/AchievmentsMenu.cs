/*
 * Builds the trophy list. Awake maps twelve icon prefabs and one locked-state icon to keys 0 to
 * 12, then adds one list row per achievement through AddItem. Each row is an instantiated pAchItem
 * whose icon, toggle state and labels depend on whether Achievements reports that achievement as
 * available. The list is filled only once, in Awake, so a live instance does not pick up later
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;


public class AchievmentsMenu : MonoBehaviour
{
  public UIScrollList scL_Achs;
  public GameObject pAchItem;

  public GameObject pS_Ach_0;
  public GameObject pS_Ach_1;
  public GameObject pS_Ach_2;
  public GameObject pS_Ach_3;
  public GameObject pS_Ach_4;
  public GameObject pS_Ach_5;
  public GameObject pS_Ach_6;
  public GameObject pS_Ach_7;
  public GameObject pS_Ach_8;
  public GameObject pS_Ach_9;
  public GameObject pS_Ach_10;
  public GameObject pS_Ach_11;
  public GameObject pS_Ach_Unknown;

  /// <summary>
  /// Key 12 holds the icon shown for any achievement that isn't available; keys 0 to 11 match the
  /// idx values passed to AddItem.
  /// </summary>
  public Dictionary<int, GameObject> dAchIcons;

  Vector3 scaleVector = new Vector3(1.25F, 1.25F, 1.25F);

  public void Awake()
  {
    // On the mobile HUD the whole menu is enlarged by a quarter.
    if (GfxSettings.HudMode == eHudMode.mobile)
    {
      gameObject.transform.localScale = this.scaleVector;
    }

    // The map must be complete before the first AddItem call, because AddItem looks every icon up
    // in it.
    dAchIcons = new Dictionary<int,GameObject>();
    dAchIcons.Add(0, pS_Ach_0);
    dAchIcons.Add(1, pS_Ach_1);
    dAchIcons.Add(2, pS_Ach_2);
    dAchIcons.Add(3, pS_Ach_3);
    dAchIcons.Add(4, pS_Ach_4);
    dAchIcons.Add(5, pS_Ach_5);
    dAchIcons.Add(6, pS_Ach_6);
    dAchIcons.Add(7, pS_Ach_7);
    dAchIcons.Add(8, pS_Ach_8);
    dAchIcons.Add(9, pS_Ach_9);
    dAchIcons.Add(10, pS_Ach_10);
    dAchIcons.Add(11, pS_Ach_11);
    dAchIcons.Add(12, pS_Ach_Unknown);


    // Rows appear in the scroll list in call order, and each idx picks the icon with the same key
    // when the achievement is available.
    AddItem(0, "Button_ManualOverrideTrophy", "Desc_ManualOverrideTrophy_Full",       Achievements.GetAchievementState(eAchievementType.ManualOverride));
    AddItem(1, "Button_OneAtATimeTrophy", "Desc_OneAtATimeTrophy",                    Achievements.GetAchievementState(eAchievementType.OneAtATime));
    AddItem(2, "Button_FinanciallyIndependentTrophy", "Desc_FinanciallyIndependentTrophy", Achievements.GetAchievementState(eAchievementType.FinanciallyIndependent));
    AddItem(3, "Button_UseItWiselyTrophy", "Desc_UseItWiselyTrophy",                  Achievements.GetAchievementState(eAchievementType.UseItWisely));
    AddItem(4, "Button_MovingThroughTheRanksTrophy", "Desc_MovingThroughTheRanksTrophy", Achievements.GetAchievementState(eAchievementType.MovingThroughTheRanks));
    AddItem(5, "Button_FearOfFlyingTrophy", "Desc_FearOfFlyingTrophy",                Achievements.GetAchievementState(eAchievementType.FearOfFlying));
    AddItem(6, "Button_WithCannonTrophy", "Desc_WithCannonTrophy",                    Achievements.GetAchievementState(eAchievementType.WithCannonYouCan));
    AddItem(7, "Button_IslandOfDoomTrophy", "Desc_IslandOfDoomTrophy",                Achievements.GetAchievementState(eAchievementType.IslandOfDoom));
    AddItem(8, "Button_LostInTheWaveTrophy", "Desc_LostInTheWaveTrophy",              Achievements.GetAchievementState(eAchievementType.LostInTheWave));
    AddItem(9, "Button_GlobalWarfareTrophy", "Desc_GlobalWarfareTrophy",              Achievements.GetAchievementState(eAchievementType.GlobalWarfare));
    AddItem(10, "Button_DaylightSavingTrophy", "Desc_DaylightSavingTrophy",            Achievements.GetAchievementState(eAchievementType.DaylightSaving));
    AddItem(11, "Button_GotItCoveredTrophy", "Desc_GotItCoveredTrophy",                Achievements.GetAchievementState(eAchievementType.GotItCovered));
  }

  /// <summary>
  /// A locked achievement gets key 12 instead of idx. For example, AddItem(5, ..., false) shows
  /// pS_Ach_Unknown, while AddItem(5, ..., true) shows pS_Ach_5. An idx with no key in dAchIcons
  /// makes the lookup throw before the row is added.
  /// </summary>
  public void AddItem(int idx, string name, string desc, bool avaliable)
  {
    GameObject go = GameObject.Instantiate(pAchItem) as GameObject;
    AchItem item = go.gameObject.GetComponent<AchItem>();

    item.setAchItem(this.dAchIcons[avaliable ? idx : 12], name, desc);
    // The background toggle only shows status: state 0 for available and 1 otherwise. It is
    // disabled so that a tap cannot flip it.
    item.tBtn_AchBgr.SetToggleState(avaliable ? 0 : 1);
    item.tBtn_AchBgr.controlIsEnabled = false;
    scL_Achs.AddItem(go);
  }
}
