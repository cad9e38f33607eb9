using R2API;

namespace JJBAMod.Modules
{
    public static class Language
    {
        // Registers the English text of a token with the game.
        public static void Add(string token, string text) => LanguageAPI.Add(token, text);
    }
}
