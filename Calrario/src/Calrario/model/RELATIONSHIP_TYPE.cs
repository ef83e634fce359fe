namespace Calrario.Model
{
    /// <summary>
    /// Relation values under the names the friend counters use.
    /// </summary>
    public static class RELATIONSHIP_TYPE
    {
        public const ProfileModel.RelationType REQUESTED = ProfileModel.RelationType.Requested;
    }
}
