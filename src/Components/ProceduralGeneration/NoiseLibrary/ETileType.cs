namespace Components.ProceduralGeneration.NoiseLibrary
{
    /// <summary>
    /// The kind of tile a noise layer places.
    /// </summary>
    internal enum ETileType
    {
    }
}
