/*
 * Exercises core library behaviour that needs no remote service: resource paths built from parent
 * links in an entry tree, exception messages that follow the localization language, the error
 * codes CloudStorage raises around Open, and oAuth2Client reading a file URI. Each test builds its
 * own objects. The language test switches a static setting and restores English in a finally
 * block, so later tests still read English messages.
 */
using System;
using System.IO;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.StorageProvider.FTP;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ResourcePathJoinsNamesFromTheRoot()
        {
            var root = new BaseDirectoryEntry("/", 0, DateTime.Now, null, null);
            var docs = new BaseDirectoryEntry("docs", 0, DateTime.Now, null, null);
            var file = new BaseFileEntry("a.txt", 0, DateTime.Now, null, null);
            root.AddChild(docs);
            docs.AddChild(file);

            Assert.Equal("/", GenericHelper.GetResourcePath(root));
            Assert.Equal("/docs", GenericHelper.GetResourcePath(docs));
            Assert.Equal("/docs/a.txt", GenericHelper.GetResourcePath(file));

            // Detaching clears Parent. The path is then built from the file alone, giving "/a.txt"
            // rather than failing.
            docs.RemoveChild(file);
            Assert.Null(file.Parent);
            Assert.Equal("/a.txt", GenericHelper.GetResourcePath(file));
        }

        [Fact]
        public void ExceptionMessageFollowsTheLanguage()
        {
            var e = new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenExpired, "detail");
            try
            {
                // The message of the already built exception e changes with the language, so
                // Message is resolved when read, not fixed at construction.
                SharpBoxLocalizationHelper.SetLanguage(Lang.DE_DE);
                Assert.Equal("Gespeicherte Zugriff-Token für diese Bibliothek abgelaufen  detail", e.Message);
                // With a null inner exception, the extra argument "x" is placed into the
                // translated text where the message expects it.
                Assert.Equal("Service erscheint, dass viele Anfragen <x>. Ich möchte, dass Sie Ihre Arbeit versuchen später ",
                             new SharpBoxException(SharpBoxErrorCodes.ErrorTooManyRequest, (Exception)null, "x").Message);
            }
            finally
            {
                // Restored in finally so a failed assert can't leave later tests reading German
                // messages.
                SharpBoxLocalizationHelper.SetLanguage(Lang.EN_US);
            }
            Assert.Equal("Authentication ticket expired. Re-open storage provider. detail", e.Message);
            // An error code given without detail yields the code's own name as its English
            // message.
            Assert.Equal("ErrorRemoteLoginSessionTimeOut", new SharpBoxException(SharpBoxErrorCodes.ErrorRemoteLoginSessionTimeOut).Message);
        }

        [Fact]
        public void StorageMustBeOpenedWithAToken()
        {
            var storage = new CloudStorage();
            // Closing a storage that was never opened must not throw; GetRoot afterwards reports
            // that a provider has to be opened.
            storage.Close();

            Assert.Equal(SharpBoxErrorCodes.ErrorOpenProviderNeed, Assert.Throws<SharpBoxException>(() => storage.GetRoot()).ErrorCode);
            var ftp = new FtpConfiguration(new Uri("ftp://127.0.0.1"));
            // A null token and a token of an unsuitable type are refused with different codes.
            Assert.Equal(SharpBoxErrorCodes.ErrorAuthTokenMissing, Assert.Throws<SharpBoxException>(() => storage.Open(ftp, null)).ErrorCode);
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidCredential,
                         Assert.Throws<SharpBoxException>(() => storage.Open(ftp, new FakeToken())).ErrorCode);
        }

        [Fact]
        public void ResponseOtherThanHttpIsReadAndLogged()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "local content");
                // The URI has the file scheme, so the response is read without HTTP; a null
                // InnerException shows the read succeeded.
                var response = oAuth2Client.Execute(new oAuth2Request(new Uri(file).AbsoluteUri));
                Assert.Null(response.InnerException);
                Assert.Equal("local content", response.Content);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A token type with no members, used only to reach the invalid-credential check.
        /// </summary>
        private class FakeToken : ICloudStorageAccessToken
        {
        }
    }
}
