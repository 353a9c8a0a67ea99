namespace PelraRix.Utility.RandomService
{
    /// <summary>
    /// Seeded random draws, so the same seed gives the same generation.
    /// </summary>
    public class RandomService
    {
        private readonly System.Random MyRandom;

        public RandomService(int InSeed)
        {
            MyRandom = new System.Random(InSeed);
        }

        public bool Chance(float InProbability) => MyRandom.NextDouble() < InProbability;

        // Max is exclusive.
        public int Range(int InMin, int InMax) => MyRandom.Next(InMin, InMax);

        public float Range(float InMin, float InMax) => InMin + (float)MyRandom.NextDouble() * (InMax - InMin);
    }
}
