// Stand-in for Ao.Lang.Runtime.LanguageManager: language texts read as Root["Section:Key"] from a Microsoft.Extensions.Configuration source.
using Microsoft.Extensions.Configuration;

namespace Ao.Lang.Runtime
{
    public class LanguageManager
    {
        public LanguageManager(IConfiguration root)
        {
            Root = root;
        }

        public IConfiguration Root { get; }
    }
}
