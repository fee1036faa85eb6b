// Stand-in for the licence server's web-service proxy RegistrationService.BGSRegistrationService (the
// registration service). The licence server is not part of this project; the program only creates this
// proxy and calls none of its methods, so the stand-in has none.
namespace RegistrationService
{
    public class BGSRegistrationService
    {
    }
}
