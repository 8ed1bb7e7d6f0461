namespace RhinoCodeEditor.Editor;

/// <summary>
/// Represents the scope of an active state to a <see cref="Control"/> subclass that needs to observe changes.
/// </summary>
/// <remarks>
/// <para>
/// Ensure that long changes are tested first before falling onto more shorter ones
/// and ensure that bit flags are increased to the next factor of 2 for appropriate
/// correspondence to INDEX/VALUE/KEY for the control method changes.
/// </para>
/// </remarks>
[Flags]
internal enum StateScope : ulong
{
    /// <summary>
    /// Layout: bits 0 to 17 are editor state, bits 32 to 45 code changes, bits 48 to 52 project
    /// changes.
    /// </summary>
    None = 0,
    /// <summary>
    /// Sets every bit, so it matches any change.
    /// </summary>
    Any = ulong.MaxValue,
    /// <summary>
    /// All code bits plus ActiveCodeChange (bit 2), so switching the active code also matches.
    /// </summary>
    AnyCodeChange = AnyCode | ActiveCodeChange,
    AnyProjectChange = AnyProject | ActiveProjectChange,

    /// <summary>
    /// The low 32 bits; this includes ActiveCodeChange and ActiveProjectChange.
    /// </summary>
    AnyEditor = 0xFFFF_FFFF,

    CurrentStateChange = 1 << 0,
    ActiveNotificationChange = 1 << 1,

    ActiveCodeChange = 1 << 2,
    ActiveProjectChange = 1 << 3,

    ActiveBrowserChanged = 1 << 4,
    BrowserDirectoryChanged = 1 << 5,
    ExplorerSearchCriteriaChanged = 1 << 6,
    SearchCriteriaChanged = 1 << 7,
    SearchCriteriaReset = 1 << 8,
    HelpSearchCriteriaChanged = 1 << 9,
    ActiveConsoleChanged = 1 << 10,

    ActiveReferenceChanged = 1 << 11,
    ActiveExecFrameChanged = 1 << 12,
    DebuggerViewChanged = 1 << 13,
    
    PreviewChanged = 1 << 14,

    LanguageSpecChanged = 1 << 15,
    PauseOnExceptionPolicyChanged = 1 << 16,

    OpenCodesChanged = 1 << 17,

    /// <summary>
    /// Bits 32 to 47. For example, CodeTextChange, 1L &lt;&lt; 34 = 0x4_0000_0000, falls inside.
    /// </summary>
    AnyCode = 0xFFFF_0000_0000,

    /// <summary>
    /// Bits from 32 up need 1L, because an int shift like 1 &lt;&lt; 32 wraps around to 1.
    /// </summary>
    CodeReadonlyChange = 1L << 32,
    CodeLockChange = 1L << 33,
    CodeTextChange = 1L << 34,
    CodeDiagnosticsChange = 1L << 35,
    CodeDiagnosticsReset = 1L << 36,
    CodeStorageChange = 1L << 37,
    CodeParamsChange = 1L << 38,
    CodeEnvironChange = 1L << 39,

    CodeDebuggerChange = 1L << 40,
    CodeDebuggerBreakpointsChange = 1L << 41,
    CodeDebuggerExpressionsChange = 1L << 42,
    CodeDebuggerLockedContextsChange = 1L << 43,

    CodeDependentsChange = 1L << 44,

    CodeProfilerChange = 1L << 45,

    /// <summary>
    /// Bits 48 to 63, covering every project flag.
    /// </summary>
    AnyProject = 0xFFFF_0000_0000_0000,
    ProjectChange = 1L << 48,
    ProjectLibrariesChange = 1L << 49,
    ProjectResourcesChange = 1L << 50,
    ProjectStorageChange = 1L << 51,
    ProjectReadOnlyChange = 1L << 52,

    // Scopes of the controls that listen to every state change.
    AnyState = Any,
    ActiveApp = Any,
    Editor = Any,
}
