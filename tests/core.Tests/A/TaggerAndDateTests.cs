using System.Collections.Generic;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using Xunit;

namespace core.Tests.A
{
    /// <summary>Collects the words the tagger ends and decodes DRM word ids from a table.</summary>
    internal class WordRecorder : otLinguisticTaggerDelegate
    {
        public readonly List<string> Words = new List<string>();
        public readonly List<int> EndOffsets = new List<int>();
        public readonly Dictionary<int, string> Dictionary = new Dictionary<int, string>();

        public void DidStartWordAtOffsetInString(otLinguisticTagger tagger, int offset, otString str, otDictionary userInfo) { }
        public bool DidFindTextInWordAtOffsetInString(otLinguisticTagger tagger, otString text, int offset, otString str, otDictionary userInfo) { return true; }

        public void DidEndWordAtOffsetInString(otLinguisticTagger tagger, otString word, int offset, otString str, otMutableArray<otDictionary> userInfo)
        {
            Words.Add(word.ToPlatformString());
            EndOffsets.Add(offset);
        }

        public void DidFindWhitespaceAtOffsetInString(otLinguisticTagger tagger, otString whitespace, int offset, otString str, otDictionary userInfo) { }
        public void DidFindPunctuationAtOffsetInString(otLinguisticTagger tagger, otString punctuation, int offset, otString str, otDictionary userInfo) { }

        public otString TextForDecryptWordId(otLinguisticTagger tagger, int wordId, otString str, otDictionary userInfo)
        {
            string text;
            return Dictionary.TryGetValue(wordId, out text) ? otString.CreateString(text) : null;
        }
    }

    public class TaggerTests
    {
        [Fact]
        public void WordsAreSplitAtSpacesAndPunctuation()
        {
            var words = otLinguisticTagger.BreakStringIntoWords(otString.CreateString("In the beginning, God created\u00a0the heaven."));

            var list = new List<string>();
            for (var i = 0; i < words.Length(); i++) list.Add(words.GetAt(i).ToPlatformString());
            Assert.Equal(new[] { "In", "the", "beginning", "God", "created", "the", "heaven" }, list);
        }

        [Fact]
        public void AWordGoesOnAcrossStringsUntilTheSequenceEnds()
        {
            var recorder = new WordRecorder();
            var tagger = new otLinguisticTagger();
            tagger.SetDelegate(recorder);
            tagger.BeginStringTaggingSequence();

            tagger.TagString(otString.CreateString("the begin"));
            tagger.TagString(otString.CreateString("ning"));
            tagger.EndStringTaggingSequence();

            Assert.Equal(new[] { "the", "beginning" }, recorder.Words);
            Assert.Equal(new[] { 3, -1 }, recorder.EndOffsets);
        }

        [Fact]
        public void DrmWordTokensReadAsTheirWords()
        {
            var recorder = new WordRecorder();
            recorder.Dictionary[60] = "begin";
            recorder.Dictionary[61] = "ning";
            recorder.Dictionary[0] = "God";
            var tagger = new otLinguisticTagger();
            tagger.SetDelegate(recorder);
            tagger.BeginStringTaggingSequence();

            var first = otStringUtilities.GetBase59StringFromInt32(60).ToPlatformString();
            var last = otStringUtilities.GetBase59StringFromInt32(61).ToPlatformString();
            tagger.TagString(otString.CreateString("|#@" + first + "#|"));
            tagger.TagString(otString.CreateString("|#@@" + last + "#|, |#0#|"));
            tagger.EndStringTaggingSequence();

            Assert.Equal(new[] { "beginning", "God" }, recorder.Words);
        }
    }

    public class DateTests
    {
        [Fact]
        public void DayStepsAndDayEquality()
        {
            var start = new otDate(false);
            start.SetDateFromWellFormedString(otString.CreateString("02/27/1971"));
            var later = new otDate(false);
            later.SetDateFromWellFormedString(otString.CreateString("1971-03-01T23:30:00Z"));

            start.AdjustDate(2);

            Assert.True(start.Equals(later));
            Assert.True(start.LessThan(later));
            Assert.Equal(3, start.GetMonth());
            Assert.Equal(1 << 1, start.GetDayOfWeekFlag());
            Assert.Equal((long)(later.GetDateTime() - otDate.Epoch).TotalSeconds, later.GetDateAsUTC());
        }
    }
}
