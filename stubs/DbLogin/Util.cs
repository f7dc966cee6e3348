// Stands in for the DbLogin client library (DbLoginLib.Util): the calls its forms make back to the
// application when the user picks another environment or language.
namespace DbLoginLib
{
    public static class Util
    {
        public delegate void ChangeEnvironment(string EnvName);

        public delegate void ChangeLanguage(string LanguageName);
    }
}
