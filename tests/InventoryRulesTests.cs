using System;
using System.Linq;
using Inventory;
using Inventory.Db;
using Inventory.Db.ThreadWorker;
using Xunit;

namespace Tests
{
    public class SpecDmModeTests
    {
        // Byte 0's high nibble is the encoding type, byte 1 the id's length, the id follows.
        [Theory]
        [InlineData("1002012C", "300")]
        [InlineData("200301172D", "012345")]
        [InlineData("30020886", "ABC")]
        [InlineData("40020710", "A1")]
        [InlineData("500291A4", "Hi")]
        [InlineData("600441006200", "Ab")]
        [InlineData("70024162", "Ab")]
        [InlineData("800141", null)]
        [InlineData("700541", null)]
        [InlineData("70", null)]
        public void GetBookIdDecodesEachType(string hex, string id)
        {
            var data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            Assert.Equal(id, SpecDmMode.GetBookId(data));
        }
    }

    public class DmWorkTests
    {
        [Fact]
        public void CrcCoversEachByteOfTheTagData()
        {
            // DMParse hands each byte of the tag as one char, 0x80 and above included.
            Assert.Equal("2dda", DmWork.Crc16DMHexGet("\u0011\u0080\u00C0\u00FF"));
        }
    }

    public class StringParserTests
    {
        private const string Response = "18030001AB20240105    134500AOinst|AJTitle AQ x|AQShelf 4|CH12345678|AHend";

        [Fact]
        public void GetFieldFindsFields()
        {
            // The id after '|' wins over the same letters inside another field's value.
            Assert.Equal("Shelf 4", StringParser.GetField(Response, "AQ"));
            // The first field after the fixed header has no '|' before it.
            Assert.Equal("inst", StringParser.GetField(Response, "AO"));
            Assert.Equal("", StringParser.GetField(Response, "BG"));
            Assert.Equal("1234", StringParser.GetField(Response, "CH", 4));
            // A variable-length field with no '|' after it is not read.
            Assert.Equal("", StringParser.GetField(Response, "AH"));
        }
    }

    public class TagsStorageTests
    {
        [Fact]
        public void TagIsFoundAgainByIdWhateverItsCase()
        {
            var storage = new TagsStorage();
            var listed = storage.GetOrCreateTagByData(new TagInfo { Sn = "book-1", Dm = "book-1", IsTempId = true });
            var read = storage.GetOrCreateTagByData(new TagInfo { Sn = "E004015012345678", Dm = "BOOK-1", IsDmUsed = true, Eas = true });
            Assert.Same(listed, read);
            // A listed book takes the identity of the tag read for it.
            Assert.Equal("E004015012345678", read.Sn);
            Assert.False(read.IsTempId);
            Assert.True(read.Eas);
        }

        [Fact]
        public void LoadedNameIsKeptAndOnlyANamelessBookIsMarkedUnknown()
        {
            var storage = new TagsStorage();
            storage.SetTagNameByTag(new TagInfo { Sn = "1", Name = "Title", Place = "Shelf 4", IsTempId = true });
            var known = storage.SetTagNameByTag(new TagInfo { Sn = "1" }, true);
            Assert.Equal("Title", known.Name);
            Assert.Equal("Shelf 4", known.Place);

            var unknown = storage.SetTagNameByTag(new TagInfo { Sn = "2" }, true);
            Assert.Equal("Неизвестная книга", unknown.RealName);
            Assert.Equal(" [2]", unknown.Name);
            Assert.Equal("", storage.SetTagNameByTag(new TagInfo { Sn = "3" }, false).RealName);
        }
    }

    public class TagStoreTests
    {
        [Fact]
        public void NewSerialWaitsForItsLookup()
        {
            var store = new TagStore();
            var tag = store.AddSn("E004015012345678");
            Assert.Same(tag, store.AddSn("E004015012345678"));
            // MainWorker queues a lookup and DBWorker takes it only while the tag has this name.
            Assert.Equal("Загрузка данных о книге...", tag.Name);
            Assert.True(store.CheckName("Загрузка данных о книге...", tag.Sn));
            Assert.False(store.CheckName("Загрузка данных о книге...", "E004015000000000"));

            Assert.Equal("1234567890", store.SetDM(tag.Sn, "1234567890").Id);
            store.SetInfo(new TagInfo { Sn = tag.Sn, Dm = "1234567890", IsDmUsed = true, Name = "Title" });
            Assert.False(store.CheckName("Загрузка данных о книге...", tag.Sn));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => store.SetDM("E004015000000000", "1"));
        }
    }
}
