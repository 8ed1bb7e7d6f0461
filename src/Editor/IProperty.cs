using System.ComponentModel;
namespace RhinoCodeEditor.Editor;

/// <summary>
/// Represents an object that updates the property changes of an observable
/// object that raises notification of model changes through a
/// <see cref="System.ComponentModel.INotifyPropertyChanged"/> object. Such changes
/// are made available through a class implementing the <see cref="IProperty{TScope, TChange}"/>
/// interface which is then exposed via a class implementing the
/// <see cref="IObserver.IPropertyObserver{TControl, TProperty, TScope, TChange}"/> interface.
///
/// <para>The main steps to use these classes are:</para><br/><br/>
///
/// <list type="number">
/// <item>
///
/// Write a change class by deriving <see cref="IPropertyChange{TScope}"/>.
/// Use the interface directly to expose changes across application namespaces.
///
/// </item>
/// <item>
///
/// Write a class by deriving <see cref="IProperty{TScope, TChange}"/>. Use the
/// interface as the base class for all root and composite classes that hosts
/// your properties. Ensure you dispatch <c>INotifyPropertyChanged</c> calls back
/// to the UI thread (or other synchronization context) since they are most
/// commonly used to update UI. In this class, use the interface directly to
/// group up model classes on the same application namespace and in similar contexts.
///
/// </item>
/// <item>
///
/// Initialize a class instance by implementing the <see cref="IProperty{TScope, TChange}"/>
/// interface in your <see cref="IApplication"/> model class.
///
/// </item>
/// <item>
///
/// Write a class by deriving <see cref="IObserver.IPropertyObserver{TControl, TProperty, TScope, TChange}"/>.
/// Use the interface to bind your implementing class to the application. Initialize
/// a static singleton, instance or temporary class that uses the interface.
/// Override above exposed methods to control the flow of changes to the UI.
/// this class exposes additional properties to get a hang of what's changed
/// and when it's changed. You can implement any method outside of the API but
/// do note that the overrides expose any single internal of changes to security threats.
///
/// </item>
/// </list>
/// </summary>
internal interface IProperty<TScope, TChange> : INotifyPropertyChanged, IDisposable where TScope : Enum where TChange : IPropertyChange<TScope>
{
    /// <summary>
    /// Gets the current class instance as the property change trigger target.
    /// </summary>
    object? TriggerProperty { get; }

    /// <summary>
    /// Initialize a new batch of changes to this instance of <see cref="IProperty{TScope, TChange}"/>.
    /// </summary>
    /// <returns>An instance of <see cref="ITransaction"/>.</returns>
    ITransaction BatchChange();

    /// <summary>
    /// Initialize a transaction to silently make changes without triggering <see cref="PropertyChanged"/> calls.
    /// </summary>
    /// <returns>An instance of <see cref="ITransaction"/>.</returns>
    ITransaction Silent();

    /// <summary>
    /// Gets the current changes.
    /// <para>The changes are in effect only when the next <see cref="INotifyPropertyChanged.PropertyChanged"/> call returns.</para>
    /// </summary>
    TChange? CurrentChange { get; }
}
