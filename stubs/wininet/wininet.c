/* Stand-in for wininet.dll, the Windows Internet library, which Mono on Linux doesn't have: it exports only
   InternetSetOption, which oAuth2Helper.RemoveCookie calls before a OneDrive sign-in. There are no Internet
   Explorer cookies to keep here, so it changes nothing and reports success (TRUE). Built into libwininet.so by
   wininet.targets, which also maps the DllImport name "wininet.dll" to it. */
int InternetSetOption(int hInternet, int dwOption, void *lpBuffer, int dwBufferLength)
{
    (void)hInternet;
    (void)dwOption;
    (void)lpBuffer;
    (void)dwBufferLength;
    return 1;
}
