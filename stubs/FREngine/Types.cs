// Stand-in for the ABBYY FineReader Engine COM interop (namespace FREngine): the enums, settings and
// layout types that DbCapOCRServer (007) touches. Settings are kept and not acted on; a layout has
// no blocks, so the layout interfaces below are never implemented.
using System.Collections.Generic;

namespace FREngine
{
    public enum VolumeRefreshingPeriodEnum { VRPE_Day, VRPE_Week, VRPE_Month, VRPE_Quarter, VRPE_HalfYear, VRPE_Year, VRPE_Infinite }
    public enum LicenseCounterTypeEnum { LCT_Pages }
    public enum RotationTypeEnum { RT_NoRotate, RT_Clockwise, RT_Upsidedown, RT_CounterClockwise }
    public enum ImageColorTypeEnum { ICT_BlackAndWhite, ICT_Gray, ICT_Color }
    public enum ImageFileFormatEnum { IFF_TIFF_G4, IFF_JPEG }
    public enum SourceContentReuseModeEnum { SCRM_Auto, SCRM_StrictContentReuse, SCRM_DoNotReuse }
    public enum GeometryCorrectionModeEnum { GCM_None, GCM_Shear }
    public enum BlockTypeEnum { BT_Text, BT_Table }

    public interface IImagePasswordCallback
    {
        string GetPassword(bool OwnerNeeded, ref bool IsResultValid);
    }

    public class License
    {
        // The stand-in engine holds no volume licence of its own: no serial, nothing remaining.
        public string SerialNumber { get { return ""; } }
        /// <summary>
        /// Gives VRPE_Infinite for any counter type, whereas FineReader Engine's License reports
        /// the refreshing period of its volume licence.
        /// </summary>
        public VolumeRefreshingPeriodEnum get_VolumeRefreshingPeriod(LicenseCounterTypeEnum type) { return VolumeRefreshingPeriodEnum.VRPE_Infinite; }
        public int get_VolumeRemaining(LicenseCounterTypeEnum type) { return 0; }
    }

    public class StringsCollection
    {
        internal List<string> items = new List<string>();
        public int Count { get { return items.Count; } }
        public string Item(int index) { return items[index]; }
    }

    public class DocumentInfo { }
    public class ImageModification { public double StretchRatio; }

    public class PrepareImageMode
    {
        public RotationTypeEnum Rotation;
        public int CorrectSkewMode;
        public bool DiscardColorImage, OverwriteResolution;
        public int XResolutionToOverwrite, YResolutionToOverwrite;
    }

    public class DocumentProcessingParams { public PageProcessingParams PageProcessingParams = new PageProcessingParams(); }
    public class PageProcessingParams
    {
        public RecognizerParams RecognizerParams = new RecognizerParams();
        public ObjectsExtractionParams ObjectsExtractionParams = new ObjectsExtractionParams();
        public PageAnalysisParams PageAnalysisParams = new PageAnalysisParams();
        public PagePreprocessingParams PagePreprocessingParams = new PagePreprocessingParams();
    }
    public class RecognizerParams
    {
        public int TextTypes;
        public TextLanguage TextLanguage;
        public bool FastMode, BalancedMode;
        public void SetPredefinedTextLanguage(string name) { TextLanguage = new PredefinedLanguage(name).TextLanguage; }
    }
    public class ObjectsExtractionParams
    {
        public SourceContentReuseModeEnum SourceContentReuseMode;
        public bool FlexiFormsDA, RemoveTexture, FastObjectsExtraction, FullTextIndexDA, RemoveGarbage, ProhibitColorImage, DetectPorousText, DetectMatrixPrinter;
    }
    public class PageAnalysisParams
    {
        public bool DetectBarcodes, DetectPictures, DetectTables, DetectVectorGraphics, DetectSeparators, ProhibitModelAnalysis, ProhibitDoublePageMode, NoShadowsMode;
        public TableAnalysisParams TableAnalysisParams = new TableAnalysisParams();
    }
    public class TableAnalysisParams { public bool SplitOnlyBySeparators, SingleLinePerCell; }
    public class PagePreprocessingParams { public GeometryCorrectionModeEnum GeometryCorrectionMode; }

    public class LanguageDatabase { public TextLanguage CreateTextLanguage() { return new TextLanguage(); } }
    /// <summary>
    /// Removes nothing here, whereas FineReader Engine's DeleteAll empties the base language's
    /// dictionary descriptions.
    /// </summary>
    public class DictionaryDescriptions { public void DeleteAll() { } }
    public class BaseLanguage { public string InternalName = ""; public DictionaryDescriptions DictionaryDescriptions = new DictionaryDescriptions(); }
    public class TextLanguage
    {
        public string InternalName = "";
        public List<BaseLanguage> BaseLanguages = new List<BaseLanguage>();
        public void CopyFrom(TextLanguage other)
        {
            InternalName = other.InternalName;
            BaseLanguages.Clear();
            foreach (BaseLanguage b in other.BaseLanguages) BaseLanguages.Add(new BaseLanguage { InternalName = b.InternalName });
        }
    }
    public class PredefinedLanguage
    {
        public PredefinedLanguage(string name)
        {
            TextLanguage = new TextLanguage { InternalName = name };
            TextLanguage.BaseLanguages.Add(new BaseLanguage { InternalName = name });
        }
        public TextLanguage TextLanguage { get; private set; }
    }
    public class PredefinedLanguages { public PredefinedLanguage Find(string name) { return new PredefinedLanguage(name); } }

    public class Layout
    {
        public int Width, Height;
        public string TextAsString = "";
        public List<IBlock> Blocks = new List<IBlock>();
    }
    public interface IBlock { BlockTypeEnum Type { get; } TextBlock GetAsTextBlock(); TableBlock GetAsTableBlock(); }
    public interface TextBlock { Text Text { get; } }
    public interface TableBlock { IList<TableCell> Cells { get; } }
    public interface TableCell { int Left { get; } int Top { get; } int Right { get; } int Bottom { get; } IBlock Block { get; } }
    public interface Text { IList<IParagraph> Paragraphs { get; } }
    public interface IParagraph { IList<IParagraphLine> Lines { get; } string Text { get; } int Length { get; } void GetCharParams(int index, CharParams charParams); }
    public interface IParagraphLine { int FirstCharIndex { get; } int CharactersCount { get; } }
    public class CharacterRecognitionVariant { public int CharConfidence; }
    public class CharParams
    {
        public int Left, Top, Right, Bottom;
        public bool IsWordStart;
        public CharacterRecognitionVariant SelectedCharacterRecognitionVariant;
    }
}
