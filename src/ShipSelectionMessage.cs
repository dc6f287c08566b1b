using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Carries one ship index. It travels as a packed unsigned value, so small non-negative indexes
/// take the fewest bytes.
/// </summary>
public class ShipSelectionMessage : MessageBase
{
    public int shipSelection;

    public override void Serialize(NetworkWriter writer)
    {
        // We can use a packed version to save on bandwidth. This will compress the int before syncing it over the network and decompress it on the other side.
        writer.WritePackedUInt32((uint)shipSelection);
    }

    public override void Deserialize(NetworkReader reader)
    {
        // Make sure we read our data in the same order it is written.
        shipSelection = (int)reader.ReadPackedUInt32();
    }
}
