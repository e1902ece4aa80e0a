/*
 * Bit flags for action menu items, one bit per action in ActionTypes order up to EndTurn, so
 * BuildBarrack is 1 and EndTurn is 1024; All sets all eleven bits, 2047.
 */
using System;

[Flags]
public enum UseableActionMenuItems
{
    None              = 0,
    BuildBarrack      = 1 << 0,
    BuildCannon       = 1 << 1,
    BuildHarvester    = 1 << 2,
    BuildShells       = 1 << 3,
    BuildSoldiers     = 1 << 4,
    BuildTaxies       = 1 << 5,
    PowerHarvest      = 1 << 6,
    MoveSoldiers      = 1 << 7,
    UseShells         = 1 << 8,
    UseTaxi           = 1 << 9,
    EndTurn           = 1 << 10,
    All               = BuildBarrack | BuildCannon | BuildHarvester | BuildShells | BuildSoldiers | BuildTaxies | PowerHarvest | 
                        MoveSoldiers | UseShells | UseTaxi | EndTurn
}
