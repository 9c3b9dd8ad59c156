using Xunit;

// The tests share one MariaDB database, and the update test resets it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PAAServices.Tests
{
    public class TextValidatorTests
    {
        public static TheoryData<string, bool> Textos = new TheoryData<string, bool>
        {
            { "plano \U0001F4C5", true },
            { "a\u200Bb", true },
            { "fim \uD83D", true },
            { "\u00A9 escola", true },
            { "\uFF21\uFF22", true },
            { "Condições climatéricas", false },
            { "", false }
        };

        // Not enumerated at discovery, whose serialisation would turn the lone surrogate into U+FFFD.
        [Theory]
        [MemberData(nameof(Textos), DisableDiscoveryEnumeration = true)]
        public void ContainsInvalidCharacters(string texto, bool invalido)
        {
            Assert.Equal(invalido, TextValidator.ContainsInvalidCharacters(texto));
        }
    }
}
