using ProtoBuf;

/// <summary>
/// The saved state of a scene, kept by scene ID in the profile.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(PExploreScenario))]
public class PScenario {
}
