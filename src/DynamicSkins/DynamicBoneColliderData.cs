namespace RuneFoxMods.DynamicSkins
{
    /// <summary>
    /// A collider for a piece's DynamicBone. The plug-in gives none, so it holds nothing yet.
    /// </summary>
    public class DynamicBoneColliderData
    {
    }
}
