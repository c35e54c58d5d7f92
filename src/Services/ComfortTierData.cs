/*
 * One stacked comfort tier of the Rested effect: the full duration it was granted with, in
 * seconds, and the game time, in seconds, at which it runs out.
 */
namespace RestedRites.Services
{
    public struct ComfortTierData
    {
        public float OriginalDuration;
        public double ExpiresAt;
    }
}
