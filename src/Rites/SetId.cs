/*
 * Identifies each of the trophy sets that SetDatabase registers, in the order it registers them.
 */
namespace RestedRites.Rites
{
    public enum SetId
    {
        PioneersOfTheWilds,
        TheRestlessBarrow,
        TheEarthshakers,
        ThePlainsTribe,
        BeastmastersOfTheHearth,
        WeaversOfEitr,
        ChildrenOfTheForest,
        TheDraugrRevenants,
        TheGelatinousHorde,
        TheBloodbound,
        TheHiveChitin,
        UndergroundDelvers,
        TidecallersOfTheAbyss,
        WingsOfPrey,
        TheGoblinChieftains,
        TheFenrisKin,
        TheCharredDuo
    }
}
