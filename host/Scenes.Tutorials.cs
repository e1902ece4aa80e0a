// Host: the TutorialSelectScreen scene (TutorialScreen with its ten buttons and the "ready" tick
// prefab) and the tutorial prefabs that TutorialManager loads in the game scene (TutorialPanel,
// TutorialModule, TutorialModuleTouch, WErrorPopup), as the built game holds them. Pictures are
// blank placeholders.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    static partial void RegisterTutorials()
    {
        Scene("TutorialSelectScreen", () =>
        {
            GameObject gui = GuiRig();
            Build.Add<GuiManagerExtra>(gui);
            TutorialScreen screen = Build.Go("TutorialScreen", gui.transform, typeof(TutorialScreen)).GetComponent<TutorialScreen>();
            screen.TutorialAsset = Resources.Load<TextAsset>("tutorial_info");
            // The tick that marks a finished tutorial beside its button (its text shows in `show`).
            screen.pPS_Ready = Build.Prefab("PS_Ready", p => p.AddComponent<TextMesh>().text = "tick", typeof(MeshRenderer), typeof(PackedSprite));
            // The buttons sit in the two groups that the mobile layout scales.
            foreach (UIButton b in new[] { screen.btn_Introduction, screen.btn_MoveWalker, screen.btn_BuildHarvester, screen.btn_SelfDestruct, screen.btn_BuildArmory })
                b.transform.parent = screen.G1.transform;
            foreach (UIButton b in new[] { screen.btn_BuildWalker, screen.btn_FireCannon, screen.btn_BuildCannon, screen.btn_BuildAmmo, screen.btn_BuildCarrier })
                b.transform.parent = screen.G2.transform;
        });

        Build.Asset("TutorialPanel", () => Build.Prefab("TutorialPanel", go =>
        {
            TutorialPanel panel = go.GetComponent<TutorialPanel>();
            // One picture for each eTutorialPics value.
            panel.lPref_pS_TutPics = System.Enum.GetNames(typeof(eTutorialPics)).Select(n => Build.Prefab("pS_" + n, typeof(MeshRenderer), typeof(PackedSprite))).ToList();
        }, typeof(TutorialPanel)));
        Build.Asset("TutorialModule", () => TutorialModulePrefab("TutorialModule"));
        Build.Asset("TutorialModuleTouch", () => TutorialModulePrefab("TutorialModuleTouch"));
        Build.Asset("WErrorPopup", () => Build.Prefab("WErrorPopup", typeof(WErrorPopup)));
    }

    private static GameObject TutorialModulePrefab(string name)
    {
        return Build.Prefab(name, go =>
        {
            TutorialModule module = go.GetComponent<TutorialModule>();
            module.pHowToLine = Build.Prefab("HowToLine", typeof(HowToLine));
            // The labels and buttons sit in their panels; the progress and "completed" labels play a clip.
            module.lbl_LowerHeadline.transform.parent = module.howToPanelLower.transform;
            module.lbl_UpperHeadline.transform.parent = module.howToPanelUpper.transform;
            module.lbl_UpperDesc.transform.parent = module.howToPanelUpper.transform;
            module.howToPanelUpper.transform.parent = module.howToStuff.transform;
            module.lbl_Completed.transform.parent = module.completed.transform;
            Transform toggle = Build.Go("ShowGoal", go.transform).transform;
            module.btn_ShowGoalAndDesc.transform.parent = toggle;
            Build.Clips(module.lbl_Progress.gameObject, null, "Anim_TutorialProgress", 0.5f);
            Build.Clips(module.lbl_Completed.gameObject, null, "Anim_TutorialCompleted", 2f);
        }, typeof(TutorialModule));
    }
}
