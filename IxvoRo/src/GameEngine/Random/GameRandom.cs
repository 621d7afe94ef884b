namespace GameEngine.Random
{
    public static class GameRandom
    {
        /// <summary>
        /// A float from min to max, both included.
        /// </summary>
        public static float Roll(float min, float max) => UnityEngine.Random.Range(min, max);
    }
}
