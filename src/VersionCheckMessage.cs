/*
 * Network message carrying a version string, serialized and deserialized as one string field.
 */
using UnityEngine.Networking;

public class VersionCheckMessage : MessageBase
{
    public string version;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(version);
    }

    public override void Deserialize(NetworkReader reader)
    {
        version = reader.ReadString();
    }
}
