// Stand-in for the Evernote SDK: the user store client (the account and where its notes are kept).
using Evernote.EDAM.Type;
using Thrift.Protocol;

namespace Evernote.EDAM.UserStore
{
    public static class UserStore
    {
        /// <summary>Calls the user store at the address of the protocol's transport.</summary>
        public class Client
        {
            private readonly TProtocol protocol;

            public Client(TProtocol protocol)
            {
                this.protocol = protocol;
            }

            /// <summary>The URL of the note store of the token's account.</summary>
            public string getNoteStoreUrl(string authenticationToken)
            {
                return ServiceCall.Invoke<string>(protocol, "getNoteStoreUrl", authenticationToken);
            }

            public User getUser(string authenticationToken)
            {
                return ServiceCall.Invoke<User>(protocol, "getUser", authenticationToken);
            }

            public PublicUserInfo getPublicUserInfo(string username)
            {
                return ServiceCall.Invoke<PublicUserInfo>(protocol, "getPublicUserInfo", username);
            }
        }
    }

    /// <summary>What anyone may know about an account (nothing of it is read here).</summary>
    public class PublicUserInfo
    {
    }
}
