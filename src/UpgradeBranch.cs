namespace SelreNix.Core
{
    /// <summary>
    /// Auto generated file, do not edit
    /// </summary>
    public enum UpgradeBranch
    {
   
        All,
        Administration,
        Defence,
        War,
        Leader,
        None,
    }
}
