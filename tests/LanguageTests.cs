/*
 * Checks that the minigame texts use the chosen language, with German falling back to English, and
 * that a quality-2 hook shows one star after the name.
 */
using Xunit;

namespace Active_Fishing.Tests;

public class LanguageTests : Game
{
    [Theory]
    [InlineData("Korean", "참돔 ★", "찌가 { } 안에 있을 때 공격 키!")]
    [InlineData("German", "Sea bream ★", "Press Attack when the bobber is inside { }!")]
    public void Texts_follow_the_game_language_and_fish_names_fall_back_to_English(string language, string name, string hint)
    {
        Localization.instance.SetLanguage(language);
        Hook("Fish6", 2);
        Assert.Equal(name, Text("NameText"));
        Assert.Equal(hint, Text("Bar/HintText"));
    }

    [Fact]
    public void The_Korean_particle_follows_the_last_syllable()
    {
        Localization.instance.SetLanguage("Korean");
        // 돔 ends in a consonant and takes 을; 농어 ends in a vowel and takes 를.
        Assert.Equal("참돔을 잡았습니다", L.Caught("참돔"));
        Assert.Equal("농어를 잡았습니다", L.Caught("농어"));
    }
}
