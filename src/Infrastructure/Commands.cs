/*
 * Adapts a pair of delegates to ICommand: Execute runs the action and CanExecute asks the
 * predicate. Bound controls learn to re-ask only when NotifyCanExecuteChanged raises
 * CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace EmbeddedFontEditor.Infrastructure
{
    public class SimpleCommand : ICommand
    {
        private readonly Action<object> action;
        private readonly Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        public SimpleCommand(Action<object> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            this.action = action;
            // Without a predicate the command is always executable.
            this.canExecute = (o) => true;
        }

        public SimpleCommand(Action<object> action, Func<object, bool> canExecute)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }

            this.action = action;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            action(parameter);
        }

        /// <summary>
        /// Nothing in the class raises CanExecuteChanged on its own, so owners call this whenever
        /// the predicate's answer may have changed.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }
    }
}
