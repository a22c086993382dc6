/*
 * Runs the two sample acquisition filters on a folder holding one file and compares the rewritten
 * text exactly. Run turns space-separated NAME=VALUE groups into AcquisitionFilterSettings
 * parameters and passes them to Process inside a Parameters object. All other members of that
 * object return null, so the filters are expected to use only FilterSettings and the folder. The
 * file is read back after processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Melnotro.DxpAppServer.DataAcquisition.Filters;
using Melnotro.Sdk.DxpAppServer;
using Xunit;

namespace Format.Tests
{
    public class SampleFilterTests
    {
        /// <summary>
        /// Answers null for everything except FilterSettings, which Run sets.
        /// </summary>
        class Parameters : IFilterExecutionParameters
        {
            public Dictionary<string, string> Dictionary { get { return null; } }
            public IVault SourceVault { get { return null; } }
            public IVault TargetVault { get { return null; } }
            public VaultItemRevision Revision { get { return null; } }
            public ConcurrentBag<string> ErrorList { get { return null; } }
            public AcquisitionFilterSettings FilterSettings { get; set; }
        }

        // Runs the filter over one file; each group is a parameter of "NAME=VALUE" items.
        static string Run(IAcquisitionFilterData filter, string extension, string text, params string[] groups)
        {
            // A new folder for each run means the filter sees only this one file.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "a" + extension);
            File.WriteAllText(file, text);
            var settings = new AcquisitionFilterSettings();
            foreach (var group in groups)
            {
                var parameter = new AcquisitionFilterSettings.AcquisitionFilterParameter();
                foreach (var item in group.Split(' '))
                    parameter.Items.Add(new AcquisitionFilterSettings.AcquisitionFilterParameter.ParameterItem { Name = item.Split('=')[0], Value = item.Split('=')[1] });
                settings.Params.Add(parameter);
            }
            filter.Process(new Parameters { FilterSettings = settings }, folder);
            return File.ReadAllText(file);
        }

        [Fact]
        public void LayerChangerTellsDesignatorsFromOtherTextAndSourceLayerZeroIsAnyLayer()
        {
            // The designator group names no SOURCELAYER, yet the designator text on 33 moves to 57
            // while plain text on 33 stays. The Track rule needs layer 2, so the track on 1 is
            // untouched. The typeless group takes the pad on 2 to 14.
            var result = Run(new PcbSampleLayerChanger(), ".PcbLib",
                "PcbLib\nComponent\nText|Owner=0|Layer=33|IsDesignator=1\nText|Owner=0|Layer=33\nTrack|Owner=0|Layer=1\nPad|Owner=0|Layer=2\n",
                "PRIMITIVETYPE=Designator TARGETLAYER=57", "PRIMITIVETYPE=Track SOURCELAYER=2 TARGETLAYER=13", "SOURCELAYER=2 TARGETLAYER=14");
            Assert.Equal("PcbLib\nComponent\nText|Owner=0|Layer=57|IsDesignator=1\nText|Owner=0|Layer=33\nTrack|Owner=0|Layer=1\nPad|Owner=0|Layer=14\n", result);
        }

        [Fact]
        public void ColorReplacerChangesOverridingComponentsAndOtherwiseTheirObjects()
        {
            var result = Run(new SchSampleColorReplacer(), ".SchDoc",
                "SchDoc\nComponent|OverideColors=1|PinColor=255\nPin|Owner=0|Color=255\nComponent\nPin|Owner=2|Color=255\nLine|Owner=2|Color=255\nLabel|Owner=2|Color=255\n",
                "FILLTYPE=Pin OLDCOLOR=FF NEWCOLOR=FF00", "FILLTYPE=Text OLDCOLOR=FF NEWCOLOR=FF0000");
            // OLDCOLOR and NEWCOLOR are hexadecimal while the file stores decimal: FF is 255, FF00
            // is 65280 and FF0000 is 16711680. The first component overrides colours, so its
            // PinColor changes and its own pin keeps 255. Owner=2 points at the second Component,
            // the third record; it does not override, so its Pin changes, the Line is left alone
            // and the Label counts as Text.
            Assert.Equal("SchDoc\nComponent|OverideColors=1|PinColor=65280\nPin|Owner=0|Color=255\nComponent\nPin|Owner=2|Color=65280\nLine|Owner=2|Color=255\nLabel|Owner=2|Color=16711680\n", result);
        }
    }
}
