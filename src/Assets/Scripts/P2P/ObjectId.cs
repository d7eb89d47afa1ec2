// A type a BE can hold (BEcodeCustomTypeHelper registers it); nothing makes one.
public struct ObjectId { }
