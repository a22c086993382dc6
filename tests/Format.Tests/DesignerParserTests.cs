/*
 * Round-trips schematic libraries, schematic documents and PCB libraries through
 * MelnotroDesignerParser. Each case writes a small pipe-separated text file to the temp folder,
 * loads it, and changes values through the returned objects. It then saves over the same file and
 * loads it again to read the changes back. A file that is missing or cannot be loaded is expected
 * to give null rather than an exception.
 */
using System;
using System.IO;
using Melnotro.Sdk.FormatToolkit;
using Xunit;

namespace Format.Tests
{
    public class DesignerParserTests
    {
        /// <summary>
        /// xunit creates a new class instance for each test, so each test gets its own parser.
        /// </summary>
        MelnotroDesignerParser parser = new MelnotroDesignerParser();

        static string Write(string extension, string text)
        {
            // A fresh GUID in the name keeps runs from colliding; the files are left in the temp
            // folder afterwards.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ChangesSurviveSaveAndLoad()
        {
            // The single Pin record is expected to count as component 0's only object after the
            // reload.
            var file = Write(".SchLib", "SchLib|ReleaseVaultGuid=V1\nComponent|DesignItemId=R1|ItemGuid=I1\nPin|Owner=0|Color=255\n");
            var library = parser.LoadSchLibrary(file);
            library.SetReleaseVaultGuid("V2");
            library.GetComponentByIndex(0).SetItemGuid("I2");
            parser.SaveSchLibrary(library, file);
            library = parser.LoadSchLibrary(file);
            Assert.Equal("V2", library.GetReleaseVaultGuid());
            Assert.Equal("I2", library.GetComponentByIndex(0).GetItemGuid());
            Assert.Equal(1, library.GetComponentByIndex(0).GetObjectsCount());

            file = Write(".SchDoc", "SchDoc|ItemRevisionGuid=R1\nComponent|VaultGuid=V1\nLine|Owner=0\nSheetSymbol|ItemGuid=I1\n");
            var sheet = parser.LoadSchDocument(file);
            // The header line is not an item: the three records after it become three warehouse
            // items, in file order, and only the first is a component.
            Assert.Equal(3, sheet.FlatWareHouseCount());
            Assert.True(sheet.GetFlatWareHouseItem(0) is ISchComponentProperties);
            Assert.False(sheet.GetFlatWareHouseItem(1) is ISchComponentProperties);
            ((ISchSheetSymbolProperties)sheet.GetFlatWareHouseItem(2)).SetItemGuid("I2");
            parser.SaveSchDocument(sheet, file);
            sheet = parser.LoadSchDocument(file);
            Assert.Equal("I2", ((ISchSheetSymbolProperties)sheet.GetFlatWareHouseItem(2)).GetItemGuid());

            file = Write(".PcbLib", "PcbLib|VaultGuid=V1\nComponent|ItemGuid=I1\nText|Owner=0|Layer=33|IsDesignator=1\n");
            var footprints = parser.LoadPcbLibrary(file);
            footprints.GetComponent(0).SetItemGuid("I2");
            // Layer 33 is rewritten to 57; the reload must keep this change along with the text
            // type and the designator flag.
            footprints.GetComponent(0).GetPrimitiveObject(0).SetLayer(57);
            parser.SavePcbLibrary(footprints, file);
            var text = parser.LoadPcbLibrary(file).GetComponent(0).GetPrimitiveObject(0);
            Assert.Equal(57, text.GetLayer());
            Assert.Equal(MelnotroPrimitiveType.TextObject, text.GetPrimetiveType());
            Assert.True(((IPcbPrimitivesTextObject)text).GetIsDesignator());
            Assert.Equal("I2", parser.LoadPcbLibrary(file).GetComponent(0).GetItemGuid());
        }

        [Fact]
        public void FilesThatCannotBeLoadedGiveNoObject()
        {
            // The exports are void: a load that fails hands the caller null
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".SchLib");
            Assert.Null(parser.LoadSchLibrary(missing));
            // A PcbDoc made of its header line alone is expected to fail loading and give null.
            Assert.Null(parser.LoadPcbDocument(Write(".PcbDoc", "PcbDoc\n")));
        }
    }
}
