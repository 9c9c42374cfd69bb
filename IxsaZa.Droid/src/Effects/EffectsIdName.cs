namespace IxsaZa.Droid.Effects
{
    /// <summary>
    /// The names the shared code resolves effects by: "Effects.ClearEntryEffect".
    /// </summary>
    public static class EffectsIdName
    {
        public const string Company = "Effects";
        public const string ClearEntryEffectName = "ClearEntryEffect";
    }
}
