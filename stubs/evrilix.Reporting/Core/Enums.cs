// Stand-in for the reporting engine: the engine's enumerations.
namespace evrilix.Reporting
{
    /// <summary>
    /// Type of an expression's result.
    /// </summary>
    public enum LlExprType
    {
        Undefined = 0,
        Nothing = 0,
        Number = 1,
        Numeric = 1,
        Double = 1,
        Date = 2,
        String = 3,
        Boolean = 4,
        Drawing = 5,
        Barcode = 6,
    }

    /// <summary>
    /// User interface language.
    /// </summary>
    public enum LlLanguage
    {
        English = 1,
        German = 0,
        French = 3,
        Italian = 4,
        Spanish = 6,
        Dutch = 2,
        Portuguese = 12,
        Russian = 16,
        Japanese = 11,
        Chinese = 20,
    }

    /// <summary>
    /// Export and print targets.
    /// </summary>
    public enum LlExportTarget
    {
        AnyTarget = 0,
        Word,
        Excel,
        Bmp,
        Gif,
        Jpg,
        Png,
        Tiff,
        AnimatedGif,
        Pdf,
        PDF = Pdf,
        Afp,
        Xml,
        Xps,
        Ppt,
        Mht,
        Rtf,
        Csv,
        Dif,
        Zip,
        Printer,
        Excel97,
        Ascii,
        Ppt2007,
        PdfFile,
        Html,
        Xhtml,
        XHTML = Xhtml,
        HTML5,
        JSON,
        Svg,
        Emf,
        Text,
        TextApproximated,
        Bitmap,
        CsvS,
        CsvT,
        CsvC,
        CsvF,
        CsvQ,
        Excel12,
        TiffFax,
        QrCode,
        HoloDevControl,
        Application,
        EmbeddedHtml,
        MobiPocket5,
        Multidoc,
        Msg,
        Mapi,
        MergedPdf,
        ACTIONS,
        ACTIONSDYNAMIC,
        FullAccess,
    }

    /// <summary>
    /// Export options, held in <see cref="ExportOptionCollection"/>.
    /// </summary>
    public enum LlExportOption
    {
        AcrobatAuthor,
        AcrobatConformance,
        AcrobatEncryptionEnableAnnotating,
        AcrobatEncryptionEnableChanging,
        AcrobatEncryptionEnableCopying,
        AcrobatEncryptionEnableFillingForms,
        AcrobatEncryptionEnablePrinting,
        AcrobatEncryptionEncryptFile,
        AcrobatEncryptionOwnerPassword,
        AcrobatEncryptionUserPassword,
        AcrobatKeywords,
        AcrobatSubject,
        AcrobatTitle,
        AutoPageSplit,
        CoreExportAllInOneFile,
        CoreExportTargetFilename,
        CoreExportTargetPath,
        CoreZipArchive,
        DefaultExportPath,
        DpiX,
        ExportActionParsingEnable,
        ExportQuality,
        ExportZipAssetRoot,
        ExportZipFileName,
        ExportZipHandling,
        FileName,
        OptionsStringFlags,
        PictureBitsPerPixel,
        PictureFormat,
        PictureQuality,
        PictureResolution,
        PictureTiffCompressionQuality,
        PictureTiffCompressionType,
        PptxBssAnimation,
        PptxBssFontScalingPercentage,
        TextBssAdvanceAfterPrint,
        TextBssCharSet,
        TextBssFrameChar,
        TextBssIgnoreGroupLines,
        TextBssIgnoreHeaderFooter,
        TextBssSeparatorChar,
        TextBssTtyEmulation,
        TextBssVerbosityRTF,
        TextBssVerbosityTable,
        TextBssVerbosityTableCell,
        TextBssVerbosityText,
        UseWebView,
        WmlBssAuthor,
        WmlBssCellScaleThreshold,
        WmlBssFloatingTableMode,
        WmlBssKeywords,
        WmlBssSubject,
        WmlBssTitle,
        XhtmlBssFixedHeader,
        XhtmlToolbarType,
        XhtmlUseSeparateCss,
        XlsBssAllPagesInOneSheet,
        XlsBssExportInfinitePage,
        XlsBssFontScalingThreshold,
        XlsBssIgnoreGroupLines,
        XlsBssIgnoreHeaderFooter,
        XlsBssOnlyTable,
        XlsBssPassword,
        XlsBssProtect,
        XlsBssShowGridlines,
        XlsBssWorksheetName,
        XlsOpensInExcel,
        XlsUseXlsx,
    }

