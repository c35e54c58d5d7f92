/*
 * The power progression models ModConfig.ProgressionType chooses between. PowerCalculator builds
 * its comfort-by-slot table from the chosen one.
 */
namespace RestedRites.Models
{
    public enum ProgressionModel
    {
        Reservoir,
        Uniform,
        LinearFormula,
        Custom
    }
}
