/*
 * Exercises the JSON bag that carries message parameters: exact text round-trip, keyed reads,
 * serializing into a fixed char buffer, and turning string, array and null values into
 * 24-hex-digit object ids. It also checks id generation under parallel load.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;
using Quavolia.Photon;
using Quavolia.SotA.Operations;
using Xunit;

public class JSONPropertyBagTests
{
    private const string IdA = "5f1d7a3e9b2c4d6e8f0a1b2c";
    private const string IdB = "5f1d7a3e9b2c4d6e8f0a1b2d";

    [Fact]
    public void BagParsesAndWritesBackJson()
    {
        // The text covers every JSON value kind and a nested object with an empty array, so the
        // equality below proves the text round-trips without reordering or added whitespace.
        const string json = "{\"Name\":\"Hall\",\"Count\":3,\"Ratio\":0.5,\"Open\":true,\"Owner\":null,\"Tags\":[\"a\",1],\"Inner\":{\"Deep\":[]}}";
        JSONPropertyBag bag = new JSONPropertyBag(json);

        Assert.Equal(json, bag.ToString());
        Assert.Equal("3", bag.GetValueAsString("Count"));
        Assert.Null(bag.GetValueAsString("Missing"));
        object inner;
        Assert.True(bag.TryGetValue("Inner", out inner));
        Assert.IsType<JSONPropertyBag>(inner);
        Assert.Equal("{}", new JSONPropertyBag(null).ToString());

        int length;
        // A buffer one char short must fail; the exact length succeeds and reports how many chars
        // were written.
        Assert.False(bag.Serialize(new char[json.Length - 1], out length));
        char[] buffer = new char[json.Length];
        Assert.True(bag.Serialize(buffer, out length));
        Assert.Equal(json, new string(buffer, 0, length));
    }

    [Fact]
    public void IdsOfAResponseReadBack()
    {
        string json = "{\"Id\":\"" + IdA + "\",\"Ids\":[\"" + IdA + "\",\"" + IdB + "\"],\"Mixed\":[\"" + IdB + "\",5],\"None\":null,\"Count\":2}";
        // The bag is built from a response whose parameter 0 holds the opcode text and parameter 1
        // the JSON, the way PortMessage reads it.
        JSONPropertyBag bag = new PortMessage(new OperationResponse { Parameters = new Dictionary<byte, object> { { 0, "1" }, { 1, json } } }).Parameters;

        Assert.Equal(IdA, bag.GetValueAsMongoObjectId("Id").Id);
        Assert.Equal(new MongoObjectId(IdA), bag.GetValueAsNullableMongoObjectId("Id"));
        Assert.Null(bag.GetValueAsNullableMongoObjectId("None"));
        Assert.Null(bag.GetValueAsNullableMongoObjectId("Missing"));
        Assert.Equal(new[] { new MongoObjectId(IdA), new MongoObjectId(IdB) }, bag.GetValueAsMongoObjectIdArray("Ids"));
        Assert.Equal(new MongoObjectId?[] { new MongoObjectId(IdB), null }, bag.GetValueAsNullableMongoObjectIdArray("Mixed"));
        // The 5 in Mixed becomes null from the nullable reader but MongoObjectId.Empty from the
        // plain one.
        Assert.Equal(new[] { new MongoObjectId(IdB), MongoObjectId.Empty }, bag.GetValueAsMongoObjectIdArray("Mixed"));

        MongoObjectId[] notAList;
        // An existing key that isn't an array still returns true, with a null array; only a
        // missing key returns false.
        Assert.True(bag.TryGetValueAsMongoObjectIdArray("Count", out notAList));
        Assert.Null(notAList);
        Assert.False(bag.TryGetValueAsMongoObjectIdArray("Missing", out notAList));
        Assert.Equal(MongoObjectId.Empty, bag.GetValueAsMongoObjectId("Missing"));
    }

    [Fact]
    public void NewIdsAreDistinctHexOfTheCurrentTime()
    {
        MongoObjectId first = MongoObjectId.GenerateNewId();
        MongoObjectId second = MongoObjectId.GenerateNewId();

        Assert.Matches("^[0-9a-f]{24}$", first.Id);
        Assert.NotEqual(first, second);
        // The first eight hex digits parse as Unix seconds and must fall within five seconds of
        // now.
        long seconds = System.Convert.ToInt64(first.Id.Substring(0, 8), 16);
        Assert.InRange(System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds, 0, 5);

        MongoObjectId[] concurrent = new MongoObjectId[200000];
        System.Threading.Tasks.Parallel.For(0, concurrent.Length, i => concurrent[i] = MongoObjectId.GenerateNewId());
        Assert.Equal(concurrent.Length, new HashSet<MongoObjectId>(concurrent).Count);
        Assert.All(concurrent, id => Assert.Equal(first.Id.Substring(8, 8), id.Id.Substring(8, 8)));
    }
}
