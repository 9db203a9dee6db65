/*
 * Tests the singleton dictionary manager against the rows DataFixture writes. It checks that the
 * dictionary list is read in order, that lookups trim and lowercase the word, that inflected and
 * irregular forms reduce to their stored entry, and that the plain-text full dictionary is used
 * when the compressed one has no entry. Blank or unknown words and unknown dictionary ids return
 * null, and the same dictionary object is returned each time.
 */
using DictionaryManager;
using Xunit;

namespace KDMTests
{
    [Collection("Data")]
    public class DictionaryTests
    {
        [Fact]
        public void D1_DictionaryListIsReadAndRefreshed()
        {
            VELRITIXDictionaryManager manager = VELRITIXDictionaryManager.Instance;
            // Refresh rereads the list, so the assertions don't rely on whatever state the
            // singleton was left in.
            manager.Refresh();

            Assert.Equal(new[] { "en", "zh" }, manager.DictLists.ConvertAll(d => d.id).ToArray());
            DictionaryInfo en = manager.DictLists[0];
            Assert.Equal("English", en.dict_name);
            Assert.Equal(DictLanguage.en, en.lang_type);
            Assert.Equal(DictLanguage.zh, manager.DictLists[1].lang_type);
            Assert.Equal(5, en.bleft);
            Assert.Equal(7, en.btop);
        }

        [Fact]
        public void D2_WordLookupReadsTheCompressedEntry()
        {
            // " Dog " must be trimmed and lowercased to match the stored "dog".
            var item = VELRITIXDictionaryManager.Instance.GetDictionary("en").GetItem(" Dog ");

            Assert.Equal("dog", item.word);
            Assert.Equal("dog 释义", item.detail);
        }

        /// <summary>
        /// The cases cover the -s, -es, -ies, -ves, doubled-consonant -ing, -ied and -ed endings
        /// and the IrregularWord table. "hoped" must reach "hope" even though "hop" is also stored.
        /// </summary>
        [Theory]
        [InlineData("dogs", "dog")]
        [InlineData("boxes", "box")]
        [InlineData("cities", "city")]
        [InlineData("wolves", "wolf")]
        [InlineData("running", "run")]
        [InlineData("carried", "carry")]
        [InlineData("hoped", "hope")]
        [InlineData("went", "go")]
        [InlineData("mice", "mouse")]
        public void D2_InflectedAndIrregularFormsReachTheirEntry(string word, string entry)
        {
            var item = VELRITIXDictionaryManager.Instance.GetDictionary("en").GetItem(word);

            Assert.Equal(entry, item.word);
            Assert.Equal(entry + " 释义", item.detail);
        }

        [Fact]
        public void D2_FullDictionaryBlankWordAndUnknownDictionary()
        {
            VELRITIXEnDictionary en = VELRITIXDictionaryManager.Instance.GetDictionary("en");

            // "zebras" has no compressed entry, so its plain-text FullDict detail is returned.
            // "dog", which is in both tables, returned the compressed detail in D2.
            var zebra = en.GetItem("zebras");
            Assert.Equal("zebra", zebra.word);
            Assert.Equal("a striped horse", zebra.detail);
            Assert.Null(en.GetItem("   "));
            Assert.Null(en.GetItem("qwerty"));
            Assert.Null(VELRITIXDictionaryManager.Instance.GetDictionary("xx"));
            Assert.Same(en, VELRITIXDictionaryManager.Instance.GetDictionary("en"));
        }
    }
}