    /// <summary>
    /// Progress box shown while printing.
    /// </summary>
    public enum LlBoxType
    {
        Undefined = -1,
        Frame = 2,
    }

    /// <summary>
    /// Debug output mode.
    /// </summary>
    [Flags]
    public enum LlDebug
    {
        None = 0,
    }

    /// <summary>
    /// Numeric engine options.
    /// </summary>
    public enum LlOption
    {
        RetRepresentationCode,
        Language,
        ActiveUiLanguage,
        CompanyLcid,
        Instance,
        DispResourceModule,
        DispLayoutNoAutoProject,
        DispPreviewCreateWindow,
        Intermediate,
        AutoSqlTransaction,
        MaxIterations,
        NoPageLength,
        DesignerUseSortableView,
        DotNet6,
    }

    /// <summary>
    /// String engine options.
    /// </summary>
    public enum LlOptionString
    {
        ExportsAvailable,
        SupportedExportFormats,
        SupportedPrintFormats,
    }

    /// <summary>
    /// Kind of extension addressed by LlXSetParameter.
    /// </summary>
    public enum LlExtensionType
    {
        Export,
    }

    /// <summary>
    /// Barcode types.
    /// </summary>
    public enum LlBarcodeType
    {
        Column,
        EPC,
        PremiumAddress,
    }

    /// <summary>
    /// Chart types.
    /// </summary>
    public enum LlChartType
    {
        Pie,
        PieChart,
        Bar,
        BarChartHorizontalClustered,
        Venn,
    }

    /// <summary>
    /// Project types.
    /// </summary>
    public enum LlProject
    {
        List = 2,
        Label = 1,
        Card = 3,
    }

    /// <summary>
    /// Kind of identifier a data source reports as used.
    /// </summary>
    public enum LlIdentifierType
    {
    }

    /// <summary>
    /// Kind of dictionary entry.
    /// </summary>
    public enum LlFieldType
    {
        Text = 1,
        Numeric = 2,
        Date = 3,
        Boolean = 4,
        Drawing = 5,
        Barcode = 6,
        User = 0x100,
    }

    /// <summary>
    /// Kind of project file.
    /// </summary>
    public enum LlFileType
    {
        CurrentProjectEvaluated,
    }

    /// <summary>
    /// Measuring units.
    /// </summary>
    public enum LlUnits
    {
        SysDefault,
        SysDefault_LoRes,
        SysDefault_HiRes,
        Millimeter_1_10,
        Millimeter_1_1000,
        Inch_1_100,
        Inch_1_1000,
    }

    /// <summary>
    /// Part of the version number.
    /// </summary>
    public enum LlVersion
    {
        Major,
    }

    /// <summary>
    /// Licence editions; the low four bits hold the edition, Partner is a flag.
    /// </summary>
    [Flags]
    public enum LicenseType
    {
        Unknown = 0,
        Professional = 2,
        Developer = 3,
        Partner = 0x100,
    }

    /// <summary>
    /// What the engine does after the ReportParametersCollected event.
    /// </summary>
    public enum ReportParametersCollectedReturnType
    {
        ReSearchReportParameters = 1,
        CancelPreviewOrExport,
        FilterExpressionParameterError,
        Error,
    }
}
