using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the files and messages of every job rest on.
public class DataRulesTests
{
    [Fact]
    public void BeRoundTripsNestedTreesWithRepeatedNamesAndEveryValueType()
    {
        var be = new BE("ship");
        be.A("b", (byte)7).A("on", true).A("n", -5).A("l", 1L << 40).A("u", ulong.MaxValue).A("f", 1.5f)
          .A("s", "名字").A("bytes", new byte[] { 1, 2, 3 })
          .A("pos", new Vector3(1, 2, 3)).A("cell", new Vector2Int(4, 5)).A("c", new Color(0.5f, 0, 1, 1));
        be.A("item").A("id", 1).ToParent();
        be.A("item").A("id", 2).ToParent();

        var back = new BE(CommonUtility.UnCompress(CommonUtility.Compress(be.SaveBytes())));
        Assert.Equal("ship", back.NodeName);
        byte b = 0; bool on = false; int n = 0; long l = 0; ulong u = 0; float f = 0; string s = null; byte[] bytes = null;
        Vector3 pos = Vector3.zero; Vector2Int cell = new Vector2Int(); Color c = Color.black;
        Assert.True(back.ReadSon("b", ref b) && back.ReadSon("on", ref on) && back.ReadSon("n", ref n) && back.ReadSon("l", ref l)
            && back.ReadSon("u", ref u) && back.ReadSon("f", ref f) && back.ReadSon("s", ref s) && back.ReadSon("bytes", ref bytes)
            && back.ReadSon("pos", ref pos) && back.ReadSon("cell", ref cell) && back.ReadSon("c", ref c));
        Assert.Equal((7, true, -5, 1L << 40, ulong.MaxValue, 1.5f, "名字"), (b, on, n, l, u, f, s));
        Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
        Assert.Equal((new Vector3(1, 2, 3), new Vector2Int(4, 5), new Color(0.5f, 0, 1, 1)), (pos, cell, c));

        var ids = new List<int>();
        for (int i = 0; i < back.GetSonNum(); i++)
        {
            if (back.GetSon(i).NodeName == "item") { int id = 0; back.ReadSon("id", ref id); ids.Add(id); }
            back.ToParent();
        }
        Assert.Equal(new[] { 1, 2 }, ids);
    }

    [Fact]
    public void BeReadOfAnAbsentChildLeavesTheValueAndSaysSo()
    {
        var be = BE.New("msg", 3);
        int v = 42;
        Assert.False(be.ReadSon("missing", ref v));
        Assert.Equal(42, v);
        int own = 0;
        be.Read(out own);
        Assert.Equal(3, own);
    }

    [Fact]
    public void ChunkDataKeepsHeightDeviceAndRotationPerCell()
    {
        var cd = new ChunkData();
        for (int i = 0; i < 16; i++)
            for (int j = 0; j < 16; j++)
                cd.Set(i, j, new ChunkData.Data(0, Device.none, 0));
        cd.Set(3, 15, new ChunkData.Data(4, 1, 2));
        var copy = new ChunkData { bytes = (byte[])cd.bytes.Clone() };
        Assert.True(copy.Get(3, 15) == new ChunkData.Data(4, 1, 2));
        Assert.True(copy.Get(15, 3) == new ChunkData.Data(0, Device.none, 0));
        Assert.Equal(ChunkData.ByteSize, cd.bytes.Length);
        Assert.Equal(4 * 10 + Device.DefaultWeight, Chunk.GetWeight(cd.bytes, 10));
    }

    [Fact]
    public void CloudFileListHoldsOnlyTheFilesOfItsFolder()
    {
        Play.Fresh();
        CommonUtility.RemoteFileWrite("cargo/a.bytes", new byte[] { 1 });
        CommonUtility.RemoteFileWrite("cargo/b.bytes", new byte[] { 2 });
        CommonUtility.RemoteFileWrite("enemy/c.bytes", new byte[] { 3 });
        CommonUtility.RemoteFileDelete("cargo/b.bytes");

        var list = CommonUtility.RemoteFileList("cargo");
        Assert.Equal(new[] { "a" }, list.Select(CommonUtility.GetShortName));
        Assert.Equal(new byte[] { 1 }, CommonUtility.ReadCloudFile(list[0]));
        Assert.False(CommonUtility.RemoteFileExist("cargo/b.bytes"));
    }
}
