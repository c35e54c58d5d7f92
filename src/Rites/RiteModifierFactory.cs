/*
 * Turns a rite's comfort-scaled magnitude into the stat modifiers it grants the player, all tagged
 * with the owner the caller passes.
 */
using System.Collections.Generic;
using VikingLib.Stats;

namespace RestedRites.Rites
{
    public delegate IEnumerable<StatModifier> RiteModifierFactory(Player player, float magnitude, object owner);
}
