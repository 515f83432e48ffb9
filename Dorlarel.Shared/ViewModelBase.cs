using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Dorlarel.UI.General
{
	/// <summary>
	/// Raised after a property of the view model has changed its value.
	/// </summary>
	public delegate void TriggerHandler();

	/// <summary>
	/// Base of the view models and of CANObject: property change notification without WPF.
	/// </summary>
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised after every SetProperty that changed a value, so an owner can react to any edit.
		/// </summary>
		public event TriggerHandler Trigger;

		public void RaisePropertyChangedEvent(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Stores the value and notifies only when it differs from the current one.
		/// </summary>
		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			field = value;
			RaisePropertyChangedEvent(propertyName);
			Trigger?.Invoke();
			return true;
		}

		protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
		{
			return SetProperty(ref field, value, ((MemberExpression)property.Body).Member.Name);
		}
	}
}
