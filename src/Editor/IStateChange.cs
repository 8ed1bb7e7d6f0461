namespace RhinoCodeEditor.Editor;

/// <summary>
/// Each flag mirrors the StateScope bit of the same meaning; Code and Project carry per-code and
/// per-project details.
/// </summary>
internal interface IStateChange : IPropertyChange<StateScope>
{
    /// <summary>
    /// The internal context the change occured on as reported by the system.
    /// </summary>
    Guid Id { get; }

    bool StateChanged { get; }
    bool ActiveNotificationChanged { get; }
    bool ActiveCodeChanged { get; }
    bool ActiveProjectChanged { get; }

    bool ActiveBrowserChanged { get; }
    bool ExplorerSearchCriteriaChanged { get; }
    bool SearchCriteriaChanged { get; }

    /// <summary>
    /// Query whether the search criteria has been reset.
    /// 
    /// <para>
    /// When <c>true</c>, ensure the new results are pulled to <i>first</i> page.
    /// When <c>false</c>, ensure the new results are pulled to current page.
    /// 
    /// </para>
    /// </summary>
    bool SearchCriteriaReset { get; }
    /// <summary>
    /// Reported together with SearchCriteriaChanged when SetSearchCriteria is called with
    /// resetSearch.
    /// </summary>
    bool HelpSearchCriteriaChanged { get; }
    bool BrowserDirectoryChanged { get; }
    bool ActiveConsoleChanged { get; }
    bool ActiveReferenceChanged { get; }
    bool ActiveExecFrameChanged { get; }
    bool DebuggerViewChanged { get; }
    bool PreviewChanged { get; }

    bool LanguageSpecChanged { get; }
    bool PauseOnExceptionPolicyChanged { get; }

    /// <summary>
    /// May be null; check it before reading per-code flags.
    /// </summary>
    IStateCodeChange? Code { get; }

    /// <summary>
    /// AddedCodes and RemovedCodes may be null; check before enumerating.
    /// </summary>
    IEnumerable<IStateCode>? AddedCodes { get; }

    IEnumerable<IStateCode>? RemovedCodes { get; }

    IStateProjectChange? Project { get; }

    bool AnyCodeChanges();

    bool AnyProjectChanges();
}
