/*
 * Pairs one side's battle actors with the formation they line up in.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleEntryInfo
{
    public List<CActor> Members;
    public FormationType Formation;
}
