using System;
using System.Windows.Input;

namespace Dorlarel.UI.General
{
	/// <summary>
	/// A command that runs an action; WPF asks canExecute again whenever CommandManager requeries.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;
		private readonly Func<bool> canExecute;

		public RelayCommand(Action<object> execute, Func<bool> canExecute)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return canExecute == null || canExecute();
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}
	}
}
