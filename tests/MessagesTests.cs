/*
 * Checks that SetLanguage changes a process-wide language choice that GetString reads, so the
 * first test restores EN_US in finally.
 */
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    public class MessagesTests
    {
        [Fact]
        public void SetLanguageSelectsTheMessagesOfThatLanguage()
        {
            try
            {
                SharpBoxLocalizationHelper.SetLanguage(Lang.DE_DE);
                Assert.Equal("Gespeicherte Zugriff-Token für diese Bibliothek abgelaufen ", SharpBoxLocalizationHelper.GetString("ErrorAuthTokenExpired"));

                SharpBoxLocalizationHelper.SetLanguage(Lang.JA_JP);
                Assert.NotEqual("Error in http request to storage services.", SharpBoxLocalizationHelper.GetString("ErrorHttpRequest"));
                // An unknown message name gives null rather than throwing.
                Assert.Null(SharpBoxLocalizationHelper.GetString("NoSuchMessage"));
            }
            finally
            {
                SharpBoxLocalizationHelper.SetLanguage(Lang.EN_US);
            }
        }

        [Fact]
        public void UnknownLanguageFallsBackToEnglish()
        {
            // 99 is not a defined Lang value, yet GetString still returns the English text.
            SharpBoxLocalizationHelper.SetLanguage((Lang)99);
            Assert.Equal("Authentication ticket expired. Re-open storage provider.", SharpBoxLocalizationHelper.GetString("ErrorAuthTokenExpired"));
        }
    }
}
