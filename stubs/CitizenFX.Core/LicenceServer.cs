// Stand-in for the TelleRen licence server, which these machines cannot reach.
// It always refuses: no key validates here.
namespace CitizenFX.Core
{
    public static class LicenceServer
    {
        public const string Address = "api.telleren.example";
        public static int Requests;

        public static string Answer()
        {
            Requests++;
            return "{\"Success\":\"false\",\"Error\":\"License key not valid\"}";
        }
    }
}
