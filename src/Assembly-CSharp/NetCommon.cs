public static class NetCommon
{
    // The first byte of every game message: how the rest of it is read.
    public enum CustomMessageIDTypes : byte
    {
        BE = 0,
        pos = 2,
        editShip = 3,
        editTerrain = 4,
        super = 5,
        talk = 6,
    }
}
