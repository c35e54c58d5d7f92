/*
 * Yields the stat modifiers of one set bonus tier for the player, all tagged with the owner the
 * caller passes.
 */
using System.Collections.Generic;
using VikingLib.Stats;

namespace RestedRites.Rites
{
    public delegate IEnumerable<StatModifier> SetBonusModifierFactory(Player player, object owner);
}
