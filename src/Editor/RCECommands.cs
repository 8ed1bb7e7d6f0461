/*
 * Builds the editor's command registry. A static scan finds concrete BaseCommand types marked with
 * CommandIdAttribute, and each RCECommands instance creates one of each as a built-in and listens
 * to its Executed event. Bound commands registered by ID either attach to an existing command with
 * that ID or join a separate list. Enumeration yields built-ins before bound ones, so lookups by
 * type or ID return a built-in first. Every execution path, direct or event-driven, ends in
 * ExecuteCommand, which runs a command's bound command instead of the command unless the command
 * handles it itself, and turns exceptions into a log entry plus a user notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Extensions;


namespace RhinoCodeEditor.Editor
{
  internal sealed class RCECommands : Property<CommandsScope, ICommandsChange>, ICommands
  {
    public delegate void CommandExecutedEvent(BaseCommand command);


    /// <summary>
    /// Deferred LINQ query: the assembly is scanned again each time it is enumerated, which the
    /// constructor does once per instance.
    /// </summary>
    private static readonly IEnumerable<Type> s_commandTypes;

    static RCECommands()
    {
      // The attribute lookup passes inherit false, so a subclass only qualifies if it declares
      // CommandIdAttribute itself.
      s_commandTypes = typeof(RCECommands).Assembly
                                          .GetTypes()
                                          .Where(type => !type.IsAbstract)
                                          .Where(type => typeof(BaseCommand).IsAssignableFrom(type))
                                          .Where(type => type.GetCustomAttributes(
                                                      typeof(CommandIdAttribute), false).Any());
    }
    private readonly List<BaseCommand> _builtinCommands = new();
    private readonly List<BoundCommand> _boundCommands = new();
    private readonly CommandsChange _change = new();
    private RCE _rce;


    public RCECommands(RCE rce)
    {
      _rce = rce;

      foreach (Type type in s_commandTypes)
      {
        // Types whose name begins with "Test" pass the scan but are never instantiated.
        if (type.Name.StartsWith("Test")) continue;

        // Needs a public parameterless constructor; otherwise CreateInstance throws and this
        // constructor fails.
        BaseCommand command = (BaseCommand)Activator.CreateInstance(type);
        command.Executed += OnCommandExecuted;

        _builtinCommands.Add(command);
      }
    }
    /// <summary>
    /// async void: faults are already caught inside ExecuteCommand, and the event raiser does not
    /// wait for the command to finish.
    /// </summary>
    private async void OnCommandExecuted(object sender, EventArgs args)
    { await ExecuteCommand(_rce, (BaseCommand)sender); }

    public override ICommandsChange CurrentChange => _change;

    /// <summary>
    /// Returns only commands that are both public and unlocked; Query below drops the public check.
    /// </summary>
    public IEnumerable<BaseCommand>
      QueryActive<TCommand>() where TCommand : BaseCommand
    { return this.OfType<TCommand>().Where(c => c.IsPublicCommand && !c.IsLocked); }

    public IEnumerable<BaseCommand>
      Query<TCommand>() where TCommand : BaseCommand
    { return this.OfType<TCommand>().Where(c => !c.IsLocked); }

    public TCommand Find<TCommand>()
      where TCommand : BaseCommand
    { return this.OfType<TCommand>().FirstOrDefault(); }

    /// <summary>
    /// Built-ins are enumerated first, so a built-in with a matching ID wins over a bound command
    /// with the same ID.
    /// </summary>
    public BaseCommand Find(string commandId)
    { return this.OfType<BaseCommand>().FirstOrDefault(c => c.ID == commandId); }

    public Task Execute<TCommand>()
      where TCommand : BaseCommand
    {
      TCommand? command = Find<TCommand>();
      // An unknown command is ignored and a completed task is returned rather than an error.
      if (command is not null)
      return ExecuteCommand(_rce, command);
      return Task.CompletedTask;
    }
    public Task Execute(string commandId)
    {
      BaseCommand command = Find(commandId);
      if (command is not null)
      return ExecuteCommand(_rce, command);
      return Task.CompletedTask;
    }
    public Task Execute(BaseCommand command)
    { return ExecuteCommand(_rce, command); }

    public void Attach(BaseCommand command)
    { command.Executed += OnCommandExecuted; }
    public void Detach(BaseCommand command)
    { command.Executed -= OnCommandExecuted; }
    private static async Task ExecuteCommand(RCE rce, BaseCommand command)
    {
      try
      {
        // A bound command replaces the command's own action unless the command declares that it
        // handles the binding itself.
        if (!command.HandlesBoundCommand && command.HasBoundCommand)
        {
          await command.BoundCommand.ExecuteWith(rce);
          return;
        }
        await command.ExecuteWith(rce);
      }
      catch (Exception ex)
      {
        // Errors are logged and shown to the user but not rethrown, so the returned task completes
        // normally.
        RhinoCode.Logger.Error($"Error occured running editor command | {ex}");
        rce.NotifyError(string.Format(Rhino.UI.Localization.LocalizeString("Error occured in command \"{0}\"", 323), command.Title));
      }
    }

    /// <summary>
    /// If a built-in or previously bound command already has this ID, the binding is attached to
    /// it. Otherwise the bound command becomes a standalone entry that Find, Execute and
    /// enumeration can see, and its Executed event is routed here.
    /// </summary>
    public void BindCommand(
      string commandId,
      BoundCommand boundCommand)
    {
      BaseCommand command = Find(commandId);
      if (command is not null)
      {
        command.BindCommand(boundCommand);
        return;
      }
      _boundCommands.Add(boundCommand);
      Attach(boundCommand);
    }
    /// <summary>
    /// A standalone bound entry is removed and unsubscribed; any other command with the ID just
    /// drops its binding. An unknown ID does nothing.
    /// </summary>
    public void UnbindCommand(string commandId)
    {
      BaseCommand command = Find(commandId);
      switch (command)
      {
        case BoundCommand boundCommand:
          _boundCommands.Remove(boundCommand);
          Detach(boundCommand);
          break;
        case not null:
          command.RemoveBoundCommand();
          break;
      }
    }
    public void ClearBindings()
    {
      // Built-ins stay registered; only their bindings and the standalone bound entries are
      // removed.
      _builtinCommands.ForEach(c => c.RemoveBoundCommand());
      _boundCommands.ForEach(c => Detach(c));
      _boundCommands.Clear();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ClearBindings();
        _boundCommands.Clear();
        // The bound list is already empty after ClearBindings; the built-in list is cleared here
        // and the editor reference dropped.
        _builtinCommands.Clear();
        _rce = null;
      }
      base.Dispose(disposing);
    }
    private sealed class CommandsChange : PropertyChange<CommandsScope>, ICommandsChange
    {
      public override CommandsScope Scope { get; protected set; }
      public bool CommandsChanged
      {
        get=> _commandsChanged;
        // Any assignment, including false, widens Scope to Any.
        set { _commandsChanged = value; Scope |= CommandsScope.Any; }
      }
      private bool _commandsChanged;

      public CommandsChange() { Scope = CommandsScope.Any; }

      public override void Reset()
      {
        base.Reset();
        _commandsChanged = false;
      }
    }

    // Command enumerator
    IEnumerator IEnumerable.GetEnumerator()
    { return GetEnumerator(); }
    /// <summary>
    /// Built-ins first, then standalone bound commands; the lists are read live, so changing them
    /// during an enumeration throws.
    /// </summary>
    public IEnumerator<BaseCommand> GetEnumerator()
    {
      foreach (BaseCommand builtin in _builtinCommands)
      yield return builtin;

      foreach (BaseCommand bound in _boundCommands)
      yield return bound;
    }
  }
}
