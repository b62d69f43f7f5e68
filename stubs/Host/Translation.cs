// Stand-in for the host application's translations: every text is its key.
namespace Finkit.ManicTime.Client
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }
}

namespace Finkit.ManicTime.Shared.Translation.Translators
{
    public class KeyTranslator : Client.ITranslator
    {
        public string GetTranslation(string key) => key;
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }
}
