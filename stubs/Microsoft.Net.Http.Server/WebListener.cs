// Stand-in for the http.sys server's WebListener package (Windows only, not served here): the members
// Startup calls. No server here exposes a WebListener feature, so Startup finds none and leaves NTLM unset.
namespace Microsoft.Net.Http.Server
{
    [System.Flags]
    public enum AuthenticationSchemes
    {
        NTLM = 0x4,
    }

    public class AuthenticationManager
    {
        public AuthenticationSchemes AuthenticationSchemes { get; set; }
    }

    public class WebListener
    {
        public AuthenticationManager AuthenticationManager { get; } = new AuthenticationManager();
    }
}
