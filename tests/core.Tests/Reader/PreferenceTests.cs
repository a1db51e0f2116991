/*
 * Tests reader preferences kept by setting id: values written through IReaderSettings are read
 * back through other ids and accessors, and colours and fonts are changed and then reset. Each
 * test undoes its change at the end so later tests in the collection don't see it.
 */
using core.melreTor.readerSettings;
using core.melreTor.webTextView;
using core.sybeTor.library;
using core.talleVia;
using core.talleVia.font;
using core.talleVia.graphics;
using core.Tests.Builder;
using Xunit;

namespace core.Tests.Reader
{
    /// <summary>
    /// Reader preferences by setting id, colours, themes and fonts, as the preference views set them.
    /// </summary>
    [Collection("core")]
    public class PreferenceTests
    {
        [Fact]
        public void DefaultBibleAndBackgroundSyncAreKeptBySettingId()
        {
            IReaderSettings settings = IoC.Get<IReaderSettings>();
            settings.PutInt16ForId(CoreConst.OT_DATA_otDisplaySettings_DefaultHyperlinkBible, 16615);
            settings.PutBoolForId(CoreConst.OT_DATA_otDisplaySettings_AutomaticSync, false);

            // The puts use named constants and the reads use plain numeric ids and
            // melreTorSettings' own enum, so a value put through one accessor must be visible
            // through the others.
            Assert.Equal(16615, settings.GetInt16ForId(1252, 0));
            Assert.False(settings.GetBoolForId(1301, true));
            Assert.False(melreTorSettings.Instance().GetBoolForId((int)melreTorSettings.ReadWriteBool.AUTO_SYNC_ENABLED, true));

            settings.PutBoolForId(CoreConst.OT_DATA_otDisplaySettings_AutomaticSync, true);
            settings.PutInt16ForId(CoreConst.OT_DATA_otDisplaySettings_DefaultHyperlinkBible, 0);
        }

        [Fact]
        public void DefaultBibleWithAProductIdAbove32767IsTheOneVerseLinksOpen()
        {
            // The dictionary stands in for a second book, so the fall-back to the only Bible
            // cannot pass for the chosen one.
            SampleBook.Ensure();
            SampleBook.EnsureDictionary();
            IReaderSettings settings = IoC.Get<IReaderSettings>();
            // A product id above 32767 does not fit the Int16 put of the first test, so this one
            // uses PutInt32ForId.
            settings.PutInt32ForId(CoreConst.OT_DATA_otDisplaySettings_DefaultHyperlinkBible, (int)SampleBook.DictionaryProductId);

            // Verse hyperlinks must open the dictionary's product id rather than fall back to the
            // sample Bible.
            Assert.Equal(SampleBook.DictionaryProductId, otLibrary.Instance().GetDefaultBibleForVerseHyperlinks().GetProductId());

            settings.PutInt32ForId(CoreConst.OT_DATA_otDisplaySettings_DefaultHyperlinkBible, 0);
        }

        [Fact]
        public void TextColourIsInTheReaderCssUntilColoursAreReset()
        {
            melreTorSettings settings = melreTorSettings.Instance();
            var red = new otColor(200, 10, 20);
            settings.PutColorForId(CoreConst.OT_DATA_otColorValues_mainForeColor, red);

            // The CSS generated for a text window must contain the new colour's hex string.
            string css = (string)settings.GenerateCSSForWindowType((int)WebWindowTypeEnum.TEXT_WINDOW).ToOTString();
            Assert.Contains((string)red.GetCSSStyleHexString(), css);
            Assert.False(otColorThemer.CreateColorThemer().GetColorForId(401).GetR() == 0);

            // After the reset the red's hex must be gone from the text window's CSS, and the
            // colour themer must report its default theme.
            settings.ResetColorsToDefaults();
            Assert.Equal(0, settings.GetColorForId(401).GetR());
            Assert.DoesNotContain((string)red.GetCSSStyleHexString(), (string)settings.GenerateCSSForWindowType((int)WebWindowTypeEnum.TEXT_WINDOW).ToOTString());
            Assert.True(otColorThemer.CreateColorThemer().IsUsingDefaultColorTheme());
        }

        [Fact]
        public void TextFontIsChangedAndResetToTheDefault()
        {
            IReaderSettings settings = IoC.Get<IReaderSettings>();
            IFont font = settings.GetFontForId(CoreConst.OT_DATA_otDisplaySettings_mFont);
            var big = new otFont((otFont)font);
            big.SetSize(font.GetSize() + 10);
            // The copy is enlarged by 10 and put; the read by id must then give the larger size,
            // and after ResetFontsToDefaults the original one.
            settings.PutFontForId(CoreConst.OT_DATA_otDisplaySettings_mFont, big);
            Assert.Equal(font.GetSize() + 10, settings.GetFontForId(110).GetSize());

            settings.ResetFontsToDefaults();
            Assert.Equal(font.GetSize(), settings.GetFontForId(110).GetSize());
        }
    }
}
