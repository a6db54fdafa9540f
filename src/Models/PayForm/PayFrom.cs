namespace JaldeTra.Models.PayForm
{
    /// <summary>The gateways by the Name of their RechargeConfig rows.</summary>
    public enum PayFrom
    {
        HC,
        QW,
        HX,
        BF,
        GFB,
        SQ,
        BB
    }
}
