namespace DorreVan.Common.Utility
{
    /// <summary>
    /// How much of a method CDiagnostic writes: namespace, class and method, then parameters, then file and line.
    /// </summary>
    public enum LevelDiagnosticInfo
    {
        eSpaceClassMethod,
        eSpaceClassMethodParam,
        eSpaceClassMethodParamFile,
        eAllMethodInfo
    }

    /// <summary>
    /// Which methods of the stack CDiagnosticLog writes.
    /// </summary>
    public enum StackMethodInfo
    {
        eBothMethods,
        eCurrentMethod,
        eCallingMethod
    }

    /// <summary>
    /// Buttons shown by the message box panels.
    /// </summary>
    public enum AdvisorMessageBoxButton
    {
        None,
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }

    /// <summary>
    /// Image shown by the message box panels.
    /// </summary>
    public enum AdvisorMessageBoxImage
    {
        None,
        Question
    }

    /// <summary>
    /// Button the user chose in a message box panel.
    /// </summary>
    public enum AdvisorMessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// Called with the button the user chose in a message box panel.
    /// </summary>
    public delegate void AdvisorMessageBoxCallback(AdvisorMessageBoxResult result);

    /// <summary>
    /// Keys of the tracking data CTrackElementInfo collects.
    /// </summary>
    public enum TypeTrackInfo
    {
        ElementType,
        ElementCtrl,
        ElementName,
        ParentBaseType,
        ParentType,
        ParentCtrl,
        ParentName,
        RaiserEventName,
        RaiserEventCtrl,
        RaiserEventObj,
        RaiserShrtEventType,
        RaiserFullEventType,
        TmplParentBaseType,
        TmplParentType,
        TmplParentCtrl,
        TmplParentName
    }
}
