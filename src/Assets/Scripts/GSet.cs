public class GSet {
    public const int ChunkFixedWidth = 16;

    public const float syncElapse = 0.1f;

    public const float islandShipPtsAddRate = 1f;
    public const int shipMaxDesignPoints = 1800;
    public const int islandShipPtCapacity = 9000;

    public const float capturePointMax = 1800;

}
