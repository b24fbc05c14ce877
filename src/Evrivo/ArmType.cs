namespace Evrivo
{
    // O valor é o número usado em "armcount" + valor; Normal é o braço de início
    public enum ArmType
    {
        Normal = 0,
        Mola = 1,
        Spider = 2,
        Bionico = 3,
        Frenzy = 4
    }
}
