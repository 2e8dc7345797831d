namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// The languages of the SharpBox messages
    /// </summary>
    public enum Lang
    {
        AR_AR,
        CS_CZ,
        DE_DE,
        EN_US,
        ES_ES,
        FR_FR,
        IT_IT,
        JA_JP,
        KO_KR,
        NL_NL,
        PT_BR,
        RU_RU,
        TR_TR,
        ZH_CN,
        ZH_TW
    }
}
