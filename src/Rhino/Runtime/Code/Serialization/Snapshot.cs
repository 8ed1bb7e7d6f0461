/*
 * Captures a Code object's identity, language, title, location, text, inputs, outputs, breakpoints
 * and read-only flag so they can be written out, read back and turned into a Code again. The
 * constructor keeps the text inline only when the code has no storage or stage location, or when
 * one of them is unsaved. CreateCode tries the storage location first, then the stage, then the
 * inline text. Read and Write use the same keys, and stagePath, breakpoints and readOnly are
 * optional on both sides.
 */
using System;
using System.Linq;

using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Serialization
{
  /// <summary>
  /// Represents a serializable instance of the <see cref="Code"/> class.
  /// </summary>
  public class Snapshot : Template
  {
    /// <summary>
    /// Read-only state of the code text. It is set by the constructor or by Read, applied in
    /// CreateCode, and written only when true.
    /// </summary>
    protected bool m_readOnly;

    /// <inheritdoc/>
    public override Code CreateCode()
    {
      var language = GetLanguage();
      // Each Try method handles its own failure, so control falls through storage, then stage,
      // then inline text. An exception is thrown only when all three fail.
      if (!TryCreateCodeFromStorage(language, out var code, out var timestamp))
      {
        if (!TryCreateCodeFromStage(language, out code, out timestamp))
        if (!TryCreateCodeFromText(language, out code))
          throw new CodeException("Failed to create code from snapshot");
      }
      code.SetTitle(this);
      // Snapshot text replaces the loaded text only if the snapshot is newer than the source's
      // last write. For example, a snapshot stamped 10:05 over a file written at 10:00 wins. When
      // the code came from text, timestamp is still default, so any present text applies.
      if (HasText() && TimeStamp > timestamp) code.Text.Set(Text);
      code.Text.IsReadOnly = m_readOnly;
      code.SetEnviron(this);
      return code;
    }

    public Code CreateCode(IDebugControls controls)
    {
      if (controls is null) throw new ArgumentNullException(nameof(controls));
      var code = CreateCode();
      code.DebugControls = controls;
      // Restores the saved breakpoints into the supplied controls once the code exists.
      controls.Breakpoints.Add(Breakpoints);
      return code;
    }

    public Code CreateCode(IProfiler profiler)
    {
      if (profiler is null) throw new ArgumentNullException(nameof(profiler));
      var code = CreateCode();
      code.Profiler = profiler;
      return code;
    }

    public Code CreateCode(IDebugControls controls, IProfiler profiler)
    {
      if (controls is null) throw new ArgumentNullException(nameof(controls));
      if (profiler is null) throw new ArgumentNullException(nameof(profiler));
      var code = CreateCode();
      code.DebugControls = controls;
      controls.Breakpoints.Add(Breakpoints);
      code.Profiler = profiler;
      return code;
    }

    /// <summary>
    /// Gets the URI that points to the code's stage.
    /// </summary>
    public Uri StagePath { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the code snapshot has a stage path.
    /// </summary>
    public bool HasStagePath => StagePath != null;

    /// <summary>
    /// Gets or sets the date timestamp of this instance.
    /// </summary>
    public DateTime TimeStamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets the current <see cref="DebugBreakpoint"/> set.
    /// </summary>
    public DebugBreakpoint[] Breakpoints { get; private set; }
      = Array.Empty<DebugBreakpoint>();
    
    /// <summary>
    /// Parameterless constructor for deserialization; Read fills the instance afterwards.
    /// Breakpoints and TimeStamp keep their initializer values unless those keys are present.
    /// </summary>
    [DataConstructor]
    protected Snapshot() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="Snapshot"/> class.
    /// </summary>
    /// <param name="code">The code to be serialized.</param>
    public Snapshot(Code code)
    {
      bool storageOrStageAreValid = true;

      LanguageSpec = code.Language.Id.LanguageSnaphotSpec;

      Id = code.Id;
      Title = code.Title;

      // Include text if it is flagged, or both storage and stage do not exist.
      bool hasStorage = false, hasTextIfUnstored = false;
      var uri = code.Storage?.Uri;
      if (uri != null)
      {
        Uri = uri;

        // A storage URI counts as a location; Unsaved status also forces the text to be kept.
        hasStorage |= storageOrStageAreValid;
        hasTextIfUnstored |= code.StoredStatus == StorageStatus.Unsaved;
      }

      var stagePath = code.StageStorage?.Uri;
      if (stagePath != null)
      {
        StagePath = stagePath;

        hasStorage |= storageOrStageAreValid;
        hasTextIfUnstored |= code.StoredStageStatus == StageStatus.Unstaged;
      }

      // Example: a saved storage URI and no stage give hasStorage true and hasTextIfUnstored
      // false, so Text is left out and CreateCode must load from storage. With no URI and no
      // stage, text is always included.
      if (hasTextIfUnstored || !hasStorage) Text = code.Text;

      EnvironId = code.Environ?.Id ?? string.Empty;

      Inputs = code.Inputs.ToList();
      Outputs = code.Outputs.ToList();
      
      if (code.HasDebugControls)
      {
        // Keeps only the breakpoints WhereBreaks returns for this snapshot; without debug controls
        // the array stays empty.
        Breakpoints = code.DebugControls.Breakpoints.WhereBreaks(this).ToArray();
      }

      m_readOnly = code.Text.IsReadOnly;
    }

    bool TryCreateCodeFromStorage(ILanguage language, out Code code, out DateTime timestamp)
    {
      code = null;
      timestamp = default(DateTime);
      // On any exception the method returns false with a default timestamp, even if GetLastWrite
      // throws after the code was created, and CreateCode moves on to the stage.
      if (HasUri())
      {
        try
        {
          var storage = Uri.GetStorage();
          code = language.CreateCode(Id, storage);
          timestamp = storage.GetLastWrite();
          return true;
        }
        catch { }
      }
      return false;
    }

    bool TryCreateCodeFromStage(ILanguage language, out Code code, out DateTime timestamp)
    {
      code = null;
      timestamp = default(DateTime);
      if (StagePath != null)
      {
        try
        {
          var stage = new StageStorage(StagePath);
          code = language.CreateCode(Id, stage);
          timestamp = stage.GetLastWrite();
          return true;
        }
        catch { }
      }
      return false;
    }

    bool TryCreateCodeFromText(ILanguage language, out Code code)
    {
      code = null;
      try
      {
        code = language.CreateCode(Id, Text);
        return true;
      }
      catch { }
      return false;
    }

    /// <inheritdoc/>
    public override void Read(IReader reader)
    {
      ReadId(reader, "id");
      ReadLanguageSpec(reader, "language");
      ReadTitle(reader, "title");
      ReadText(reader, "text");
      ReadUri(reader, "uri");
      ReadEnvironId(reader, "environId");

      // Optional keys are assigned only when present, so data without them keeps the defaults.
      if (reader.TryReadUri("stagePath", out var stagePath))
      {
        StagePath = stagePath;
      }
      if (reader.TryRead("breakpoints", out DebugBreakpointSet breakpoints))
      {
        Breakpoints = breakpoints.ToArray();
      }
      if (reader.TryReadBoolean("readOnly", out bool readOnly))
      {
        m_readOnly = readOnly;
      }
      if (reader.TryReadDateTime("timestamp", out var timestamp))
      {
        TimeStamp = timestamp;
      }
    }

    /// <inheritdoc/>
    public override void Write(IWriter writer)
    {
      WriteId(writer, "id");
      WriteLanguageSpec(writer, "language");
      WriteTitle(writer, "title");
      WriteText(writer, "text");
      WriteUri(writer, "uri");
      WriteEnvironId(writer, "environId");

      // stagePath, breakpoints and readOnly are omitted when unset, matching the optional reads in
      // Read. Timestamp is always written so CreateCode can compare it after loading.
      if (StagePath != null)
      {
        writer.WriteUri("stagePath", StagePath);
      }
      if (Breakpoints.Any())
      {
        writer.Write("breakpoints", new DebugBreakpointSet(Breakpoints));
      }
      if (m_readOnly)
      {
        writer.WriteBoolean("readOnly", m_readOnly);
      }
      writer.WriteDateTime("timestamp", TimeStamp);
    }
  }
}
