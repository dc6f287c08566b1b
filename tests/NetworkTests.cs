/*
 * Tests of the connection handshake and message encoding: a wrong client version is refused, a
 * joining client gets its chosen ship and a ping label, and messages and generated array codecs
 * read back what they wrote.
 */
using Unity;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class NetworkTests : SceneTest
{
    [Fact]
    public void ClientOfAnotherVersionIsDisconnected()
    {
        Build("FractureBall");
        // The version sent here differs from GameVersion.VERSION, so the server is expected to
        // drop the client, empty its slot in NetworkServer.connections and make no player object
        // for it.
        NetworkConnection conn = scene.ConnectClient(0, "0.0.1");
        Assert.False(conn.isConnected);
        Assert.Null(NetworkServer.connections[conn.connectionId]);
        Assert.Null(Find("Player" + conn.connectionId));
    }

    [Fact]
    public void ChosenShipIsGiven()
    {
        Build("FractureBall");
        // The local client joins with ship choice 1 and gets connection id 0, hence the name
        // Player0; the expected 150 maximum health is that ship's.
        scene.Join(1);
        PlayerController player = Find("Player0").GetComponent<PlayerController>();
        Assert.Equal(150, player.maxHealth);
        Assert.True(player.isLocalPlayer);
        Assert.Equal("Player0", player.playerNameString);
    }

    [Fact]
    public void PingLabelShowsOnceConnected()
    {
        Build("FractureBall");
        Host.Run(1);
        Assert.Empty(Host.Labels);
        scene.Join(0);
        Host.Run(1);
        Assert.Equal(new[] { "Ping: 0ms" }, Host.Labels);
    }

    [Fact]
    public void VersionAndShipMessagesReadBackWhatWasWritten()
    {
        NetworkWriter writer = new NetworkWriter();
        new VersionCheckMessage { version = GameVersion.VERSION }.Serialize(writer);
        new ShipSelectionMessage { shipSelection = 300 }.Serialize(writer);
        // The reader must take the messages in the order they were written: version first, then
        // ship.
        NetworkReader reader = new NetworkReader(writer.ToArray());
        VersionCheckMessage version = new VersionCheckMessage();
        version.Deserialize(reader);
        ShipSelectionMessage ship = new ShipSelectionMessage();
        ship.Deserialize(reader);
        Assert.Equal(GameVersion.VERSION, version.version);
        Assert.Equal(300, ship.shipSelection);
    }

    [Fact]
    public void GeneratedArraysReadBackWhatWasWritten()
    {
        Build("FractureBall");
        GameObject[] objects = { Find("GameController"), Find("Ball") };
        Vector3[] points = { new Vector3(1, 2, 3), new Vector3(-4.5f, 5, 0) };
        Vector2[] velocities = { new Vector2(0, -12), new Vector2(3.25f, 1) };
        NetworkInstanceId[] ids = { new NetworkInstanceId(1), new NetworkInstanceId(200) };
        NetworkWriter writer = new NetworkWriter();
        // GameObjects are written by hand as a ushort count followed by each object, the layout
        // _ReadArrayGameObject_None is expected to read.
        writer.Write((ushort)objects.Length);
        foreach (GameObject obj in objects)
        {
            writer.Write(obj);
        }
        GeneratedNetworkCode._WriteArrayVector3_None(writer, points);
        // The same points go out through both writers and both copies are read back by the same
        // reader, so the two encodings must match.
        GeneratedNetworkCode.WriteVector3Array(writer, points);
        GeneratedNetworkCode._WriteArrayVector2_None(writer, velocities);
        GeneratedNetworkCode._WriteArrayNetworkInstanceId_None(writer, ids);
        // A null array is expected to read back as an empty one, not as null.
        GeneratedNetworkCode._WriteArrayVector3_None(writer, null);

        NetworkReader reader = new NetworkReader(writer.ToArray());
        Assert.Equal(objects, GeneratedNetworkCode._ReadArrayGameObject_None(reader));
        Assert.Equal(points, GeneratedNetworkCode._ReadArrayVector3_None(reader));
        Assert.Equal(points, GeneratedNetworkCode._ReadArrayVector3_None(reader));
        Assert.Equal(velocities, GeneratedNetworkCode._ReadArrayVector2_None(reader));
        Assert.Equal(ids, GeneratedNetworkCode._ReadArrayNetworkInstanceId_None(reader));
        Assert.Empty(GeneratedNetworkCode._ReadArrayVector3_None(reader));
    }
}
