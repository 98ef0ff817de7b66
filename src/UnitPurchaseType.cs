namespace SelreNix.Core
{
    /// <summary>
    /// Auto generated file, do not edit
    /// </summary>
    public enum UnitPurchaseType
    {
   
        BuyInCity,
        LeaderCityBonus,
        BuyInPort,
        Embarked,
    }
}
