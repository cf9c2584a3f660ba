/*
 * Wraps a parameterless action as an ICommand whose availability is a plain flag: changing
 * IsEnabled raises CanExecuteChanged so listeners requery CanExecute, and Execute runs the action,
 * ignoring its parameter.
 */
namespace StressClient
{
  using System;
  using System.Windows.Input;

  /// <summary>
  /// A command that runs an action; it can execute while IsEnabled is set.
  /// </summary>
  public class RelayCommand : ICommand
  {
    #region Members

    private Action _Action;
    /// <summary>
    /// Starts false, so a new command cannot execute until IsEnabled is set.
    /// </summary>
    private bool _IsEnabled;

    public event EventHandler CanExecuteChanged;

    #endregion // Members.

    #region Ctor

    public RelayCommand(Action Action)
    {
      _Action = Action;
    }

    #endregion // Ctor.

    #region Properties

    public bool IsEnabled
    {
      get { return _IsEnabled; }
      set
      {
        // Only a real change raises the event, so assigning the same value again stays silent.
        if (value != _IsEnabled)
        {
          _IsEnabled = value;
          if (CanExecuteChanged != null) CanExecuteChanged(this, EventArgs.Empty);
        }
      }
    }

    #endregion // Properties.

    #region Methods

    public bool CanExecute(object Parameter)
    {
      return _IsEnabled;
    }

    public void Execute(object Parameter)
    {
      _Action();
    }

    #endregion // Methods.
  }
}
