/*
 * Checks how SpellDatabase reads the XML spell list. It resolves the client inheritance chain and
 * keeps, for each spell number, the record that belongs to the chosen client. It fills missing
 * images from IconImage entries and answers searches by number, name, class, passivity and limit.
 * Each test writes the shared XML to a temporary file, loads it and deletes the file before
 * asserting.
 */
using System.IO;
using System.Linq;
using DalviDex.Core.Spells;
using Xunit;

namespace RotationMaker.Tests
{
    public class SpellTests
    {
        /// <summary>
        /// Spell 12 appears twice, once for base and once for mid, and spell 99 exists only for
        /// client other. The icon names FIRE and fire differ in case from the IconImage name Fire.
        /// </summary>
        private const string Xml = @"<Spells>
  <Client Id='base' />
  <Client Id='mid' Name='Middle' Inherits='base' />
  <Client Id='top' Inherits='mid' />
  <Spell><ID>12</ID><Name>Огненный шар</Name><ClassID>8</ClassID><Icon>FIRE</Icon><Ver>base</Ver></Spell>
  <Spell><ID>12</ID><Name>Огненный шар II</Name><ClassID>8</ClassID><Icon>fire</Icon><Ver>mid;other</Ver></Spell>
  <Spell><ID>120</ID><Name>Конус холода</Name><ClassID>8</ClassID><Image>own</Image><Icon>fire</Icon></Spell>
  <Spell><ID>7</ID><Name>Шар света</Name><ClassID>2</ClassID><IsPassive>true</IsPassive></Spell>
  <Spell><ID>1234</ID><Name>Бег</Name><MultiClass>true</MultiClass><ClassID>1</ClassID></Spell>
  <Spell><ID>99</ID><Name>Только другой</Name><Ver>other</Ver></Spell>
  <Spell><ID>0</ID><Name>Без номера</Name></Spell>
  <Client Id='late' />
  <IconImage Name='Fire'>iVBOR</IconImage>
</Spells>";

        private static string WriteXml()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Xml);
            return path;
        }

        [Fact]
        public void DatabaseFollowsTheClientChainFillsIconsAndSearches()
        {
            string path = WriteXml();
            var clients = SpellDatabase.ReadClients(path);
            SpellDatabase db = SpellDatabase.Load(path, "top");
            File.Delete(path);

            // The client declared after the spells is not returned, and a client without a Name
            // falls back to its Id.
            Assert.Equal(new[] { "base", "mid", "top" }, clients.Select(c => c.Id));
            Assert.Equal("Middle", clients[1].Name);
            Assert.Equal("base", clients[0].Name);
            // With client top the count is 4: spells 12, 120, 7 and 1234. Spell 99 belongs only to
            // other, and the record with ID 0 is dropped.
            Assert.Equal(4, db.Count);
            Assert.Equal("Огненный шар II", db.GetById(12).Name);
            Assert.Null(db.GetById(99));
            // Spell 12 gets the Fire image through its differently cased icon name, while spell
            // 120 keeps its own Image despite having an icon too.
            Assert.Equal("iVBOR", db.GetById(12).ImageBase64);
            Assert.Equal("own", db.GetById(120).ImageBase64);

            Assert.Equal(new[] { 12, 1234, 120 }, db.Search("12").Select(s => s.Id));
            // Without includePassive, spell 7 (Шар света) is left out, and with it the capitalised
            // name still matches шар.
            Assert.Equal(new[] { 12 }, db.Search("шар").Select(s => s.Id));
            Assert.Equal(new[] { 7, 12 }, db.Search("шар", includePassive: true).Select(s => s.Id));
            Assert.Equal(new[] { 1234 }, db.Search("", classId: 1).Select(s => s.Id));
            Assert.Single(db.Search("", limit: 1));
        }

        [Fact]
        public void WithoutAClientTheFirstRecordOfANumberWins()
        {
            string path = WriteXml();
            SpellDatabase db = SpellDatabase.Load(path);
            File.Delete(path);

            // Without a client, spell 99 is kept as well, giving 5. Spell 12 keeps its first
            // record, and ID 0 is still dropped.
            Assert.Equal(5, db.Count);
            Assert.Equal("Огненный шар", db.GetById(12).Name);
            Assert.True(db.GetById(7).IsPassive);
            Assert.True(db.GetById(1234).MultiClass);
        }
    }
}
