using System;
using System.Threading;

// A 12-byte id like MongoDB's: creation time in seconds, a per-process random number, a counter.
[Serializable]
public struct ObjectId : IEquatable<ObjectId> {
    static readonly int process = new Random().Next();
    static int counter = new Random().Next();

    int timestamp;
    int random;
    int increment;

    public static ObjectId GenerateNewId() {
        return new ObjectId {
            timestamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            random = process,
            increment = Interlocked.Increment(ref counter)
        };
    }

    public bool Equals(ObjectId o) { return timestamp == o.timestamp && random == o.random && increment == o.increment; }
    public override bool Equals(object o) { return o is ObjectId && Equals((ObjectId)o); }
    public override int GetHashCode() { return HashCode.Combine(timestamp, random, increment); }
    public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
    public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }
    public override string ToString() { return timestamp.ToString("x8") + random.ToString("x8") + increment.ToString("x8"); }
}
