/*
 * Adds undo/redo history, a publisher registry and the shared editor config to the editor window.
 * EditorActionStack keeps a separate ActionStack for each open code, created and dropped as state
 * changes add or remove codes, and raises its own Changed after any per-code change so the
 * window's undo/redo commands refresh. Options, workspaces and publishers are persisted together
 * in one JSON file keyed by a schema value, and the file is reloaded when it changes outside this
 * process. Workspaces are borrowed by editor windows: an in-memory id set marks the ones in use,
 * and every borrow, return, rename or delete rewrites the file.
 */
using RhinoCodeEditor.Forms;
using Eto.Forms;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor.Commands;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor
{
  sealed partial class RCE : BaseForm, ICommandsControl, IOptionsControl, IStatedControl, IStyledControl
  {
    #region actions
    /// <summary>
    /// The window's action history: its own stack plus one stack per open code, keyed by code id.
    /// </summary>
    public EditorActionStack Actions { get; }
    public void InitActions()
    {
      Actions.Changed += OnActionsChanged;
    }
    public void DeInitActions()
    {
      Actions.Changed -= OnActionsChanged;
    }
    /// <summary>
    /// Refreshes the cached undo/redo commands; before the first UpdateCommands they are null and
    /// skipped.
    /// </summary>
    private void OnActionsChanged(ActionStack stack)
    {
      _undoCodeCmd?.UpdateState(this);
      _redoCodeCmd?.UpdateState(this);
      _undoCmd?.UpdateState(this);
      _redoCmd?.UpdateState(this);
    }
    public delegate void ActionStackHandler(ActionStack stack);
    /// <summary>
    /// Methods taking a code id act on that code's stack and then raise this stack's Changed. Only
    /// this stack's Changed is subscribed by the window, so per-code edits reach the undo/redo
    /// commands through that call. Unknown ids are ignored, and peeks on them return
    /// ActionIdentity.None.
    /// </summary>
    public sealed class EditorActionStack : ActionStack
    {
      public ActionIdentity PeekUndo(Guid id)
      {
        if (_codeActions.TryGetValue(id, out ActionStack codeStack))
        {
          return codeStack.PeekUndo();
        }

        return ActionIdentity.None;
      }
      public ActionIdentity PeekRedo(Guid id)
      {
        if (_codeActions.TryGetValue(id, out ActionStack codeStack))
        {
          return codeStack.PeekRedo();
        }

        return ActionIdentity.None;
      }
      public void UndoLast(RCE rce, Guid id)
      {
        if (_codeActions.TryGetValue(id, out ActionStack codeStack))
        {
          codeStack.UndoLast(rce);
          OnStackChanged();
        }
      }
      public void RedoLast(RCE rce, Guid id)
      {
        if (_codeActions.TryGetValue(id, out ActionStack codeStack))
        {
          codeStack.RedoLast(rce);
          OnStackChanged();
        }
      }
      /// <summary>
      /// Routes the action to the stack of its CodeId; an action for a code without a stack is
      /// dropped. Arguments typed as ICodeCommandAction pick this overload over the base Push.
      /// </summary>
      public void Push(ICodeCommandAction action)
      {
        if (_codeActions.TryGetValue(action.CodeId, out ActionStack codeStack))
        {
          codeStack.Push(action);
          OnStackChanged();
        }
      }
      public void Clear(Guid id)
      {
        if (_codeActions.TryGetValue(id, out ActionStack codeStack))
        {
          codeStack.Clear();
          OnStackChanged();
        }
      }
      /// <summary>
      /// Every added code gets a fresh, empty stack, replacing any stack under the same id, and
      /// every removed code's stack is dropped. A single Changed is raised if the change added or
      /// removed anything.
      /// </summary>
      public void UpdateCodeActions(IStateChange change)
      {
        bool stackChanged = false;
        foreach (IStateCode stateCode in change.AddedCodes)
        {
          stackChanged = true;
          _codeActions[stateCode.Code.Id] = new ActionStack();
        }
        foreach (IStateCode stateCode in change.RemovedCodes)
        {
          stackChanged = true;
          _codeActions.Remove(stateCode.Code.Id);
        }
        if (stackChanged)
        {
          OnStackChanged();
        }
      }

      /// <summary>
      /// Filled and emptied only by UpdateCodeActions, as codes enter and leave the state.
      /// </summary>
      readonly Dictionary<Guid, ActionStack> _codeActions = new Dictionary<Guid, ActionStack>();
    }
    /// <summary>
    /// Two stacks: undo moves the top action to the redo stack, redo moves it back, and a new push
    /// empties the redo stack. While an action's Undo or Redo runs, Push and Clear are ignored, so
    /// actions recorded by the undo itself neither enter the history nor wipe the redo stack.
    /// </summary>
    public class ActionStack
    {
      public bool Enabled { get; set; } = true;
      public event ActionStackHandler Changed;
      public ActionIdentity PeekUndo()
      {
        if (_undoStack.Count > 0)
        {
          return _undoStack.Peek().Id;
        }

        return ActionIdentity.None;
      }
      public ActionIdentity PeekRedo()
      {
        if (_redoStack.Count > 0)
        {
          return _redoStack.Peek().Id;
        }

        return ActionIdentity.None;
      }
      /// <summary>
      /// The action is peeked, run, and only then popped, so an action whose Undo throws stays on
      /// the undo stack; the error is logged and shown instead.
      /// </summary>
      public void UndoLast(RCE rce)
      {
        if (_undoStack.Count > 0)
        {
          try
          {
            _inAction = true;

            var action = _undoStack.Peek();
            action.Undo(rce);

            _undoStack.Pop();
            _redoStack.Push(action);

            OnStackChanged();
          }
          catch (Exception ex)
          {
            RhinoCode.Logger.Error($"Error in undo | {ex}");
            rce.NotifyError(ex.Message);
          }
          finally
          {
            _inAction = false;
          }
        }
      }
      /// <summary>
      /// Mirrors UndoLast: the action moves to the undo stack only after its Redo succeeds.
      /// </summary>
      public void RedoLast(RCE rce)
      {
        if (_redoStack.Count > 0)
        {
          try
          {
            _inAction = true;

            var action = _redoStack.Peek();
            action.Redo(rce);

            _undoStack.Push(action);
            _redoStack.Pop();

            OnStackChanged();
          }
          catch (Exception ex)
          {
            RhinoCode.Logger.Error($"Error in redo | {ex}");
            rce.NotifyError(ex.Message);
          }
          finally
          {
            _inAction = false;
          }
        }
      }
      /// <summary>
      /// Null throws. During an undo or redo the push is ignored, and while disabled it is dropped;
      /// otherwise the redo stack is emptied.
      /// </summary>
      public void Push(ICommandAction action)
      {
        if (action == null)
        {
          throw new ArgumentNullException(nameof(action));
        }

        if (_inAction)
        {
          return;
        }

        if (Enabled)
        {
          _undoStack.Push(action);
          _redoStack.Clear();

          OnStackChanged();
        }
      }
      /// <summary>
      /// Raises no Changed event; EditorActionStack.Clear raises its own after calling this.
      /// </summary>
      public void Clear()
      {
        if (_inAction)
        {
          return;
        }

        _undoStack.Clear();
        _redoStack.Clear();
      }
      protected void OnStackChanged()
      {
        Changed?.Invoke(this);
      }

      #region fields
      /// <summary>
      /// 50 is only the initial capacity; the stacks grow beyond it.
      /// </summary>
      readonly Stack<ICommandAction> _undoStack = new Stack<ICommandAction>(50);
      readonly Stack<ICommandAction> _redoStack = new Stack<ICommandAction>(50);
      bool _inAction = false;
      #endregion
    }
    #endregion
    #region publishers
    /// <summary>
    /// A set of publisher identities, serialized as an array. Invalid identities are filtered out
    /// on read, on register and on enumeration.
    /// </summary>
    public class PublishersRegistry : IEnumerable<PublisherIdentity>, ISerializable
    {
      private HashSet<PublisherIdentity> _publishers = new HashSet<PublisherIdentity>();
      /// <summary>
      /// Parameterless constructor for deserialization, which then calls Read.
      /// </summary>
      [DataConstructor]
      public PublishersRegistry()
      { }
      public PublishersRegistry(IEnumerable<PublisherIdentity> publishers)
      {
        _publishers = new HashSet<PublisherIdentity>(publishers);
      }

      /// <summary>
      /// Replaces the set only when an array is read; otherwise the current publishers stay.
      /// </summary>
      public void Read(IReader reader)
      {
        if (reader.TryReadArray(out PublisherIdentity[] publishers))
        {
          _publishers = new HashSet<PublisherIdentity>(publishers.Where(p => p.IsValid));
        }
      }
      public void Write(IWriter writer)
      {
        writer.WriteArray(_publishers);
      }
      /// <summary>
      /// Null and invalid identities are ignored, and duplicates collapse in the set.
      /// </summary>
      public void Register(PublisherIdentity publisher)
      {
        if (publisher == null)
        {
          return;
        }
        if (publisher.IsValid)
        {
          _publishers.Add(publisher);
        }
      }
      public void Unregister(PublisherIdentity publisher)
      {
        if (publisher == null)
        {
          return;
        }

        _publishers.Remove(publisher);
      }
      public void Clear()
      {
        _publishers.Clear();
      }
      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }
      /// <summary>
      /// Enumerates a filtered copy, so callers may register or unregister while iterating.
      /// </summary>
      public IEnumerator<PublisherIdentity> GetEnumerator()
      {
        return _publishers.Where(p => p.IsValid).ToHashSet().GetEnumerator();
      }
    }
    #endregion
    #region editor config
    /// <summary>
    /// Written as "$schema" on every store and the only schema value LoadConfigs accepts.
    /// </summary>
    private const string ConfigSchemaV1 = "https://schemas.example/rhinocode/editor.schema.v1.json";
    public static Options DefaultOptions { get; } = Options.Default;
    /// <summary>
    /// Replaced by LoadConfigsV1 whenever the file has an options section.
    /// </summary>
    public static Options SharedOptions { get; private set; } = Options.Default;
    public static PublishersRegistry Publishers { get; set; } = new PublishersRegistry();
    /// <summary>
    /// Persists first, then raises EditorOptionsChanged synchronously on the UI thread.
    /// </summary>
    public static void OnSharedOptionsChanged()
    {
      StoreConfigs();
      Application.Instance.Invoke(() =>
      {
        EditorOptionsChanged?.Invoke();
      });
    }
    /// <summary>
    /// Orders by last editor timestamp, newest first, then copies through a set into a list.
    /// </summary>
    public static IEnumerable<Workspace> GetWorkspaces()
    {
      return s_sharedWorkspaces.OrderByDescending(ws => ws.LastEditor.TimeStamp).ToHashSet().ToList();
    }
    /// <summary>
    /// Finds the workspace whose last editor is this editor id.
    /// </summary>
    public static Workspace GetEditorWorkspace(Guid editorId)
    {
      return s_sharedWorkspaces.FirstOrDefault(ws => ws.IsEditedBy(editorId));
    }
    public static Workspace GetWorkspace(Guid workspaceId)
    {
      return s_sharedWorkspaces.FirstOrDefault(ws => ws.Id == workspaceId);
    }
    public static bool IsWorkspaceBorrowed(Guid workspaceId)
    {
      return s_openWorkspaces.Contains(workspaceId);
    }
    /// <summary>
    /// Registers a brand-new workspace owned by the editor, marks it open and persists it.
    /// </summary>
    public static Workspace BorrowWorkspace(Guid editorId)
    {
      var workspace = new Workspace()
      {
        Id = Guid.NewGuid(),
        LastEditor = new WorkspaceEditor(editorId)
      };
      s_sharedWorkspaces.Add(workspace);
      s_openWorkspaces.Add(workspace.Id);

      StoreConfigs();

      return workspace;
    }
    /// <summary>
    /// Takes over an existing workspace and makes the editor its last editor. An unknown id is
    /// ignored; a workspace that is already open throws.
    /// </summary>
    public static void BorrowWorkspace(Guid editorId, Guid workspaceId)
    {
      if (GetWorkspace(workspaceId) is Workspace workspace)
      {
        if (IsWorkspaceBorrowed(workspaceId))
        {
          throw new Exception("Workspace is already open");
        }

        s_openWorkspaces.Add(workspaceId);
        workspace.LastEditor.Id = editorId;

        StoreConfigs();
      }
    }
    /// <summary>
    /// Stamps the workspace with the current UTC time, which also moves it to the front of
    /// GetWorkspaces, then clears its open mark and persists. Unknown or unborrowed ids are
    /// ignored.
    /// </summary>
    public static void ReturnWorkspace(Guid workspaceId)
    {
      if (GetWorkspace(workspaceId) is Workspace workspace && IsWorkspaceBorrowed(workspaceId))
      {
        workspace.LastEditor.TimeStamp = DateTime.UtcNow;
        s_openWorkspaces.Remove(workspace.Id);

        StoreConfigs();
      }
    }
    public static void RenameWorkspace(Guid workspaceId, string title)
    {
      if (GetWorkspace(workspaceId) is Workspace workspace)
      {
        workspace.Title = title;

        StoreConfigs();
      }
    }
    /// <summary>
    /// An open workspace cannot be deleted; the call is ignored for it and for unknown ids.
    /// </summary>
    public static void DeleteWorkspace(Guid workspaceId)
    {
      if (GetWorkspace(workspaceId) is Workspace workspace && !IsWorkspaceBorrowed(workspaceId))
      {
        s_sharedWorkspaces.Remove(workspace);

        StoreConfigs();
      }
    }
    /// <summary>
    /// Rewrites the config only while the workspace is open.
    /// </summary>
    public static void RefreshWorkspace(Guid workspaceId)
    {
      if (IsWorkspaceBorrowed(workspaceId))
      {
        StoreConfigs();
      }
    }
    /// <summary>
    /// Raised synchronously on the UI thread; GroupEndExecute is raised the same way.
    /// </summary>
    public static void OnGroupBeginExecute(Guid groupId, Guid workspaceId)
    {
      Application.Instance.Invoke(() =>
      {
        GroupBeginExecute?.Invoke(groupId, workspaceId);
      });
    }
    public static void OnGroupEndExecute(Guid groupId, Guid workspaceId)
    {
      Application.Instance.Invoke(() =>
      {
        GroupEndExecute?.Invoke(groupId, workspaceId);
      });
    }

    /// <summary>
    /// Every known workspace, loaded from the file. s_openWorkspaces holds the ids borrowed by
    /// editor windows in this process and is not written to the file.
    /// </summary>
    private static HashSet<Workspace> s_sharedWorkspaces;
    private static readonly HashSet<Guid> s_openWorkspaces = new HashSet<Guid>();
    #endregion
    #region editor configs
    public static event EditorOptionsChangedHandler EditorOptionsChanged;
    public static event EditorConfigsChangedHandler EditorConfigsChanged;
    public static event EditorGroupExecuteHandler GroupBeginExecute;
    public static event EditorGroupExecuteHandler GroupEndExecute;

    /// <summary>
    /// Queues the event on the UI thread only when someone is subscribed.
    /// </summary>
    private static void OnEditorConfigsChanged()
    {
      if (EditorConfigsChanged?.GetInvocationList().Any() is true)
      {
        Application.Instance.AsyncInvoke(() =>
        {
          EditorConfigsChanged?.Invoke();
        });
      }
    }
    /// <summary>
    /// An empty file loads nothing. Otherwise the file must carry a "$schema" equal to
    /// ConfigSchemaV1, or it is logged and skipped. Any exception is logged, and sections read
    /// before the failure stay applied.
    /// </summary>
    private static void LoadConfigs()
    {
      try
      {
        var data = s_configStorage.Load().Data.GetCharacters();
        if (!string.IsNullOrEmpty(data))
        {
          var configs = JsonStream.Read<Dictionary<string, JsonElement>>(data, s_jsonOptions);

          if (!configs.TryGetValue("$schema", out JsonElement schemaElement))
          {
            RhinoCode.Logger.Error($"Can not detect configs schema in {s_configFile}");
          }
          else
          {
            // The element is parsed as a JSON string so the comparison is against the unquoted
            // value.
            string schemaUrl = JsonStream.Read<string>(schemaElement.GetRawText(), s_jsonOptions);
            if (ConfigSchemaV1 == schemaUrl)
            {
              RhinoCode.Logger.Info($"Parsing configs schema \"{schemaElement}\" in {s_configFile}");
              LoadConfigsV1(configs);
            }
            else
            {
              RhinoCode.Logger.Error($"Unknown configs schema \"{schemaElement}\" in {s_configFile}");
            }
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reading configs from {s_configFile} | {ex}");
      }
    }
    /// <summary>
    /// Each section is optional; a missing key keeps the current value.
    /// </summary>
    private static void LoadConfigsV1(Dictionary<string, JsonElement> configs)
    {
      if (configs.TryGetValue("options", out JsonElement options))
      {
        SharedOptions = JsonStream.Read<Options>(options.GetRawText(), s_jsonOptions);
      }
      if (configs.TryGetValue("workspaces", out JsonElement workspaces))
      {
        s_sharedWorkspaces = JsonStream.Read<HashSet<Workspace>>(workspaces.GetRawText(), s_jsonOptions);
      }
      if (configs.TryGetValue("publishers", out JsonElement publishers))
      {
        Publishers = JsonStream.Read<PublishersRegistry>(publishers.GetRawText(), s_jsonOptions);
      }
    }
    /// <summary>
    /// Writes all four sections. The change handler is removed around the write so that this
    /// process's own store does not trigger a reload through OnConfigStorageChanged.
    /// </summary>
    public static void StoreConfigs()
    {
      try
      {
        var configs = new Dictionary<string, object>() {
          { "$schema", ConfigSchemaV1 },
          { "options", SharedOptions },
          { "workspaces", GetWorkspaces() },
          { "publishers", Publishers },
        };
        string data = JsonStream.Write(configs, s_jsonOptions);

        s_configStorage.Changed -= OnConfigStorageChanged;
        s_configStorage.Store(new StorageCharData(data));
        s_configStorage.Changed += OnConfigStorageChanged;
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error writing configs to {s_configFile} | {ex}");
      }
    }
    /// <summary>
    /// Runs its setup once: it creates an empty file if none exists, opens it, loads it, then turns
    /// on change events and subscribes. Any failure is logged and leaves s_hasStorage false, so the
    /// next call tries again.
    /// </summary>
    public static void EnsureConfigs()
    {
      if (s_hasStorage)
      {
        return;
      }

      if (!File.Exists(s_configFile))
      {
        try
        {
          File.Create(s_configFile).Close();
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error creating editor settings | {ex}");
          return;
        }
      }

      try
      {
        s_configStorage = new FileStorage(s_configFile);
        LoadConfigs();
        s_configStorage.Events = true;
        s_configStorage.Changed += OnConfigStorageChanged;

        s_hasStorage = true;
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error loading component settings | {ex}");
      }
    }
    /// <summary>
    /// An outside change to the file reloads it, then tells subscribers.
    /// </summary>
    private static void OnConfigStorageChanged(object sender, StorageChangedEventArgs e)
    {
      LoadConfigs();
      OnEditorConfigsChanged();
    }
    /// <summary>
    /// Executable languages with a separate editor; OpenableLanguages also admits editor kinds
    /// whose enum value is above SeparateEditor.
    /// </summary>
    public static LanguageRegistryQuery EditableLanguages
    {
      get => RhinoCode.Languages.Where(l => l.Capabilities.CanExecute && EditorKind.SeparateEditor == l.Capabilities.EditorKind);
    }
    public static LanguageRegistryQuery OpenableLanguages
    {
      get => RhinoCode.Languages.Where(l => l.Capabilities.CanExecute && EditorKind.SeparateEditor <= l.Capabilities.EditorKind);
    }

    private static readonly string s_configFile;
    private static readonly JsonSerializerOptions s_jsonOptions;
    private static FileStorage s_configStorage;
    private static bool s_hasStorage = false;
    #endregion
    #region utilities
    /// <summary>
    /// Hands the URL to the shell, which opens it with the default handler.
    /// </summary>
    public static void OpenUrl(string url)
    {
      Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
    /// <summary>
    /// Only absolute file URIs are opened; null and any other URI are ignored.
    /// </summary>
    public static void OpenFileBrowser(Uri uri)
    {
      if (uri == null)
      {
        return;
      }

      if (uri.IsAbsoluteUri && uri.IsFile)
      {
        OpenFileBrowser(uri.ToPath());
      }
    }
    /// <summary>
    /// An existing file opens its folder with the file selected; for example C:\a\b.py becomes the
    /// arguments /select,"C:\a\b.py". Any other path is passed as is.
    /// </summary>
    public static void OpenFileBrowser(string path)
    {
      string fullpath = Path.GetFullPath(path);
      string arguments = fullpath;

      if (File.Exists(fullpath))
      {
        arguments = $"/select,\"{fullpath}\"";
      }

      Process.Start(new ProcessStartInfo("explorer.exe", arguments) { UseShellExecute = true });
    }
    public static void OpenFileBrowser(ILibraryPath path)
    {
      OpenFileBrowser(path.Uri);
    }
    /// <summary>
    /// Code without a URI is ignored; CopyCodePath follows the same rule.
    /// </summary>
    public static void OpenFileBrowser(ICode code)
    {
      if (code.HasUri())
      {
        OpenFileBrowser(code.Uri);
      }
    }
    public static void CopyLibraryPath(ILibraryPath path)
    {
      CopyPath(path.Uri);
    }
    public static void CopyCodePath(ICode code)
    {
      if (code.HasUri())
      {
        CopyPath(code.Uri);
      }
    }
    /// <summary>
    /// File URIs are copied as full local paths, and any other URI as its string; null copies
    /// nothing.
    /// </summary>
    public static void CopyPath(Uri uri)
    {
      if (uri == null)
      {
        return;
      }

      if (uri.IsAbsoluteUri && uri.IsFile)
      {
        CopyText(Path.GetFullPath(uri.ToPath()));
      }
      else
      {
        CopyText(uri.ToString());
      }
    }
    public static void CopyText(string text)
    {
      Clipboard.Instance.Text = text;
    }
    public static string GetCopiedText()
    {
      return Clipboard.Instance.Text;
    }
    /// <summary>
    /// Runs the check on a thread pool thread and returns its result.
    /// </summary>
    public static async Task<bool> IsInternetConnectedAsync()
    {
      // Answered from this machine's network interfaces, without a request to the network.
      return await Task.Run(System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable);
    }
    #endregion
  }
}
