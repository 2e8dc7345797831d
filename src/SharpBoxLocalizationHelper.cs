/*
 * Chooses which localized resource set supplies SharpBox's text and looks strings up in it.
 * SetLanguage maps each Lang value to the ResourceManager of the resource class with the same
 * name. It keeps that manager in one static property that GetString reads, so the choice applies
 * to the whole process.
 */
using System.Resources;
using AppLimit.CloudComputing.SharpBox.Localization;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Define the supported language of SharpBox framework
    /// </summary>
    public class SharpBoxLocalizationHelper
    {
        /// <summary>
        /// The private setter means only SetLanguage and the fallback in GetString change it.
        /// </summary>
        internal static ResourceManager CloudStorageResourceManager { get; private set; }

        /// <summary>
        /// Can be called again at any time; the next GetString call uses the new set.
        /// </summary>
        public static void SetLanguage(Lang lang)
        {
            switch (lang)
            {
                case Lang.CS_CZ:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.CS_CZ.ResourceManager;
                    break;
                case Lang.DE_DE:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.DE_DE.ResourceManager;
                    break;
                case Lang.EN_US:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.EN_US.ResourceManager;
                    break;
                case Lang.ES_ES:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.ES_ES.ResourceManager;
                    break;
                case Lang.FR_FR:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.FR_FR.ResourceManager;
                    break;
                case Lang.IT_IT:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.IT_IT.ResourceManager;
                    break;
                case Lang.JA_JP:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.JA_JP.ResourceManager;
                    break;
                case Lang.KO_KR:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.KO_KR.ResourceManager;
                    break;
                case Lang.NL_NL:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.NL_NL.ResourceManager;
                    break;
                case Lang.PT_BR:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.PT_BR.ResourceManager;
                    break;
                case Lang.RU_RU:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.RU_RU.ResourceManager;
                    break;
                case Lang.TR_TR:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.TR_TR.ResourceManager;
                    break;
                case Lang.ZH_CN:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.ZH_CN.ResourceManager;
                    break;
                case Lang.ZH_TW:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.ZH_TW.ResourceManager;
                    break;
                case Lang.AR_AR:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.AR_AR.ResourceManager;
                    break;

                // A Lang value with no case, such as an integer cast to the enum, falls back to
                // EN_US.
                default:
                    CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.EN_US.ResourceManager;
                    break;

            }

        }

        public static string GetString(string id)
        {
            // If SetLanguage was never called, the first lookup selects EN_US and keeps it, so
            // later lookups skip this step.
            if (CloudStorageResourceManager == null)
            {
                CloudStorageResourceManager = AppLimit.CloudComputing.SharpBox.Localization.EN_US.ResourceManager;
            }

            // ResourceManager.GetString returns null when no resource has this id.
            return CloudStorageResourceManager.GetString(id);

        }

    }
}
