namespace SatelliteMap
{
    /// <summary>
    /// The map projections that MapProjection carries coordinates through.
    /// </summary>
    public enum MapProjectionType
    {
        Equirectangular,
        Cylindrical,
        Bonne
    }
}
