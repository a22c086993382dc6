/*
 * Names object type codes for schematic, Gerber, timing, PcbLib, analog, setup and library-parent
 * objects as byte constants, grouped by the comments between them. Values are unique but not
 * contiguous: 1 to 48, 50 to 58, 60 to 68, 80 to 82, 100, 102, 103, 200 to 226, and 230 to 231.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// Each const is copied into calling code at compile time, so changing a value here takes
    /// effect in another assembly only after that assembly is rebuilt.
    /// </summary>
    public class MelnotroSchematicObjectType
    {
        // Schematic primitives
        public const byte CodePart = 1;
        public const byte CodePin = 2;
        public const byte CodeSymbol = 3;
        public const byte CodeLabel = 4;
        public const byte CodeBezier = 5;
        public const byte CodePolyline = 6;
        public const byte CodePolygon = 7;
        public const byte CodeEllipse = 8;
        public const byte CodePie = 9;
        public const byte CodeRoundRectangle = 10;
        public const byte CodeEllipticalArc = 11;
        public const byte CodeArc = 12;
        public const byte CodeLine = 13;
        public const byte CodeRectangle = 14;
        public const byte CodeSheetSymbol = 15;
        public const byte CodeSheetEntry = 16;
        public const byte CodePowerObject = 17;
        public const byte CodePort = 18;
        public const byte CodeSimProbe = 19;
        public const byte CodeSimVector = 20;
        public const byte CodeSimStimulus = 21;
        public const byte CodeNoERC = 22;
        public const byte CodeErrorMarker = 23;
        public const byte CodeLayoutDirective = 24;
        public const byte CodeNetLabel = 25;
        public const byte CodeBus = 26;
        public const byte CodeWire = 27;
        public const byte CodeTextFrame = 28;
        public const byte CodeJunction = 29;
        public const byte CodeImage = 30;
        public const byte CodeSheet = 31;

        // Schematic primitives needed by others
        public const byte CodeSheetName = 32;
        public const byte CodeSheetFileName = 33;
        /// <summary>
        /// CodeDesignator at 34 and CodePinDesignator at 230 are separate codes.
        /// </summary>
        public const byte CodeDesignator = 34;
        public const byte CodePartType = 35;
        public const byte CodePartDescription = 36;
        public const byte CodeBusEntry = 37;
        public const byte CodeSheetPartFileName = 38;
        public const byte CodeTemplate = 39;
        public const byte CodeTaskHolder = 40;
        public const byte CodeParameter = 41;
        public const byte CodeSchComponent = 42;
        public const byte CodeParameterSet = 43;
        public const byte CodeImplementationsList = 44;
        public const byte CodeImplementation = 45;
        public const byte CodeImplementationMap = 46;
        public const byte CodeMapDefiner = 47;

        // High-level code sheets
        public const byte CodeParameterList = 48;

        // Gerber Primitives
        public const byte CodeGerberFlash = 50;
        public const byte CodeGerberStroke = 51;
        public const byte CodeGerberArc = 52;
        public const byte CodeGerberText = 53;
        public const byte CodeGerberDesign = 54;

        // Timing diagram primitives
        public const byte CodeTimingErrorMarker = 55;
        public const byte CodeTimingSignal = 56;
        public const byte CodeTimingBus = 57;
        public const byte CodeTimingDiagram = 58;

        // PcbLib primitives
        public const byte CodePcbDimension = 60;
        /// <summary>
        /// These PcbLib codes are a separate numbering from MelnotroPrimitiveType, where ArcObject
        /// is 1 and PadObject 2, while here an arc is 67 and a pad 62; a value from one must not be
        /// tested against the other.
        /// </summary>
        public const byte CodePcbText = 61;
        public const byte CodePcbPad = 62;
        public const byte CodePcbVia = 63;
        public const byte CodePcbTrack = 64;
        public const byte CodePcbPolygon = 65;
        public const byte CodePcbFill = 66;
        public const byte CodePcbArc = 67;
        public const byte CodePcbBezier = 68;

        // Analog simulator primitives
        public const byte CodeAnalogChart = 80;
        public const byte CodeAnalogSignal = 81;
        public const byte CodeAxis = 82;

        // PCB Setup primitives
        public const byte CodeSetupPlaceArray = 100;

        // Application preferences primitive
        public const byte CodePreference = 102;

        /// <summary>
        /// CodeSetupPrinter follows CodePreference without its own heading; 101 stays unassigned.
        /// </summary>
        public const byte CodeSetupPrinter = 103;

        // Library parents
        public const byte CodeLib = 200;
        /// <summary>
        /// CodeLib, CodeSch and CodePcbLib share the library parents group with the version codes
        /// 203 and 205 to 207, which CodeAnlgSubchart at 204 splits.
        /// </summary>
        public const byte CodeSch = 201;
        public const byte CodePcbLib = 202;
        public const byte CodeSchVersion15 = 203;

        // Subchart parent
        public const byte CodeAnlgSubchart = 204;

        // Library parents
        public const byte CodeSchVersion30 = 205;
        public const byte CodeSchVersion40 = 206;
        public const byte CodeSchVersion50 = 207;

        // Schematic Embedded
        public const byte CodeEmbeddedStream = 208;
        /// <summary>
        /// CodeNote and CodeProbe continue the embedded run at 209 and 210, and 211 onward follows
        /// without a heading.
        /// </summary>
        public const byte CodeNote = 209;
        public const byte CodeProbe = 210;

        public const byte CodeCompileMask = 211;
        public const byte CodeOpenBusComponent = 212;
        public const byte CodeOpenBusLink = 213;
        public const byte CodeOpenBusDesignator = 214;
        public const byte CodeHarnessConnector = 215;
        public const byte CodeHarnessEntry = 216;
        public const byte CodeHarnessConnectorType = 217;
        public const byte CodeSignalHarness = 218;
        public const byte CodeOpenBusPort = 219;

        // High Level Code definition
        public const byte CodeHighLevelCodeSymbol = 220;
        public const byte CodeHighLevelCodeEntry = 221;
        public const byte CodeHighLevelCodeName = 222;
        public const byte CodeHighLevelCodeFileName = 223;
        public const byte CodeOpenBusPinGroup = 224;
        public const byte CodeBlanket = 225;
        public const byte CodeHyperlink = 226;
        /// <summary>
        /// The largest value is 231 and a byte stops at 255, so a new code must take an unassigned
        /// value from the gaps or from 232 to 255; reusing a value would make two names
        /// indistinguishable.
        /// </summary>
        public const byte CodePinDesignator = 230;
        public const byte CodePinName = 231;
    }
}
