/*
 * Describes one game move as a plain struct that is passed by value into the native libAI library,
 * which prices, validates and checks it. Named factory methods fill the four fields for each kind
 * of move. The instance helpers each hand a copy of the struct to the matching native check.
 */
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// As a struct with default sequential layout, its field order and sizes form the layout libAI
/// reads, so reordering or adding fields changes what the native side sees.
/// </summary>
public struct Action
{
    public ActionTypes ActionType;
    /// <summary>
    /// Count for the move; the single-building factories, PowerHarvest and EndTurn all set it to 1.
    /// </summary>
    public int Number;

    public int SourceTileIndex;
    public int TargetTileIndex;

    [DllImport("libAI")]
    public static extern int GetActionCostByType(ActionTypes actionType);

    [DllImport("libAI")]
    public static extern int GetActionCost(Action act);

    [DllImport("libAI")]
    public static extern bool CanAffordAction(Action act);

    [DllImport("libAI")]
    public static extern bool IsActionValid(Action act);

    [DllImport("libAI")]
    public static extern bool CanExecuteAction(Action act);

    /// <summary>
    /// Overloads leave any tile index they don't take at 0, so a move with no target tile carries
    /// TargetTileIndex 0.
    /// </summary>
    public Action(ActionTypes type, int num)
    {
        ActionType = type;
        Number = num;

        SourceTileIndex = 0;
        TargetTileIndex = 0;
    }

    public Action(ActionTypes type, int num, int source)
    {
        ActionType = type;
        Number = num;

        SourceTileIndex = source;
        TargetTileIndex = 0;
    }

    public Action(ActionTypes type, int num, int source, int target)
    {
        ActionType = type;
        Number = num;

        SourceTileIndex = source;
        TargetTileIndex = target;
    }

    public static Action CreateActionBuildBarrack(int a_TileIndex)
    {
        return new Action(ActionTypes.BuildBarrack, 1, a_TileIndex);
    }

    public static Action CreateActionBuildCannon(int a_TileIndex)
    {
        return new Action(ActionTypes.BuildCannon, 1, a_TileIndex);
    }

    public static Action CreateActionBuildHarvester(int a_TileIndex)
    {
        return new Action(ActionTypes.BuildHarvester, 1, a_TileIndex);
    }

    public static Action CreateActionBuildShells(int a_NumShells, int a_TileIndex)
    {
        return new Action(ActionTypes.BuildShells, a_NumShells, a_TileIndex);
    }

    public static Action CreateActionBuildSoldiers(int a_NumSoldiers, int a_TileIndex)
    {
        return new Action(ActionTypes.BuildSoldiers, a_NumSoldiers, a_TileIndex);
    }

    /// <summary>
    /// The count is stored in Number like the other counts, here named as a total rather than an
    /// amount to add.
    /// </summary>
    public static Action CreateActionBuildTaxies(int a_NumTotalTaxies, int a_TileIndex)
    {
        return new Action(ActionTypes.BuildTaxies, a_NumTotalTaxies, a_TileIndex);
    }

    public static Action CreateActionPowerHarvest(int a_TileIndex)
    {
        return new Action(ActionTypes.PowerHarvest, 1, a_TileIndex);
    }

    public static Action CreateActionMoveSoldiers(int a_NumSoldiers, int a_SourceTileIndex, int a_TargetTileIndex)
    {
        return new Action(ActionTypes.MoveSoldiers, a_NumSoldiers, a_SourceTileIndex, a_TargetTileIndex);
    }

    public static Action CreateActionUseShells(int a_NumShells, int a_SourceTileIndex, int a_TargetTileIndex)
    {
        return new Action(ActionTypes.UseShells, a_NumShells, a_SourceTileIndex, a_TargetTileIndex);
    }

    public static Action CreateActionUseTaxi(int a_NumSoldiers, int a_SourceTileIndex, int a_TargetTileIndex)
    {
        return new Action(ActionTypes.UseTaxi, a_NumSoldiers, a_SourceTileIndex, a_TargetTileIndex);
    }

    public static Action CreateActionEndTurn()
    {
        return new Action(ActionTypes.EndTurn, 1, 0, 0);
    }

    /// <summary>
    /// The cost comes from the action type alone through GetActionCostByType, so Number and the
    /// tile indices play no part here, unlike GetActionCost.
    /// </summary>
    public int GetCost()
    {
        return GetActionCostByType(ActionType);
    }

    /// <summary>
    /// Each helper passes a copy of this struct, so native code can't change the caller's value.
    /// </summary>
    public bool CanAfford()
    {
        return CanAffordAction(this);
    }

    public bool IsValid()
    {
        return IsActionValid(this);
    }

    public bool CanExecute()
    {
        return CanExecuteAction(this);
    }

    public override string ToString()
    {
        // For example, moving 3 soldiers from tile 5 to tile 7 prints "[Action MoveSoldiers, 3, 5,
        // 7]".
        return string.Format("[Action {0}, {1}, {2}, {3}]", ActionType, Number, SourceTileIndex, TargetTileIndex);
    }
}
